/*
 * Static entry points for message boxes, hints and dialogs, reached through the singleton set in
 * Awake. Each dialog method takes a context owner from the caller or the current game state, and
 * returns early if a dialog of the same type is already active. Otherwise it pushes a new dialog
 * context, fills its title and fields, wires a cancel action, and builds buttons that hide the
 * dialog and run the caller's callback. ShowMode1 and ShowHint skip dialogs and send one formatted
 * line to GUICommonGodVoice instead.
 */
using DI;
using GameInput;

using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

using GameOverlay;
using Action = System.Action;

public class UIMessageBox : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and it must be set before any static method that looks up the owner is called.
    /// </summary>
    public static UIMessageBox instance { get; private set; }
    public Action closeAction { get; private set; }

    private GameManager m_gameManager;

    #region Initialization

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        m_gameManager = DependencyInjector.Resolve<GameManager>();
    }

    private ContextOwner GetOwnerContext()
    {
        // The owner comes from the current state only when that state is a BaseGameState;
        // otherwise null is returned.
        var gameState = States.current as BaseGameState;
        if (gameState != null) { return gameState.contextOwner; }
        return null;

    }
    #endregion

    #region Messages

    public static void ShowMode0(string text, string title, bool allowClose, Action closeAction, string closeBtnText = null, ContextOwner owner = null)
    {
        owner = owner ?? instance.GetOwnerContext();
        UIBaseDialogContext ctx = owner.Get<UIBaseDialogContext>();
        // Only one dialog of this type is shown at a time, and a second request while one is
        // active is dropped rather than queued.
        if (ctx != null && ctx.gameObject.activeSelf)
        {
            return;
        }
        ctx = owner.Push<UIBaseDialogContext>();
        // Example: title "Error" and text "Disk full" become "Error: Disk full", and an empty
        // title leaves just the text.
        ctx.title.value = FormatTitleText(title, ": ", text);
        ctx.allowClose.value = allowClose;
        // Cancelling only hides the dialog, while the close button also runs closeAction after
        // hiding.
        ctx.actionCancel = () => { ctx.Hide(); };

        DialogButtonData[] btn1 = new DialogButtonData[]
        {
            new DialogButtonData() { text = closeBtnText, action = () => { ctx.Hide(); closeAction.SafeCall(); } },
        };
        ctx.BuildDialog(btn1);
    }

    public static void ShowMode0(string text, string title = null, bool allowClose = true, string closeButtonText = null, ContextOwner owner = null)
    {
        ShowMode0(text, title, allowClose, null, closeButtonText, owner);

    }

    public static void ShowMode1(string text1, string text2, string title, bool allowClose = true, Action closeAction = null, string closeBtnText = null, ContextOwner owner = null)
    {
        // Example: title "A", text1 "B" and text2 "C" give "A: B; C". The close action, button
        // text and owner are not used here.
        GUICommonGodVoice.ShowText(FormatTitleText(FormatTitleText(title, ": ", text1), "; ", text2));
    }

    public static void ShowHint(string text, string title = null, string console_dontshow = null, ContextOwner owner = null)
    {
        GUICommonGodVoice.ShowText(FormatTitleText(title, ": ", text));
    }

    #endregion

    private static string FormatTitleText(string title, string separator, string text)
    {
        // If one part is null or empty, the other is returned unchanged, so no separator is left
        // dangling. If both are empty, text is returned.
        if (string.IsNullOrEmpty(title)) { return text; }
        if (string.IsNullOrEmpty(text)) { return title; }
        return title + separator + text;
    }

    #region Dialogs

    public static void ShowQuestion(string title, Action actionCancel = null, string btnCancelText = "", Action actionOk = null, string btnOkText = "")
    {
        var owner = instance.GetOwnerContext();
        UIBaseDialogContext ctx = owner.Get<UIBaseDialogContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UIBaseDialogContext>();
        ctx.title.value = title;

        // Hide runs before actionCancel here, while the OK button runs actionOk before hiding. The
        // Cancel button reuses this same delegate.
        ctx.actionCancel = () => { ctx.Hide();
            actionCancel.SafeCall();
        };
        DialogButtonData[] btn1 = new DialogButtonData[]
        {
            new DialogButtonData() { text = btnOkText, action =  () =>{ actionOk.SafeCall(); ctx.Hide();} },
            new DialogButtonData() { text = btnCancelText, action = ctx.actionCancel },
        };
        ctx.BuildDialog(btn1);
    }

    public static void ShowDialog(string title, Action actionCancel, DialogButtonData[] btns)
    {
        var owner = instance.GetOwnerContext();
        UIBaseDialogContext ctx = owner.Get<UIBaseDialogContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UIBaseDialogContext>();
        ctx.title.value = title;
        ctx.actionCancel = () =>
        {
            actionCancel.SafeCall();
            ctx.Hide();
        };

        // Hide is appended to each caller-supplied button action, so it runs after the caller's
        // action. The entries of the passed array are changed in place.
        foreach (var item in btns)
        {
            item.action += ctx.Hide;
        }
        ctx.BuildDialog(btns);
    }

    public static void ShowComplexDialog(string title, Action actionCancel = null, string btnCancelText = "", Action actionOk = null, string btnOkText = "", Action actionNo = null, string btnNoText = "")
    {
        var owner = instance.GetOwnerContext();
        UIBaseDialogContext ctx = owner.Get<UIBaseDialogContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UIBaseDialogContext>();
        ctx.title.value = title;
        // The buttons are built in the order OK, No, Cancel, and each one hides the dialog before
        // calling its callback.
        ctx.actionCancel = () =>
        {
            ctx.Hide();
            actionCancel.SafeCall();
        };
        DialogButtonData[] btn1 = new DialogButtonData[]
        {
            new DialogButtonData() { text = btnOkText, action = () => { ctx.Hide(); actionOk.SafeCall(); } },
            new DialogButtonData() { text = btnNoText, action = () => { ctx.Hide(); actionNo.SafeCall(); } },
            new DialogButtonData() { text = btnCancelText, action = ctx.actionCancel },
        };
        ctx.BuildDialog(btn1);
    }
    #endregion

    public static void ShowInputDialog(string title, string value, string placeHolder = null, InputField.ContentType contentType = InputField.ContentType.Standard, Action actionCancel = null, string btnCancelText = "", Action<string> actionOk = null, string btnOkText = "", int maxLength = -1)
    {
        var owner = instance.GetOwnerContext();
        UIInputDialogContext ctx = owner.Get<UIInputDialogContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UIInputDialogContext>();
        // A null title, value or placeholder becomes an empty string. A maxLength of 0 or less
        // keeps the input's existing character limit.
        ctx.title.value = title == null ? "" : title;
        ctx.text = value == null ? "" : value;
        if (maxLength > 0)
        {
            ctx.input.characterLimit = maxLength;
        }
        ctx.placeHolder = placeHolder == null ? "" : placeHolder;
        ctx.contentType = contentType;
        ctx.actionCancel = () =>
        {
            actionCancel.SafeCall();
            ctx.Hide();
        };
        DialogButtonData[] btn1 = new DialogButtonData[]
        {
            new DialogButtonData() { text = btnOkText, action = () => { actionOk.SafeCall(ctx.text); ctx.Hide();} },
            new DialogButtonData() { text = btnCancelText, action = ctx.actionCancel },
        };
        ctx.BuildDialog(btn1);
    }

    public static void ShowInputDialog(string title, string value, string placeHolder = null, Action actionCancel = null, string btnCancelText = "", Action<string> actionOk = null, string btnOkText = "", int maxLength = -1)
    {
        ShowInputDialog(title, value, placeHolder, UnityEngine.UI.InputField.ContentType.Standard, actionCancel, btnCancelText, actionOk, btnOkText, maxLength);

    }

    public static void ShowPasswordDialog(string title, string value, string placeHolder = null, Action actionCancel = null, string btnCancelText = "", Action<string> actionOk = null, string btnOkText = "")
    {
        // Same as the input dialog, but with password content and the default maxLength, so the
        // character limit is left unchanged.
        ShowInputDialog(title, value, placeHolder, UnityEngine.UI.InputField.ContentType.Password, actionCancel, btnCancelText, actionOk, btnOkText);
    }

    public static void ShowDLCDialog(string message, DLCCode dlcCode)
    {
        // Cancel only closes the dialog. OK opens the purchase page for the given DLC, and No
        // opens the season pass page.
        ShowComplexDialog(message, null, LocalizationKeys.Cancel.Localized(), () => Overlay.instance.ShowBuyDLCPage(dlcCode),
            LocalizationKeys.buy_dlc.Localized(), () => Overlay.instance.ShowBuyDLCPage(DLCCode.SeasonPass), LocalizationKeys.buy_season_pass.Localized());
    }

    /// <param name="itemName"></param>
    /// <param name="count"></param>
    /// <param name="itemIcon"></param>
    /// <param name="onDone"></param>
    public static void ShowItemDialog(string itemName, int count, Sprite itemIcon, System.Action onDone = null)
    {
        var owner = instance.GetOwnerContext();

        var ctx = owner.Get<UINewItemDialogContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UINewItemDialogContext>();

        ctx.itemName.value = itemName;
        ctx.itemsCount.value = string.Format("x{0}", count);
        ctx.itemSprite.value = itemIcon;
        ctx.allowClose.value = false;

        // Both cancel and the OK button hide the dialog and then call onDone, so onDone runs on
        // either path.
        ctx.actionCancel = () =>
        {
            ctx.Hide();
            onDone.SafeCall();
        };
        DialogButtonData[] btn1 = new DialogButtonData[]
        {
            new DialogButtonData() { text = LocalizationKeys.Ok.Localized(), action = () => { ctx.Hide(); onDone.SafeCall(); } },
        };
        ctx.BuildDialog(btn1);
    }

    public static void ShowMessageWithTitle(string title, string message, System.Action onDone = null, string btn0Text = "", System.Action onBtn0Pressed = null, string btn1Text = "", System.Action onBtn1Pressed = null)
    {
        var owner = instance.GetOwnerContext();

        var ctx = owner.Get<UIMessageWithTitleContext>();
        if (ctx != null && ctx.gameObject.activeSelf) { return; }
        ctx = owner.Push<UIMessageWithTitleContext>();

        ctx.messageTitle.value = title;
        ctx.messageText.value = message;
        ctx.allowClose.value = false;

        ctx.actionCancel = () =>
        {
            ctx.Hide();
            onDone.SafeCall();
        };

        // OK is always first. The optional buttons are added only when their text has
        // non-whitespace characters, giving one to three buttons.
        var btns = new List<DialogButtonData>();
        btns.Add(new DialogButtonData() { text = LocalizationKeys.Ok.Localized(), action = () => { ctx.Hide(); onDone.SafeCall(); } });
        if (!string.IsNullOrWhiteSpace(btn0Text))
        {
            btns.Add(new DialogButtonData() { text = btn0Text, action = () => { ctx.Hide(); onBtn0Pressed.SafeCall(); } });
        }

        if (!string.IsNullOrWhiteSpace(btn1Text))
        {
            btns.Add(new DialogButtonData() { text = btn1Text, action = () => { ctx.Hide(); onBtn1Pressed.SafeCall(); } });
        }

        ctx.BuildDialog(btns.ToArray());
    }

    public static void HideBaseDialog()
    {
        var owner = instance.GetOwnerContext();
        var ctx = owner.Get<UIBaseDialogContext>();
        // Does nothing when no base dialog exists or it is already inactive.
        if (ctx == null || !ctx.gameObject.activeSelf) { return; }
        ctx.Hide();
    }
}
