/*
 * Drives exhaust smoke particles from the engine's current power. Enabling finds the parent car,
 * clones the provider's smoke prefab onto each exhaust point and precomputes the inverse of the
 * car's maximum power. Each update eases a smoothed power value toward the engine's and maps its
 * fraction of maximum onto colour, emission rate and start speed between the low and high
 * settings. Disabling destroys the clones.
 */
using System;
using PelvaLix;
using UnityEngine;

[AddComponentMenu("Car/ExhaustSmoke")]
public class ExhaustSmoke : PelvaLix.BaseScript
{
    public Color lowPowerSmokeColor = Color.gray;

    public Color highPowerSmokeColor = Color.black;

    public float lowPowerEmissionRate = 10f;

    public float highPowerEmissionRate = 100f;

    public float lowPowerStartSpeed = 1f;

    public float highPowerStartSpeed = 2f;

    [SerializeField]
    private Transform[] m_exhaustPoints;

    private ParticleSystem[] m_particles;

    private PelvaLix.Car m_car;

    /// <summary>
    /// Reciprocal of maximum power, so each update multiplies instead of dividing.
    /// </summary>
    private float m_maxPowerInv;

    private float m_currentPower;

    protected override bool OnEnableHandler()
    {
        if (!m_car)
        {
            m_car = GetComponentInParent<PelvaLix.Car>();
            if (!m_car)
            {
                return false;
            }
        }
        // Without a provider no particles are created, enabling still succeeds, and UpdateHandler
        // stops before touching particles.
        if (CarResourceProvider.instance)
        {
            CarResourceProvider carResourceProvider = CarResourceProvider.instance;
            if (!carResourceProvider.exhaustSmoke)
            {
                return false;
            }
            m_particles = new ParticleSystem[m_exhaustPoints.Length];
            for (int i = 0; i < m_exhaustPoints.Length; i++)
            {
                m_particles[i] = CreateParticles(carResourceProvider.exhaustSmoke, m_exhaustPoints[i]);
                m_particles[i].Play();
            }
        }
        m_car.CalcMaxPowerMaxTorque(out var maxPower, out var _, out var _, out var _);
        m_maxPowerInv = 1f / maxPower;
        return true;
    }

    protected override void OnDisableHandler()
    {
        if (m_particles != null)
        {
            for (int i = 0; i < m_particles.Length; i++)
            {
                DestroyParticles(ref m_particles[i]);
            }
        }
        m_particles = null;
    }

    protected override void UpdateHandler(float dt)
    {
        float enginePower = m_car.engineCurPower;
        // Moves at most 1000 power units per second. For example, going from 0 toward 300 with dt
        // 0.1 reaches 100.
        m_currentPower = Mathf.MoveTowards(m_currentPower, enginePower, dt * 1000f);
        // Example: max power 400 and smoothed power 200 give t 0.5, which with the default
        // settings means an emission rate of 55 and a start speed of 1.5.
        float t = Mathf.Clamp01(m_currentPower * m_maxPowerInv);
        Color startColor = Color.Lerp(lowPowerSmokeColor, highPowerSmokeColor, t);
        float emissionRate = Mathf.Lerp(lowPowerEmissionRate, highPowerEmissionRate, t);
        float startSpeed = Mathf.Lerp(lowPowerStartSpeed, highPowerStartSpeed, t);
        if (m_particles == null)
        {
            return;
        }
        for (int i = 0; i < m_particles.Length; i++)
        {
            ParticleSystem particle = m_particles[i];
            particle.startColor = startColor;
            particle.emissionRate = emissionRate;
            particle.startSpeed = startSpeed;
        }
    }

    private static ParticleSystem CreateParticles(ParticleSystem prefab, Transform parent)
    {
        ParticleSystem particleSystem = UnityEngine.Object.Instantiate(prefab);
        // Parenting first and then zeroing the local pose places the clone exactly at the exhaust
        // point, with its orientation.
        particleSystem.transform.parent = parent;
        particleSystem.transform.localPosition = Vector3.zero;
        particleSystem.transform.localRotation = Quaternion.identity;
        return particleSystem;
    }

    private static void DestroyParticles(ref ParticleSystem ps)
    {
        if ((bool)ps)
        {
            UnityEngine.Object.Destroy(ps.gameObject);
            // Nulling through ref also clears the caller's array slot.
            ps = null;
        }
    }
}
