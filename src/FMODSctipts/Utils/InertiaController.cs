using UnityEngine;

namespace FMODSctipts.Utils
{
	// A value that follows its target with inertia: it takes the braking time to fall over the whole range
	// and the accelerating time to rise over it.
	public class InertiaController
	{
		private readonly float m_brakingInertia;
		private readonly float m_acceleratingInertia;

		public float value { get; private set; }

		public InertiaController(float brakingInertia, float acceleratingInertia)
		{
			m_brakingInertia = Mathf.Max(0.0001f, brakingInertia);
			m_acceleratingInertia = Mathf.Max(0.0001f, acceleratingInertia);
		}

		// the step grows with the square of the distance to the target (scaled by factor), so the value closes in
		// fast from far and settles softly
		public float UpdateValueQuadratic(float target, float dt, float factor)
		{
			float time = target > value ? m_acceleratingInertia : m_brakingInertia;
			float distance = Mathf.Abs(target - value);
			float speed = (1f + factor * distance * distance) / time;
			value = Mathf.MoveTowards(value, target, speed * dt);
			return value;
		}
	}
}
