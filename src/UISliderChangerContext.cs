/*
 * Lets a UI slider be moved with navigation actions as well as with the pointer.
 * UISliderChangerContext finds a child Slider. When StartListenKeys runs, it wraps that slider, or
 * a getter and setter given earlier, in a UISmoothSlideTrait, sets the trait's actions and makes
 * it the single active instance. Each FixedUpdate forwards to the trait. The trait reads input,
 * then either steps the value once per flagged release or moves it continuously with acceleration
 * while held, clamping every result. Only the active trait reacts unless multi-input mode is on,
 * and a raycast-blocking dialog on top suspends it.
 */
using GameInput;

using System;
using UnityEngine.UI;

public class UISliderChangerContext : Binding.Base.BaseBindingBehaviourTarget
{
    UISmoothSlideTrait m_smoothSlideTrait;
    public Slider slider { get; private set; }
    public UISmoothSlideTrait smoothSlideTrait => m_smoothSlideTrait;

    /// <summary>
    /// Inactive children are searched too, so a slider under a disabled object is still found;
    /// Start retries if Awake found none.
    /// </summary>
    void Awake() => slider = GetComponentInChildren<Slider>(true);
    void Start()
    {
        if (!slider)
            slider = GetComponentInChildren<Slider>(true);
    }

    /// <summary>
    /// This replaces any existing trait. Call it before StartListenKeys so the custom getter and
    /// setter are kept instead of the default slider binding.
    /// </summary>
    public void AddSmoothSlideTrait(Func<float> getter, Action<float> setter)
    {
        m_smoothSlideTrait = new UISmoothSlideTrait(getter, setter);
    }

    public void StartListenKeys(ActionType actionLeft = ActionType.NavLeft, ActionType actionRight = ActionType.NavRight, bool multiplyInputs = false)
    {
        if (slider == null)
        {
            GameLog.Print(AlertLevel.Error, groupName: "UI", "UISliderChangerContext.StartListenKeys - slider == null");
            return;
        }

        if (m_smoothSlideTrait == null)
        {
            // The default binding works on the slider's normalized 0..1 value, which matches the
            // trait's default clamp range of 0 to 1.
            m_smoothSlideTrait = new UISmoothSlideTrait(() => slider.normalizedValue, (float value) => slider.normalizedValue = value);
        }

        UISmoothSlideTrait.activeInstance = m_smoothSlideTrait;
        m_smoothSlideTrait.actionLeft = actionLeft;
        m_smoothSlideTrait.actionRight = actionRight;
        m_smoothSlideTrait.multiInputMode = multiplyInputs;
        // Whole-number sliders move while the pressed state is reported instead of while the
        // action is held.
        m_smoothSlideTrait.useSmooth = !slider.wholeNumbers;
    }

    public void FixedUpdate()
    {
        m_smoothSlideTrait?.FixedUpdate();
    }
}

public class UISmoothSlideTrait
{
    /// <summary>
    /// Shared by all traits; the most recent StartListenKeys call sets it.
    /// </summary>
    public static UISmoothSlideTrait activeInstance;

    Func<float> m_get;
    Action<float> m_set;
    /// <summary>
    /// m_accelerate grows by held time in seconds, is capped at 1 and resets when no direction is
    /// held. m_locked suppresses the single release step that follows a hold longer than 0.2 s.
    /// </summary>
    float m_accelerate;
    bool m_locked;

    public ActionType actionLeft = ActionType.NavLeft;
    public ActionType actionRight = ActionType.NavRight;
    public float minClamp;
    public float maxClamp = 1.0f;
    public float step = 0.008f;
    public float multiplier = 20;
    public bool multiInputMode;
    public bool useSmooth = true;

    public const float defaultStep = 0.008f;

    public UISmoothSlideTrait(Func<float> getter, Action<float> setter)
    {
        m_get = getter;
        m_set = setter;
        m_input = GameInput.InputManager.instance;


        // The context owner is captured once here, so HasRaycastBlocker keeps checking this
        // owner's top context even after the current state changes.
        BaseGameState state = States.current as BaseGameState;
        m_contextOwner = state?.contextOwner;
    }

    private void ClampAndSet(float v) => m_set(UnityEngine.Mathf.Clamp(v, minClamp, maxClamp));

    bool m_nextReleased;
    bool m_prevReleased;
    GameInput.InputManager m_input;

    ContextOwner m_contextOwner;
    private bool HasRaycastBlocker()
    {
        bool blocked = m_contextOwner?.topContext != null && 
                        m_contextOwner.topContext.IsRaycastBlocker() && 
                        m_contextOwner.topContext is UIBaseDialogContext;
        return blocked;
    }

    public void FixedUpdate()
    {
        if (!multiInputMode && activeInstance != this)
            return;

        if (HasRaycastBlocker())
            return;

        bool isNextPressed = m_input.IsActionPressed(actionRight);
        bool isPrevPressed = m_input.IsActionPressed(actionLeft);

        if (isNextPressed || isPrevPressed)
            m_locked = false;

        // A release step applies only after NextValueChange or PrevValueChange has flagged it. If
        // both release in the same tick, the left step wins.
        int fixedStep = 0;
        if (m_input.IsActionReleased(actionRight) && m_nextReleased)
        {
            m_nextReleased = false;
            fixedStep = 1;
        }
        if (m_input.IsActionReleased(actionLeft) && m_prevReleased)
        {
            m_prevReleased = false;
            fixedStep = -1;
        }

        if (fixedStep != 0)
        {
            // Example: with value 0.5 and step 0.008, a flagged right release gives 0.508, unless
            // a hold longer than 0.2 s has just ended.
            if (!m_locked) ClampAndSet(m_get() + fixedStep * step);
        }
        else
        {
            int dir = 0;
            if (useSmooth)
            {
                if (m_input.IsActionHold(actionRight))
                    dir = 1;
                else if (m_input.IsActionHold(actionLeft))
                    dir = -1;
            }
            else
            {
                if (isNextPressed)
                    dir = 1;
                else if (isPrevPressed)
                    dir = -1;
            }

            if (dir != 0)
            {
                float dt = UnityEngine.Time.unscaledDeltaTime;
                m_accelerate = UnityEngine.Mathf.Clamp01(m_accelerate + dt);
                m_locked = m_accelerate > 0.2f;
                float acc = m_accelerate * m_accelerate;
                acc = Math.Max(acc, 0.1f * dt);
                // Example: after 0.1 s held, m_accelerate is 0.1 and acc is 0.01 per second. When
                // maxClamp exceeds 1.01, step * multiplier (0.16 by default) is added to that
                // rate. Otherwise the rate is acc alone, never below 0.1 * dt.
                ClampAndSet(maxClamp - 1 > 0.01f ? m_get() + dir * dt * (step * multiplier + acc) : m_get() + dir * dt * acc);
            }
            else
                m_accelerate = 0;
        }
    }

    public void IncValue() => ClampAndSet(m_get() + step);
    public void DecValue() => ClampAndSet(m_get() - step);

    /// <summary>
    /// These mark a release step as pending; the next FixedUpdate that sees that action released
    /// consumes the flag.
    /// </summary>
    public void NextValueChange() => m_nextReleased = true;
    public void PrevValueChange() => m_prevReleased = true;
}
