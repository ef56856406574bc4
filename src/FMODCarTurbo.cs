/*
 * Drives a race car's turbo whine and blow-off sounds from its engine state on every sound update.
 * While the engine is turbocharged, the nested class smooths the boost and the engine power is
 * divided by the car's peak power. Both feed the settings' RPM curve, and an inertia controller
 * smooths the result before it goes to the turbine event. A blow-off controller then uses
 * throttle, boost and that RPM to decide whether to schedule a delayed blow-off coroutine or to
 * stop it. Without a turbo, or on disable, both events and any pending coroutine are stopped at
 * once.
 */
using FMOD.Studio;
using FMODSctipts.Utils;
using System.Collections;
using UnityEngine;

public class FMODCarTurbo : FMODBaseScript
{
    /// <summary>
    /// Smooths the boost target in three ways. A zero target lets the value sink at DROP_SPEED per
    /// second down to LOWER_LIMIT. A larger target is approached at a rate proportional to the gap.
    /// A smaller non-zero target is taken at once.
    /// </summary>
    public class TurboBoostNegativer
    {
        private const float LOWER_LIMIT = -0.25f;
        private const float DROP_SPEED = 0.5f;

        private float m_lastPositive;

        public float value { get; set; }

        public float UpdateValue(float targetValue, float dt)
        {
            // Example of the fade: from 0.5 with dt 0.02 the value drops to 0.49 per call, so zero
            // targets need 1.5 seconds to bring it from 0.5 to -0.25.
            if (Mathf.Approximately(targetValue, 0f))
            {
                // fade to zero value
                value = Mathf.Clamp(value - DROP_SPEED * dt, LOWER_LIMIT, value);
            }
            else if (targetValue > value)
            {
                // increasing turbo boost nonlinearly
                float diff = targetValue - value;
                float speed = (diff > 0f) ? 2f : DROP_SPEED;
                // Example: value 0, target 1 and dt 0.02 give 0 + 2 * 1 * 0.02 = 0.04, so the
                // value climbs fast while far off and slows near the target.
                value += speed * diff * dt;
                // Caps the step at the target, so a large dt cannot overshoot it.
                value = Mathf.Clamp(value, value, targetValue);
            }
            else if (targetValue < value)
            {
                value = targetValue;
            }

            m_lastPositive = targetValue;
            return value;
        }
    }

    private static readonly string TurboSoundSettingsPath = "TurboSoundSettings";
    private static readonly string DefaultTurboEvent      = "event:/GameEvents/Cars/Default/Turbine";
    private static readonly string DefaultTurboBlowOffEvent = "event:/GameEvents/Cars/Default/Blow-off";

    // settings
    private TurboSoundSettings m_settings;

    // turbo processing
    private FMODEventNode m_turboNode; // node for turbo + and - sounds
    private FMODEventNode.Parameter m_turboNodeRPMParam;
    private TurboBoostNegativer m_boostNegativer = new TurboBoostNegativer();

    // model for turbo calculations
    private float m_carMaxPowerHP = -1f; // should be non-positive value by default

    // blow off playback
    private FMODEventNode m_blowOffNode;
    private FMODEventNode.Parameter m_blowOffNodeParam;

    // time processing of sounds using FixedUpdate
    private InertiaController m_inertiaCtrl;
    private BlowoffController m_blowOffCtrl;

    // running coroutines
    private Coroutine m_delayedBlowOffCoroutine;

    protected override bool OnEnableHandler()
    {
        // Without a car nothing can be built, and false is returned without calling the base
        // handler.
        if (!raceCar)
            return false;

        // Settings are loaded before the inertia controller is built, because its braking and
        // accelerating inertia come from them.
        m_settings = InitSettings(TurboSoundSettingsPath);

        m_inertiaCtrl = new InertiaController(m_settings.brakingInertia, m_settings.acceleratingInertia);
        m_blowOffCtrl = new BlowoffController();

        RefreshSound();

        // load default settings should be done in OnVisualLoad since last depends on PelvaLix loaded
        if (raceCar.IsVisualLoaded)
        {
            InitMaxPowerHP(raceCar);
        }
        else
        {
            // Peak power needs the loaded car physics. It is computed now if the visual is ready
            // and otherwise on the load event; until then m_carMaxPowerHP stays -1 and UpdateSound
            // uses zero power.
            raceCar.OnCarVisualLoadFinishEvent += InitMaxPowerHP;
        }

        return base.OnEnableHandler();
    }

