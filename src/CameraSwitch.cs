using System;
using System.Collections.Generic;
using PelvaLix;
using TrackLayout;
using UnityEngine;

// The race scene's view: the main camera follows the active one of the car cameras. The race cameras (the
// chase camera and the cockpit) are cycled by the player; the follow camera (on this object) watches the car
// from behind or from the player's trackside points (free cam mode); replays cut between trackside views and
// the chase camera; photo mode orbits the car. All of them look at the watched car (SetCar). The race camera
// chosen last is kept in the prefs (globals.lastCameraId), and the cockpit camera takes the placement the player
// saved for the car (carSettings.camerasSettings).
public class CameraSwitch : MonoBehaviour
{
	public enum ECameraType
	{
		Race,
		Follow,
		Replay,
		PhotoSession,
		Free
	}

	private const float REPLAY_POINT_STEP = 80f;
	private const float REPLAY_POINT_SIDE = 9f;
	private const float REPLAY_POINT_HEIGHT = 3f;
	// metres a second the free cam flies at, and how much faster with Shift held
	private const float FREE_CAM_SPEED = 10f;
	private const float FREE_CAM_FAST = 3f;

	public static CameraSwitch instance { get; private set; }

	public event Action<RaceCar> onSwitchCar;
	public event Action<ECameraType> onCameraChanged;

	private readonly List<BaseCamera> m_raceCameras = new List<BaseCamera>();
	private readonly List<Transform> m_replayPoints = new List<Transform>();
	private FollowCamera m_follow;
	private CameraPhotoSession m_photoSession;
	private Transform m_rigs;
	private RaceCar m_car;
	private ECameraType m_type = ECameraType.Race;
	private int m_raceIndex;
	private int m_replayIndex;
	private ECameraType m_savedType = ECameraType.Race;
	private int m_savedIndex;
	private UIFreeCamContext m_freeCamUI;
	// free cam mode: the player has moved the camera off the trackside points
	private bool m_freeFlying;
	private Camera m_restingCamera;
	private Camera m_view;
	// the settings' fields of view the race cameras took last
	private int m_appliedFov;
	private int m_appliedCockpitFov;

	// the player may orbit the car (off while a screen holds the view)
	public bool rotateMode { get; set; } = true;

	public RaceCar targetRaceCar => m_car;

	public ECameraType cameraType => m_type;

	public int raceCameraIndex => m_raceIndex;

	public bool isThirdPersonCamera => !(FindActiveCamera() is CockpitCamera);

	private void Awake()
	{
		instance = this;
		// the race's view is the main camera while the race scene is there: the menu's camera rests
		m_restingCamera = Camera.main;
		if (m_restingCamera != null)
		{
			m_restingCamera.enabled = false;
		}
		m_view = GetComponent<Camera>() ?? gameObject.AddComponent<Camera>();
		if (GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>() == null)
		{
			gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>();
		}
		// the night quality may turn the volumetric fog off
		gameObject.AddComponent<QDisableVolumetrics>();
		gameObject.tag = "MainCamera";
		m_view.fieldOfView = 60f;
		m_follow = GetComponent<FollowCamera>() ?? gameObject.AddComponent<FollowCamera>();

		var rigs = new GameObject("CameraRigs");
		rigs.transform.SetParent(transform.parent, false);
		m_rigs = rigs.transform;
		RearCamera chase = NewRig<RearCamera>("RearCamera");
		// the chase camera's lens is its virtual camera's (SetFOV)
		chase.gameObject.AddComponent<Cinemachine.CinemachineVirtualCamera>();
		m_raceCameras.Add(chase);
		m_raceCameras.Add(NewRig<CockpitCamera>("CockpitCamera"));
		m_photoSession = NewRig<CameraPhotoSession>("PhotoSessionCamera");
		GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
		if (prefs != null)
		{
			m_raceIndex = Mathf.Clamp(prefs.globals.lastCameraId, 0, m_raceCameras.Count - 1);
			ApplySettings(prefs);
		}
		ApplyActive();
		// the sound's camera view follows the cameras
		FMODPelvaLix.Initialize();
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		if (m_restingCamera != null)
		{
			m_restingCamera.enabled = true;
		}
		if (m_rigs != null)
		{
			Destroy(m_rigs.gameObject);
		}
	}

	// the settings' fields of view (and camera effects) reach every race camera, whichever is on screen: the settings
	// find the active cameras only
	private void ApplySettings(GamePrefs prefs)
	{
		foreach (BaseCamera camera in m_raceCameras)
		{
			camera.gameObject.SetActive(true);
		}
		prefs.globals.Apply();
		m_appliedFov = prefs.globals.fov;
		m_appliedCockpitFov = prefs.globals.cockpitFov;
		BaseCamera active = FindActiveCamera();
		foreach (BaseCamera camera in m_raceCameras)
		{
			camera.gameObject.SetActive(camera == active);
		}
	}

