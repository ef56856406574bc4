/*
 * Dialog for a received item: it exposes the item's name, count and sprite as bindable properties
 * and sends the A and B navigation hotkeys to the base dialog's OK and cancel handlers.
 */
using UnityEngine;
using UnityEngine.UI;

using Binding;
using PelvaLix.Settings;
using GameInput;

[GameHotkeyBlocker(true)]
[RaycastBlocker(true)]
public class UINewItemDialogContext : UIBaseDialogContext
{
    public readonly StringProperty itemName = new StringProperty();
    public readonly StringProperty itemsCount = new StringProperty();
    public readonly SpriteProperty itemSprite = new SpriteProperty();
    
    [GameHotkey(ActionType.NavSelectBtnA)]
    public override void OnClickOk()
    {
        base.OnClickOk();
    }

    [GameHotkey(ActionType.NavCancelBtnB)]
    public override void OnClickCancel()
    {
        base.OnClickCancel();
    }
}
