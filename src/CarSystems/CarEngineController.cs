using UnityEngine;

namespace CarSystems
{
	// The ignition and starter of a car's engine. With the ignition on, the starter cranks the engine for a
	// moment and it runs; without ignition it stops. A network car follows the states its owner sends.
	public class CarEngineController
	{
		// how long the starter cranks before the engine runs, s
		public const float CRANK_TIME = 0.8f;

		private readonly RaceCar m_car;
		private float m_starterTime = -1f;

		public CarEngineController(RaceCar car)
		{
			m_car = car;
		}

		public bool isIgnitionOn { get; private set; }

		public bool isStarterOn => m_starterTime >= 0f;

		// when the starter was turned last (game time, s)
		public float engineStartTime { get; private set; }

		// the engine warning light: ignition on, engine not running
		public bool checkEngine => isIgnitionOn && !engineWorking;

		public bool engineWorking => m_car != null && m_car.pelvaLix.isEngineWorks;

		public void SetIgnition(bool on)
		{
			isIgnitionOn = on;
			if (!on)
			{
				StopEngine();
			}
		}

		// the engine runs at once (a network car whose owner's engine runs passes network = true)
		public void ForceStartEngine(bool network = false)
		{
			isIgnitionOn = true;
			m_starterTime = -1f;
			m_car.pelvaLix.starter = 0f;
			m_car.pelvaLix.isEngineWorks = true;
		}

		// the engine of the garage car runs at once, with no starter sound
		public void ForceStartEngineGarage()
		{
			ForceStartEngine();
		}

		public void ShutdownEngine()
		{
			isIgnitionOn = false;
			StopEngine();
		}

		public void ShutdownEngineNetwork()
		{
			StopEngine();
		}

		// before a competition starts: ignition on and the starter cranks
		public void StartEnginePrecombat()
		{
			isIgnitionOn = true;
			TurnStarter(Time.time);
		}

		// the player left the starting grid: the engine stops
		public void PrecombatLeft()
		{
			ShutdownEngine();
		}

		public void SetNetworkIgnition(bool on)
		{
			isIgnitionOn = on;
			if (!on)
			{
				StopEngine();
			}
		}

		public void StarterNetwork(bool starterOn, float startTime)
		{
			if (starterOn && !isStarterOn)
			{
				TurnStarter(startTime);
			}
			else if (!starterOn)
			{
				m_starterTime = -1f;
				m_car.pelvaLix.starter = 0f;
			}
		}

		// RaceCar calls it every frame
		public void Update(float time)
		{
			if (!isStarterOn)
			{
				return;
			}
			if (!isIgnitionOn)
			{
				m_starterTime = -1f;
				m_car.pelvaLix.starter = 0f;
				return;
			}
			if (time - m_starterTime >= CRANK_TIME)
			{
				m_starterTime = -1f;
				m_car.pelvaLix.starter = 0f;
				m_car.pelvaLix.isEngineWorks = true;
			}
			else
			{
				m_car.pelvaLix.starter = 1f;
			}
		}

		private void TurnStarter(float time)
		{
			engineStartTime = time;
			m_starterTime = time;
			m_car.pelvaLix.starter = 1f;
		}

		private void StopEngine()
		{
			m_starterTime = -1f;
			m_car.pelvaLix.starter = 0f;
			m_car.pelvaLix.isEngineWorks = false;
			m_car.pelvaLix.rpm = 0f;
		}
	}
}
