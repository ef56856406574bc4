/*
 * Unity component that fronts the PC force feedback manager for gameplay code, forwarding effects
 * to the wheel backend and vibration to the input manager. Init must run first: it creates the
 * manager, hooks focus changes and registers UpdateFFB with the TickManager. Wheel effects pass
 * only while isActive holds, and impact and surface effects also need disableWheelFX cleared;
 * gamepad vibration is requested regardless.
 */
using UnityEngine;
using FMODUnity;
using GameInput;

public class WheelForceFeedbackSupport : MonoBehaviour
{
    /// <summary>
    /// Static and true by default, so impact, grass and gravel wheel effects are skipped until some
    /// code clears it; constant force is not affected.
    /// </summary>
    public static bool disableWheelFX = true;
    private bool m_cachedInnerStateFFB;
    private IFFBManager m_ffbManager;
    private InputManager m_inputManager;

    public bool IsInitiated
    {
        get
        {
            return ffbManager?.feedback != null && ffbManager.feedback.isInitiated;
        }
    }

    public IForceFeedbackSystem currentFeedbackSystem
    {
        get
        {
            return ffbManager?.feedback;
        }
    }

    public bool FeedbackActive
    {
        get;
        set;
    }

    private bool isActive
    {
        get
        {
            // Needs both SetEnabledFFB(true) and FeedbackActive set.
            return m_cachedInnerStateFFB && FeedbackActive;
        }
    }

    public IFFBManager ffbManager
    {
        get
        {
            return m_ffbManager;
        }
    }

    public void Init(InputManager manager)
    {
        FocusState.onChanged += OnAppFocusChanged;
        m_inputManager = manager;
        m_ffbManager = InitFFBManager();
        m_ffbManager.Initialize();
        TickManager.RegisterUpdate(UpdateFFB, 40, "ffbManager");
    }

    private IFFBManager InitFFBManager() 
    {
        return new PCFFBManager();
    }

    public void SetConstantForce(float k)
    {
        if (isActive)
        {
            m_ffbManager?.feedback?.SetConstantForce(k);
        }
    }

    public void PlayImpactEffect(float k)
    {
        if (isActive && !disableWheelFX)
        {
            m_ffbManager?.feedback?.PlayImpactEffect(k);
        }

        // Runs even when the wheel effect is skipped.
        m_inputManager.PlayImpactVibro(k);
    }

    public void PlayGrassSurfaceEffect(float k)
    {
        if (isActive && !disableWheelFX)
        {
            m_ffbManager?.feedback?.PlayGrassSurfaceEffect(k);
        }

        m_inputManager.PlayVibro(k, k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        if (isActive && !disableWheelFX)
        {
            m_ffbManager?.feedback?.PlayGravelSurfaceEffect(k);
        }

        m_inputManager.PlayVibro(k, k);
    }

    public void StopFFBEffects(bool instant = true)
    {
        m_ffbManager?.feedback?.StopEffects(instant: instant);
    }

    public bool IsCurrentrlySupportFFB(Rewired.Controller controller)
    {
        // True only when the current backend reports this controller as its own device.
        return controller != null && m_ffbManager != null && m_ffbManager.feedback != null && m_ffbManager.feedback.IsThisDeviceController(controller);
    }

    public void OnUpdateDInputFeedbackSettings()
    {
        m_ffbManager.OnUpdateDInputSettings();
    }

    private void Update()
    {
        // While time is stopped, the component ticks the manager itself from Unity's Update.
        if (Time.timeScale == 0)
        {
            UpdateFFB();
        }
    }
    public void UpdateFFB()
    {
        ffbManager?.Update();
    }

    public void SetEnabledFFB(bool flag)
    {
        if (flag)
        {
            m_ffbManager.OnEnable();
        }
        else
        {
            m_ffbManager.OnDisable();
        }

        // Set after the manager call, so isActive follows the last requested state.
        m_cachedInnerStateFFB = flag;
    }

    private void OnAppFocusChanged(bool focusState)
    {
        m_ffbManager.OnAppFocusChanged(focusState);
    }

    public void OnControllerListChanged(Rewired.Controller addedController, Rewired.Controller removedController)
    {
        m_ffbManager.OnControllerListChanged(addedController, removedController);
    }

    private void OnDestroy()
    {
        FocusState.onChanged -= OnAppFocusChanged;
        TickManager.UnregisterFixedUpdate(UpdateFFB);
        m_ffbManager.Release();
    }
}
