using UnityEngine;

// A brake light of a car model: it lights while the car brakes.
public class StopLightFx : MonoBehaviour
{
	private const float BRAKE_THRESHOLD = 0.05f;

	private RaceCar m_car;
	private Renderer m_renderer;

	public bool isLit { get; private set; }

	private void Awake()
	{
		m_car = GetComponentInParent<RaceCar>();
		m_renderer = GetComponent<Renderer>();
	}

	private void Update()
	{
		isLit = m_car != null && m_car.pelvaLix != null && m_car.pelvaLix.brake > BRAKE_THRESHOLD;
		if (m_renderer != null)
		{
			m_renderer.enabled = isLit;
		}
	}
}