	private T NewRig<T>(string rigName) where T : Component
	{
		var rig = new GameObject(rigName);
		rig.transform.SetParent(m_rigs, false);
		rig.SetActive(false);
		// the rig's lens: the field of view its camera sets (SetFOV), which the view takes while the rig is active
		rig.AddComponent<Camera>().enabled = false;
		return rig.AddComponent<T>();
	}

	// the car the cameras look at; resetInterpolation: they jump to it at once
	public void SetCar(RaceCar car, bool resetInterpolation)
	{
		m_car = car;
		foreach (BaseCamera camera in m_raceCameras)
		{
			camera.SetTarget(car);
		}
		m_follow.SetTarget(car);
		ApplySavedSettings();
		if (resetInterpolation)
		{
			ResetCamera();
		}
		InformActiveView();
		onSwitchCar?.Invoke(car);
	}

	// the cockpit camera's placement that the player saved for the car (the camera customization screen)
	private void ApplySavedSettings()
	{
		GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
		CockpitCamera cockpit = FindCamera<CockpitCamera>();
		if (prefs == null || cockpit == null)
		{
			return;
		}
		if (prefs.carSettings.camerasSettings.TryGetValue(prefs.globals.lastCarId + cockpit.identifier, out PrefsModels.CarCameraSettings saved))
		{
			cockpit.offset = saved.offset;
			cockpit.eulerAngles = new Vector3(saved.pitch, cockpit.eulerAngles.y, cockpit.eulerAngles.z);
			cockpit.SetFOV(saved.fov);
		}
	}

	public RaceCar GetCar()
	{
		return m_car;
	}

	public BaseCamera FindActiveCamera()
	{
		switch (m_type)
		{
			case ECameraType.Race:
				return m_raceCameras.Count > 0 ? m_raceCameras[m_raceIndex] : null;
			case ECameraType.Replay:
				return m_replayIndex == 0 ? m_follow : m_raceCameras[0];
			case ECameraType.Follow:
			case ECameraType.Free:
				return m_follow;
			default:
				return null;
		}
	}

	private T FindCamera<T>() where T : BaseCamera
	{
		foreach (BaseCamera camera in m_raceCameras)
		{
			if (camera is T found)
			{
				return found;
			}
		}
		return null;
	}

	// a camera of a kind, by its number among the kind's views (clamped to those there are)
	public void ActivateCamera(ECameraType type, int index)
	{
		m_type = type;
		if (type == ECameraType.Race)
		{
			m_raceIndex = Mathf.Clamp(index, 0, m_raceCameras.Count - 1);
			GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
			if (prefs != null && prefs.globals.lastCameraId != m_raceIndex)
			{
				prefs.globals.lastCameraId = m_raceIndex;
				prefs.globals.Save();
			}
		}
		else if (type == ECameraType.Replay)
		{
			m_replayIndex = Mathf.Clamp(index, 0, 1);
		}
		if (type == ECameraType.Replay && m_replayIndex == 0)
		{
			UseReplayPoints();
		}
		else if (type == ECameraType.Follow)
		{
			m_follow.ClearCustomCameraPoints();
		}
		ApplyActive();
		ResetCamera();
		onCameraChanged?.Invoke(m_type);
	}

	public void NextCamera()
	{
		if (m_type != ECameraType.Race)
		{
			ActivateCamera(ECameraType.Race, m_raceIndex);
			return;
		}
		ActivateCamera(ECameraType.Race, (m_raceIndex + 1) % m_raceCameras.Count);
	}

	public void PrevCamera()
	{
		if (m_type != ECameraType.Race)
		{
			ActivateCamera(ECameraType.Race, m_raceIndex);
			return;
		}
		ActivateCamera(ECameraType.Race, (m_raceIndex + m_raceCameras.Count - 1) % m_raceCameras.Count);
	}

	public void ActivateFollowCamera()
	{
		ActivateCamera(ECameraType.Follow, 0);
	}

	public void ActivateReplayCamera()
	{
		ActivateCamera(ECameraType.Replay, 0);
	}

	public void NextReplayCamera()
	{
		ActivateCamera(ECameraType.Replay, m_type == ECameraType.Replay ? (m_replayIndex + 1) % 2 : 0);
	}

	public void ActivatePhotoSessionCamera()
	{
		SaveLastActiveCam();
		ActivateCamera(ECameraType.PhotoSession, 0);
	}

