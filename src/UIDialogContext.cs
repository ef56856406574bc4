/*
 * Runs a generic dialog with a row of buttons built from DialogButtonData. BuildDialog replaces
 * any old buttons with fresh prefab instances and wires indexNavigation so that changing it moves
 * the highlight. Left and right hotkeys move the index within bounds, the OK hotkey clicks the
 * highlighted button, and cancel invokes actionCancel. On activation the dialog hides the chat and
 * selects the first button at the end of the frame; on deactivation it shows the chat again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UI;
using GameInput;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

public class DialogButtonData
{
	public string text;
	public Action action;
}

[RaycastBlocker]
[GameHotkeyBlocker]
public class UIBaseDialogContext : BaseBindingBehaviourTarget
{
	public readonly Property<string> title = new Property<string>(null);
	public readonly Property<bool> allowClose = new Property<bool>(false);

	public readonly Property<int> indexNavigation = new IntProperty();

	public Transform btnsContainer;

	public List<DialogButton> buttons { get; } = new List<DialogButton>();

	public Action actionCancel;

	public void BuildDialog(DialogButtonData[] data)
	{
		if (btnsContainer == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", $"Not found btns container for dialog {gameObject.name}");
			return;
		}

		if (data == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", $"Data is empty for {gameObject.name}");
			return;
		}

		buttons.Clear();

		// Walks the children backwards, and Destroy only takes effect at the end of the frame, so
		// the old children are still present during this call.
		for (int i = btnsContainer.childCount - 1; i >= 0; i--)
		{
			Destroy(btnsContainer.GetChild(i).gameObject);
		}

		GameObject prefab = ResourcesWrapper.Load<GameObject>("Prefabs/UI/Common/DialogButton", "");

		foreach (var dbData in data)
		{
			var button = Instantiate(prefab, btnsContainer).GetComponent<DialogButton>();
			if (button == null)
			{
				// Instances without DialogButton are skipped, so buttons can end up shorter than
				// data and its indexes stop matching data's.
				continue;
			}

			button.SetData(this, dbData);
			buttons.Add(button);
		}

		// Removing before adding keeps exactly one subscription however many times the dialog is
		// rebuilt.
		indexNavigation.OnValueChanged -= UpdateSelection;
		indexNavigation.OnValueChanged += UpdateSelection;

		// -1 means no selection, which UpdateSelection ignores, so nothing is highlighted until
		// activation sets the index to 0.
		indexNavigation.value = -1;
		BringForwardByDepth();
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		ChatManager.SetVisible(false);

		StartCoroutine(DefferedUpdateVisualSelection());
	}

	IEnumerator DefferedUpdateVisualSelection()
	{
		yield return new WaitForEndOfFrame();
		indexNavigation.value = 0;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();

		m_gameManager.isUnityUIActive = true;

		ChatManager.SetVisible(true);
	}

	private void UpdateSelection()
	{
		// Out-of-range values leave the current highlight unchanged.
		if (indexNavigation.value < 0 || indexNavigation.value >= buttons.Count)
		{
			return;
		}

		foreach (var button in buttons)
		{
			button.selected.value = false;
		}

		buttons[indexNavigation.value].selected.value = true;
	}

	[GameHotkey(ActionType.NavLeft)]
	[GameHotkey(ActionType.NavDPadLeft)]
	public virtual void NavigateLeft()
	{
		// Decrements first and clamps afterwards: from 0 the index goes to -1, then back to 0.
		indexNavigation.value--;
		if (indexNavigation.value < 0)
		{
			indexNavigation.value = 0;
		}
	}

	[GameHotkey(ActionType.NavRight)]
	[GameHotkey(ActionType.NavDPadRight)]
	public virtual void NavigateRight()
	{
		indexNavigation.value++;
		if (indexNavigation.value >= buttons.Count)
		{
			// With no buttons this clamps the index to -1, which UpdateSelection and OnClickOk
			// both ignore.
			indexNavigation.value = buttons.Count - 1;
		}
	}

	[GameHotkey(ActionType.NavSelectBtnA, true)]
	public virtual void OnClickOk()
	{
		if (indexNavigation.value >= 0 && indexNavigation.value < buttons.Count)
		{
			buttons[indexNavigation.value].OnClick();
		}
	}

	[GameHotkey(ActionType.NavCancelBtnB)]
	public virtual void OnClickCancel()
	{
		actionCancel.SafeCall();
	}
}
