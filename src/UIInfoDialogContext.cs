/*
 * Shows a news/info dialog once per game version. Show pushes it only when the stored news version
 * differs from the current one. Closing by OK or Cancel saves the current version, so it stays
 * hidden until the version changes. While the dialog is active, the navigation input module is
 * off, and chat is hidden half a second after activation.
 */
using DG.Tweening;
using Rewired;
using System.Collections;
using UnityEngine;

[GameHotkeyBlocker]
public class UIInfoDialogContext : UIBaseDialogContext
{
    protected override void OnActivate()
    {
        base.OnActivate();

        indexNavigation.value = 0;
        BringForwardByDepth();
        // Re-enabled in OnDeactivate, so the two calls must stay paired.
        NavigationInputModule.instance.enabled = false;

        StartCoroutine(WaitChat());
    }

    protected override void OnDeactivate()
    {
        NavigationInputModule.instance.enabled = true;
        base.OnDeactivate();
    }

    IEnumerator WaitChat()
    {
        yield return new WaitForSeconds(0.5f);
        ChatManager.SetVisible(false);
    }

    void Save()
    {
        DI.DependencyInjector.Resolve<GamePrefs>().globals.newsInfoVersion = GameVersion.version;
    }

    [GameHotkey(GameInput.ActionType.NavSelectBtnA)]
    public override void OnClickOk()
    {
        Save();
        Hide();
        base.OnClickOk();
    }

    [GameHotkey(GameInput.ActionType.NavCancelBtnB)]
    public override void OnClickCancel()
    {
        Save();
        actionCancel.SafeCall();
        Hide();
        base.OnClickCancel();
    }

    public static void Show(ContextOwner owner)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference("UIInfoDialog.Show", "owner");
            return;
        }

        if (DI.DependencyInjector.Resolve<GamePrefs>().globals.newsInfoVersion != GameVersion.version)
        {
            var context = owner.Get<UIInfoDialogContext>();
            // Skips a second push while one instance is already showing.
            if (context != null && context.gameObject.activeSelf)
            {
                return;
            }

            context = owner.Push<UIInfoDialogContext>();
            context.BringForwardByDepth();
        }
    }
}
