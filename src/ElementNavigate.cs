using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

// A navigable element of a screen: it is selected by the pad or keyboard and moves the selection to its
// neighbours; submitting it clicks the button on it.
public class ElementNavigate : MonoBehaviour
{
	public ElementNavigate left;
	public ElementNavigate right;
	public ElementNavigate up;
	public ElementNavigate down;

	public bool selected { get; private set; }

	public void Select(bool playSound = true)
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
		selected = true;
		BaseBindingBehaviourTarget context = GetComponentInParent<BaseBindingBehaviourTarget>();
		if (context != null)
		{
			context.selectedItem = gameObject;
		}
	}

	public void Deselect(bool playSound)
	{
		selected = false;
	}

	// selects the neighbour in the direction; false when there is none to move to
	public bool Move(NavigateDirection direction)
	{
		ElementNavigate next = direction == NavigateDirection.Left ? left
			: direction == NavigateDirection.Right ? right
			: direction == NavigateDirection.Up ? up
			: down;
		if (next == null || !next.isActiveAndEnabled)
		{
			return false;
		}
		Deselect(false);
		next.Select(true);
		return true;
	}

	public void Submit()
	{
		Button button = GetComponent<Button>();
		if (button != null && button.interactable)
		{
			button.onClick.Invoke();
		}
	}
}
