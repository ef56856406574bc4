using UnityEngine;
using UnityEngine.EventSystems;

// A button that a click may miss: the MissController above it remembers the button clicked last, so that a
// second click on the same button (a double click) is told apart from a first one.
public class ButtonMissClick : MonoBehaviour, IPointerClickHandler
{
	public bool isDefault;

	private MissController m_controller;

	// the click just made repeats the last one on this button
	public bool lastClickMissed { get; private set; }

	private MissController controller => m_controller != null ? m_controller : (m_controller = GetComponentInParent<MissController>());

	private void OnEnable()
	{
		if (isDefault && controller != null)
		{
			controller.SetDefaultButton(this);
		}
	}

	private void OnDisable()
	{
		if (controller != null)
		{
			controller.Reset(this);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		lastClickMissed = controller != null && controller.CheckMissClick(this);
	}
}
