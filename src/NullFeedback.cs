/*
 * Implements the force-feedback interface without driving any device: it reports no controller or
 * wheel, ignores constant and impact forces, and only tracks grass and gravel effect strengths.
 * Surface calls keep the larger of the stored strength and the scaled input, and Update clears any
 * pending stop request and decays both strengths toward zero.
 */
using GameInput;
using Rewired;
using UnityEngine;

public class NullFeedback : IForceFeedbackSystem
{
    private InputManager input;
    private float m_grassEffect;
    private float m_groundEffect;
    private bool m_stopEffectsRequested;
    public bool isInitiated { get; private set; }

    public void Initialize()
    {
        input = DI.DependencyInjector.Resolve<InputManager>();
    }

    public bool IsThisDeviceController(Rewired.Controller controller)
    {
        return false;
    }


    private void UpdateWheelRange()
    {
    }

    public void SetConstantForce(float k)
    {
    }

    public void PlayImpactEffect(float k)
    {
    }

    public void PlayGrassSurfaceEffect(float k)
    {
        k = InputManager.settings.Params.wheelParams.forceFeedback * k;
        // A weaker request never lowers the stored strength; e.g. a setting of 0.5 and k of 0.8
        // give 0.4, which leaves a stored 0.6 unchanged.
        m_grassEffect = Mathf.Max(m_grassEffect, k);
    }

    public void PlayGravelSurfaceEffect(float k)
    {
        k = InputManager.settings.Params.wheelParams.forceFeedback * k;
        m_groundEffect = Mathf.Max(m_groundEffect, k);
    }

    public void StopEffects(bool instant = true)
    {
        m_stopEffectsRequested = true;

        // A non-instant stop stays pending until the next Update.
        if (instant)
        {
            DoStopEffects();
        }
    }

    private void DoStopEffects()
    {
        if (!m_stopEffectsRequested)
        {
            return;
        }

        m_stopEffectsRequested = false;
    }

    public bool IsFFBWheelExist()
    {
        return false;
    }

    public void Enable()
    {

    }

    public void Disable()
    {

    }

    public void Update()
    {
        DoStopEffects();

        // Decays by one unit per second of frame time and clamps at zero.
        m_grassEffect = Mathf.Max(0, m_grassEffect - Time.deltaTime);
        m_groundEffect = Mathf.Max(0, m_groundEffect - Time.deltaTime);
    }
}
