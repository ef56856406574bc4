/*
 * Drives a DualShock 4 light bar and reads its touchpad. The light keeps one colour per game
 * state, chosen when a state activates, and flashes over it for race countdown ticks and while the
 * player's car drifts. StartFlash records a flash, and Update drains its energy every unscaled
 * frame and writes the blended colour. UpdateSwipeDetection follows one touch from press to
 * release; a quick rightward swipe during a race or replay toggles the in-race UI and shows a
 * hint. Update does nothing until UpdateController has found a DualShock 4 extension on the active
 * joystick.
 */
using UnityEngine;
using Rewired;
using Rewired.ControllerExtensions;

public class PS4PadController : MonoBehaviour
{
	[Header("Light")]
	public float restoreStateColorSpeed = 1.5f;

	public Color menuColor = Color.blue;
	public Color singleRaceColor = Color.green;
	public Color multiPlayerRoomColor = Color.green;
	public Color multiPlayerRaceColor = Color.yellow;

	public Color driftColor = Color.red;
	public float driftEnergy = 1f;
	public float driftSpeed = 1f;
	public float maxDriftToUpdate = 0.5f;

	public Color countDownColor = Color.red;
	public Color countDownEndColor = Color.green;
	public float countDownEnergy = 1f;
	public float countDownSpeed = 1f;

	[Header("Touch")]
	public float minXSwipeLen = 0.5f;
	public float maxYSwipeSpread = 0.2f;
	public float maxTimeToSwipe = 0.4f;


	/// <summary>
	/// When true, a flash fades the flash colour's alpha; when false, it blends from the state
	/// colour toward the flash colour.
	/// </summary>
	private bool m_interpolateOnlyAlpha;

	public bool logSwipeResult;

	public Sprite touchIcon;

	private IDualShock4Extension m_gamePad;

	private DriftController m_driftController;

	private Color m_currentStateColor;

	/// <summary>
	/// m_initFlashEnergy keeps the starting energy so that Update fades only over the first unit of
	/// it.
	/// </summary>
	private Color m_flashColor;
	private float m_flashEnergy;
	private float m_initFlashEnergy;
	private float m_flashDrainSpeed;

	/// <summary>
	/// Touch state for one swipe: start and latest X, the range of Y seen so far, and the time
	/// held.
	/// </summary>
	private bool m_touchState;
	private float m_touchTime;
	private float m_minTouchY;
	private float m_maxTouchY;
	private float m_startTouchX;
	private float m_endTouchX;


	private void Awake()
	{
		gameObject.SetActive(false);

		Destroy(gameObject);
	}

	private void Start()
	{
		// Takes the current controller first, then listens for device changes; the light stays at
		// menuColor until a state activates.
		UpdateController(GameInput.InputManager.instance.lastController);

		GameLog.Print(AlertLevel.Notify, "System", "Starting Pad Light Manager", null);

		GameInput.InputManager.instance.onChangeActiveDevice += UpdateController;
		States.onStateActivate += OnStateActivate;
		m_currentStateColor = menuColor;

		GameEvents.OnRaceCountDown.Subscribe(GameEventFlag.Global, OnRaceCountDown);
		GameEvents.OnRaceEnd.Subscribe(GameEventFlag.Global, OnRaceEnd);
	}

	private void OnRaceEnd(GameEvents.RaceEndInfo e)
	{
		// Clearing the drift controller stops UpdateDriftState from starting drift flashes after
		// the race.
		m_driftController = null;
	}

	private void OnRaceCountDown(GameEvents.RaceCountDown e)
	{
		// The final tick, countDown 0, flashes countDownEndColor; earlier ticks flash
		// countDownColor.
		StartFlash(true, (e.countDown == 0) ? countDownEndColor : countDownColor, countDownEnergy, countDownSpeed);
	}

