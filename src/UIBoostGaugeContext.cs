using Binding;
using Binding.Base;
using UnityEngine;

// The turbo boost gauge of the race HUD: the watched car's boost against its maximum; hidden for a car
// without a turbo.
public class UIBoostGaugeContext : BehaviourBindingTarget
{
	private readonly FloatProperty m_boost = new FloatProperty(0f);
	private readonly FloatProperty m_maxBoost = new FloatProperty(1f);
	private readonly BoolProperty m_visible = new BoolProperty(false);

	private RaceCar m_car;

	public void SetCar(RaceCar car, bool force)
	{
		if (car == m_car && !force)
		{
			return;
		}
		m_car = car;
		m_boost.value = 0f;
		m_visible.value = car != null && car.pelvaLix != null && car.pelvaLix.engineTurboCharged;
	}

	private void Update()
	{
		if (m_car == null || m_car.pelvaLix == null || !m_visible.value)
		{
			return;
		}
		m_car.pelvaLix.GetEngineTurboParams(out float boost, out float maxBoost, out float _);
		m_maxBoost.value = Mathf.Max(maxBoost, 0.01f);
		m_boost.value = Mathf.Clamp(boost, 0f, m_maxBoost.value);
	}
}