	public void SaveLastActiveCam()
	{
		m_savedType = m_type;
		m_savedIndex = m_type == ECameraType.Replay ? m_replayIndex : m_raceIndex;
	}

	public void ActivateLastSavedCam()
	{
		ActivateCamera(m_savedType, m_savedIndex);
	}

	// the active camera jumps to its place instead of easing into it
	public void ResetCamera()
	{
		BaseCamera active = FindActiveCamera();
		if (active != null)
		{
			active.ResetInterpolation();
		}
	}

	public string GetCameraLabel()
	{
		BaseCamera active = FindActiveCamera();
		string key;
		switch (m_type)
		{
			case ECameraType.Race:
				key = active is CockpitCamera ? "cockpit_camera" : "chase_camera";
				break;
			case ECameraType.Replay:
				key = m_replayIndex == 0 ? "replay_camera_tv" : "chase_camera";
				break;
			case ECameraType.PhotoSession:
				key = "photo_session_camera";
				break;
			default:
				key = "follow_camera";
				break;
		}
		string text = LocalizationService.Localize(key);
		return string.IsNullOrEmpty(text) ? key : text;
	}

	// the watched car's view is outside it (not its cockpit)
	public bool CheckForOutsideView(Car car)
	{
		return m_car == null || car != m_car.pelvaLix || isThirdPersonCamera;
	}

	// the view looks at the car from a fixed point in front of it (a trackside view it drives toward)
	public bool CheckForFrontStaticView(Car car)
	{
		if (m_car == null || car != m_car.pelvaLix || FindActiveCamera() != m_follow)
		{
			return false;
		}
		Vector3 toCamera = transform.position - car.getTransform.position;
		return m_type != ECameraType.Follow && Vector3.Dot(toCamera, car.getTransform.forward) > 0f;
	}

	// the car's driver shows or hides for the view (outside: shown); informHandler: tell the car's handler
	public void InformChangeCameraView(Car car, bool outside, bool informHandler = true)
	{
		if (car == null)
		{
			return;
		}
		RaceCar raceCar = car.GetComponent<RaceCar>();
		if (informHandler && raceCar != null && raceCar.driverCamSwitchHandler != null)
		{
			raceCar.driverCamSwitchHandler.OnChangeCameraView(outside);
		}
		onCameraChanged?.Invoke(m_type);
	}

	// the screen of the free cam mode (the player's trackside points)
	public void AttachUI(UIFreeCamContext ui)
	{
		m_freeCamUI = ui;
	}

	// free cam mode on: the follow camera watches from the player's points, the screen shows
	public void DetachCam()
	{
		if (m_freeCamUI == null && States.current is BaseGameState state)
		{
			// the screen attaches itself when it is first shown
			m_freeCamUI = state.contextOwner.Preload<UIFreeCamContext>();
		}
		if (m_freeCamUI == null)
		{
			return;
		}
		SaveLastActiveCam();
		m_type = ECameraType.Free;
		m_freeFlying = false;
		ApplyActive();
		m_freeCamUI.ShowUI();
		onCameraChanged?.Invoke(m_type);
	}

	// back from free cam mode to the camera before it
	public void AttachCam()
	{
		if (m_freeCamUI != null)
		{
			m_freeCamUI.HideUI();
		}
		if (m_type == ECameraType.Free)
		{
			ActivateLastSavedCam();
		}
	}

	public bool isFreeCamMode => m_type == ECameraType.Free;

	// the watched car's room competition changed the track's configuration: the trackside views follow it
	public void UpdateNetworkTrack()
	{
		BuildReplayPoints();
		if (m_type == ECameraType.Replay && m_replayIndex == 0)
		{
			UseReplayPoints();
		}
		ResetCamera();
	}

	private void UseReplayPoints()
	{
		if (m_replayPoints.Count == 0)
		{
			BuildReplayPoints();
		}
		m_follow.ClearCustomCameraPoints();
		foreach (Transform point in m_replayPoints)
		{
			m_follow.AddCustomCameraPoint(point);
		}
	}

	// trackside points beside the centre line, alternating sides
	private void BuildReplayPoints()
	{
		foreach (Transform point in m_replayPoints)
		{
			if (point != null)
			{
				Destroy(point.gameObject);
			}
		}
		m_replayPoints.Clear();
		Track track = Track.instance;
		if (track == null || track.centerLine == null)
		{
			return;
		}
		float length = track.centerLine.length;
		int count = Mathf.Max(1, Mathf.FloorToInt(length / REPLAY_POINT_STEP));
		for (int i = 0; i < count; i++)
		{
			track.centerLine.SamplePoint(i * length / count, out Vector3 point, out Vector3 direction);
			Vector3 side = Vector3.Cross(Vector3.up, direction).normalized * (i % 2 == 0 ? REPLAY_POINT_SIDE : -REPLAY_POINT_SIDE);
			var go = new GameObject("ReplayPoint" + i);
			go.transform.SetParent(m_rigs, false);
			go.transform.position = point + side + Vector3.up * REPLAY_POINT_HEIGHT;
			m_replayPoints.Add(go.transform);
		}
	}

