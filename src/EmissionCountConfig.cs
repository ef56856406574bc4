using System;
using UnityEngine;

// How much tyre smoke a hot tyre makes: by its temperature (a rate and a transparency, each a curve over the
// temperature 0..1, with a random spread) and by the distance it moved (up to a distance), puffs per second.
[Serializable]
public struct EmissionCountConfig
{
	// a curve through points (x ascending), straight between them
	[Serializable]
	public struct Curve
	{
		public Vector2[] keys;

		public Curve(params Vector2[] keys)
		{
			this.keys = keys;
		}

		public float Evaluate(float x)
		{
			if (keys == null || keys.Length == 0)
			{
				return 0f;
			}
			if (x <= keys[0].x)
			{
				return keys[0].y;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (x <= keys[i].x)
				{
					float t = Mathf.InverseLerp(keys[i - 1].x, keys[i].x, x);
					return Mathf.Lerp(keys[i - 1].y, keys[i].y, t);
				}
			}
			return keys[keys.Length - 1].y;
		}
	}

	public float MaxEmissionDistance;
	public Curve TemperatureEmissionRate;
	public Curve TemperatureTransparentFactor;
	public Vector2 TemperatureEmissionVariation;
	public Vector2 ParticlesPerDistanceVariation;

	public static EmissionCountConfig Default => new EmissionCountConfig
	{
		MaxEmissionDistance = 1f,
		TemperatureEmissionRate = new Curve(new Vector2(0f, 0f), new Vector2(1f, 60f)),
		TemperatureTransparentFactor = new Curve(new Vector2(0f, 0.2f), new Vector2(1f, 1f)),
		TemperatureEmissionVariation = new Vector2(0.8f, 1.2f),
		ParticlesPerDistanceVariation = new Vector2(10f, 20f)
	};
}