	private void OnStateActivate(BaseState state)
	{
		m_currentStateColor = GetStateColor(state);
		SetColor(m_currentStateColor);

		// Only race states with a user car supply a DriftController; any other state keeps the one
		// already set.
		BaseRaceState baseRaceState = state as BaseRaceState;
		if (baseRaceState != null && baseRaceState.userCar)
		{
			m_driftController = baseRaceState.userCar.gameObject.GetComponent<DriftController>();
		}
	}

	/// <summary>
	/// Checks run in order, so a NetworkFreeride race gets multiPlayerRaceColor first; a network
	/// mode other than NetworkFreeride matches none of the three tests and gets menuColor.
	/// </summary>
	private Color GetStateColor(BaseState state)
	{
		if (IsMPRaceState(state))
		{
			return multiPlayerRaceColor;
		}

		if (IsMPRoomState(state))
		{
			return multiPlayerRoomColor;
		}

		if (IsSingleRaceState(state))
		{
			return singleRaceColor;
		}

		return menuColor;
	}

	private bool IsSingleRaceState(BaseState state)
	{
		BaseRaceModeState baseRaceModeState = state as BaseRaceModeState;
		return (baseRaceModeState != null) && !baseRaceModeState.raceMode.IsNetworkRace();
	}

	private bool IsMPRoomState(BaseState state)
	{
		return state is MultiplayerPCState;
	}

	private bool IsMPRaceState(BaseState state)
	{
		BaseRaceModeState baseRaceModeState = state as BaseRaceModeState;
		return (baseRaceModeState != null) && baseRaceModeState.raceMode == RaceMode.NetworkFreeride;
	}

	private void UpdateController(Controller controller)
	{
		// Non-joystick devices leave the current pad in place.
		if (controller == null || controller.type != ControllerType.Joystick)
		{
			return;
		}

		IDualShock4Extension gamePad = controller.GetExtension<IDualShock4Extension>();
		// A joystick without the extension yields null, which clears m_gamePad and halts Update
		// until a DualShock 4 is found; seeing the same pad again changes nothing.
		if (gamePad == m_gamePad)
		{
			return;
		}

		m_gamePad = gamePad;
		// A touch begun on the previous pad is dropped rather than judged on the new one.
		m_touchState = false;
	}

	private void SetColor(Color color)
	{
		if (m_gamePad != null)
		{
			m_gamePad.SetLightColor(color);
		}
	}

	private void StartFlash(bool interpolateAlpha, Color color, float energy = 1f, float drainSpeed = 1f)
	{
		m_interpolateOnlyAlpha = interpolateAlpha;
		m_flashColor = color;
		m_flashEnergy = energy;
		m_initFlashEnergy = energy;
		m_flashDrainSpeed = drainSpeed;
	}

	private void Update()
	{
		if (m_gamePad == null)
		{
			return;
		}

		UpdateDriftState();
		UpdateSwipeDetection();

		if (m_flashEnergy > 0.0f)
		{
			// Energy drains at m_flashDrainSpeed per unscaled second, so flashes keep their pace
			// while the game is paused or slowed.
			m_flashEnergy	=	Mathf.MoveTowards(m_flashEnergy, 0.0f, m_flashDrainSpeed * Time.unscaledDeltaTime);
			// t fades from 1 to 0 over the first unit of energy and then stays at 0; with an
			// initial energy of 3, t is 1 at 3, 0.5 at 2.5, and 0 from 2 down.
			float t			=	Mathf.Clamp01(m_flashEnergy - (m_initFlashEnergy - 1.0f));

			Color color;
			if (m_interpolateOnlyAlpha)
			{
				if (m_flashEnergy > 0)
				{
					color = m_flashColor;
					color.a = Mathf.Lerp(0.0f, 1.0f, t);
				}
				else
				{
					// When the alpha flash runs out, a blending flash starts from the state colour
					// at zero alpha with energy 1, so the light eases back over 1 /
					// restoreStateColorSpeed seconds, about 0.67 s at 1.5.
					color = m_currentStateColor;
					color.a = 0;

					StartFlash(false, color, 1, restoreStateColorSpeed);
				}
			}
			else
			{
				color = Color.Lerp(m_currentStateColor, m_flashColor, t);
			}

			SetColor(color);
		}
	}

