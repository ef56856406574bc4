/*
 * Poses a steering wheel from the car's smoothed steer by freezing the animator and jumping its
 * clip to a normalized time every frame.
 */
using UnityEngine;

public class SteeringWheelRotator : MonoBehaviour
{
	static readonly int m_animWheelRotation = Animator.StringToHash("WheelRotation");

	private Animator m_animator;
	private RaceCar m_raceCar;

	private void Awake()
	{
		m_animator			=	GetComponent<Animator>();
		m_animator.speed	=	0;

		m_raceCar			=	GetComponentInParent<RaceCar>();
		// Without a RaceCar parent the component disables itself, so Update never reads a null
		// car.
		if (!m_raceCar)
			enabled			=	false;
	}

	private void Update()
	{
		// A steer of -1 maps to time 1, a steer of 0 to 0.5, and a steer of 1 to 0.
		float stateTime = m_raceCar.GetSmoothSteer() * -0.5f + 0.5f;
		m_animator.Play(m_animWheelRotation, 0, stateTime);
	}
}
