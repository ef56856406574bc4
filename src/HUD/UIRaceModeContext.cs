/*
 * Base HUD for a race: it shows the timer, drift points, a wrong-way flag, a camera-name label and
 * a steering-angle slider for wheels, and it manages cursor visibility. OnActivate takes the user
 * car from the current race state and wires the child widgets to it; the camera switch's
 * car-change event rewires them later. Subclasses feed the timer and drift points from their own
 * race state each frame, and GetContext picks the subclass for a race mode. Update handles the
 * cursor and the slider, while FixedUpdate polls the hide-mouse and respawn inputs.
 */
using System.Collections;
using Binding;
using Binding.Base;
using DI;
using Analytics;
using GameInput;
using Quests;
using Rewired;
using SyncMultiplayer;
using UnityEngine;
using DB;
using GameModes;
using GameOverlay;

namespace HUD
{
    public class UIRaceModeContext : BaseBindingBehaviourTarget
    {
        private StringProperty m_timer         = new StringProperty();
        private StringProperty m_driftPoints   = new StringProperty("0");
        private StringProperty m_cameraLabel   = new StringProperty();
        private BoolProperty   m_wrongWay          = new BoolProperty(false);
        private BoolProperty   m_enableHUDCameraLabel = new BoolProperty(false);
        private FloatProperty  m_cameraLabelAlpha = new FloatProperty();


        public bool wrongWay
        {
            get { return m_wrongWay.value; }
            set { m_wrongWay.value = value; }
        }

        protected BoolProperty m_showDriftHUD = new BoolProperty(true);
        protected BoolProperty m_showDriftCounter = new BoolProperty(true);
        private readonly BoolProperty m_showAngleSlider = new BoolProperty();
        private readonly FloatProperty m_angle = new FloatProperty();
        private readonly FloatProperty m_deadZone = new FloatProperty();

        public RaceCar userCar => m_userCar;
        
        private  float m_lastTimeSliderActivated;
        /// <summary>
        /// Seconds of unscaled time the angle slider stays up after its last activation.
        /// </summary>
        private const float SLIDER_LIFETIME = 4f;

        [Dependency] protected GamePrefs m_gamePrefs;
        [Dependency] protected BaseModel m_model;
        protected RaceCar             m_userCar;
        protected DriftController     m_driftController;
        public    UIRaceSpeedometerContext     speedometr { get; private set; }
        public    UIBoostGaugeContext          boostGauge { get; private set; }
        public    UIRacePointsComboContext     raceDpAction { get; private set; }
        public    UIHUDDriftAnglesContext      driftAngles { get; private set; }
        public    UIRearviewMirrorContext      rearviewMirror { get; private set; }
        private readonly BoolProperty          mouseLocked = new BoolProperty();
        private CameraSwitch                   m_cameraSwitch;

        public DriftController GetDriftController()
        {
            return m_driftController;
        }
        
        public void SetTimer(float? timer)
        {
            m_timer.value = UIUtils.TimeToHMSMString(timer);
        }

        /// <summary>
        /// Starting at -1 means the first call with any non-negative score writes the text. Later
        /// calls reformat only when the value changes.
        /// </summary>
        private int m_oldDriftPoints = -1;
        public void SetDriftPoints(int points)
        {
            if (points != m_oldDriftPoints)
            {
                m_oldDriftPoints = points;
                m_driftPoints.value = UIUtils.DigitsWithSeparate(points);
            }
        }
        
        public void SetAngleSlider(bool needShow)
        {
            if (needShow)
            {
                m_lastTimeSliderActivated = Time.unscaledTime;
            }

            m_showAngleSlider.value = needShow;
        }

        private void SliderAngleUpdate()
        {
            if (!m_showAngleSlider.value)
            {
                return;
            }
            // The slider hides after 4 unscaled seconds or as soon as any hints panel is active,
            // whichever comes first.
            if (Time.unscaledTime - m_lastTimeSliderActivated > SLIDER_LIFETIME || UIRaceHintsContext.activeInstance)
            {
                SetAngleSlider(false);
                return;
            }
            var manager = InputManager.instance;
            if (manager == null)
            {
                return;
            }
            var bind = manager.GetActionActiveBind(ActionType.Turn);
            if (bind != null)
            {
                // Mouse values are mapped with v*2-1, so 0 gives -1, 0.5 gives 0 and 0.75 gives
                // 0.5. Other devices use their raw value.
                m_angle.value = (bind.deviceInfo.rewiredType == ControllerType.Mouse) ? bind.GetValueAsFloat() * 2 - 1 : bind.GetRAWValueAsFloat();
                // m_inputParams is set by MouseUpdate, which runs before this in Update.
                m_deadZone.value = m_inputParams.wheelParams.steeringDeadzone;
            }
            else
            {
                // With no active steering bind, the slider is centred and the dead zone cleared.
                m_angle.value = 0;
                m_deadZone.value = 0;
            }
        }