	private void ApplyActive()
	{
		BaseCamera active = FindActiveCamera();
		foreach (BaseCamera camera in m_raceCameras)
		{
			camera.gameObject.SetActive(camera == active);
		}
		m_follow.enabled = active == m_follow;
		m_photoSession.gameObject.SetActive(m_type == ECameraType.PhotoSession);
		if (m_type == ECameraType.Free)
		{
			m_follow.ClearCustomCameraPoints();
		}
		InformActiveView();
	}

	private void InformActiveView()
	{
		if (m_car != null && m_car.driverCamSwitchHandler != null)
		{
			m_car.driverCamSwitchHandler.OnChangeCameraView(isThirdPersonCamera || m_type != ECameraType.Race);
		}
	}

	// free cam mode: the driving keys move the view over the ground (Shift: faster) while it keeps looking at the car;
	// once moved it flies from where it is instead of watching from the player's points, until the view key or the mode's end
	private void MoveFreeCamera()
	{
		GameInput.InputManager input = GameInput.InputManager.instance;
		Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
		Vector3 right = Vector3.Cross(Vector3.up, forward);
		Vector3 move = forward * (input.GetActionValue(GameInput.ActionType.Accelerate) - input.GetActionValue(GameInput.ActionType.Brake))
			+ right * input.GetActionValue(GameInput.ActionType.Turn);
		if (move.sqrMagnitude > 0.0001f)
		{
			m_freeFlying = true;
			m_follow.enabled = false;
		}
		if (!m_freeFlying)
		{
			return;
		}
		float speed = FREE_CAM_SPEED * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? FREE_CAM_FAST : 1f);
		Vector3 position = transform.position + Vector3.ClampMagnitude(move, 1f) * speed * Time.unscaledDeltaTime;
		transform.SetPositionAndRotation(position, Quaternion.LookRotation(m_car.transform.position - position, Vector3.up));
	}

	// free cam mode: the handbrake key places a trackside camera where the view is; the view key flies the camera
	// from where it is, or watches from the player's points again
	private void FixedUpdate()
	{
		if (m_type != ECameraType.Free)
		{
			return;
		}
		GameInput.InputManager input = GameInput.InputManager.instance;
		if (input.IsActionPressed(GameInput.ActionType.HandBrake))
		{
			m_freeCamUI.AddCameraPoint();
		}
		if (input.IsActionPressed(GameInput.ActionType.FreeCamView))
		{
			m_freeFlying = !m_freeFlying;
			m_follow.enabled = !m_freeFlying;
		}
	}

	// the main camera takes the pose and the field of view of the active rig (the follow camera moves this object
	// itself); while a drone camera flies, its virtual camera is the view
	private void LateUpdate()
	{
		// the settings' fields of view changed (the settings screen): every race camera takes them, and the car's saved
		// cockpit placement keeps its precedence
		GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
		if (prefs != null && (prefs.globals.fov != m_appliedFov || prefs.globals.cockpitFov != m_appliedCockpitFov))
		{
			ApplySettings(prefs);
			ApplySavedSettings();
		}
		if (m_type == ECameraType.Free)
		{
			MoveFreeCamera();
		}
		Transform rig = null;
		float fov = m_view.fieldOfView;
		FreeDroneCamera drone = FindObjectOfType<FreeDroneCamera>();
		if (drone != null)
		{
			rig = drone.virtualCamera.transform;
			fov = drone.virtualCamera.m_Lens.FieldOfView;
		}
		else
		{
			if (m_type == ECameraType.PhotoSession)
			{
				rig = m_photoSession.transform;
			}
			else
			{
				BaseCamera active = FindActiveCamera();
				if (active != null && active != m_follow)
				{
					rig = active.transform;
				}
			}
			if (rig != null)
			{
				Cinemachine.CinemachineVirtualCamera lens = rig.GetComponent<Cinemachine.CinemachineVirtualCamera>();
				fov = lens != null ? lens.m_Lens.FieldOfView : rig.GetComponent<Camera>().fieldOfView;
			}
		}
		if (rig != null)
		{
			transform.SetPositionAndRotation(rig.position, rig.rotation);
			m_view.fieldOfView = fov;
		}
	}
}
