/*
 * Forwards pointer enter and exit events to two UnityEvents set in the inspector, ignoring the
 * event data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MousePointerEvents : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public UnityEvent enterEvent;

	public UnityEvent exitEvent;

	public void OnPointerEnter(PointerEventData eventData)
	{
		enterEvent.Invoke();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		exitEvent.Invoke();
	}
}
