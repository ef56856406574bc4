/*
 * Wraps a slider in a selectable UI entry that reports clicks with its id and lets key or pad
 * input move the slider through a UISmoothSlideTrait. StartListenKeys makes this entry's trait the
 * single active one, first creating a default trait over the slider's normalized value if
 * AddSmoothSlideTrait was not called. Update ticks the trait every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;

public class UIColorChangerContext : BaseBindingBehaviourTarget
{
    public readonly Property<Boolean> selected = new BoolProperty();

    public Slider slider { get; private set; }
    public int id { get; set; }

    public Action<int> clickAction;

    private const float m_stepslider = 0.01f;

    private UISmoothSlideTrait m_smoothSlideTrait;

    #region UI callbacks handling

    private void Awake()
    {
        slider = GetComponentInChildren<Slider>(true);
    }

    private void Start()
    {
        // A second lookup covers the case where Awake did not find a slider.
        if(!slider)
        {
            slider = GetComponentInChildren<Slider>(true);
        }
    }

    public void AddSmoothSlideTrait(Func<float> getter, Action<float> setter)
    {
        m_smoothSlideTrait = new UISmoothSlideTrait(getter, setter);
    }

    public void OnClickHandler()
    {
        clickAction.SafeCall(id);
    }

    public void StartListenKeys(GameInput.ActionType actionLeft = GameInput.ActionType.NavLeft, GameInput.ActionType actionRight = GameInput.ActionType.NavRight, bool multiplyInputs = false)
    {
        if (m_smoothSlideTrait == null)
        {
            m_smoothSlideTrait = new UISmoothSlideTrait(
                () =>
                {
                    return slider.normalizedValue;
                },
                (value) =>
                {
                    slider.normalizedValue = value;
                });
        }

        // activeInstance is static, so calling this on another entry takes input away from this
        // one, and DetachListener clears it for every entry.
        UISmoothSlideTrait.activeInstance = m_smoothSlideTrait;
        m_smoothSlideTrait.actionLeft = actionLeft;
        m_smoothSlideTrait.actionRight = actionRight;
        m_smoothSlideTrait.multiInputMode = multiplyInputs;
    }
    public static void DetachListener()
    {
        UISmoothSlideTrait.activeInstance = null;
    }

    public void Update()
    {
        m_smoothSlideTrait?.FixedUpdate();
    }
    #endregion
}
