/*
 * A title-and-text dialog whose Ok and Cancel handlers are bound to the select and cancel hotkeys
 * and pass straight to the base dialog behaviour.
 */
using UnityEngine;
using DI;
using Object = UnityEngine.Object;
using System;
using UI;
using DG.Tweening;
using UI.Utils;
using InputConfigurator;
using WebApiModels.Enums;
using System.Diagnostics.CodeAnalysis;
using UnityEngine.UI;
using Binding;
using UI.Pages;
using UnityEngine.Networking;

[GameHotkeyBlocker]
[RaycastBlocker]
public class UIMessageWithTitleContext : UIBaseDialogContext
{
    /// <summary>
    /// Bound title and body text shown by the dialog.
    /// </summary>
    public readonly StringProperty messageTitle = new StringProperty();
    public readonly StringProperty messageText = new StringProperty();

    [GameHotkey(GameInput.ActionType.NavSelectBtnA)]
    public override void OnClickOk()
    {
        base.OnClickOk();
    }

    [GameHotkey(GameInput.ActionType.NavCancelBtnB)]
    public override void OnClickCancel()
    {
        base.OnClickCancel();
    }
}
