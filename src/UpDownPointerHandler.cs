/*
 * Forwards UI pointer down and up events on this object to two inspector-assigned UnityEvents,
 * discarding the event data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

#pragma warning disable 618

public class UpDownPointerHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public UnityEvent onUpHandler;

    public UnityEvent onDownHandler;

    public void OnPointerUp(PointerEventData eventData)
    {
        onUpHandler.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onDownHandler.Invoke();
    }
}