        public void UpdateWrongWay()
        {
            if (m_userCar != null)
            {
                // wrongWay follows the car's flag only when a user car exists; otherwise it keeps
                // its last value.
                wrongWay = m_userCar.wrongWay;
            }
        }

        public void RefreshDriftPointAction(int dp)
        {
            if (raceDpAction)
            {
                raceDpAction.Refresh(dp);
            }
        }
        
        protected virtual void Awake()
        {
            speedometr    = GetComponentInChildren<UIRaceSpeedometerContext>();
            boostGauge    = GetComponentInChildren<UIBoostGaugeContext>();
            raceDpAction  = GetComponentInChildren<UIRacePointsComboContext>();
            driftAngles   = GetComponentInChildren<UIHUDDriftAnglesContext>();
            rearviewMirror = GetComponentInChildren<UIRearviewMirrorContext>();
        }
        
        protected virtual void Start()
        {
            // Subscriptions made here are removed in OnDestroy.
            m_cameraSwitch = CameraSwitch.instance;
            if (m_cameraSwitch)
            {
                m_cameraSwitch.onSwitchCar += OnSwitchCar;
                m_cameraSwitch.onCameraChanged += OnCameraSwitchHandler;
            }
        }

        protected override void OnDestroy()
        {
            if (m_cameraSwitch)
            {
                m_cameraSwitch.onSwitchCar -= OnSwitchCar;
                m_cameraSwitch.onCameraChanged -= OnCameraSwitchHandler;
                m_cameraSwitch = null;
            }
            // Restores the cursor after unsubscribing from camera events, so the handlers no
            // longer run on this object.
            SetCursor(true);
            base.OnDestroy();
        }

        protected virtual void OnCameraSwitchHandler(CameraSwitch.ECameraType cameraType)
        {
            if (m_cameraSwitch != null)
            {
                m_cameraLabel.value = m_cameraSwitch?.GetCameraLabel() ?? string.Empty;
            }
            // Stopping any running fade first keeps two fades from lowering alpha at once when
            // cameras switch quickly.
            StopAndReleaseFadeCamCoroutine();
            // Unity cannot start a coroutine on an inactive object, so the label fade is restarted
            // only when the HUD is in the active hierarchy.
            if (gameObject.activeInHierarchy)
            {
                m_fadeCamLabelCoroutine = StartCoroutine(FadeCamLabelCoroutine());
            }
        }
        
        /// <summary>
        /// Fades the label by 0.02 alpha per frame, so from 1 it takes about 50 frames whatever the
        /// frame time, then disables the label.
        /// </summary>
        private IEnumerator FadeCamLabelCoroutine()
        {
            m_enableHUDCameraLabel.value = true;
            m_cameraLabelAlpha.value = 1f;
            while (m_cameraLabelAlpha.value > 0f)
            {
                m_cameraLabelAlpha.value -= 0.02f;
                yield return null;
            }
            m_enableHUDCameraLabel.value = false;
        }
        
        private void StopAndReleaseFadeCamCoroutine()
        {
            if (m_fadeCamLabelCoroutine != null)
            {
                StopCoroutine(m_fadeCamLabelCoroutine);
                m_fadeCamLabelCoroutine = null;
            }
        }

        protected virtual void OnSwitchCar(RaceCar raceCar)
        {
            if (speedometr)
            {
                speedometr.SetCar(raceCar);
            }
            
            if (boostGauge)
            {
                boostGauge.SetCar(raceCar, false);
            }

            // The minimap comes from the owner rather than from children, and is skipped if the
            // owner has none.
            var miniMap = owner.Get<UIHUDMiniMapContext>();
            if (miniMap)
            {
                miniMap.SetCar(raceCar);
            }

            if (rearviewMirror)
            {
                rearviewMirror.SetCar(raceCar);
            }

            if (driftAngles)
            {
                driftAngles.SetCar(raceCar, false);
            }
        }

        private Coroutine m_fadeCamLabelCoroutine;

        private float m_cursorMoveTime;
        private Rewired.Mouse      m_mouse;
        private InputSettings.Parameters m_inputParams;

        protected virtual void Update()
        {
            MouseUpdate();
            SliderAngleUpdate();
        }

        private const float m_cursorHideTime = 3f;
        
        protected virtual void FixedUpdate()
        {
            MouseFixedUpdate();
            HandleSliderAngleActivation();
        }

        private void HandleSliderAngleActivation()
        {
            var playerCarControl = PlayerCarControl.instance;
            // The slider is offered only when control is not blocked, the race allows respawns,
            // and, in an online room, the player may spawn. Then pressing respawn with a wheel
            // connected shows it.
            if (playerCarControl == null || playerCarControl.blockControl)
                return;

            var curState = States.mainCurrent as BaseRaceState;
            if (curState == null)
                return;

            // The player counts as online when the local network player has an attached room; any
            // null in the chain means offline.
            bool isOnline = NetworkController.InstanceGame?.LocalPlayer?.attachedRoom != null;
            if (!curState.allowCarRespawnInRace || (isOnline && !playerCarControl.canSpawnCarInMPRace))
                return;
            
            var manager = InputManager.instance;
            if (manager == null)
                return;

            if (manager.IsActionPressed(ActionType.RespawnCar) && InputManager.IsWheelConnected())
            {
                SetAngleSlider(true);
            }
        }
        
