using GameInput;
using PelvaLix;
using UnityEngine;

// The player's hands on the car: each physics step the game's input actions (Turn, Accelerate, Brake,
// HandBrake, Clutch, the gears, the headlights) drive the player's car, and the camera actions switch the
// views. The race state turns the control on and off; a screen may block it for a while; a held car
// (lockState) is kept still by the car itself.
public class PlayerCarControl : MonoBehaviour
{
	// how fast the filtered steering follows the wheel, per second (fast assistance doubles it)
	private const float STEER_FILTER_SPEED = 6f;
	// force feedback from the car's steering align moment (PelvaLix gives it as -1..1)
	private const float FFB_ALIGN_FACTOR = 1f;

	public static PlayerCarControl instance { get; private set; }

	private WheelForceFeedbackSupport m_forceFeedback;
	private bool m_forceFeedbackResolved;

	public RaceCar car { get; private set; }

	// the race lets the player drive
	public bool controlEnabled { get; private set; } = true;

	// a screen holds the car (watching another player, a dialog)
	public bool blockControl { get; private set; }

	// in a room the player may put the car back on the road now
	public bool canSpawnCarInMPRace { get; private set; } = true;

	// quicker steering assistance (console cl_fastAssistance)
	public bool fastSteering { get; set; }

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetCar(RaceCar raceCar)
	{
		car = raceCar;
	}

	public void SetControlEnabled(bool enabled)
	{
		controlEnabled = enabled;
		if (enabled)
		{
			// the player's steering assists (the saved ones too) for the device he steers with
			ControlsSetup.instance.ApplyParams(InputManager.instance.GetLastSteeringMode());
		}
		else
		{
			ReleaseInputs();
		}
	}

	public void SetBlockControl(bool block)
	{
		blockControl = block;
		if (block)
		{
			ReleaseInputs();
		}
	}

	public void SetCanSpawnCarInMP(bool canSpawn)
	{
		canSpawnCarInMPRace = canSpawn;
	}

	// the camera actions of the player: next and previous view, free cam mode
	public void FixedUpdateCameraSwitch()
	{
		InputManager input = InputManager.instance;
		CameraSwitch cameras = CameraSwitch.instance;
		if (input == null || cameras == null || input.pollingMode)
		{
			return;
		}
		if (input.IsActionPressed(ActionType.NextCamera))
		{
			cameras.NextCamera();
		}
		else if (input.IsActionPressed(ActionType.PrevCamera))
		{
			cameras.PrevCamera();
		}
		if (input.IsActionPressed(ActionType.FreeCamMode))
		{
			if (cameras.isFreeCamMode)
			{
				cameras.AttachCam();
			}
			else
			{
				cameras.DetachCam();
				ReleaseInputs();
			}
		}
	}

	private void FixedUpdate()
	{
		if (car == null || car.pelvaLix == null)
		{
			return;
		}
		if (!blockControl)
		{
			FixedUpdateCameraSwitch();
		}
		// in free cam mode the driving keys move the camera
		if (!controlEnabled || blockControl || car.lockState || CameraSwitch.instance != null && CameraSwitch.instance.isFreeCamMode)
		{
			return;
		}
		InputManager input = InputManager.instance;
		if (input == null || input.pollingMode)
		{
			return;
		}
		Car pelvaLix = car.pelvaLix;
		float dt = Time.fixedDeltaTime;

		float steer = Mathf.Clamp(input.GetActionValue(ActionType.Turn), -1f, 1f);
		pelvaLix.SetSteer(steer, true, dt * (fastSteering ? 2f : 1f) * STEER_FILTER_SPEED / 4f);
		pelvaLix.accelerate = Mathf.Clamp01(input.GetActionValue(ActionType.Accelerate));
		pelvaLix.brake = Mathf.Clamp01(input.GetActionValue(ActionType.Brake));
		pelvaLix.handbrake = Mathf.Clamp01(input.GetActionValue(ActionType.HandBrake));
		float clutch = Mathf.Clamp01(input.GetActionValue(ActionType.Clutch));
		car.raceCarClutchInputVal = clutch;
		if (!pelvaLix.autoClutch)
		{
			pelvaLix.clutch = 1f - clutch;
		}

		UpdateGears(input, pelvaLix);

		if (input.IsActionPressed(ActionType.Flares) || input.IsActionPressed(ActionType.Headlights))
		{
			car.SetHeadlightsEnabled(!car.headlightsEnabled);
		}
		if (input.IsActionPressed(ActionType.RespawnCar))
		{
			var raceState = States.mainCurrent as BaseRaceState;
			if (raceState != null)
			{
				raceState.RespawnCar();
			}
		}

		UpdateForceFeedback(pelvaLix);
	}

	private void UpdateGears(InputManager input, Car pelvaLix)
	{
		if (input.IsActionPressed(ActionType.GearUp))
		{
			pelvaLix.gear = Mathf.Min(pelvaLix.gear + 1, pelvaLix.gearCount);
		}
		else if (input.IsActionPressed(ActionType.GearDown))
		{
			pelvaLix.gear = Mathf.Max(pelvaLix.gear - 1, -1);
		}
		ActionType[] direct = { ActionType.GearR, ActionType.Gear1, ActionType.Gear2, ActionType.Gear3, ActionType.Gear4, ActionType.Gear5, ActionType.Gear6 };
		for (int i = 0; i < direct.Length; i++)
		{
			if (input.IsActionPressed(direct[i]))
			{
				pelvaLix.gear = i == 0 ? -1 : Mathf.Min(i, pelvaLix.gearCount);
			}
		}
	}

	private void UpdateForceFeedback(Car pelvaLix)
	{
		if (!InputManager.IsWheelConnected())
		{
			return;
		}
		if (!m_forceFeedbackResolved)
		{
			m_forceFeedbackResolved = true;
			m_forceFeedback = FindObjectOfType<WheelForceFeedbackSupport>();
		}
		if (m_forceFeedback != null)
		{
			m_forceFeedback.SetConstantForce(Mathf.Clamp(pelvaLix.steerAlignMom * FFB_ALIGN_FACTOR, -1f, 1f));
		}
	}

	// the car's pedals and steering, and the wheel's pull on the player's hands
	private void ReleaseInputs()
	{
		if (m_forceFeedback != null)
		{
			m_forceFeedback.SetConstantForce(0f);
		}
		if (car == null || car.pelvaLix == null)
		{
			return;
		}
		car.pelvaLix.accelerate = 0f;
		car.pelvaLix.brake = 0f;
		car.pelvaLix.handbrake = 0f;
		car.pelvaLix.SetSteer(0f, false, 0f);
	}
}
