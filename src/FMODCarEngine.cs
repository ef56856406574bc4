/// <summary>
/// Drives a car's engine audio: an engine loop and a rev-limiter event named after the swapped
/// engine's sound or the car's own name. It also holds ignition, starter and fuel-pump events,
/// which outside code controls through the Play and Stop methods. Each update starts or stops the
/// engine loop with the simulated engine state, smooths the load value, and feeds RPM, load, power
/// and rear-wheel rotation to the events. The rev-limiter event follows the simulation's rev-cut
/// flag: it starts when the flag turns on and fades out when it turns off.
/// </summary>
public class FMODCarEngine : FMODBaseScript
{
    public const float MAX_HP_PARAM_VALUE = 1500f;

    private const string defaultEngineEvent = "event:/GameEvents/Cars/Default/Engine";

    private const string defaultExhaustEvent = "event:/GameEvents/Cars/Default/Exhaust";

    private const string defaultRevLimiterEvent = "event:/GameEvents/Cars/Default/RevLimiter";

    private const string IGNITION_EVENT = "event:/GameEvents/Ignition";

    private const string STARTER_EVENT = "event:/GameEvents/Starter";

    private const string PUMP_EVENT = "event:/GameEvents/Pump";

    private FMODEventNode m_engineNode;

    private FMODEventNode.Parameter m_rpmParam;

    private FMODEventNode.Parameter m_loadParam;

    private FMODEventNode.Parameter m_wheelRotationParam;

    private FMODEventNode.Parameter m_hpParam;

    /// <summary>
    /// Smoothed load sent to the Load parameter, clamped to 0–1 after each update.
    /// </summary>
    private float m_load;

    private FMODEventNode revLimiterNode;

    /// <summary>
    /// Rev-cut state seen on the previous update. It is reset on enable, so a cut that is already
    /// active then starts the limiter again.
    /// </summary>
    private bool m_lastRevState;

    private bool m_wastegateAvaliable;

    private FMODEventNode m_ignitionNode;

    private FMODEventNode m_starterNode;

    private FMODEventNode.Parameter m_rpmPumpParam;

    private FMODEventNode m_fuelPumpNode;

    private void Start()
    {
        // Reads settings through m_prefs and returns false if they have not been resolved yet.
        m_wastegateAvaliable = CheckWasteGate(raceCar);
    }

    protected override bool OnEnableHandler()
    {
        m_lastRevState = false;
        if (!raceCar)
        {
            return false;
        }
        RefreshSound();
        CreateCarNamedNode(ref m_ignitionNode, "event:/GameEvents/Ignition");
        CreateCarNamedNode(ref m_starterNode, "event:/GameEvents/Starter");
        // The pump gets its RPM parameter only when creation succeeded; the null-conditional
        // guards a construction that threw.
        if (CreateCarNamedNode(ref m_fuelPumpNode, "event:/GameEvents/Pump"))
        {
            m_rpmPumpParam = m_fuelPumpNode?.RegisterParameter("RPM");
        }
        return base.OnEnableHandler();
    }

