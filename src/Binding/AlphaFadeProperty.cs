using UnityEngine;

namespace Binding
{
	// An opacity that fades: setting value starts a fade from the current opacity to it over fadeTime seconds
	// (unscaled time); SetForce jumps there at once. The bound view shows current.
	public class AlphaFadeProperty : FloatProperty
	{
		public float fadeTime = 0.25f;

		private float m_from;
		private float m_startTime;
		private float m_duration;

		public AlphaFadeProperty() : base(0f)
		{
		}

		public AlphaFadeProperty(float startValue) : base(startValue)
		{
			m_from = startValue;
		}

		// the opacity now, on its way to value
		public float current
		{
			get
			{
				if (m_duration <= 0f)
					return GetValue();
				float t = Mathf.Clamp01((Time.unscaledTime - m_startTime) / m_duration);
				return Mathf.Lerp(m_from, GetValue(), t);
			}
		}

		protected override bool IsValueDifferent(float value)
		{
			if (!base.IsValueDifferent(value))
				return false;
			// a new target: the fade starts from where the opacity is now
			m_from = current;
			m_startTime = Time.unscaledTime;
			m_duration = fadeTime;
			return true;
		}

		public void SetForce(float alpha)
		{
			m_duration = 0f;
			m_from = alpha;
			value = alpha;
			m_duration = 0f;
		}
	}
}
