/*
 * Modal wait dialog pushed onto a context owner. While it is active, escape is consumed by a
 * global escape handler and by OnEscape returning false. The cancel button is bound to a no-op
 * hotkey, and the bottom panel shows only an exit hint. The static Show, Close and IsShow methods
 * keep at most one dialog per owner.
 */
using System.Collections.Generic;
using Binding;
using PelvaLix.UI;
using GameInput;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UIWaitDialogContext : UIBaseDialogContext
{
	public readonly StringProperty text = new StringProperty();

	protected override void OnActivate()
	{
		base.OnActivate();
		UpdateBottomPanel();
		// Added here and removed in OnDeactivate, so activation and deactivation must stay paired.
		BaseGameState.escapeHandlers += EscapeHandled;
		BringForwardByDepth();
	}

	protected override void OnDeactivate()
	{
		BaseGameState.escapeHandlers -= EscapeHandled;
		base.OnDeactivate();
	}

	/// <summary>
	/// Binds cancel to an empty method, so pressing it does nothing even though the hint reads
	/// exit.
	/// </summary>
	[GameHotkey(ActionType.NavCancelBtnB)]
	private void Empty()
	{
	}

	private bool EscapeHandled()
	{
		return true;
	}

	protected override bool OnEscape()
	{
		return false;
	}

	private void UpdateBottomPanel()
	{
		List<ActionHintData> list = new List<ActionHintData>();
		list.Add(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_exit.Localized(),
			type = ActionType.NavCancelBtnB
		});
		ShowBottomPanel(list.ToArray());
	}

	public static void ShowPleaseWait(ContextOwner owner)
	{
		Show(owner, LocalizationKeys.please_wait.Localized());
	}

	public static void Show(ContextOwner owner, string title = null, string text = null)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UIWaitDialogContext.Show", "owner");
		}
		else if (!owner.IsActive<UIWaitDialogContext>())
		{
			UIWaitDialogContext uIWaitDialogContext = owner.Push<UIWaitDialogContext>();
			if (string.IsNullOrEmpty(title))
			{
				title = LocalizationKeys.please_wait.Localized();
			}
			uIWaitDialogContext.title.value = title;
			uIWaitDialogContext.text.value = text;
		}
	}

	public static void Close(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UIWaitDialogContext.Close", "owner");
		}
		else if (owner.IsActive<UIWaitDialogContext>())
		{
			owner.Hide<UIWaitDialogContext>();
		}
	}

	public static bool IsShow(ContextOwner owner)
	{
		return owner.IsActive<UIWaitDialogContext>();
	}
}
