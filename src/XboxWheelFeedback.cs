/*
 * Wheel force feedback backend built on a Rewired custom controller, feeding effects through a
 * RawForceCalculator whose output goes to SetRawForce. isInitiated and IsFFBWheelExist are
 * constant false, so Update never advances the calculator and the flag reset in StopEffects is
 * never reached. Initialize must run before the effect and stop methods, which use the calculator
 * without a null check, and it leaves the backend disabled until Enable is called.
 */
using Rewired;
using UnityEngine;

public class XboxWheelFeedback : IForceFeedbackSystem
{
	private const int XBOX_WHEEL_CTRL_ID = 5;
	private const int MAX_FFB_SENDING_PER_FRAME = 8;
	private const float GLOBAL_XBOX_FFB_FACTOR = 0.4f;

	private bool m_isDisabled;
	private RawForceCalculator m_rawForceCalculator;
	private int m_oneFrameFFBSendCounter;
	private int m_allowedFrameToSendFFB;
	private float m_prevForce;

	public CustomController rewiredController;
	public bool isInitiated => false;
	public uint userId { get; private set; }
	public bool isThrustmaster { get; private set; }
	public ulong ctrlId => 0;
	private bool m_isForceEquatrionStarted;

	private int m_lastG920RequestFrame;

    /// <summary>
    /// Subscribes to steering angle changes and Rewired's input source update, so wheel range and
    /// wheel reading follow those events.
    /// </summary>
    public XboxWheelFeedback()
	{
		GameInput.InputManager.settings.Params.wheelParams.SteeringWheelAngleChanged += UpdateWheelRange;
		ReInput.InputSourceUpdateEvent += OnRewiredCallUpdateInput;
	}

	private void FindFirstUserWheel(uint onlyUserId)
    {
    }

	public void DisconnectCurrentWheel()
	{
		IsWheelExist();
	}

	public void TryConnectWheel(uint userId)
	{
		if (IsWheelExist())
		{
			return;
		}
		FindFirstUserWheel(userId);
	}

	private void ReadWheelData() {

	}

	private void RemoveRewiredController()
	{
		if (rewiredController == null)
		{
			return;
		}
		ReInput.controllers.DestroyCustomController(rewiredController);
		GameInput.InputManager.instance.OnControllerRelease(rewiredController);
		rewiredController = null;
	}

	private void AddRewiredController()
	{
		if (rewiredController != null)
		{
			return;
		}
		// The argument equals XBOX_WHEEL_CTRL_ID; a null result leaves the field null so a later
		// call can try again.
		rewiredController = ReInput.controllers.CreateCustomController(5);
		if (rewiredController == null)
		{
			return;
		}
		GameInput.InputManager.instance.OnCustomControllerCreated(rewiredController, rewiredController.hardwareName);
		UpdateWheelRange();
	}

	public void UpdateWheelRange()
	{
	}

	private void SetRawForce(float force)
	{
	}

	/// <summary>
	/// Limits sends per frame: frames before m_allowedFrameToSendFFB are skipped, a new frame
	/// resets the counter, and once the counter reaches 8 the rest of the frame is blocked by
	/// moving the allowed frame to the next one.
	/// </summary>
	private bool IsNeedSkipFFBSending()
	{
		int frameCount = Time.frameCount;
		if (frameCount < m_allowedFrameToSendFFB)
		{
			return true;
		}
		if (frameCount > m_allowedFrameToSendFFB)
		{
			m_allowedFrameToSendFFB = frameCount;
			m_oneFrameFFBSendCounter = 0;
		}
		if (m_oneFrameFFBSendCounter < 8)
		{
			return false;
		}
		m_allowedFrameToSendFFB = frameCount + 1;
		m_oneFrameFFBSendCounter = 0;
		return true;
	}

	public void Enable()
	{
		m_isDisabled = false;
	}

	public void Disable()
	{
		m_isDisabled = true;
		StopEffects();
	}

	public void Initialize()
	{
		// The calculator is created once; later calls only disable again.
		if (m_rawForceCalculator == null)
		{
			m_rawForceCalculator = new RawForceCalculator(SetRawForce);
			FindFirstUserWheel(0u);
		}
		m_isDisabled = true;
	}

	public bool IsFFBWheelExist()
	{
		return false;
	}

	public bool IsWheelExist()
	{
		return false;
	}

	public bool IsThisDeviceController(Controller controller)
	{
		return rewiredController == controller;
	}

	public void PlayGrassSurfaceEffect(float k)
	{
		m_rawForceCalculator.PlayGrassSurfaceEffect(k);
	}

	public void PlayGravelSurfaceEffect(float k)
	{
		m_rawForceCalculator.PlayGravelSurfaceEffect(k);
	}

	public void PlayImpactEffect(float k)
	{
		// Unlike grass and gravel, impacts are dropped while disabled.
		if (!m_isDisabled)
		{
			m_rawForceCalculator.PlayImpactEffect(k);
		}
	}

	public void SetConstantForce(float k)
	{
		if (!m_isDisabled)
		{
			if (isThrustmaster)
			{
				// The factor matches GLOBAL_XBOX_FFB_FACTOR and is applied before the calculator's
				// own scaling.
				k *= 0.4f;
			}
			m_rawForceCalculator.SetConstantForce(k);
		}
	}

	public void StopEffects(bool instant = true)
	{
		m_rawForceCalculator.StopEffects(instant);
		if (instant && isInitiated && m_isForceEquatrionStarted)
		{
			m_isForceEquatrionStarted = false;
		}
	}

	public void Update()
	{
		if (isInitiated)
        {
            m_rawForceCalculator.Update(m_isDisabled);
        }
    }

	private void OnRewiredCallUpdateInput()
	{
        if (rewiredController != null)
        {
            ReadWheelData();
        }
    }
}
