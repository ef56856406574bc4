using GameInput;
using Rewired;
using UnityEngine;

// What the PC wheel backends (LogitechFeedback, DirectInputFeedback) share: the wheel they drive is a
// connected Rewired joystick that the game sees as a wheel with force feedback allowed and that the backend
// supports; the forces asked for are scaled by the player's force-feedback gain, the impact and surface
// effects fade out, and each update the resulting force is what goes to the wheel (forceOutput) while the
// surface rumble goes to its motors.
public abstract class WheelFeedbackBase : IForceFeedbackSystem
{
	private const float IMPACT_FADE_PER_SECOND = 4f;
	private const float SURFACE_FADE_PER_SECOND = 1f;

	private Joystick m_wheel;
	private bool m_enabled;
	private float m_constantForce;
	private float m_impact;
	private float m_grass;
	private float m_gravel;
	private float m_lastUpdateTime = -1f;

	public bool isInitiated { get; private set; }

	// the force sent to the wheel at the last update, -1..1
	public float forceOutput { get; private set; }

	public Joystick wheel
	{
		get { return m_wheel; }
	}

	// the devices this backend can drive
	protected abstract bool IsSupportedWheel(Joystick joystick);

	public void Initialize()
	{
		m_wheel = FindWheel();
		isInitiated = true;
	}

	private Joystick FindWheel()
	{
		foreach (Controller controller in ReInput.controllers.Controllers)
		{
			var joystick = controller as Joystick;
			if (joystick != null && joystick.isConnected && IsWheel(joystick))
				return joystick;
		}
		return null;
	}

	private bool IsWheel(Joystick joystick)
	{
		ControllerMetaInfo meta = joystick.GetMetaInfo();
		return meta != null && meta.deviceType == GameInput.DeviceType.Wheel && !meta.disableFFB && IsSupportedWheel(joystick);
	}

	public bool IsFFBWheelExist()
	{
		return m_wheel != null && m_wheel.isConnected;
	}

	public bool IsThisDeviceController(Controller controller)
	{
		return controller != null && controller == m_wheel;
	}

	public void Enable()
	{
		m_enabled = true;
	}

	public void Disable()
	{
		StopEffects(true);
		m_enabled = false;
	}

	protected virtual float gain
	{
		get { return InputManager.settings.Params.wheelParams.forceFeedback; }
	}

	public void SetConstantForce(float k)
	{
		m_constantForce = Mathf.Clamp(k, -1f, 1f) * gain;
	}

	public void PlayImpactEffect(float k)
	{
		m_impact = Mathf.Max(m_impact, Mathf.Abs(k) * gain);
	}

	public void PlayGrassSurfaceEffect(float k)
	{
		m_grass = Mathf.Max(m_grass, k * gain);
	}

	public void PlayGravelSurfaceEffect(float k)
	{
		m_gravel = Mathf.Max(m_gravel, k * gain);
	}

	public void StopEffects(bool instant = true)
	{
		m_constantForce = 0f;
		m_impact = 0f;
		m_grass = 0f;
		m_gravel = 0f;
		if (instant)
			Send(0f, 0f);
	}

	public void Update()
	{
		float now = Time.realtimeSinceStartup;
		float dt = m_lastUpdateTime < 0f ? 0f : now - m_lastUpdateTime;
		m_lastUpdateTime = now;
		if (!m_enabled || !IsFFBWheelExist())
		{
			forceOutput = 0f;
			return;
		}

		float sign = m_constantForce < 0f ? -1f : 1f;
		float force = Mathf.Clamp(m_constantForce + sign * m_impact, -1f, 1f);
		Send(force, Mathf.Clamp01(m_grass + m_gravel));

		m_impact = Mathf.Max(0f, m_impact - IMPACT_FADE_PER_SECOND * dt);
		m_grass = Mathf.Max(0f, m_grass - SURFACE_FADE_PER_SECOND * dt);
		m_gravel = Mathf.Max(0f, m_gravel - SURFACE_FADE_PER_SECOND * dt);
	}

	private void Send(float force, float rumble)
	{
		forceOutput = force;
		if (m_wheel != null && m_wheel.supportsVibration)
			m_wheel.SetVibration(rumble, rumble);
	}
}