    public void RefreshSound() // used from parent FMODCarScript
    {
        // A swapped engine with a non-empty sound name uses the swap's sound and the swap
        // template; otherwise the car's own name and the car template are used.
        bool isSwap = !raceCar.swap.isStockEngine && !string.IsNullOrEmpty(raceCar.swap.meta.sound);
        string metaProfileSound = isSwap ? raceCar.swap.meta.sound : raceCar.metaInfo.name;
        string templatePath = isSwap ? SWAP_SOUND_TEMPLATE : CAR_SOUND_TEMPLATE;

        // Old instances are released before new ones are created, so a repeated refresh replaces
        // both events. Each parameter is registered only when creation reports success.
        m_turboNode?.Release();
        if (CreateCustomCarNamedNode(ref m_turboNode, templatePath, metaProfileSound, "Turbine", DefaultTurboEvent))
            m_turboNodeRPMParam = m_turboNode.RegisterParameter("TurboRPM");

        m_blowOffNode?.Release();
        if (CreateCustomCarNamedNode(ref m_blowOffNode, templatePath, metaProfileSound, "Blow-off", DefaultTurboBlowOffEvent))
            m_blowOffNodeParam = m_blowOffNode.RegisterParameter("BlowOffPower");
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);

        if (raceCar == null)
            return;

