using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using GameInput;
using Rewired;
using UnityEngine;
using Rewired.ControllerExtensions;
using TMPro;
using UnityEngine.UI;


/// <summary>
/// 绑定设置界面上下文类 - 管理游戏手柄/键盘绑定配置界面的逻辑
/// </summary>
/// <remarks>
/// <para>继承自BaseBindingBehaviourTarget，负责：</para>
/// <list type="bullet">
/// <item>手柄/键盘绑定配置界面的管理</item>
/// <item>绑定列表的初始化和刷新</item>
/// <item>绑定项的选择和更新</item>
/// <item>绑定的设置、清除和重置</item>
/// <item>支持手柄断开连接的处理</item>
/// <item>支持轴校准和多轴绑定</item>
/// </list>
/// <para>管理的主要数据：</para>
/// <list type="bullet">
/// <item>controller: 当前控制器对象</item>
/// <item>m_actions: 可绑定的游戏动作列表</item>
/// <item>m_list: 绑定设置列表组件</item>
/// <item>deviceName: 当前设备名称</item>
/// </list>
/// </remarks>
[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UIInputBindsSettingsContext : BaseBindingBehaviourTarget
{
    #region Fields

    /// <summary>控制器对象</summary>
    private Rewired.Controller m_controller;

    /// <summary>可绑定的游戏动作列表</summary>
    private List<GameInput.Action> m_actions;

    /// <summary>绑定设置列表组件（支持滚动）</summary>
    [SerializeField] private SettingsInputList m_list;

    /// <summary>最近的重复绑定元素（防止连续绑定冲突）</summary>
    private BindElement m_lastDup;

    /// <summary>最近处理的列表项</summary>
    private InputSettingsListItem m_LastListItemToBind;

    /// <summary>最近绑定时间（重复绑定确认窗口：0.1秒至3秒，非缩放时间）</summary>
    private float m_lastDupTime;

    /// <summary>是否正在显示重置控制器的对话框</summary>
    private bool m_resetControlsDialog;

    #endregion

    #region Properties

    /// <summary>
    /// 当前控制器对象（只读）
    /// </summary>
    /// <remarks>
    /// <para>表示要配置的手柄、键盘或其他输入设备。</para>
    /// <para>用于构建绑定列表和应用绑定设置。</para>
    /// </remarks>
    public Rewired.Controller controller => m_controller;

    #endregion

    #region Public Methods

    /// <summary>
    /// Activates this context and displays the input bindings settings UI.
    /// </summary>
    /// <remarks>
    /// <para>This method is called when the context becomes active and handles:</para>
    /// <list type="bullet">
    /// <item>Sets up the top panel with the settings category title</item>
    /// <item>Updates the bottom navigation panel with available actions</item>
    /// <item>Registers for controller disconnection events</item>
    /// <item>Starts coroutine to catch and initialize the controller</item>
    /// </list>
    /// </remarks>
    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.settings_category_steer_title.Localized());
        UpdateBottomPanel();

        // Unsubscribing first keeps one handler when the context is activated again without
        // deactivating in between.
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        // Waits for BuildSettingsList to assign the controller. If it is never called, the engine
        // start check never runs.
        TimeController.StartNow(CatchController());
    }

    /// <summary>
    /// Coroutine to wait for controller assignment and initialize engine binds handling.
    /// </summary>
    /// <returns>IEnumerator for coroutine execution</returns>
    private IEnumerator CatchController()
    {
        // Polled every frame. A null passed to BuildSettingsList leaves this waiting.
        yield return new WaitUntil(() => controller != null);
        EngineStartBindsHandler();
    }

    /// <summary>
    /// Handles engine start binding requirements.
    /// </summary>
    /// <remarks>
    /// <para>This method ensures that engine start/ignition is properly bound:</para>
    /// <list type="bullet">
    /// <item>Validates that the settings list is initialized</item>
    /// <item>Attempts to show a message if engine start is not bound</item>
    /// <item>Provides option to bind EngineStart action immediately</item>
    /// </list>
    /// </remarks>
    private void EngineStartBindsHandler()
    {
        if (m_list == null)
        {
            return;
        }

        GameInput.InputManager.TryShowBindStarterIgnitionMsg(
            false,
            10f,
            controller,
            (targetAction, isNeedShowMessage) =>
            {
                if (isNeedShowMessage)
                {
                    UIMessageBox.ShowQuestion(
                        LocalizationKeys.empty_bind_ignition_starter.Localized(),
                        null,
                        LocalizationKeys.Cancel.Localized(),
                        () =>
                        {
                            // Scrolling starts only after the player confirms the bind prompt.
                            // Cancel leaves the list where it is.
                            TimeController.StartNow(ScrollToActionTypeCoroutine(targetAction));
                        },
                        LocalizationKeys.nav_hint_input_settings_bind.Localized());
                }
            });
    }

    /// <summary>
    /// Deactivates this context and saves input settings.
    /// </summary>
    /// <remarks>
    /// <para>This method is called when the context becomes inactive and saves all input settings.</para>
    /// </remarks>
    protected override void OnDeactivate()
    {
        // Unsubscribed before saving so a disconnect during deactivation does not show the
        // message.
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        GameInput.InputManager.instance.Save();
        base.OnDeactivate();
    }

    /// <summary>
    /// Coroutine to scroll to a specific action type in the input list.
    /// </summary>
    /// <param name="actionType">The action type to scroll to</param>
    /// <returns>IEnumerator for coroutine execution</returns>
    private IEnumerator ScrollToActionTypeCoroutine(ActionType actionType)
    {
        // If no row has the action type, the selection stays as it was and the scroll goes to that
        // row.
        yield return new WaitForEndOfFrame();

        for (var i = 0; i < m_list.GetCount(); i++)
        {
            if (m_list[i].action.actionType == actionType)
            {
                m_list.selectedIndex = i;
                break;
            }
        }

        m_list.ScrollTo(m_list.selectedIndex);
    }

    /// <summary>
    /// Handles controller disconnection events.
    /// </summary>
    /// <param name="args">Controller status change event arguments</param>
    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Only the controller being edited reacts. Disconnects of other devices are ignored.
        if (m_controller.id == args.controllerId)
        {
            var ext = m_controller.GetExtension<IDualShock4Extension>();
            var name = args.name;

            if (ext != null)
            {
                name = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();
            }

            // Checked after DualShock 4, so the DualSense name wins if both extensions are
            // present. Otherwise the name from the event is kept.
            var extDS = m_controller.GetExtension<DualSenseExtension>();
            if (extDS != null)
            {
                name = LocalizationKeys.ps5_dualsense_gamepad_name.Localized();
            }

            // The reset question is closed first so the disconnect message is not stacked over it.
            if (m_resetControlsDialog)
            {
                owner.Hide<UIBaseDialogContext>();
            }

            owner.Hide<UIPollingInputDialogContext>();
            // Both dismissing the message and pressing OK hide this context.
            UIMessageBox.ShowDialog(LocalizationKeys.input_settings_device_disconnect.LocalizedFormat(name), Hide, new[] { new DialogButtonData
            {
                text = LocalizationKeys.Ok.Localized(),
                action = Hide,
            } });
        }
    }

    /// <summary>
    /// Coroutine to build the input bindings list with a slight delay.
    /// </summary>
    /// <remarks>
    /// <para>This coroutine waits one frame before rebuilding the list to ensure proper initialization.</para>
    /// </remarks>
    /// <returns>IEnumerator for coroutine execution</returns>
    private IEnumerator BuildList()
    {
        yield return new WaitForEndOfFrame();
        RebuildList();
    }

    /// <summary>
    /// Rebuilds the input bindings list with available actions.
    /// </summary>
    /// <remarks>
    /// <para>This method filters and organizes game actions:</para>
    /// <list type="bullet">
    /// <item>Filters out system actions and empty actions</item>
    /// <item>Creates left and right list items for axis actions</item>
    /// <item>Excludes voice chat action from controller bindings</item>
    /// </list>
    /// </remarks>
    private void RebuildList()
    {
        if (m_list == null)
        {
            return;
        }

        m_list.Clear();
        // Actions are fetched once and cached. Later rebuilds, including after a reset, reuse the
        // same list.
        if (m_actions == null)
        {
            m_actions = input.GetActions()
                .Where(x => !GameInput.Action.IsSystemAction(x.actionType) && x.actionType != ActionType.Empty)
                .ToList();
        }

        foreach (var action in m_actions)
        {
            // A full-range action gets two rows: one suffixed "L" showing only the negative side
            // and one suffixed "R" showing only the positive side. VoiceChat is left out only when
            // it is not full-range.
            if (action.valueType == GameInput.ActionValueType.Full)
            {
                m_list.AddItem(
                    new InputSettingsListItem(this, action, action.actionType + "L", ButtonDisplayMode.EXCLUDE_POSITIVE),
                    false);
                m_list.AddItem(
                    new InputSettingsListItem(this, action, action.actionType + "R", ButtonDisplayMode.EXCLUDE_NEGATIVE),
                    false);
            }
            else if (action.actionType != ActionType.VoiceChat)
            {
                m_list.AddItem(new InputSettingsListItem(this, action, action.actionType.ToString(), ButtonDisplayMode.ALL), false);
            }
        }

        // Every rebuild resets the selection to the first row and scrolls to the top, even when
        // the list is empty.
        m_list.RecalcList();
        m_list.selectedIndex = 0;
        m_list.ScrollTo(0);

        UpdateBottomPanel();
    }

    /// <summary>
    /// Updates the bottom navigation panel with available action hints.
    /// </summary>
    /// <remarks>
    /// <para>The panel always includes the back and additional axis actions.</para>
    /// <para>When the list is not empty, adds reset, bind and remove bind actions.</para>
    /// <para>Adds calibration action if the selected action has an associated axis.</para>
    /// </remarks>
    private void UpdateBottomPanel()
    {
        var actionHints = new List<ActionHintData>
        {
            new()
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = NavCancel,
            }
        };

        // With an empty list only Back and the axis hint are shown, since every other action needs
        // a selected row.
        if (m_list.GetCount() > 0)
        {
            actionHints.AddRange(
            new ActionHintData[]
            {
                new()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_advanced_reset.Localized(),
                    type = GameInput.ActionType.NavDPadLeft,
                    action = NavReset,
                },
                new()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_bind.Localized(),
                    type = GameInput.ActionType.NavSelectBtnA,
                    action = NavSelect,
                },
                new()
                {
                    hint = LocalizationKeys.nav_hint_input_settings_remove_bind.Localized(),
                    type = GameInput.ActionType.NavAdditional0BtnX,
                    action = NavRemoveBind,
                },
            });

            // Calibration is offered only when the selected row has an axis element bound.
            if (m_list[m_list.selectedIndex].bind?.elementAxis != null)
            {
                actionHints.Add(new ActionHintData
                {
                    hint = LocalizationKeys.nav_hint_input_settings_calibration.Localized(),
                    type = GameInput.ActionType.NavAdditional1BtnY,
                    action = NavCalibration,
                });
            }
        }

        // Added last so it always appears after the list-dependent hints.
        actionHints.Add(new ActionHintData
        {
            hint = LocalizationKeys.allowed_axises.Localized(),
            type = GameInput.ActionType.NavDPadRight,
            action = NavAdditionalAxis,
        });

        ShowBottomPanel(actionHints.ToArray());
    }

    /// <summary>
    /// Builds and initializes the input bindings settings for the specified controller.
    /// </summary>
    /// <param name="newController">The Rewired controller to configure bindings for</param>
    /// <remarks>
    /// <para>This method is called by external components to initialize the settings with a controller.</para>
    /// <para>Sets the controller, updates the display name, and rebuilds the binding list with a coroutine.</para>
    /// <para>Logs an error if the controller is null.</para>
    /// </remarks>
    public void BuildSettingsList(Rewired.Controller newController)
    {
        // A null controller keeps the previous one and does not rebuild the list.
        if (newController is null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "Controller for settings is empty!");
            return;
        }

        m_controller = newController;

        // Name precedence: the metadata name, then the DualShock 4 name, then the DualSense name,
        // the last match winning.
        deviceName.value = ControllerMetaInfoManager.Name(m_controller);

        var ext = controller.GetExtension<IDualShock4Extension>();
        if (ext != null)
        {
            deviceName.value = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();
        }

        var extDS = controller.GetExtension<DualSenseExtension>();
        if (extDS != null)
        {
            deviceName.value = LocalizationKeys.ps5_dualsense_gamepad_name.Localized();
        }

        // Started on this component, unlike the other coroutines, which go through TimeController.
        StartCoroutine(BuildList());
    }

    /// <summary>
    /// Selects the specified item in the bindings list.
    /// </summary>
    /// <param name="listItem">The list item to select</param>
    /// <remarks>
    /// <para>Searches for the specified item in the list and sets it as the current selection.</para>
    /// </remarks>
    public void SelectItem(InputSettingsListItem listItem)
    {
        // Matches by reference. If the item is not in the list, the selection is unchanged.
        for (var i = 0; i < m_list.GetCount(); ++i)
        {
            if (m_list[i] == listItem)
            {
                m_list.selectedIndex = i;
                return;
            }
        }
    }

    /// <summary>
    /// Attempts to bind an input element to a game action.
    /// </summary>
    /// <param name="listItem">The list item for which to perform binding</param>
    /// <param name="pollInfo">The polling information containing element details</param>
    /// <returns>A BindState indicating success, failure, busy, or blocked status</returns>
    /// <remarks>
    /// <para>This method handles:</para>
    /// <list type="bullet">
    /// <item>Unbinding the current action</item>
    /// <item>Handling binding conflicts (duplicate binds)</item>
    /// <item>Clearing conflicting binds for mixed controller types</item>
    /// <item>Bindings for both button and axis elements</item>
    /// <item>Games-specific blocked binds (Start, Menu, etc.)</item>
    /// </list>
    /// </remarks>
    public BindState TryBind(InputSettingsListItem listItem, ControllerPollingInfo pollInfo)
    {
        if (listItem == null)
        {
            return BindState.Failed;
        }

        // Reserved element names are rejected before any bind is read or changed.
        if (!IsControllerBindAllowed(pollInfo.elementIdentifierName))
        {
            return BindState.CantBind;
        }

        var lastBind = listItem.bind?.baseElement;
        // Pressing the element already bound to this row on the same controller type works as a
        // toggle. It removes the bind instead of setting it again. The element name and the
        // Rewired controller type must both match.
        var isUnbind = lastBind != null
                       && lastBind.IsBindElementName(pollInfo.elementIdentifierName)
                       && lastBind.deviceInfo != null
                       && lastBind.deviceInfo.rewiredType == pollInfo.controllerType;
        var result = false;
        if (isUnbind)
        {
            input.RemoveElement(pollInfo.controller, pollInfo.elementType, listItem.action.actionType, pollInfo.elementIdentifierName);
            PollItem(null);
            result = true;
        }
        else
        {
            // Очищаем бинды, если переключаемся с клавы на мышь и наоборот
            if (pollInfo.elementType == ControllerElementType.Button)
            {
                if (lastBind?.deviceInfo is { } lastBindDeviceInfo)
                {
                    if (lastBindDeviceInfo.rewiredType == ControllerType.Keyboard
                        && pollInfo.controllerType == ControllerType.Mouse
                        || lastBindDeviceInfo.rewiredType == ControllerType.Mouse
                        && pollInfo.controllerType == ControllerType.Keyboard)
                    {
                        input.RemoveElement(
                            lastBindDeviceInfo.rewiredController,
                            ControllerElementType.Button,
                            lastBind.bindedAction,
                            lastBind.elementName);
                        PollItem(null);
                    }
                }

                var type = listItem.IsNegative() ? BindButtonType.Negative : BindButtonType.Positive;
                var bind = input.GetBind(controller, pollInfo.elementType, pollInfo.elementIdentifierName, listItem.IsNegative()) as BindButtonElement;

                // The element counts as a duplicate when it is bound to another action. It also
                // counts when it is bound to this action in the opposite direction, such as a
                // Positive bind pressed again for a Negative row.
                var hasDup = bind is {
                    bindedAction: var bindedAction,
                    bindType: var bindType,
                } && (bindedAction != listItem.action.actionType || bindType != type);
                
                // Confirmation window for a duplicate button. A second press of the same element
                // on the same row counts only between 0.1 s and 3 s after the press that returned
                // Busy. For example, a Busy at t=10.0 followed by a press at 10.05 is Busy again
                // and restarts the window from 10.05. A press at 11.5 binds, and one at 13.5 is
                // Busy again. Unscaled time keeps this working while the time scale is zero.
                var needBindInDup = m_LastListItemToBind == listItem 
                                    && bind == m_lastDup 
                                    && Time.unscaledTime > m_lastDupTime + 0.1f 
                                    && Time.unscaledTime < m_lastDupTime + 3f;
                if (hasDup && !needBindInDup)
                {
                    m_lastDupTime = Time.unscaledTime;
                    m_lastDup = bind;
                    m_LastListItemToBind = listItem;
                    return BindState.Busy;
                }

                input.SetBind(pollInfo.controller, pollInfo.elementType, listItem.action, pollInfo.elementIdentifierName, listItem.IsNegative());
                PollItem(null);
                result = true;
            }

            // A separate if rather than else. An element is never both Button and Axis, so at most
            // one branch runs. Any other element type leaves result false and returns Failed.
            if (pollInfo.elementType == ControllerElementType.Axis)
            {
                var bind = input.GetBind(controller, pollInfo.elementType, pollInfo.elementIdentifierName, listItem.IsNegative());

                var hasDup = bind != null && bind.bindedAction != listItem.action.actionType;
                var haveDupGear = false;
                if (bind != null)
                {
                    // When both the existing and the new action are gear change actions, the
                    // duplicate check below is skipped and the axis binds without a confirming
                    // second press.
                    haveDupGear = GameInput.Action.IsGearChangeAction(bind.bindedAction) && GameInput.Action.IsGearChangeAction(listItem.action.actionType);

                    // Once hasDup is already true the predicate returns on the first action.
                    // Otherwise any action whose active binds hold the same element id and name
                    // marks a duplicate, including this row's own action. An empty m_actions adds
                    // nothing.
                    if (m_actions.Any(action =>
                        {
                            if (hasDup)
                            {
                                return true;
                            }

                            return action.activeBinds.Any(b => b.elementId == bind.elementId && b.elementName == bind.elementName);
                        }))
                    {
                        hasDup = true;
                    }
                }

                var needBindInDup = m_LastListItemToBind == listItem 
                                    && bind == m_lastDup 
                                    && Time.unscaledTime > m_lastDupTime + 0.1f 
                                    && Time.unscaledTime < m_lastDupTime + 3f;
                // The Busy path records the element, row and time and leaves all binds untouched,
                // so the next matching press within the window can go through.
                if (hasDup && !needBindInDup && !haveDupGear)
                {
                    m_lastDupTime = Time.unscaledTime;
                    m_lastDup = bind;
                    m_LastListItemToBind = listItem;
                    return BindState.Busy;
                }

                input.SetBind(pollInfo.controller, pollInfo.elementType, listItem.action, pollInfo.elementIdentifierName, listItem.IsNegative());
                PollItem(null);
                result = true;
            }
        }

        if (result)
        {
            // Every row is refreshed, not just this one, because the pressed element may now show
            // on more than one row.
            UpdateItems();

            return BindState.Success;
        }

        return BindState.Failed;
    }

    /// <summary>
    /// Checks if a controller button is allowed for binding.
    /// </summary>
    /// <param name="button">The button identifier to check</param>
    /// <returns>True if the button can be bound; false if it's reserved or blocked</returns>
    /// <remarks>
    /// <para>Blocked buttons that cannot be bound include:</para>
    /// <list type="bullet">
    /// <item>Menu/Start/Options buttons (system controls)</item>
    /// <item>AltGr key</item>
    /// </list>
    /// </remarks>
    private static bool IsControllerBindAllowed(string button)
    {
        // Exact, case-sensitive match on the element name Rewired reports. A name spelled any
        // other way is allowed.
        switch (button)
        {
            case "Menu":
            case "Start":
            case "Option":
            case "Options":
            case "Options Button":
            case "AltGr":
            case "+ Button":
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Starts polling input for binding to a specific action.
    /// </summary>
    /// <param name="listItem">The list item to bind to, or null to stop polling</param>
    /// <remarks>
    /// <para>When a listItem is provided, displays the polling dialog to capture input.</para>
    /// <para>When null is passed, does nothing.</para>
    /// </remarks>
    public void PollItem(InputSettingsListItem listItem)
    {
        if (listItem != null)
        {
            ShowPollingDialog(listItem);
        }
    }

    /// <summary>
    /// Updates all binding items in the settings list.
    /// </summary>
    /// <remarks>
    /// <para>This method:</para>
    /// <list type="bullet">
    /// <item>Updates the display name of each input item</item>
    /// <item>Refreshes the list display</item>
    /// <item>Updates the bottom panel with current navigation options</item>
    /// </list>
    /// </remarks>
    public void UpdateItems()
    {
        foreach (var item in m_list.items)
        {
            item.UpdateBindsName();
        }

        UpdateList();
        UpdateBottomPanel();
    }

    /// <summary>
    /// Refreshes the display of the input bindings list.
    /// </summary>
    /// <remarks>This method does not recalculate the list; it only updates the display.</remarks>
    public void UpdateList()
    {
        m_list.UpdateList();
    }

    /// <summary>
    /// Clears the binding for the specified input item.
    /// </summary>
    /// <param name="item">The input list item whose binding should be cleared</param>
    /// <remarks>
    /// <para>This method unbinds the element and updates the display.</para>
    /// <para>Does nothing if the item or its binding is null.</para>
    /// </remarks>
    public void ClearItem(InputSettingsListItem item)
    {
        if (item?.bind == null)
        {
            return;
        }

        // Any base element that is not a button element is removed as an axis.
        input.RemoveElement(
            controller, 
            item.bind.baseElement is BindButtonElement ? ControllerElementType.Button : ControllerElementType.Axis,
            item.action.actionType, 
            item.bind.baseElement.elementName);

        // A keyboard settings page also owns mouse binds, so the same element name is cleared from
        // the mouse as well. This matches the reset, which resets both devices together.
        if (controller.type == ControllerType.Keyboard)
        {
            input.RemoveElement(
                ReInput.controllers.Mouse,
                item.bind.baseElement is BindButtonElement ? ControllerElementType.Button : ControllerElementType.Axis,
                item.action.actionType, 
                item.bind.baseElement.elementName);
        }

        item.UpdateBindsName();
        UpdateList();
    }

    /// <summary>
    /// Displays the input polling dialog for capturing a new bind.
    /// </summary>
    /// <param name="listItem">The list item for which to capture input</param>
    /// <remarks>
    /// <para>This dialog listens for button presses or axis movements and binds them to the selected action.</para>
    /// </remarks>
    public void ShowPollingDialog(InputSettingsListItem listItem)
    {
        owner.Push<UIPollingInputDialogContext>()
            .SetData(this, listItem);
    }

    /// <summary>
    /// Displays the axis calibration dialog for a list item.
    /// </summary>
    /// <param name="listItem">The list item containing the axis to calibrate</param>
    /// <remarks>
    /// <para>Only works if the list item has an associated axis element.</para>
    /// <para>The dialog automatically updates the bottom panel when closed.</para>
    /// </remarks>
    public void ShowCalibrationDialog(InputSettingsListItem listItem)
    {
        if (listItem?.bind?.elementAxis == null)
        {
            return;
        }

        var calibrationDialog = owner.Push<UICalibrationInputDialogContext>();
        calibrationDialog.SetBindData(this, listItem);
        // Removing before adding keeps one handler if the pushed dialog instance is reused.
        calibrationDialog.onDeactivate -= UpdateBottomPanel;
        calibrationDialog.onDeactivate += UpdateBottomPanel;
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Handles the navigation down action (next input item).
    /// </summary>
    /// <remarks>
    /// <para>Moves to the next item in the list if not at the end.</para>
    /// <para>Updates the bottom panel to reflect the new selection.</para>
    /// </remarks>
    [GameHotkey(GameInput.ActionType.NavDown, repeat: true)]
    public void NavigationDown()
    {
        // Stops at the last row, with no wrap-around.
        if (m_list.selectedIndex + 1 < m_list.GetCount())
        {
            ++m_list.selectedIndex;
            UpdateBottomPanel();
        }
    }

    /// <summary>
    /// Handles the navigation up action (previous input item).
    /// </summary>
    /// <remarks>
    /// <para>Moves to the previous item in the list if not at the beginning.</para>
    /// <para>Updates the bottom panel to reflect the new selection.</para>
    /// </remarks>
    [GameHotkey(GameInput.ActionType.NavUp, repeat: true)]
    public void NavigationUp()
    {
        // Stops at the first row, with no wrap-around.
        if (m_list.GetCount() > 0 && m_list.selectedIndex > 0)
        {
            --m_list.selectedIndex;
            UpdateBottomPanel();
        }
    }

    /// <summary>
    /// Handles the cancel navigation action (back).
    /// </summary>
    /// <remarks>
    /// <para>Hides this input bindings UI.</para>
    /// </remarks>
    public void NavCancel()
    {
        Hide();
    }

    /// <summary>
    /// Handles the reset navigation action.
    /// </summary>
    /// <remarks>
    /// <para>Marks the reset dialog as open and asks to reset all bindings to defaults.</para>
    /// <para>If confirmed:</para>
    /// <list type="bullet">
    /// <item>Resets the device(s) to default bindings (mouse and keyboard, or the connected controller)</item>
    /// <item>Rebuilds the bindings list</item>
    /// </list>
    /// <para>Clears the flag when the dialog closes.</para>
    /// </remarks>
    public void NavReset()
    {
        // Read by the disconnect handler to close this question. Both the cancel and the confirm
        // callbacks clear it.
        m_resetControlsDialog = true;
        UIMessageBox.ShowQuestion(LocalizationKeys.settings_input_reset_question.Localized(), () =>
        {
            m_resetControlsDialog = false;
            return;
        }, LocalizationKeys.Cancel.Localized(), () =>
        {
            PollItem(null);

            // Keyboard and mouse are reset as a pair whichever of the two is being edited. Any
            // other controller is reset alone.
            if (m_controller.type is ControllerType.Keyboard or ControllerType.Mouse)
            {
                GameInput.InputManager.instance.DeviceReset(ReInput.controllers.Mouse);
                GameInput.InputManager.instance.DeviceReset(ReInput.controllers.Keyboard);
            }
            else
            {
                GameInput.InputManager.instance.DeviceReset(m_controller);
            }

            // Rebuilding moves the selection back to the first row.
            RebuildList();
            m_resetControlsDialog = false;
        }, LocalizationKeys.Ok.Localized());
    }

    /// <summary>
    /// Handles the confirm/select navigation action.
    /// </summary>
    /// <remarks>
    /// <para>Opens the polling dialog to capture input for the selected action.</para>
    /// <para>Does nothing if the list is empty.</para>
    /// </remarks>
    public void NavSelect()
    {
        if (m_list.GetCount() > 0)
        {
            m_list[m_list.selectedIndex].PollBind();
        }
    }

    /// <summary>
    /// Handles the navigation for additional axes (axis selection).
    /// </summary>
    /// <remarks>
    /// <para>Shows the available axes for the currently selected action.</para>
    /// <para>Does nothing if the list is empty.</para>
    /// </remarks>
    public void NavAdditionalAxis()
    {
        if (m_list.GetCount() > 0)
        {
            m_list[m_list.selectedIndex].ShowAxis();
        }
    }

    /// <summary>
    /// Handles the navigation for axis calibration.
    /// </summary>
    /// <remarks>
    /// <para>Opens the calibration dialog for the currently selected axis.</para>
    /// <para>Does nothing if the list is empty.</para>
    /// </remarks>
    public void NavCalibration()
    {
        if (m_list.GetCount() > 0)
        {
            ShowCalibrationDialog(m_list[m_list.selectedIndex]);
        }
    }

    /// <summary>
    /// Handles the navigation for removing a binding.
    /// </summary>
    /// <remarks>
    /// <para>Clears the binding for the currently selected action.</para>
    /// <para>Updates the bottom panel to reflect the removal.</para>
    /// <para>Does nothing if the list is empty.</para>
    /// </remarks>
    public void NavRemoveBind()
    {
        if (m_list.GetCount() > 0)
        {
            m_list[m_list.selectedIndex].ClearBind();
        }

        // Runs even when the list is empty, so the hints always match the list.
        UpdateBottomPanel();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Provides access to the input manager instance.
    /// </summary>
    public GameInput.InputManager input { get; } = GameInput.InputManager.instance;

    /// <summary>
    /// Gets or sets the display name of the current controller device.
    /// </summary>
    public readonly Property<string> deviceName = new StringProperty();

    #endregion
}
