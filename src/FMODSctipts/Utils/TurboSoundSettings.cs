using UnityEngine;

namespace FMODSctipts.Utils
{
	// How the turbo sounds: the turbine's speed from the engine's power and the boost, how slowly it spins up
	// and down, and when the blow-off valve sounds (the least boost, the lag after the throttle lifts).
	public class TurboSoundSettings : ScriptableObject
	{
		// seconds the turbine takes to slow down and to spin up over its whole range
		public float brakingInertia = 0.8f;
		public float acceleratingInertia = 0.4f;
		// the share of the turbine's speed that comes from the power (the rest from the boost)
		public float powerWeight = 0.4f;
		public float blowOffMinValue = 0.3f;
		public float blowOffLagSec = 0.05f;

		public static TurboSoundSettings Default
		{
			get
			{
				var settings = CreateInstance<TurboSoundSettings>();
				settings.name = "TurboSoundSettings";
				return settings;
			}
		}

		// the turbine's speed 0..1
		public float CalculateTurboRPM(float powerNormalized, float boostNormalized)
		{
			float weight = Mathf.Clamp01(powerWeight);
			return Mathf.Clamp01(Mathf.Clamp01(powerNormalized) * weight + Mathf.Clamp01(boostNormalized) * (1f - weight));
		}
	}
}