	private void UpdateSwipeDetection()
	{
		Vector2 point;
		bool state = m_gamePad.GetTouchPosition(0, out point);

		// The first touched frame records the start point and resets the timer; a swipe is judged
		// only on the first frame without a touch.
		if (!m_touchState)
		{
			if (state)
			{
				m_touchState	=	true;
				m_touchTime		=	0.0f;
				m_startTouchX	=	point.x;
				m_endTouchX		=	point.x;
				m_minTouchY		=	point.y;
				m_maxTouchY		=	point.y;
			}
			return;
		}

		if (state)
		{
			m_touchTime += Time.unscaledDeltaTime;
			m_endTouchX = point.x;
			m_minTouchY = Mathf.Min(m_minTouchY, point.y);
			m_maxTouchY = Mathf.Max(m_maxTouchY, point.y);
		}
		else
		{
			m_touchState = false;

			// swipeLen is signed, so only a left-to-right swipe can exceed minXSwipeLen; X moving
			// from 0.1 to 0.7 in 0.3 s with Y between 0.4 and 0.5 gives length 0.6 and spread 0.1,
			// which passes the defaults.
			float swipeLen = m_endTouchX - m_startTouchX;
			float swipeSpread = m_maxTouchY - m_minTouchY;

			if (m_touchTime < maxTimeToSwipe && swipeLen > minXSwipeLen && swipeSpread < maxYSwipeSpread)
			{
                bool isFreeDroneCameraModeActive = false;
			    bool isReplayModeActive = false;

				var state1 = States.current as BaseGameState;
				if (state1 != null)
				{
					ContextOwner contextOwner = state1.contextOwner;
					if (contextOwner != null)
					{
						UIFreeDroneCameraContext uiFreeDroneCameraContext = contextOwner.Get<UIFreeDroneCameraContext>();
						isFreeDroneCameraModeActive = uiFreeDroneCameraContext != null && uiFreeDroneCameraContext.isActive;

						UIViewingReplayContext uiReplayContext = contextOwner.Get<UIViewingReplayContext>();
					    isReplayModeActive = uiReplayContext != null && uiReplayContext.isActive;
					}
				}

				BaseState currentState = States.current;
				XDSRaceModeState xdsRaceModeState = currentState as XDSRaceModeState;
				BaseRaceState raceState = currentState as BaseRaceState;

				// Needs the free drone camera off and one of these: an XDS race with an unlocked
				// user car, a non-XDS race that has not ended and has had start pressed, or an
				// active replay.
				bool isNeedShowUIOption =
				        !isFreeDroneCameraModeActive
				    &&
				        (
				            (xdsRaceModeState != null && xdsRaceModeState.userCar && !xdsRaceModeState.userCar.lockState)
				        ||
				            (xdsRaceModeState == null && raceState != null && !raceState.isRaceEnded && raceState.startPlayPressed)
				        ||
				            isReplayModeActive
						);

				// ToggleUIInRaceMode runs only when the conditions above hold, because && skips
				// its right side after a false left side.
				if (isNeedShowUIOption && KeepAliveManager.ToggleUIInRaceMode())
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.swipe_right_to_show_ui.Localized(), 6.0f, touchIcon, false);
				}
			}
		}
	}

	private void UpdateDriftState()
	{
		// A drift restarts the flash each time its energy falls below maxDriftToUpdate, so with
		// the defaults the light pulses about every half second while drifting.
		if (m_driftController != null && m_driftController.isDrift && m_flashEnergy < maxDriftToUpdate)
		{
			StartFlash(true, driftColor, driftEnergy, driftSpeed);
		}
	}
}