        PelvaLix.Car pelvaLix = raceCar.pelvaLix;
        if (pelvaLix != null && pelvaLix.engineTurboCharged)
        {
            // Only the second output, the maximum boost, is used.
            pelvaLix.GetEngineTurboParams(out _, out float maxBoost, out _);

            // Normalize max positive boost
            float boostNormalized = maxBoost / 2f; // Max turbulence in FMOD
            // Example: maxBoost 1.2 becomes a target of 0.6 before smoothing. The smoothed value
            // may go below zero, and the blow-off logic receives it unclamped.
            boostNormalized = m_boostNegativer.UpdateValue(boostNormalized, dt);

            // Normalize car's power for turbo model
            float powerNormalized = m_carMaxPowerHP > 0f ? pelvaLix.engineCurPower / m_carMaxPowerHP : 0f;

            // Throttle input, passed to the blow-off controller as its throttle value.
            float acceleration = pelvaLix.accelerate;

            // Playback sound
            PlayTurboSound(Mathf.Clamp01(powerNormalized), Mathf.Clamp01(boostNormalized), dt, out float turboRPM);
            // The turbo RPM produced this frame by PlayTurboSound is handed on, so both sounds
            // follow the same smoothed value. The 2 is the scale applied to the blow-off
            // parameter.
            ToggleBlowOff(acceleration, boostNormalized, turboRPM, 2f, dt);
        }
        else
        {
            StopAll();
        }
    }

    protected override void OnDisableHandler()
    {
        if (m_settings != null)
            ResourcesWrapper.UnloadAsset(m_settings);

        StopAll();
        // Unsubscribing covers the case where the visual was not loaded at enable time; removing a
        // handler that was never added does nothing.
        raceCar.OnCarVisualLoadFinishEvent -= InitMaxPowerHP;

        base.OnDisableHandler();
    }

    private void InitMaxPowerHP(RaceCar raceCar)
    {
        PelvaLix.Car pelvaLix = raceCar ? raceCar.pelvaLix : null;
        if (pelvaLix == null)
        {
            GameLog.Print(AlertLevel.FatalError, "Sound", "Car is NULL! Cannot calculate max car engine power");
            return;
        }

        // Only the first output, peak power, is kept; the other outputs are discarded.
        pelvaLix.CalcMaxPowerMaxTorque(out m_carMaxPowerHP, out _, out _, out _);
    }

    private void StopAll()
    {
        if (m_turboNode != null && m_turboNode.IsPlaying())
            m_turboNode.Stop(STOP_MODE.IMMEDIATE);

        if (m_blowOffNode != null && m_blowOffNode.IsPlaying())
            m_blowOffNode.Stop(STOP_MODE.IMMEDIATE);

        // A pending blow-off coroutine is cancelled as well, so it cannot start the event after
        // the stop.
        if (m_delayedBlowOffCoroutine != null)
        {
            TimeController.StopNow(m_delayedBlowOffCoroutine);
            m_delayedBlowOffCoroutine = null;
        }
    }

    private static TurboSoundSettings InitSettings(string settingsPath)
    {
        // load
        TurboSoundSettings settings = ResourcesWrapper.Load<TurboSoundSettings>(settingsPath, "");

        // create default if there is no stored settings
        if (settings == null)
        {
            // A missing asset falls back to the default settings, so the rest of the class gets a
            // settings object even when loading fails.
            settings = TurboSoundSettings.Default;
            GameLog.Print(AlertLevel.Warning, "Sound", "Unable to load saved TurboSoundSettings instance! Default was created.");
        }

        return settings;
    }

    private void PlayTurboSound(float powerNorm, float boostNormalized, float dt, out float turboRPM)
    {
        if (m_turboNode == null || m_turboNodeRPMParam == null)
        {
            GameLog.Print(AlertLevel.Error, "Sound", "Turbo node has not been initialized and you are trying to play it!");
            turboRPM = 0f;
            return;
        }

        // The event is started lazily on the first update after a stop, so StopAll can halt it and
        // it resumes on demand.
        if (!m_turboNode.IsPlaying())
            m_turboNode.Start();

        float targetValue = m_settings.CalculateTurboRPM(powerNorm, boostNormalized);
        // The quadratic inertia step with factor 5 keeps the RPM from jumping when the target
        // changes, and the clamp keeps the FMOD parameter between 0 and 1.
        turboRPM = Mathf.Clamp01(m_inertiaCtrl.UpdateValueQuadratic(targetValue, dt, 5f));

        m_turboNodeRPMParam.SetValue(turboRPM);
    }

    private IEnumerator DelayedBlowOff(float delaySec, float initialTurboRPM, float initialBoost, float maxBoost)
    {
        // Boosts below blowOffMinValue never produce a blow-off. The field is cleared on every
        // exit so that ToggleBlowOff can schedule the next one.
        if (initialBoost < m_settings.blowOffMinValue)
        {
            m_delayedBlowOffCoroutine = null;
            yield break;
        }

        // delay blow-off
        float startTime = Time.time;
        while (Time.time - startTime < delaySec) yield return null;

        // check playing state for race situation when this coroutine works after StopAll calling (in OnDisable handler)
        if (m_blowOffNode == null || m_blowOffNodeParam == null)
        {
            GameLog.Print(AlertLevel.FatalError, "Sound", "Blow-off sound node or parameter is NULL! Cannot playback effect!");
            m_delayedBlowOffCoroutine = null;
            yield break;
        }

        // playback
        float targetRPM = initialTurboRPM * maxBoost;
        if (!m_blowOffNode.IsPlaying())
        {
            // The parameter is set before Start, so the event begins with it. Example: turbo RPM
            // 0.4 with scale 2 gives 0.8.
            m_blowOffNodeParam.SetValue(targetRPM);
            m_blowOffNode.Start();
        }

        m_delayedBlowOffCoroutine = null;
    }

    private void ToggleBlowOff(float throttleNormalized, float boostNormalized, float turboRPM, float maxBoost, float dt)
    {
        if (m_blowOffNode == null || m_blowOffNodeParam == null)
        {
            GameLog.Print(AlertLevel.Error, "Sound", "Turbo Blow-of sound node has not been initialized and you are trying to toggle it!");
            return;
        }

        // The controller is told whether a blow-off is already active, with a pending coroutine
        // counting as active, and it reports its decision through the callback.
        m_blowOffCtrl.Update((m_blowOffNode.IsPlaying() || m_delayedBlowOffCoroutine != null), throttleNormalized, boostNormalized, dt, shouldPlay =>
        {
            if (shouldPlay)
            {
                // A new delayed blow-off is scheduled only when none is pending or playing, and it
                // captures this frame's RPM and boost.
                if (m_delayedBlowOffCoroutine == null && !m_blowOffNode.IsPlaying())
                    m_delayedBlowOffCoroutine = TimeController.StartNow(DelayedBlowOff(m_settings.blowOffLagSec, turboRPM, boostNormalized, maxBoost));
            }
            else
            {
                // A negative decision fades a playing blow-off out rather than cutting it, and it
                // cancels any delayed one.
                if (m_blowOffNode.IsPlaying())
                    m_blowOffNode.Stop(STOP_MODE.ALLOWFADEOUT);

                if (m_delayedBlowOffCoroutine != null) 
                {
                    TimeController.StopNow(m_delayedBlowOffCoroutine);
                    m_delayedBlowOffCoroutine = null;
                }
            }
        });
    }
}
