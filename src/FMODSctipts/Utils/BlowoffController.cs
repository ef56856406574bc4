using System;

namespace FMODSctipts.Utils
{
	// Decides when the blow-off valve sounds: the throttle is lifted sharply while there is boost. It tells
	// the caller to play (true) on the lift and to stop (false) once the throttle is pressed again.
	public class BlowoffController
	{
		// throttle fall per second that counts as a lift
		private const float LIFT_SPEED = 3f;
		private const float PRESSED_THROTTLE = 0.5f;
		private const float MIN_BOOST = 0.05f;

		private float m_lastThrottle;
		private bool m_hasLast;

		public void Update(bool isPlaying, float throttle, float boost, float dt, Action<bool> onToggle)
		{
			if (!m_hasLast)
			{
				m_lastThrottle = throttle;
				m_hasLast = true;
				return;
			}
			float fall = dt > 0f ? (m_lastThrottle - throttle) / dt : 0f;
			m_lastThrottle = throttle;
			if (!isPlaying && fall > LIFT_SPEED && boost > MIN_BOOST)
			{
				onToggle?.Invoke(true);
			}
			else if (isPlaying && throttle > PRESSED_THROTTLE)
			{
				onToggle?.Invoke(false);
			}
		}
	}
}
