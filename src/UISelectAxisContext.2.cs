/*
 * Shows the axes of one device so the user can pick one. Show pushes the context, fills the list
 * from InputManager's axes for the device's meta info, and stores the controller and a callback.
 * Update writes live axis values into the items every frame. Up and down move the selection, and
 * OK or SelectAxis stores the choice and hides the dialog. Deactivation passes the stored choice
 * to the callback, which is null when the dialog was closed without a choice. If the controller
 * disconnects, the dialog also hides the binds settings and adds a background context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding.Base;
using GameInput;
using GameplayUI.Core.Gameplay;
using Rewired;
using Utils.Extensions;

[RaycastBlocker]
[GameHotkeyBlocker]
public class UISelectAxisContext : BaseBindingBehaviourTarget
{
    public AxisInputList list;

    public AxisListItem SelectedAxisList { get; private set; }
    /// <summary>
    /// Cleared before it is invoked, so the callback runs at most once per Show.
    /// </summary>
    private Action<AxisListItem> m_closeAction;
    /// <summary>
    /// Set by Show only after InitList has run.
    /// </summary>
    private Rewired.Controller m_controller;

    protected override void OnActivate()
    {
        base.OnActivate();
        // Drops items left over from an earlier use before InitList adds new ones.
        list.Clear();
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }
    
    public void InitList(ControllerMetaInfo device)
    {
        int itemIndex = 0;
        foreach (var par in InputManager.instance.GetAxises())
        {
            var controller = par.Key;
            var metaInfo = ControllerMetaInfoManager.GetMetaInfo(controller);
            // Mouse axes are also listed when the chosen device is a wheel.
            if (metaInfo == device || (metaInfo.deviceType == GameInput.DeviceType.Mouse && device.deviceType == GameInput.DeviceType.Wheel))
            {
                foreach (InputManager.AxisDescriptor desc in par.Value)
                {
                    // Numbering starts at 1 and runs on across controllers: two matching
                    // controllers with 3 and 2 axes give items 1 to 5.
                    itemIndex++;
                    list.AddItem(new AxisListItem(this, itemIndex.ToString(), desc.name, desc.axis, controller), false);
                }
            }
        }

        // Recalculates the list at the end of the frame, after the added items have been set up.
        StartCoroutine(BuildList());

        ShowBottomPanel(new ActionHintData[]
        {
            new ActionHintData {hint = LocalizationKeys.nav_hint_exit.Localized(), type = ActionType.NavCancelBtnB, action = NavCancel}
        });
        BringForwardByDepth();
    }

    protected override void OnDeactivate()
    {
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;

        var closeAction = m_closeAction;
        m_closeAction = null;
        // SelectedAxisList is still null here unless SelectAxis ran, because Show resets it.
        closeAction.Call(SelectedAxisList);

        list.Clear();
        base.OnDeactivate();
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (m_controller.id == args.controllerId)
        {
            NavCancel();
            // Closes the binds settings as well, since the device being configured is gone, and
            // leaves a background context in their place.
            owner.Hide<UIInputBindsSettingsContext>();
            owner.Add<UIBackgroundContext>();
        }
    }

    IEnumerator BuildList()
    {
        yield return new UnityEngine.WaitForEndOfFrame();
        list.RecalcList();
    }

    private void Update()
    {
        foreach (var inputBindListItem in list.items)
        {
            if (inputBindListItem.axis != null)
            {
                inputBindListItem.currentNormalizedAxis = inputBindListItem.axis.value;
                // Scales by 1000 for display, so 0.4567 shows as about 456, and casts the rounded
                // value to int.
                inputBindListItem.currentAxis = (int)MathTools.Round(inputBindListItem.currentNormalizedAxis * 1000f, 0.1f, MathTools.RoundMode.HalfUp);
            }
        }

        list.UpdateList();
    }

    public void NavCancel()
    {
        Hide();
    }

    [GameHotkey(ActionType.NavSelectBtnA)]
    public void Ok()
    {
        // Ignores OK while nothing valid is selected.
        if (list.selectedIndex >= 0 && list.selectedIndex < list.GetCount())
        {
            SelectAxis(list.items[list.selectedIndex]);
        }
    }

    [GameHotkey(ActionType.NavDown)]
    public void SelectedDown()
    {
        // Clamps after incrementing, so pressing down on the last item leaves the selection there.
        list.selectedIndex++;
        if (list.selectedIndex >= list.GetCount())
        {
            list.selectedIndex = list.GetCount() - 1;
        }
    }

    [GameHotkey(ActionType.NavUp)]
    public void SelectedUp()
    {
        list.selectedIndex--;
        if (list.selectedIndex < 0) list.selectedIndex = 0;
    }

    public void SelectAxis(AxisListItem axisList)
    {
        SelectedAxisList = axisList;
        Hide();
    }

    public void OnClickClose()
    {
        Hide();
    }

    public static void Show(ContextOwner owner, Controller device, Action<AxisListItem> closeSelection)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference(nameof(UISelectAxisContext) + "." + nameof(Show), nameof(owner));
            return;
        }

        // InitList fills the list after the push; the controller, the reset choice and the
        // callback are stored afterwards.
        UISelectAxisContext context = owner.HideStackAndPush<UISelectAxisContext>();
        context.InitList(ControllerMetaInfoManager.GetMetaInfo(device));
        context.m_controller = device;
        context.SelectedAxisList = null;
        context.m_closeAction = closeSelection;
    }
}
