using UnityEngine;

// A needle or the steering wheel inside the car: it turns about its axis with the car's steering, rpm or speed.
public class CarInteriorRotatingPart : MonoBehaviour
{
	public enum RotatingPart
	{
		DrivingWheel,
		TahoArrow,
		SpeedArrow
	}

	public RotatingPart part;
	public float maxAngle;
	public float maxValue;
	public Vector3 axis;

	private RaceCar m_car;
	private Quaternion m_initialRotation;

	private void Awake()
	{
		m_car = GetComponentInParent<RaceCar>();
		m_initialRotation = transform.localRotation;
	}

	private void Update()
	{
		if (m_car == null || m_car.pelvaLix == null)
		{
			return;
		}
		float angle;
		switch (part)
		{
			case RotatingPart.DrivingWheel:
				angle = m_car.pelvaLix.steer * maxAngle;
				break;
			case RotatingPart.TahoArrow:
				angle = Mathf.Clamp01(m_car.pelvaLix.rpm / maxValue) * maxAngle;
				break;
			default:
				angle = Mathf.Clamp01(m_car.pelvaLix.speedKMH / maxValue) * maxAngle;
				break;
		}
		transform.localRotation = m_initialRotation * Quaternion.AngleAxis(angle, axis);
	}
}
