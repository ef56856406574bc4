/*
 * Runs the free drone camera screen, which flies a spectator camera and edits its settings. On
 * activation it creates or reactivates the camera from a prefab and builds eleven slider items
 * from the camera limits. Saved preferences, or the camera's own values, seed those sliders, and
 * every slider change writes to both the camera and a preview settings object. Hotkeys switch the
 * follow and tracking modes, move the list selection, cycle the target car and hide the UI. On
 * leaving, the preview is compared with the settings captured at build time, and a save prompt
 * appears if they differ.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Binding.Base;
using DI;
using GameInput;
using GameState;
using HUD;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;

public class UIFreeDroneCameraContext : BaseBindingBehaviourTarget
{
		
	/// <summary>
	/// Backing values for the screen's bound UI: window title, controller layout id, the two camera
	/// mode flags, menu visibility and whether the change-player hint is shown.
	/// </summary>
	private Binding.StringProperty m_titleWindow = new Binding.StringProperty();
	/// <summary>
	/// Layout id set by ChangedDevice: 0 for keyboard, mouse or an unrecognised pad, 1 for a
	/// PS4-compatible pad and 2 for any other recognised pad.
	/// </summary>
	private Binding.IntProperty m_controllerTypeId = new Binding.IntProperty(0);
	private Binding.BoolProperty m_following = new Binding.BoolProperty(false);
	private Binding.BoolProperty m_tracking = new Binding.BoolProperty(false);
	private Binding.BoolProperty m_showMenu = new Binding.BoolProperty(true);
	private Binding.BoolProperty m_showChangePlayerDesc = new Binding.BoolProperty(true);

	/// <summary>
	/// Injected preferences store; FillDefaultSettings reads the saved drone settings from it and
	/// Save writes them back.
	/// </summary>
	[Dependency] 
	private GamePrefs m_prefs;
		
	private PelvaLix.FollowCamera m_cameraFollow;
	/// <summary>
	/// Live copy edited by the sliders and written to prefs by Save.
	/// </summary>
	private FreeDroneCameraSettings m_previewSettings;
	/// <summary>
	/// Snapshot taken at the end of RebuildList; NavCancel compares the preview against it to
	/// detect unsaved edits.
	/// </summary>
	private FreeDroneCameraSettings m_currentSettings;
	/// <summary>
	/// Second snapshot from the same moment; the "No" choice in NavCancel restores the preview from
	/// it.
	/// </summary>
	private FreeDroneCameraSettings m_initialSettings;
	
	[SerializeField] 
	private FreeDroneCamSettingsList m_cameraSettingsList;
	
	[SerializeField] 
	private FreeDroneCamera m_cameraPrefab;
	private FreeDroneCamera m_freeDroneCameraInstance;
	private InputManager m_inputManager;
	private UIRaceStatsContext m_stats;
	private UIReportContext m_report;
	private ControllerType m_controllerType;
	/// <summary>
	/// Edge flag that makes Update toggle the cursor once per press and once per release of the
	/// rotate button, rather than on every frame.
	/// </summary>
	private bool oldHoldRotationButton;

	private TrackListSettingsItem m_speedMovement;
	private TrackListSettingsItem m_movementDamping;
	private TrackListSettingsItem m_speedMultiplier;
	private TrackListSettingsItem m_maxSpeed;
	private TrackListSettingsItem m_dampingSpeed;
	private TrackListSettingsItem m_speedRotation;
	private TrackListSettingsItem m_targetDamping;
	private TrackListSettingsItem m_dampRotation;
	private TrackListSettingsItem m_lockheadTime;
	private TrackListSettingsItem m_fov;
	private TrackListSettingsItem m_amplitudeGain;
	private TrackListSettingsItem m_frequencyGain;
	
	/// <summary>
	/// Static, so a target set through SetGhostCar before this screen activates is still there when
	/// OnActivate runs.
	/// </summary>
	private static RaceCar m_ghostCar;
	private static List<GhostPlayer.Player> m_ghostPlayers; // for xds mode
	/// <summary>
	/// Stores the ghost list and targets its first car; a null or empty list is logged and leaves
	/// the previous target untouched.
	/// </summary>
	public static void SetGhostCar(List<GhostPlayer.Player> ghostPlayers)
	{
		if (ghostPlayers == null || ghostPlayers.Count == 0)
		{
			Debug.LogError("Unable to set follow target for camera");
			return;
		}
		
		m_ghostPlayers = ghostPlayers;
		m_ghostCar = ghostPlayers[0].ghostCar;
	}
	
	/// <summary>
	/// Cycles the target through the ghost list; with three players and the current car at index 2,
	/// (2+1)%3 wraps to 0. An unknown current car gives FindIndex -1, which becomes index 0.
	/// </summary>
	private static void SetNextXDSGhostCar()
	{
		if (m_ghostPlayers != null && m_ghostPlayers.Count > 1)
		{
			var index = m_ghostPlayers.FindIndex(player => player.ghostCar == m_ghostCar);
			index = (index + 1) % m_ghostPlayers.Count;
			m_ghostCar = m_ghostPlayers[index].ghostCar;
		}
	}

	protected override void OnActivate()
	{
		// Without a settings list nothing else is set up, so the screen stays empty.
		if (!InitCameraSettingsIfNeed()) { return; }

		// The camera must exist before RebuildList, because FillDefaultSettings and the slider
		// callbacks read and write m_freeDroneCameraInstance.
		InitDroneCameraInstance();
		
		base.OnActivate();

		RebuildBottomPanel();
		
		if (m_stats == null)
		{
			m_stats = owner.Get<UIRaceStatsContext>();
		}
		
		if (m_stats != null)
		{
			m_stats.onClickedItem += OnClickedStats;
			m_stats.showUIRaceStatsAction += OnShowUIRaceStatsHandler;
		}

		if (m_report == null)
		{
			m_report = owner.Get<UIReportContext>();
		}
		
		if (m_report != null)
		{
			m_report.showUIReportPanelAction += OnShowUIReportPanelHandler;
		}
		
		if (UICommon.chat)
		{
			UICommon.chat.SetVisible(false);
		}

		// Handlers are hooked before the mode switches below so the events they raise update
		// m_following and m_tracking.
		if (m_freeDroneCameraInstance != null)
		{
			// hook events
			m_freeDroneCameraInstance.onChangedAutofocusMode += OnChangedFollowingMode;
			m_freeDroneCameraInstance.onChangedTrackingMode += OnChangedTrackingMode;
			m_freeDroneCameraInstance.droneCameraMovement.onChangedFOV += OnChangedFOV;
			
			//causes update camera Following/Tracking mode
			m_freeDroneCameraInstance.SwitchAutofocusMode(false);
			m_freeDroneCameraInstance.SwitchTrackingMode(false);
			
			RepositionCamera();

			SetHeadVisibility();
		}

		RebuildList();
		
		m_inputManager = InputManager.instance;
		if (m_inputManager != null)
		{
			// Duplicate input actions are ignored while this screen is up; OnDeactivate and the
			// stats and report handlers set this flag back.
			m_inputManager.ignoreDuplicateActions = true;
			//subscribe to OnChangeActiveDevice event so we can change icon text
			m_inputManager.onChangeActiveDevice += ChangedDevice;
			// Sets the initial layout id from the last used controller, since the event only fires
			// on later changes.
			ChangedDevice(m_inputManager.lastController);
		}

		var isXdsMode = States.mainCurrent is XDSRaceModeState;
		// The change-player hint is shown in the networked freeride mode, or in XDS mode when
		// there is more than one ghost to cycle through.
		m_showChangePlayerDesc.value = States.mainCurrent is SyncNetFreerideRaceModeState || (isXdsMode && m_ghostPlayers != null && m_ghostPlayers.Count > 1); 
	}

	protected override void OnDeactivate()
	{
		if(m_freeDroneCameraInstance != null)
		{
			// unhook events
			m_freeDroneCameraInstance.onChangedAutofocusMode -= OnChangedFollowingMode;
			m_freeDroneCameraInstance.onChangedTrackingMode -= OnChangedTrackingMode;
			m_freeDroneCameraInstance.droneCameraMovement.onChangedFOV -= OnChangedFOV;

			// The camera is only hidden here, so the next activation can reuse it through
			// InitDroneCameraInstance.
			m_freeDroneCameraInstance.gameObject.SetActive(false);
		}

		if (m_inputManager != null)
		{
			//unsubscribe from OnChangeActiveDevice event
			m_inputManager.onChangeActiveDevice -= ChangedDevice;
			m_inputManager.ignoreDuplicateActions = false;
		}
		
		if (UICommon.chat)
		{
			UICommon.chat.SetVisible(true);
		}
		
		if (m_stats != null)
		{
			m_stats.showUIRaceStatsAction -= OnShowUIRaceStatsHandler;
			m_stats.onClickedItem -= OnClickedStats;
		}
		
		if (m_report != null)
		{
			m_report.showUIReportPanelAction -= OnShowUIReportPanelHandler;
		}

		// In the dedicated drone state the camera is destroyed and the field is cleared, so the
		// next activation instantiates a new one from the prefab.
		if (States.current is FreeDroneState)
		{
			Destroy(m_freeDroneCameraInstance.gameObject);
			m_freeDroneCameraInstance = null;
		}

		HideBottomPanel();
		
		base.OnDeactivate();
	}
		
	/// <summary>
	/// Reuses the existing instance when there is one and reactivates it. It then gives the camera
	/// the ghost car's transform when a ghost is set.
	/// </summary>
	private void InitDroneCameraInstance()
	{
		if (m_freeDroneCameraInstance == null)
		{
			m_freeDroneCameraInstance = Instantiate(m_cameraPrefab);
		}
		
		if (!m_freeDroneCameraInstance.gameObject.activeInHierarchy)
		{
			m_freeDroneCameraInstance.gameObject.SetActive(true);
		}

		if(m_ghostCar)
		{
			m_freeDroneCameraInstance.SetGhostTransform(m_ghostCar.getTransform);
		}
	}
	
	/// <summary>
	/// Returns false when no settings list is assigned and none is found among the children;
	/// OnActivate then aborts.
	/// </summary>
	private bool InitCameraSettingsIfNeed()
	{
		if (m_cameraSettingsList == null)
		{
			m_cameraSettingsList = GetComponentInChildren<FreeDroneCamSettingsList>();
			if (m_cameraSettingsList == null)
			{
				GameLog.Print(AlertLevel.Error, "UI", "Not found settings list for FreeDroneCamera");
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Uses the ghost car when one is set, otherwise the local player's car, and tells both the
	/// camera switcher and the car's driver camera handler that the view has changed.
	/// </summary>
	private void SetHeadVisibility()
	{
		RaceCar car = (m_ghostCar != null) ? m_ghostCar : PlayerCarControl.instance.car;
		if (car != null)
		{
			CameraSwitch.instance.InformChangeCameraView(car.pelvaLix, true);
		
			CarCameraSwitchHandler driverCamHandler = car.driverCamSwitchHandler;
			if (driverCamHandler != null)
			{
				driverCamHandler.OnChangeCameraView(true);
			}
		}
	}		

	private void Update()
	{
		// Hides the cursor while the rotate button is held and shows it again on release. The
		// Cursor.visible check skips the change when it is already in that state.
		if (m_freeDroneCameraInstance.inputData.holdRotateButton)
		{
			if (GetCursorVisible() && !oldHoldRotationButton)
			{
				oldHoldRotationButton = true;
				SetCursor(false);
			}
		}
		else
		{
			if (!GetCursorVisible() && oldHoldRotationButton)
			{
				oldHoldRotationButton = false;
				SetCursor(true);
			}
		}

		// While the menu is hidden, the hide-UI or cancel action brings it back.
		if(!m_showMenu.value && m_inputManager)
		{
			if (m_inputManager.IsActionPressed(ActionType.FlyHideUI) || m_inputManager.IsActionPressed(ActionType.NavCancelBtnB))
			{
				NavFlyShowUI();
			}
		}
	}
	public override bool IsAllowNavigation() { return false; }

	/// <summary>
	/// Shows three hints in the bottom panel: back (NavCancel), reset (NavReset) and hide UI
	/// (NavFlyHideUI).
	/// </summary>
	private void RebuildBottomPanel()
	{
		var actions = new[]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = NavCancel
			},
			new ActionHintData
			{
				hint = LocalizationKeys.reset.Localized(),
				type = ActionType.FlyReset,
				action = NavReset
			},
			new ActionHintData
			{
				hint = LocalizationKeys.input_action_.AddLocalized(ActionType.HideUI.ToString().ToLower()),
				type = ActionType.FlyHideUI,
				action = NavFlyHideUI
			}
		};
		ShowBottomPanel(actions);
	}

	/// <summary>
	/// Keeps the FOV slider in step when the camera changes FOV itself; the epsilon test skips
	/// writing an unchanged value, and the list is refreshed either way.
	/// </summary>
	private void OnChangedFOV(float fov)
	{
		if (m_cameraSettingsList == null || m_fov == null)
		{
			return;
		}

		if (Mathf.Abs(m_fov.value - fov) > Mathf.Epsilon)
		{
			m_fov.value = fov;
		}

		m_cameraSettingsList.UpdateList();
	}

	private void OnChangedFollowingMode()
	{
		m_following.value = m_freeDroneCameraInstance.autofocusMode;
	}
	
	private void OnChangedTrackingMode()
	{
		m_tracking.value = m_freeDroneCameraInstance.trackingMode;
	}
	
	//handles when player is switching input device
	private void ChangedDevice(Controller controller)
	{
		//check we have a controller
		if (controller == null) { return; }

		ControllerType type = controller.type;
		switch (type)
		{
			//use keyboard layout for keyboard and mouse
			case ControllerType.Keyboard or ControllerType.Mouse:
				m_controllerTypeId.value = 0;
				return;
			//find if the controller is PS4 or XBox
			case ControllerType.Joystick or ControllerType.Custom:
				var metaInfo = ControllerMetaInfoManager.TryGetMetaInfo(controller);
				// A pad with no meta info falls back to id 0; a PS4-compatible pad gets 1 and any
				// other pad 2.
				m_controllerTypeId.value = metaInfo != null ? (metaInfo.isPS4PadCompatible ? 1 : 2) : 0;
				return;
		}

		// Reached for any controller type not matched above.
		throw new ArgumentOutOfRangeException();
	}

	/// <summary>
	/// While the stats panel is open, duplicate actions are no longer ignored and camera control is
	/// blocked; closing it reverses both. OnShowUIReportPanelHandler does the same for the report
	/// panel.
	/// </summary>
	private void OnShowUIRaceStatsHandler(bool showStats)
	{
		m_inputManager.ignoreDuplicateActions = !showStats;
		m_freeDroneCameraInstance.BlockUserControl(showStats);
	}

	private void OnShowUIReportPanelHandler(bool showReport)
	{
		m_inputManager.ignoreDuplicateActions = !showReport;
		m_freeDroneCameraInstance.BlockUserControl(showReport);
	}
	
	private void OnClickedStats(UIRaceStatsContext.PlayerStatsItem item)
	{
		if (item == null || item.player == null)
			return;
		
		// Clicking a player in the stats list points the camera at that player's car.
		SetCameraToCar(item.player.userCar);
	}
	
	/// <summary>
	/// Retargets the camera. An active mode is switched on again with its current value so it
	/// re-applies to the new target, and only when neither mode is on is the camera moved next to
	/// the car.
	/// </summary>
	private void SetCameraToCar(RaceCar userCar)
	{
		if (userCar == null)
		{ 
			return; 
		}

		m_freeDroneCameraInstance.SetTarget(userCar.transform);

		if (m_freeDroneCameraInstance.trackingMode)
		{
			m_freeDroneCameraInstance.SwitchTrackingMode(m_freeDroneCameraInstance.trackingMode);
		}

		if (m_freeDroneCameraInstance.autofocusMode)
		{
			m_freeDroneCameraInstance.SwitchAutofocusMode(m_freeDroneCameraInstance.autofocusMode);
		}

		if (!m_freeDroneCameraInstance.trackingMode && !m_freeDroneCameraInstance.autofocusMode)
		{
			RepositionCamera();
		}
	}

	/// <summary>
	/// Places the camera 4 units behind the target and 2 above it, looking at the target. For a
	/// target at the origin facing +Z this gives (0, 2, -4). Collision is then ignored at that
	/// spot.
	/// </summary>
	private void RepositionCamera()
	{
		if (m_freeDroneCameraInstance.targetTransform != null)
		{
			Transform pretarget = m_freeDroneCameraInstance.targetTransform;
			m_freeDroneCameraInstance.SetPosition(pretarget.transform.position - 4f * pretarget.forward + Vector3.up * 2f);
			m_freeDroneCameraInstance.LookAt(pretarget.position);
			m_freeDroneCameraInstance.IgnoreCollision();
		}
	}
	
	/// <summary>
	/// Rebuilds all sliders from the preferences or camera values, then snapshots them into the
	/// current and initial settings.
	/// </summary>
	private void RebuildList()
	{
		if (m_cameraSettingsList == null)
		{ 
			return;
		}
		
		m_previewSettings = FillDefaultSettings();

		ClearList();

		// Each limit entry supplies a slider's min, max and step. The onChangedValue callback
		// pushes every change to both the camera and the preview.
		var speedMovementLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedMovement");
		m_speedMovement = new TrackListSettingsItem(speedMovementLimits.min, speedMovementLimits.max,
			speedMovementLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_speed_movement.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.speedMovement = m_speedMovement.value;
				m_previewSettings.speedMovement = m_speedMovement.value;
			},
			value = m_previewSettings.speedMovement
		};
		
		var movementDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("movementDamping");
		m_movementDamping = new TrackListSettingsItem(movementDampingLimits.min, movementDampingLimits.max,
			movementDampingLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_movement_damping.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.movementDamping = m_movementDamping.value;
				m_previewSettings.movementDamping = m_movementDamping.value;
			},
			value = m_previewSettings.movementDamping
		};
		
		var speedMultiplierLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedMultiplier");
		m_speedMultiplier = new TrackListSettingsItem(speedMultiplierLimits.min, speedMultiplierLimits.max,
			speedMultiplierLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_speed_multiplier.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.speedMultiplier = m_speedMultiplier.value;
				m_previewSettings.speedMultiplier = m_speedMultiplier.value;
			},
			value = m_previewSettings.speedMultiplier
		};
		
		var speedDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("dampingSpeed");
		m_dampingSpeed = new TrackListSettingsItem(speedDampingLimits.min, speedDampingLimits.max,
			speedDampingLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_speed_damping.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.dampingSpeed = m_dampingSpeed.value;
				m_previewSettings.dampingSpeed = m_dampingSpeed.value;
			},
			value = m_previewSettings.dampingSpeed
		};
		
		var speedRotationLimit = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedRotation");
		m_speedRotation = new TrackListSettingsItem(speedRotationLimit.min, speedRotationLimit.max,
			speedRotationLimit.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_speed_rotation.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.speedRotation = m_speedRotation.value;
				m_previewSettings.speedRotation = m_speedRotation.value;
			},
			value = m_previewSettings.speedRotation
		};

		var targetDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("targetDamping");
		m_targetDamping = new TrackListSettingsItem(targetDampingLimits.min, targetDampingLimits.max,
			targetDampingLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_target_damping.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.targetDamping = m_targetDamping.value;
				m_previewSettings.targetDamping = m_targetDamping.value;
			},
			value = m_previewSettings.targetDamping
		};
		
		var dampRotationLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("dampRotation");
		m_dampRotation = new TrackListSettingsItem(dampRotationLimits.min, dampRotationLimits.max,
			dampRotationLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_rotation_damping.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.dampRotation = m_dampRotation.value;
				m_previewSettings.dampRotation = m_dampRotation.value;
			},
			value = m_previewSettings.dampRotation
		};

		var lockHeadTimeLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("lockHeadTime");
		m_lockheadTime = new TrackListSettingsItem(lockHeadTimeLimits.min, lockHeadTimeLimits.max,
			lockHeadTimeLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_lockhead_time.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.lockHeadTime = m_lockheadTime.value;
				m_previewSettings.lockHeadTime = m_lockheadTime.value;
			},
			value = m_previewSettings.lockHeadTime
		};
		
		var fovLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("fov");
		m_fov = new TrackListSettingsItem(fovLimits.min, fovLimits.max, fovLimits.step, "{0:F0}")
		{
			title = LocalizationKeys.freedrone_params_fov.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.fov = m_fov.value;
				m_previewSettings.fov = m_fov.value;
			},
			value = m_previewSettings.fov
		};

		var frequencyGainLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("frequencyGain");
		m_frequencyGain = new TrackListSettingsItem(frequencyGainLimits.min, frequencyGainLimits.max,
			frequencyGainLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_frequency_gain.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.frequencyGain = m_frequencyGain.value;
				m_previewSettings.frequencyGain = m_frequencyGain.value;
			},
			value = m_previewSettings.frequencyGain
		};
		
		var amplitudeGainLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("amplitudeGain");
		m_amplitudeGain = new TrackListSettingsItem(amplitudeGainLimits.min, amplitudeGainLimits.max,
			amplitudeGainLimits.step, "{0:F1}")
		{
			title = LocalizationKeys.freedrone_params_amplitude_gain.Localized(),
			onChangedValue = () =>
			{
				m_freeDroneCameraInstance.amplitudeGain = m_amplitudeGain.value;
				m_previewSettings.amplitudeGain = m_amplitudeGain.value;
			},
			value = m_previewSettings.amplitudeGain
		};
		
		// The display order set here differs from the order in which the items are built.
		m_cameraSettingsList.AddRange(
			new BaseListSettingsItem[]
			{
				m_speedMovement, m_speedMultiplier, m_movementDamping, m_dampingSpeed, 
				m_speedRotation, m_dampRotation, m_targetDamping, m_lockheadTime,
				m_fov, m_frequencyGain, m_amplitudeGain
			});

		// Reads each slider's value back into the preview so the snapshots below match what the
		// list shows.
		m_previewSettings.speedMovement = m_speedMovement.value;
		m_previewSettings.movementDamping = m_movementDamping.value;
		m_previewSettings.speedMultiplier = m_speedMultiplier.value;
		m_previewSettings.dampingSpeed = m_dampingSpeed.value;
		m_previewSettings.speedRotation = m_speedRotation.value;
		m_previewSettings.targetDamping = m_targetDamping.value;
		m_previewSettings.dampRotation = m_dampRotation.value;
		m_previewSettings.lockHeadTime = m_lockheadTime.value;
		m_previewSettings.fov = m_fov.value;
		m_previewSettings.frequencyGain = m_frequencyGain.value;
		m_previewSettings.amplitudeGain = m_amplitudeGain.value;
		
		// Both snapshots are copies, so later slider edits only change the preview.
		m_currentSettings = m_previewSettings.Copy();
		m_initialSettings = m_currentSettings.Copy();
		
		m_cameraSettingsList.RecalcList();

		// FOV is written to the camera directly once the list is built.
		m_freeDroneCameraInstance.fov = m_fov.value;
	}

	private void ClearList()
	{
		m_cameraSettingsList.Clear();
	}

	/// <summary>
	/// Shows the cursor again. In the dedicated drone state it pops that state and opens the
	/// in-game menu; otherwise it only hides this screen.
	/// </summary>
	private void CloseContext()
	{
		SetCursor(true);

		if (States.current is FreeDroneState)
		{
			States.Pop();
			InGameMenuState.Show();
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Puts every slider back to its configured default, refreshes the list and saves straight away
	/// without a prompt.
	/// </summary>
	public void NavReset()
	{
		var speedMovementLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedMovement");
		m_speedMovement.value = speedMovementLimits.defaultValue;
		
		var movementDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("movementDamping");
		m_movementDamping.value = movementDampingLimits.defaultValue;
		
		var speedMultiplierLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedMultiplier");
		m_speedMultiplier.value = speedMultiplierLimits.defaultValue;
		
		var speedDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("dampingSpeed");
		m_dampingSpeed.value = speedDampingLimits.defaultValue;

		var speedRotationLimit = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("speedRotation");
		m_speedRotation.value = speedRotationLimit.defaultValue;
		
		var targetDampingLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("targetDamping");
		m_targetDamping.value = targetDampingLimits.defaultValue;
		
		var dampRotationLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("dampRotation");
		m_dampRotation.value = dampRotationLimits.defaultValue;
		
		var lockHeadTimeLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("lockHeadTime");
		m_lockheadTime.value = lockHeadTimeLimits.defaultValue;

		var fovLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("fov");
		m_fov.value = fovLimits.defaultValue;
		
		var frequencyGainLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("frequencyGain");
		m_frequencyGain.value = frequencyGainLimits.defaultValue;
		
		var amplitudeGainLimits = ScriptableSingleton<FreeDroneCameraLimits>.instance.GetDataParam("amplitudeGain");
		m_amplitudeGain.value = amplitudeGainLimits.defaultValue;

		m_cameraSettingsList.RecalcList();
		Save();
	}

	private bool GetCursorVisible()
	{
		return Cursor.visible;
	}

	private void SetCursor(bool newVisibleStatus)
	{
		m_inputManager.SetCursorVisibility(newVisibleStatus);
	}
	
	/// <summary>
	/// In networked freeride this opens the stats panel without the invite hint. Otherwise it moves
	/// to the next ghost car and aims the camera at it; SetCameraToCar ignores a null ghost.
	/// </summary>
	[GameHotkey(ActionType.FlyStatistics)]
	public void ShowStatsPanel()
	{
		var isMultiplayerMode = States.mainCurrent is SyncNetFreerideRaceModeState;
		
		if (isMultiplayerMode)
		{
			var context = owner.Get<UIRaceStatsContext>();
			if (context != null)
			{
				context.visibleInviteHint = false;
				owner.Push<UIRaceStatsContext>();
			}
		}
		else
		{
			SetNextXDSGhostCar();
			SetCameraToCar(m_ghostCar);
		}
	}

	[GameHotkey(ActionType.NavNextPage)]
	public void SwitchAutofocus()
	{
		m_freeDroneCameraInstance.SwitchAutofocusMode(!m_freeDroneCameraInstance.autofocusMode);
	}
	
	/// <summary>
	/// Relative offsets are reset just before tracking is turned on, not when it is turned off.
	/// </summary>
	[GameHotkey(ActionType.NavPrevPage)]
	public void SwitchTracking()
	{
		if (!m_freeDroneCameraInstance.trackingMode)
		{
			m_freeDroneCameraInstance.ResetRelative();
		}
		
		m_freeDroneCameraInstance.SwitchTrackingMode(!m_freeDroneCameraInstance.trackingMode);
	}
	
	[GameHotkey(ActionType.NavDPadUp)]
	public void NavUp()
	{
		// Bounded selection move; at index 0 NavUp does nothing, and with 11 items NavDown stops
		// at index 10.
		if (m_cameraSettingsList.GetCount() > 0 && m_cameraSettingsList.selectedIndex > 0)
		{
			m_cameraSettingsList.selectedIndex--;
		}

		m_cameraSettingsList?.UpdateList();
	}

	[GameHotkey(ActionType.NavDPadDown)]
	public void NavDown()
	{
		if(m_cameraSettingsList.GetCount() > 0 && m_cameraSettingsList.selectedIndex + 1 < m_cameraSettingsList.GetCount())
		{
			m_cameraSettingsList.selectedIndex++;
		}

		m_cameraSettingsList?.UpdateList();
	}

	/// <summary>
	/// If the preview differs from the snapshot, a three-button dialog opens, and each callback is
	/// followed by its button label. Cancel keeps the screen open. Yes saves the preview and
	/// closes. No restores the initial snapshot into the preview, saves it and closes.
	/// </summary>
	public void NavCancel()
	{
		if (!PublicInstancePropertiesEqual(m_previewSettings, m_currentSettings))
		{
			UIMessageBox.ShowComplexDialog(LocalizationKeys.customization_cameras_save_changes_text.Localized(),  ()=>{}, LocalizationKeys.Cancel.Localized(),()=>
			{
				Save();
				SetCursor(true);
				CloseContext();
			}, LocalizationKeys.Yes.Localized(), ()=>
			{
				if(m_initialSettings != null)
				{
					m_previewSettings = m_initialSettings.Copy();
				}
				Save();
				CloseContext();
			}, LocalizationKeys.No.Localized());
        }
		else
		{
			CloseContext();
		}
	}

	/// <summary>
	/// Hides the settings menu and the bottom panel; Update watches for the input that brings them
	/// back.
	/// </summary>
	public void NavFlyHideUI()
	{
		m_showMenu.value = false;
		HideBottomPanel();
	}

	[GameHotkey(ActionType.NavBack)]
	public void NavFlyShowUI()
	{
		m_showMenu.value = true;
		RebuildBottomPanel();
	}
		
	/// <summary>
	/// Stores the preview object itself, not a copy, in the global prefs and persists them.
	/// </summary>
	private void Save()
	{
		m_prefs.globals.freeDroneSettings = m_previewSettings;
		m_prefs.globals.Save();
	}
	
	/// <summary>
	/// Compares public instance properties one by one with Equals, skipping names in ignore. Two
	/// nulls count as equal, and a null against a value does not. If either argument is null, the
	/// result is reference equality.
	/// </summary>
	public static bool PublicInstancePropertiesEqual<T>(T self, T to, params string[] ignore) where T : class
	{
		if (self != null && to != null)
		{
			Type type = typeof(T);
			PropertyInfo[] cachedProperties = DynamicTypesManager.GetCachedProperties(type, BindingFlags.Instance | BindingFlags.Public);
			for (int i = 0; i < cachedProperties.Length; i++)
			{
				if (Array.IndexOf(ignore, cachedProperties[i].Name) == -1)
				{
					PropertyInfo propertyInfo = type.GetProperty(cachedProperties[i].Name);
					object objA = propertyInfo.GetValue(self, null);
					object objB = propertyInfo.GetValue(to, null);
					if (objA != objB && (objA == null || !objA.Equals(objB)))
					{
						return false;
					}
				}
			}
			return true;
		}
		return self == to;
	}
	
	/// <summary>
	/// A saved speedMovement of zero is treated as meaning no settings were saved, and the camera's
	/// current values are used instead.
	/// </summary>
	private FreeDroneCameraSettings FillDefaultSettings()
	{
		var settingsInPrefs = new FreeDroneCameraSettings();

		var prefsValue = m_prefs.globals.freeDroneSettings;
		if (prefsValue.speedMovement != 0)
		{
			settingsInPrefs.speedMovement = prefsValue.speedMovement;
			settingsInPrefs.movementDamping = prefsValue.movementDamping;
			settingsInPrefs.speedMultiplier = prefsValue.speedMultiplier;
			settingsInPrefs.dampingSpeed = prefsValue.dampingSpeed;
			settingsInPrefs.speedRotation = prefsValue.speedRotation;
			settingsInPrefs.targetDamping = prefsValue.targetDamping;
			settingsInPrefs.dampRotation = prefsValue.dampRotation;
			settingsInPrefs.lockHeadTime = prefsValue.lockHeadTime;
			settingsInPrefs.fov = prefsValue.fov;
			settingsInPrefs.frequencyGain = prefsValue.frequencyGain;
			settingsInPrefs.amplitudeGain = prefsValue.amplitudeGain;
		}
		else
		{
			settingsInPrefs.speedMovement = m_freeDroneCameraInstance.speedMovement;
			settingsInPrefs.movementDamping = m_freeDroneCameraInstance.movementDamping;
			settingsInPrefs.speedMultiplier = m_freeDroneCameraInstance.speedMultiplier;
			settingsInPrefs.dampingSpeed = m_freeDroneCameraInstance.dampingSpeed;
			settingsInPrefs.speedRotation = m_freeDroneCameraInstance.speedRotation;
			settingsInPrefs.targetDamping = m_freeDroneCameraInstance.targetDamping;
			settingsInPrefs.dampRotation = m_freeDroneCameraInstance.dampRotation;
			settingsInPrefs.lockHeadTime = m_freeDroneCameraInstance.lockHeadTime;
			settingsInPrefs.fov = m_freeDroneCameraInstance.fov;
			settingsInPrefs.frequencyGain = m_freeDroneCameraInstance.frequencyGain;
			settingsInPrefs.amplitudeGain = m_freeDroneCameraInstance.amplitudeGain;
		}

		return settingsInPrefs;
	}
}
