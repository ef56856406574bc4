/*
 * Cuts throttle near the engine's rev limit before each simulation step and fires exhaust pop
 * sounds when the limit is reached. Enabling subscribes RevControl to the simulator's
 * pre-simulation event and registers console commands that retune the two biases and smooth mode.
 * Start caches the pop emitters that Play triggers. m_gateRPM carries state between steps:
 * reaching the limit lowers it, and it returns to maxRPM once rpm falls to or below it.
 */
using PelvaLix;
using UnityEngine;

public class CarCustomRevLimiter : PelvaLix.BaseScript
{
    private const float maxRPM = 15000f;

    public float revBias = 200f;

    private float m_carXrevBias = 50f;

    private float m_revLim = 1000f;

    private float m_gateRPM = 15000f;

    public bool smoothMode = false;

    private RaceCar m_raceCar;

    private PelvaLix.Car m_pelvalix;

    private FMODPopExhaust[] m_popSounds = new FMODPopExhaust[0];

    public RaceCar raceCar => m_raceCar ?? (m_raceCar = GetComponentInParent<RaceCar>());

    protected override bool OnEnableHandler()
    {
        if (!raceCar)
        {
            return false;
        }
        m_pelvalix = raceCar.pelvaLix;
        Singletone<Simulator>.instance.OnPreSimulationEvent += RevControl;
        GameConsole.SetCmd("x_rcarxBias", delegate
        {
            var result = 0;
            // A failed parse leaves 0, so the field is set to 0.
            int.TryParse(GameConsole.cmdArgs[1], out result);
            m_carXrevBias = result;
        });
        GameConsole.SetCmd("x_rBias", delegate
        {
            var result2 = 0;
            int.TryParse(GameConsole.cmdArgs[1], out result2);
            revBias = result2;
        });
        GameConsole.SetCmd("x_rSmooth", delegate
        {
            var result3 = 0;
            int.TryParse(GameConsole.cmdArgs[1], out result3);
            smoothMode = result3 != 0;
        });
        return base.OnEnableHandler();
    }

    protected void Start()
    {
        m_popSounds = raceCar.GetComponentsInChildren<FMODPopExhaust>();
    }

    protected override void OnDisableHandler()
    {
        if ((bool)m_pelvalix)
        {
            Singletone<Simulator>.instance.OnPreSimulationEvent -= RevControl;
        }
        base.OnDisableHandler();
    }

    private void Play()
    {
        FMODPopExhaust[] popSounds = m_popSounds;
        foreach (FMODPopExhaust popSound in popSounds)
        {
            if (popSound.enabled)
            {
                popSound.PlayRevLimit();
            }
        }
    }

    protected void RevControl()
    {
        m_revLim = m_pelvalix.engineRevLimiter;
        // Example: limiter 8000, m_carXrevBias 50, revBias 200; rpm 8000 is clamped to 7950 and
        // the gate drops to 7800, so throttle stays cut until rpm falls to 7800 or lower.
        if (m_pelvalix.rpm >= m_revLim - m_carXrevBias)
        {
            m_pelvalix.rpm = m_revLim - m_carXrevBias;
            m_gateRPM = m_revLim - revBias;
            Play();
        }
        if (m_pelvalix.rpm > m_gateRPM)
        {
            // In smooth mode throttle is scaled by the remaining headroom over the gate. With the
            // numbers above, (8000 - 7950) / 7800 leaves about 0.6 percent of it.
            m_pelvalix.accelerate = (smoothMode ? (m_pelvalix.accelerate * (m_revLim - m_pelvalix.rpm) / m_gateRPM) : 0f);
        }
        else
        {
            m_gateRPM = maxRPM;
        }
    }
}