    /// <summary>
    /// Uses the engine template with the swap's sound name when a non-stock engine declares one,
    /// and the car template with the car's own name otherwise. Each node is released before it is
    /// recreated, so switching engines stops the old instance.
    /// </summary>
    public void RefreshSound()
    {
        bool flag = !raceCar.swap.isStockEngine && !string.IsNullOrEmpty(raceCar.swap.meta.sound);
        string metaName = (flag ? raceCar.swap.meta.sound : raceCar.metaInfo.name);
        string arg = (flag ? "event:/GameEvents/Engines/{0}/{1}" : "event:/GameEvents/Cars/{0}/{1}");
        m_engineNode?.Release();
        if (CreateCustomCarNamedNode(ref m_engineNode, arg, metaName, "Engine", "event:/GameEvents/Cars/Default/Engine"))
        {
            m_rpmParam = m_engineNode?.RegisterParameter("RPM");
            m_loadParam = m_engineNode?.RegisterParameter("Load");
            m_wheelRotationParam = m_engineNode?.RegisterParameter("WheelRotation");
            m_hpParam = m_engineNode?.RegisterParameter("HP");
        }
        revLimiterNode?.Release();
        CreateCustomCarNamedNode(ref revLimiterNode, arg, metaName, "RevLimiter", "event:/GameEvents/Cars/Default/RevLimiter");
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);
        bool isEngineWorks = raceCar.pelvaLix.isEngineWorks;
        // The engine loop follows isEngineWorks and is started or stopped only on a mismatch.
        bool flag = m_engineNode != null && m_engineNode.IsPlaying();
        if (flag && !isEngineWorks)
        {
            m_engineNode?.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        else if (!flag && isEngineWorks)
        {
            m_engineNode?.Start();
        }
        PelvaLix.Car pelvaLix = raceCar.pelvaLix;
        float rpm = pelvaLix.rpm;
        float num = pelvaLix.load;
        float engineRevLimiter = pelvaLix.engineRevLimiter;
        float engineRevLimiterStep = pelvaLix.engineRevLimiterStep;
        // -1 marks that no wastegate is in use; otherwise the current power is clamped to 0–1500.
        float value = ((!m_wastegateAvaliable) ? (-1f) : UnityEngine.Mathf.Clamp(pelvaLix.engineCurPower, 0f, 1500f));
        float num2 = 10f * dt;
        float num3 = 5f * dt;
        // Load is floored at 0.1, then moved toward the target by at most 10·dt up and 5·dt down.
        // At dt 0.02 with m_load 0.3, a target of 0.8 gives 0.5, and a target of 0.05 (raised to
        // 0.1) gives 0.2.
        if (num < 0.1f)
        {
            num = 0.1f;
        }
        if (num > m_load + num2)
        {
            m_load += num2;
        }
        else if (num < m_load - num3)
        {
            m_load -= num3;
        }
        else
        {
            m_load = num;
        }
        // Smoothing is skipped near the limiter: with limiter 7000 and step 200, any rpm above
        // 6750 copies the raw load.
        if (rpm > engineRevLimiter - (engineRevLimiterStep + 50f))
        {
            m_load = num;
        }
        m_load = UnityEngine.Mathf.Clamp01(m_load);
        m_rpmParam.SetValue(rpm);
        m_loadParam.SetValue(m_load);
        m_hpParam.SetValue(value);
        m_rpmPumpParam.SetValue(rpm);
        // Acts only when the rev-cut flag changes, so the limiter event is started once per cut.
        if (m_lastRevState != raceCar.pelvaLix.isRevCut)
        {
            m_lastRevState = raceCar.pelvaLix.isRevCut;
            if (m_lastRevState)
            {
                revLimiterNode.Start();
            }
            else
            {
                revLimiterNode.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }
        // Averages the angular speed of the enabled rear wheels; when neither is enabled the value
        // is 0.
        int num4 = 0;
        float value2 = 0f;
        PelvaLix.Wheel wheel = pelvaLix.GetWheel(PelvaLix.WheelIndex.RearRight);
        if (wheel.enabled)
        {
            value2 += wheel.w;
            num4++;
        }
        wheel = pelvaLix.GetWheel(PelvaLix.WheelIndex.RearLeft);
        if (wheel.enabled)
        {
            value2 += wheel.w;
            num4++;
        }
        if (num4 > 0)
        {
            value2 /= (float)num4;
        }
        m_wheelRotationParam.SetValue(value2);
    }

    /// <summary>
    /// Consults the saved per-profile setting only when both cars exist, prefs are loaded and the
    /// car supports a wastegate.
    /// </summary>
    private bool CheckWasteGate(RaceCar car)
    {
        if (car == null || raceCar == null)
        {
            return false;
        }
        if (m_prefs == null || m_prefs.carSettings == null)
        {
            return false;
        }
        if (car.isWasteGateAvailable)
        {
            return m_prefs.carSettings.GetWastegate(raceCar.carId, raceCar.profileMetaInfo?.name);
        }
        return false;
    }

    public void PlayIgnitionSound()
    {
        SetSoundTo(m_ignitionNode, play: true);
    }

    public void StopIgnitionSound()
    {
        SetSoundTo(m_ignitionNode, play: false);
    }

    public void PlayStarterSound()
    {
        SetSoundTo(m_starterNode, play: true);
    }

    public void StopStarterSound()
    {
        SetSoundTo(m_starterNode, play: false);
    }

    public void PlayPumpSound()
    {
        SetSoundTo(m_fuelPumpNode, play: true);
    }

    public void StopPumpSound()
    {
        SetSoundTo(m_fuelPumpNode, play: false);
    }

    /// <summary>
    /// Playing does nothing if the event is already playing or starting, and stopping always fades
    /// out. A null node, left by a failed creation, is ignored.
    /// </summary>
    private static void SetSoundTo(FMODEventNode node, bool play)
    {
        if (node != null)
        {
            if (play && node.IsPlaying())
            {
                return;
            }
            if (play)
            {
                node.Start();
            }
            else
            {
                node.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }
    }
}
