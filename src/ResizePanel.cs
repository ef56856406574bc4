/*
 * Resizes the parent panel by dragging this object. Pointer down records the panel's starting size
 * and the pointer position in the panel's local space. Each drag sets the size to that start plus
 * the pointer's offset and then raises onResize. Ending the drag raises onDragEnd.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ResizePanel : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
	private RectTransform m_panelRectTransform;
	private Vector2 m_originalLocalPointerPosition;
	private Vector2 m_originalSizeDelta;

	public UnityEvent onResize;
	public UnityEvent onDragEnd;
	private void Awake()
	{
		// The panel resized is the parent, not this object's own RectTransform.
		m_panelRectTransform = transform.parent.GetComponent<RectTransform>();
	}

	public void OnPointerDown(PointerEventData data)
	{
		m_originalSizeDelta = m_panelRectTransform.sizeDelta;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_panelRectTransform, data.position, data.pressEventCamera, out m_originalLocalPointerPosition);
	}

	public void OnDrag(PointerEventData data)
	{
		if (m_panelRectTransform == null)
		{
			return;
		}

		Vector2 localPointerPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_panelRectTransform, data.position, data.pressEventCamera, out localPointerPosition);
		Vector3 offsetToOriginal = localPointerPosition - m_originalLocalPointerPosition;

		// Local y grows upward, so the y offset is negated, which makes dragging down increase the
		// height. For example, a start of (200,100) and a move of (+30,-20) give (230,120).
		Vector2 sizeDelta = m_originalSizeDelta + new Vector2(offsetToOriginal.x, -offsetToOriginal.y);
		// Clamped so the panel's sizeDelta never goes below zero.
		sizeDelta = new Vector2(Mathf.Max(sizeDelta.x, 0), Mathf.Max(sizeDelta.y, 0));
		m_panelRectTransform.sizeDelta = sizeDelta;
		
		onResize.Invoke();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		onDragEnd.Invoke();
	}
}
