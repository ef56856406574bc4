/*
 * Drives a drift-angle HUD gauge from a car and its drift controller, pushing results into
 * bindable properties every LateUpdate. Both Init and SetCar must be called before anything shows.
 * Until then, or while the inclinometer preference is Off and the preference check is active, the
 * gauge's alpha is held at zero. Refresh derives the shown angle, tilt and fill, then FadeAndFill
 * sets opacity by preference mode and tints the arrow toward red near the limit.
 */
using Binding;
using Binding.Base;
using PrefsModels;
using UnityEngine;

public class UIHUDDriftAnglesContext : BehaviourBindingTarget
{
	protected PrefsModels.GlobalModel m_globals;

	private DriftController m_driftController;

	private RaceCar m_raceCar;

	private readonly IntProperty m_angleNum = new IntProperty(0);

	private readonly FloatProperty m_imgFillVal = new FloatProperty(0f);

	private readonly FloatProperty m_angleCar = new FloatProperty(0f);

	private readonly FloatProperty m_alpha = new FloatProperty(0f);

	private readonly ColorProperty m_arrowColor = new ColorProperty(Color.white);

	private float m_driftAngle;

	private float m_speed;

	private const float maxLimit = 120f;

	private bool m_needForceUpdate = true;

	private Color idleColor = Color.white;

	private Color limitColor = Color.red;

	private const float angleMax = 20f;

	private const float fadeInSpeed = 2f;

	private const float fadeOutSpeed = 5f;

	private const float preLimitValue = 85f;

	private float dtTemp;

	private void OnDisable()
	{
		m_alpha.value = 0f;
		m_angleNum.value = 0;
		m_imgFillVal.value = 0f;
		m_angleCar.value = 0f;
		m_arrowColor.value = idleColor;
	}

	public void Init(PrefsModels.GlobalModel globals, DriftController driftController)
	{
		m_globals = globals;
		m_driftController = driftController;
	}

	public void SetCar(RaceCar raceCar, bool ignorePrefsSetting = false)
	{
		m_raceCar = raceCar;
		// Passing true clears the flag, so LateUpdate keeps refreshing even when the inclinometer
		// preference is Off.
		m_needForceUpdate = !ignorePrefsSetting;
	}

	private void LateUpdate()
	{
		// Any missing piece, or Off mode with the check active, skips the computation and only
		// hides the gauge.
		if ((m_globals?.inclinometerMode == PrefsModels.GlobalModel.InclinometerMode.Off && m_needForceUpdate) || !m_driftController || !m_raceCar)
		{
			if (m_alpha.value > 0f)
			{
				m_alpha.value = 0f;
			}
		}
		else
		{
			Refresh(UnityEngine.Time.deltaTime);
		}
	}

	private void Refresh(float dt)
	{
		m_driftController.CalcDriftAngleAndForwardSide(out var angle, out var state, m_raceCar);
		m_driftAngle = Mathf.Clamp(angle, 0f, 120f);
		m_speed = m_raceCar.pelvaLix.speedKMH;
		// In reverse with a Fail state the angle is measured from the opposite direction; e.g. 170
		// degrees becomes 10.
		if (m_raceCar.pelvaLix.gear == -1 && state == DriftController.MovementType.Fail)
		{
			m_driftAngle = Mathf.Clamp(180f - angle, 0f, 120f);
		}
		if (m_speed <= 0.5f || (bool)m_raceCar.offRoad)
		{
			m_angleNum.value = Mathf.FloorToInt(0f);
			m_angleCar.value = Mathf.LerpAngle(m_angleCar.value, 0f, dt);
		}
		else
		{
			m_angleNum.value = Mathf.FloorToInt(m_driftAngle);
			// Maps 0..120 degrees onto 0..20 degrees of tilt, signed by the controller; e.g. 60
			// gives 10.
			m_angleCar.value = (float)m_driftController.signAngle * Mathf.Lerp(0f, 20f, m_driftAngle / 120f);
		}
		m_imgFillVal.value = m_angleNum.value;
		FadeAndFill(dt);
	}

	private void FadeAndFill(float dt)
	{
		if (m_globals.inclinometerMode == PrefsModels.GlobalModel.InclinometerMode.On)
		{
			if (m_alpha.value < 1f)
			{
				m_alpha.value = 1f;
			}
		}
		else if (m_globals.inclinometerMode == PrefsModels.GlobalModel.InclinometerMode.AutoHide)
		{
			// AutoHide fades in at rate 5 while this or another car drifts, and fades out at rate
			// 2 otherwise.
			float target = 0f;
			float speed = 2f;
			if (m_driftController.isDrift || m_driftController.isDriftOtherCar(m_raceCar))
			{
				target = 1f;
				speed = 5f;
			}
			m_alpha.value = Mathf.Lerp(m_alpha.value, target, dt * speed);
		}
		// From 85 to 120 degrees the tint rises linearly from 0 to 1 (e.g. 102.5 gives 0.5); below
		// 85 it decays toward white over time.
		if (m_speed <= 0.5f)
		{
			dtTemp = 0f;
		}
		else if (m_driftAngle >= 85f)
		{
			dtTemp = (m_driftAngle - 85f) / 35f;
		}
		else
		{
			dtTemp = Mathf.Lerp(dtTemp, 0f, dt);
		}
		m_arrowColor.value = Color.Lerp(idleColor, limitColor, dtTemp);
	}
}
