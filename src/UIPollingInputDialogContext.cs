/*
 * Runs a modal prompt that waits for the player to press a control and binds it to the action of
 * one input-settings row. SetData stores the settings context and row, builds the prompt text, and
 * starts a coroutine. The coroutine enables polling two frames later and counts five real-time
 * seconds down before hiding the dialog. While polling, each tick scans every controller for
 * pressed elements and asks the settings context to bind each accepted one. Success stops the
 * countdown and hides the dialog, a busy element shows which action owns it, and ESC clears the
 * row's binding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Binding;
using Binding.Base;
using PelvaLix.Settings;
using GameInput;
using Rewired;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UIPollingInputDialogContext : Binding.Base.BaseBindingBehaviourTarget
{
    public InputManager input { get; } = InputManager.instance;

    private UIInputBindsSettingsContext m_bindsContext;
    private InputSettingsListItem m_itemPolling;

    private readonly Property<string> actionText = new StringProperty();
    private readonly Property<string> replaceText = new StringProperty();
    private readonly Property<int> waitTime = new IntProperty();

    private bool isPolling = false;
    private bool m_isAxisClickSoundPlayed;
    private bool m_isAxisLastPollingElement;

    private const int m_maxWaitingSeconds = 5;
    private int waitingSeconds = 0;

    protected override void OnActivate()
    {
        base.OnActivate();
        replaceText.value = "";
    }


    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    /// <summary>
    /// FixedUpdate is not called while the time scale is 0, so in that case polling is driven from
    /// Update.
    /// </summary>
    private void Update()
    {
        // when app in garage -> infinit updating without fixed updating
        if (Time.timeScale == 0f)
        {
            FixedUpdate();
        }
    }
    
    private void FixedUpdate()
    {
        if (isPolling)
        {
            PollControllers();
        }
    }
    
    public void SetData(UIInputBindsSettingsContext bindsContext, InputSettingsListItem itemPolling)
    {
        m_bindsContext = bindsContext;
        m_itemPolling = itemPolling;

        // Actions with a Full value type get an L or R suffix, chosen by the row's sign, before
        // the localized name is looked up and upper-cased.
        if(itemPolling?.action != null)
        {
            string actionString = itemPolling.action.actionType.ToString();
            if(itemPolling.action.valueType == ActionValueType.Full)
            {
                actionString += m_itemPolling.IsNegative() ? "L" : "R";
            }
            string upAccessoryKey = LocalizationKeys.input_action_.AddLocalized(actionString.ToLower()).ToUpper();
            actionText.value = LocalizationKeys.input_settings_textBinding.LocalizedFormat(upAccessoryKey);
        }

        // Each call starts another countdown. Without SetData the dialog neither polls nor closes
        // on its own.
        StartCoroutine(WaitPolling());
    }

    IEnumerator WaitPolling()
    {
        isPolling = false;
        
        // Polling starts only after two end-of-frame waits, so elements pressed during those
        // frames are not polled.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        isPolling = true;

        waitingSeconds = m_maxWaitingSeconds;
        // Counts down from 5 in real time, so it runs even at time scale 0. It hides the dialog at
        // zero unless StopAllCoroutines has ended it first.
        while (waitingSeconds > 0)
        {
            waitTime.value = waitingSeconds;
            yield return new WaitForSecondsRealtime(1);
            waitingSeconds--;
        }

        Hide();
    }


    /// <summary>
    /// Looks up the action already bound to the polled element on the settings controller, using
    /// the row's sign. Returns null when the element is free.
    /// </summary>
    Action GetActionBind(ControllerPollingInfo pollInfo)
    {
        var bindElement = input.GetBind(m_bindsContext.controller, pollInfo.elementType, pollInfo.elementIdentifierName, m_itemPolling.IsNegative());
        if (bindElement == null)
        {
            return null;
        }

        return InputManager.instance.GetActionInfo(bindElement.bindedAction);
    }

    void ClearReplaceText()
    {
        replaceText.value = "";
    }

    void SetReplaceText(ControllerPollingInfo pollinfo)
    {
        var action = GetActionBind(pollinfo);

        if(action != null)
        {
            string bindedActionString = action.actionType.ToString();

            if (action.valueType == ActionValueType.Full)
            {
                bindedActionString += m_itemPolling.IsNegative() ? "L" : "R";
            }

            string replaceActionHint = LocalizationKeys.input_action_.AddLocalized(bindedActionString.ToLower()).ToUpper();

            replaceText.value = LocalizationKeys.input_settings_element_busy.LocalizedFormat(replaceActionHint);
        }
    }

    void PollControllers()
    {
        // Nothing is polled until SetData has supplied both the row and the settings context.
        if (m_itemPolling == null || m_bindsContext == null)
            return;

        // Reset on each pass; the click-sound handler sets it from the last successful element.
        m_isAxisLastPollingElement = false;

        // Player.controllers.polling class can be used to get detailed information about any button, key or any other axis or button element on any connected controller
        // As such, a player input bindings UI typically uses one of these GetAnyButtonDown functions to find what the user pressed in order to bind it
        foreach (var PollInfo in ReInput.controllers.polling.PollAllControllersForAllElementsDown())
        {
            if(PollInfo.controllerType == ControllerType.Mouse && PollInfo.elementType == ControllerElementType.Axis)
            {
                // skip axis polling for mouse wheel
                continue;
            }
            if (PollInfo.success)
            {
                HandlePlayindClickSoundByPollingElem(PollInfo.elementType);

                // ESC removes the row's binding through PollItem(null) and closes the dialog
                // without trying to bind.
                if (PollInfo.elementIdentifierName == "ESC")
                {
                    // unbind player action
                    m_bindsContext.PollItem(null);
                    Hide();
                    return;
                }

                // Elements from other controllers are ignored, except mouse elements while the
                // keyboard is being configured.
                if (PollInfo.controller != m_bindsContext.controller && (PollInfo.controller.type != ControllerType.Mouse || m_bindsContext.controller.type != ControllerType.Keyboard))
                {
                    continue;
                }

                switch (m_bindsContext.TryBind(m_itemPolling, PollInfo))
                {
                    case BindState.Success:
                        ClearReplaceText();
                        StopAllCoroutines();
                        Hide();
                        break;
                    case BindState.Busy:
                        SetReplaceText(PollInfo);
                        break;
                    case BindState.Failed:
                        ClearReplaceText();
                        break;
                }
                // The list is refreshed after every bind attempt, whatever its result.
                m_bindsContext.UpdateList();
            }
        }
        
        // The axis sound is allowed again once a pass ends without an axis as its last successful
        // element.
        if (!m_isAxisLastPollingElement)
        {
            m_isAxisClickSoundPlayed = false;
        }
        HotkeyManager.Sleep(0.5f);
    }

    /// <summary>
    /// Buttons and keys click on every press. An axis clicks once and stays silent until a pass
    /// ends with no axis as the last element.
    /// </summary>
    private void HandlePlayindClickSoundByPollingElem(ControllerElementType elementType)
    {
        m_isAxisLastPollingElement = elementType == ControllerElementType.Axis;
        if (!m_isAxisLastPollingElement)
        {
            InputManager.PlayClickSound();
            return;
        }
        if (m_isAxisClickSoundPlayed)
        {
            return;
        }
        InputManager.PlayClickSound();
        m_isAxisClickSoundPlayed = true;
    }
    
    /// <summary>
    /// Gives NavStart a handler that only writes a log line.
    /// </summary>
    [GameHotkey(ActionType.NavStart)]
    public void NavEmpty()
    {
        Debug.Log("--");
    }
}
