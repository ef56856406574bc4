using System;
using System.Collections.Generic;

// Number helpers: rounding to a step with a chosen mode, lerp and clamp of tick times, and a moving average.
public static class MathTools
{
	public enum RoundMode
	{
		// to the nearest step, halves up
		HalfUp,
		// down to the step below
		RndDown,
		// up to the step above
		RndUp
	}

	// the average of the last values added
	public class SimpleMovingAvgFilter
	{
		private readonly Queue<float> m_values = new Queue<float>();
		private readonly int m_size;
		private float m_sum;

		public SimpleMovingAvgFilter(int size)
		{
			m_size = Math.Max(1, size);
		}

		// the average of the values kept (0 when none)
		public float value
		{
			get { return m_values.Count > 0 ? m_sum / m_values.Count : 0f; }
		}

		public void AddValue(float value)
		{
			m_values.Enqueue(value);
			m_sum += value;
			if (m_values.Count > m_size)
				m_sum -= m_values.Dequeue();
		}

		public void Clear()
		{
			m_values.Clear();
			m_sum = 0f;
		}
	}

	public static float Round(float value, RoundMode mode)
	{
		return Round(value, 1f, mode);
	}

	// the value as a multiple of the step
	public static float Round(float value, float step, RoundMode mode)
	{
		if (step <= 0f)
			return value;
		double steps = value / (double)step;
		switch (mode)
		{
			case RoundMode.RndDown:
				steps = Math.Floor(steps);
				break;
			case RoundMode.RndUp:
				steps = Math.Ceiling(steps);
				break;
			default:
				steps = Math.Floor(steps + 0.5);
				break;
		}
		return (float)(steps * step);
	}

	public static long Lerp(long from, long to, float t)
	{
		return from + (long)Math.Round((to - from) * (double)t);
	}

	public static long Clamp(long value, long min, long max)
	{
		if (value < min)
			return min;
		return value > max ? max : value;
	}
}
