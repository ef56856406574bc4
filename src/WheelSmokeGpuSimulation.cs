using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

// The tyre smoke simulation (the GPU's work in the game, done here on the CPU): each frame the emitters of the
// cars write their cars, wheels and new puffs into the step's state; the puffs live for a while, drift with
// the air and rise; a car's smoke is cleared on request. The simulation starts with its first emitter.
public class WheelSmokeGpuSimulation : MonoBehaviour
{
	private const float LIFETIME = 4f;
	private const float RISE_SPEED = 0.6f;
	private const float DRAG = 1.5f;
	private const int MAX_PARTICLES = 20000;

	public struct Particle
	{
		public float3 position;
		public float3 velocity;
		public float age;
		public uint color;
		public uint carId;
	}

	private static WheelSmokeGpuSimulation m_instance;
	private static Action<WheelGpuEmissionState> m_onGpuEmissionStep;
	private static Action<CarSmokeClearState> m_collectGpuClearRequests;

	private readonly WheelGpuEmissionState m_state = new WheelGpuEmissionState();
	private readonly CarSmokeClearState m_clearState = new CarSmokeClearState();
	private readonly List<Particle> m_particles = new List<Particle>();

	public static event Action<WheelGpuEmissionState> OnGpuEmissionStep
	{
		add
		{
			EnsureInstance();
			m_onGpuEmissionStep += value;
		}
		remove => m_onGpuEmissionStep -= value;
	}

	public static event Action<CarSmokeClearState> CollectGpuClearRequests
	{
		add
		{
			EnsureInstance();
			m_collectGpuClearRequests += value;
		}
		remove => m_collectGpuClearRequests -= value;
	}

	public static int particleCount => m_instance != null ? m_instance.m_particles.Count : 0;

	// the puffs alive now, oldest first
	public static IReadOnlyList<Particle> particles => m_instance != null ? m_instance.m_particles : (IReadOnlyList<Particle>)Array.Empty<Particle>();

	private static void EnsureInstance()
	{
		if (m_instance == null)
		{
			var go = new GameObject("WheelSmokeGpuSimulation");
			DontDestroyOnLoad(go);
			m_instance = go.AddComponent<WheelSmokeGpuSimulation>();
		}
	}

	private void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	private void LateUpdate()
	{
		float dt = Time.deltaTime;

		m_clearState.Requests.Clear();
		m_collectGpuClearRequests?.Invoke(m_clearState);
		if (m_clearState.Requests.Count > 0)
		{
			m_particles.RemoveAll(p => m_clearState.Requests.Contains(p.carId));
		}

		for (int i = m_particles.Count - 1; i >= 0; i--)
		{
			Particle particle = m_particles[i];
			particle.age += dt;
			if (particle.age >= LIFETIME)
			{
				m_particles.RemoveAt(i);
				continue;
			}
			particle.velocity *= math.max(0f, 1f - DRAG * dt);
			particle.position += (particle.velocity + new float3(0f, RISE_SPEED, 0f)) * dt;
			m_particles[i] = particle;
		}

		m_state.BeginStep();
		m_onGpuEmissionStep?.Invoke(m_state);
		int spawned = math.min(m_state.ActiveId, m_state.SpawnData.Length);
		for (int i = 0; i < spawned && m_particles.Count < MAX_PARTICLES; i++)
		{
			EmittingSpot spot = m_state.SpawnData[i];
			SmokeWheel wheel = m_state.WheelsData[math.min((int)spot.wheelID, m_state.WheelsData.Length - 1)];
			m_particles.Add(new Particle
			{
				position = spot.contactPoint,
				velocity = wheel.velocity * (0.3f + 0.4f * spot.randomSeed) + wheel.outside * spot.splashMix,
				age = 0f,
				color = wheel.smokeColor,
				carId = spot.wheelID >> 2
			});
		}
	}
}