        private void Init(BaseRaceState state)
        {
            m_userCar = state.userCar;
            // Without a user car nothing is wired, and m_driftController keeps its previous value.
            if (m_userCar == null)
                return;
            
            m_driftController = m_userCar.GetComponent<DriftController>();
            if (raceDpAction)
            {
                raceDpAction.Init(m_driftController);
            }
            
            if (driftAngles)
            {
                driftAngles.Init(m_gamePrefs.globals, m_driftController);
            }

            // Routes the car to the child widgets the same way a camera car switch does.
            OnSwitchCar(m_userCar);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            Init(States.mainCurrent as BaseRaceState);
            m_mouse = ReInput.controllers.Mouse;
            // Drift HUD and counter visibility are read from preferences on each activation.
            m_showDriftHUD.value = !m_gamePrefs.globals.hideDriftHud;
            m_showDriftCounter.value = !m_gamePrefs.globals.hideDriftCounter;
            m_enableHUDCameraLabel.value = false;
           
            // A connected wheel shows the slider on activation, starting its 4-second window.
            if (InputManager.IsWheelConnected())
            {
                SetAngleSlider(true);
            }
        }

        protected override void OnDeactivate()
        {
            SetCursor(true);
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            SetCursor(true);
            // Escape first unlocks a locked mouse and returns true, consuming the press. Only when
            // the mouse was already free does it return false, which lets ShowPauseMenu pause the
            // race.
            if (mouseLocked.value)
            {
                mouseLocked.value = false;
                ResetCursorTime();
                return true;
            }
            return false;
        }

        [GameHotkey(ActionType.NavBack)]
        public void ShowPauseMenu()
        {
            if (OnEscape())
            {
                return;
            }
            var st = States.current as BaseRaceState;
            st?.LoseFocus();
        }

        public static UIRaceModeContext GetContext(ContextOwner contextOwner, BaseRaceModeState state)
        {
            // Freeride and Dyno share one context, and any mode without a case gets this base
            // class.
            switch (state.raceMode)
            {
                case RaceMode.Drift:
                    return contextOwner.Preload<UIRaceDriftModeContext>();

                case RaceMode.TimeAttack:
                    return contextOwner.Preload<UIRaceTimeModeContext>();

                case RaceMode.XDS:
                    return contextOwner.Preload<UIRaceXDSModeContext>();
                
                case RaceMode.NetworkFreeride:
                    return contextOwner.Preload<UIRaceNetworkFreerideModeContext>();
                
                case RaceMode.Freeride:
                case RaceMode.Dyno:
                    return contextOwner.Preload<UIRaceFreerideModeContext>();
                case RaceMode.HalloweenEvent:
                    return contextOwner.Preload<UIRaceCustomEventModeContext>();
                    
                default:
                    return contextOwner.Preload<UIRaceModeContext>();
            }
        }

        private void MouseFixedUpdate()
        {
            var manager = InputManager.instance;
            if (manager == null)
            {
                return;
            }

            // Hide-mouse toggling is ignored while the input manager is in polling mode.
            if (manager.pollingMode)
            {
                return;
            }

            if (manager.IsActionPressed(ActionType.HideMouse))
            {
                ToggleHideMouseMode();
            }
        }
        
        private void ToggleHideMouseMode()
        {
            mouseLocked.value = !mouseLocked.value;
            if (mouseLocked.value)
            {
                SetCursor(false);
            }
            else
            {
                SetCursor(true);
            }
        }

        void MouseUpdate()
        {
            if (m_inputParams == null)
            {
                m_inputParams = InputManager.settings.Params;
            }
            if (IsMouseActive())
            {
                ResetCursorTime();
                
            }
            // The cursor shows only while the mouse is unlocked and has moved within the last 3
            // real seconds. The lock flag is passed as the lock state.
            SetCursor(!mouseLocked.value && Time.realtimeSinceStartup - m_cursorMoveTime < m_cursorHideTime, mouseLocked.value);
        }

        void ResetCursorTime()
        {
            m_cursorMoveTime = Time.realtimeSinceStartup;
        }

        void SetCursor(bool newVisibleStatus, bool lockState = false)
        {
            InputManager.instance.SetCursorVisibility(newVisibleStatus, lockState);

        }
        
        bool IsMouseActive()
        {
            if (mouseLocked.value)
            {
                return false;
            }

            // Any held button counts as activity before movement is measured.
            if (m_mouse.GetAnyButton())
                return true;

            // Squared movement is compared against 8.99: a delta of (3, 0) gives 9 and counts as
            // activity, while (2, 2) gives 8 and does not.
            float deltaSpeed = m_mouse.screenPositionDelta.sqrMagnitude;

            float cursorSpeed = 8.99f;

            if (deltaSpeed > cursorSpeed)
                return true;

            return false;
        }
    }
}
