/*
 * Chooses and owns the force feedback backend for PC wheels, and keeps it in step with controller
 * changes, console settings, app focus and engine stop. CreateFFBWheelInterface tries the Logitech
 * and DirectInput backends in an order taken from the "dinput" console value or from connected
 * joystick identifiers. It keeps the first backend whose test passes and otherwise installs
 * NullFeedback. Every rebuild path calls Release first, because creation returns early while a
 * backend is held. The chosen backend is shared through the feedback property and driven by
 * Update.
 */
using FMODUnity;
using GameInput;
using System.Collections;
using UnityEngine;

public class PCFFBManager : IFFBManager
{
    /// <summary>
    /// Last integer "dinput" value seen by OnUpdateDInputSettings; starting at -1 makes the first
    /// call see a change unless the console value is also -1.
    /// </summary>
    private int m_last_dinput_value = -1;
    private IForceFeedbackSystem m_feedBack;

    public IForceFeedbackSystem feedback
    {
        get
        {
            return m_feedBack;
        }
        private set
        {
            m_feedBack = value;
        }
    }

    public void Initialize() {
    }

    public void Release()
    {
        if (feedback != null)
        {
            feedback.Disable();
            // Clearing the field lets the next CreateFFBWheelInterface call build a new backend.
            feedback = null;
        }
    }

    private void CreateFFBWheelInterface(bool autoDetectDInput)
    {
        if (feedback != null)
        {
            return;
        }

        bool useDInput = DetermineDInputMode(autoDetectDInput);

        // With DirectInput preferred the order is DirectInput then Logitech, otherwise the
        // reverse.
        System.Type[] array = (!useDInput) ? new [] { typeof(LogitechFeedback), typeof(DirectInputFeedback) } : new[] { typeof(DirectInputFeedback), typeof(LogitechFeedback) };
        foreach (System.Type type in array)
        {
            feedback = (System.Activator.CreateInstance(type) as IForceFeedbackSystem);
            if (TestInterface(feedback))
            {
                GameLog.Print(AlertLevel.Notify, "System", "WheelForceFeedbackSupport> " + type.Name + " mode <color=green>selected</color>");
                return;
            }

            GameLog.Print(AlertLevel.Notify, "System", "WheelForceFeedbackSupport> " + type.Name + " mode <color=red>discarded</color>");
            // A rejected backend was already initialized and enabled by TestInterface, so a
            // coroutine disables it after 0.3 seconds.
            TimeController.StartNow(ReleaseFeedback(feedback));
            feedback = null;
        }

        // Reached only when no type passed the test, so this method never leaves feedback null.
        feedback = new NullFeedback();
        feedback.Initialize();
        feedback.Enable();
        GameLog.Print(AlertLevel.Notify, "System", "WheelForceFeedbackSupport> <color=yellow>Null mode</color>");
    }

    private static bool DetermineDInputMode(bool autoDetectDInput)
    {
        // The console value is the default; autodetection replaces it with the result for the
        // first joystick whose hardware identifier contains either substring, and the loop stops
        // there.
        bool flag = GameConsole.Bool["dinput"];
        if (autoDetectDInput)
        {
            foreach (Rewired.Controller controller in Rewired.ReInput.controllers.Controllers)
            {
                if (controller.type == Rewired.ControllerType.Joystick)
                {
                    bool flag2 = controller.hardwareIdentifier.Contains("046d-");
                    bool logiIdentifier = controller.hardwareIdentifier.Contains("044f-");
                    if (flag2)
                    {
                        GameLog.Print(AlertLevel.Notify, "System", "WheelForceFeedbackSupport> <color=white>autodetected Logitech</color>");
                        flag = false;
                        break;
                    }
                    if (logiIdentifier)
                    {
                        GameLog.Print(AlertLevel.Notify, "System", "WheelForceFeedbackSupport> <color=white>autodetected Thrustmaster</color>");
                        flag = true;
                        break;
                    }
                }
            }
        }

        return flag;
    }

    private IEnumerator ReleaseFeedback(IForceFeedbackSystem fb)
    {
        yield return new WaitForSeconds(0.3f);
        fb.Disable();
    }

    public void OnControllerListChanged(Rewired.Controller addedController, Rewired.Controller removedController)
    {
        Release();
        // Autodetection runs only when no controller was removed.
        CreateFFBWheelInterface(removedController == null);
    }

    private static bool TestInterface(IForceFeedbackSystem feedback)
    {
        feedback.Initialize();
        feedback.Enable();
        return feedback.isInitiated && feedback.IsFFBWheelExist();
    }

    public void OnUpdateDInputSettings()
    {
        var flag = GameConsole.Bool["dinput"];
        var flag2 = GameConsole.Int["dinput"];

        if (feedback != null)
        {
            var flag3 = feedback is LogitechFeedback;
            var flag4 = feedback is DirectInputFeedback;
            if (flag3)
            {
                GameInput.InputManager.instance.ResetMetaDeviceData();
            }

            // Rebuilds when the console bool disagrees with whether DirectInput is current, or
            // when the integer changed since the last call; e.g. bool true with Logitech current
            // gives true != false.
            bool a = flag != flag4 || m_last_dinput_value != flag2;
            m_last_dinput_value = flag2;
            if (a)
            {
                Release();
                CreateFFBWheelInterface(false);
            }
        }
    }


    public void OnFailedCurrentllySupported(DeviceType lastSteeringDeviceType, ControllerMetaInfo oldSteeringDevice, ControllerMetaInfo lastSteeringDevice)
    {
        if (lastSteeringDeviceType == DeviceType.Wheel && oldSteeringDevice != lastSteeringDevice)
        {
            // Writes "1" when Logitech is current and "0" otherwise, steering the next choice
            // toward the other backend.
            GameConsole.SetVar("dinput", feedback is LogitechFeedback ? "1" : "0", GameConsole.Flags.None);
            GameConsole.UserCommand("dinput", false);
        }
    }

    public void OnEnable()
    {
        GameEvents.OnGameEngineStop += OnGameEngineStop;
        if (feedback != null)
        {
            feedback.Enable();
            feedback.StopEffects();
        }
    }

    public void OnDisable()
    {
        GameEvents.OnGameEngineStop -= OnGameEngineStop;
    }

    private void OnGameEngineStop(GameEvents.EventInfo e)
    {
        Release();
    }

    public void OnAppFocusChanged(bool focusState)
    {
        if (focusState)
        {
            // If a backend is still held it is kept, and either way it is enabled.
            CreateFFBWheelInterface(true);
            feedback.Enable();
        }
        else
        {
            if (feedback != null)
            {
                feedback.Disable();
            }
        }
    }

    public void Update()
    {
        feedback.Update();
    }
}
