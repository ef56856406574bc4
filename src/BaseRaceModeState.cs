using System;
using System.Collections;
using System.Collections.Generic;
using DB.Meta;
using DI;
using HUD;
using TrackLayout.Data;
using UnityEngine;

// A single race on the race scene that LoadRaceState built. Entering it spawns the player's car behind the
// start line and shows the loading screen until the car has loaded; leaving the loading screen starts the play
// (the HUD, a countdown, then the race clock). The race is finished by its laps (the checkpoint manager), by
// running out of its time limit, or by the player; then the finish banner, the award and the results follow,
// with the replay of the race recorded while it was driven.
public class BaseRaceModeState : BaseRaceState
{
	// what a race paid: its points and time, and the coins for finishing, for the cup and for the time left
	[Serializable]
	public class DetailedRaceAward
	{
		public bool isOutOfTime;
		public int raceDriftPoints;
		public float raceTimeSpent;
		public float raceTimeLeft;
		public float bonusTime;
		public int cupIndex;
		public float finishAward;
		public float cupAward;
		public float leftTimeAward;
		public int totalAward;
		public int expFinishAward;
	}

	// coins per drift point and per second left
	private const float COINS_PER_DRIFT_POINT = 0.1f;
	private const float COINS_PER_SECOND_LEFT = 10f;
	// the AI cruising after the finish: its throttle and how far ahead on the racing line it looks, m
	private const float AI_THROTTLE = 0.3f;
	private const float AI_LOOK_AHEAD = 12f;
	private const string BEST_GHOST_KEY = "best_{0}_{1}";
	private const int CAR_PHYSICS_LAYER = 29;

	protected float m_totalTimeLimitSeconds;
	// the distances driven (in drift, and in all) go to the player's stats in km
	protected StatsCachedUpdater m_driftDistanceUpdater = new StatsCachedUpdater(StatsManager.EStats.DriftDistance, 1);
	protected StatsCachedUpdater m_travelUpdater = new StatsCachedUpdater(StatsManager.EStats.Travel, 1);
	protected DetailedRaceAward m_currentAward = new DetailedRaceAward();
	protected RaceResult m_raceResult;
	protected DriftController m_driftController;
	protected UILoadingScreenContext m_loadingContext;
	protected UIRaceModeContext m_hud;

	private readonly List<float> m_lapTimes = new List<float>();
	private GhostData.Recorder m_recorder;
	private GhostData m_lastRun;
	private GhostPlayer m_replay;
	private GhostPlayer m_bestGhost;
	private float m_raceStartTime;
	private float m_bonusTime;
	private float m_finishTime;
	private bool m_raceRunning;
	private bool m_outOfTime;
	private bool m_aiControl;
	private bool m_released = true;
	private bool m_endEventSent;
	private int m_driftPoints;
	private Vector3 m_lastCarPosition;

	public virtual RaceMode raceMode => RaceMode.Drift;

	public DriftController driftController => m_driftController;

	public bool isRaceRunning => m_raceRunning;

	public bool IsLoadingScreenHided => m_loadingContext == null;

	public int currentDriftPoints => m_driftPoints;

	// the race's time limit with the bonus time won, s (0: no limit)
	public float timeLimit => m_totalTimeLimitSeconds > 0f ? m_totalTimeLimitSeconds + m_bonusTime : 0f;

	// seconds since the race began (to its finish once it is over)
	public float raceTime => m_raceStartTime <= 0f ? 0f : (isRaceEnded ? m_finishTime : Time.time) - m_raceStartTime;

	// the time left (no limit: the race's time)
	public float timeLeft => timeLimit > 0f ? Mathf.Max(0f, timeLimit - raceTime) : raceTime;

	// the time of the lap being driven (null: the race has not begun); without laps the race's time
	public float? currentLapTime
	{
		get
		{
			if (m_raceStartTime <= 0f)
			{
				return null;
			}
			float? lapTime = checkpointManager != null && userCar != null ? checkpointManager.GetCurrentLapTime(userCar) : null;
			return lapTime ?? raceTime;
		}
	}

	public virtual float? currentPenaltyTime => 0f;

	public virtual bool isPenaltyGrowing => false;

	protected virtual bool isGhostEnabled => m_prefs != null && m_prefs.globals.showGhost;

	protected virtual bool isGhostRecordEnabled => true;

	// the car is held after the finish (else the AI drives it on slowly)
	protected virtual bool isStoppingOnFinish => false;

	protected virtual bool isCountdownEnabled => true;

	// the car stays held when the race begins (the mode releases it itself)
	protected virtual bool isStartingStopped => false;

	// the player's car is removed when the results show
	protected virtual bool destroyCarByFinish => false;

	protected bool IsReadyHideLoadingScreen => userCar == null || userCar.IsVisualLoaded;

	// the race scene stays when the state is left (the dyno stand comes over it)
	protected virtual bool keepSceneOnExit => false;

	// the race pays its award when it is finished (the XDS results screen pays its own)
	private bool paysAwardOnFinish => raceMode != RaceMode.XDS;

	protected TrackMetaConfig currentConfig => m_prefs != null ? m_prefs.globals.lastMetaConfig : null;

	public override void OnEnter()
	{
		base.OnEnter();
		m_released = false;
		m_endEventSent = false;
		States.onStateActivate -= OnAnyStateActivated;
		States.onStateActivate += OnAnyStateActivated;

		Init();
		SetupScene();
		ShowLoadingContext();

		if (userCar == null)
		{
			SpawnUserCar();
		}
		ConfigureDriftController();
		SetupCarInScene(userCar);
		Reset(true, true);
		SetPlayerControlState(false);
		if (userCar != null)
		{
			userCar.lockState = true;
		}

		m_hud = UIRaceModeContext.GetContext(contextOwner, this);
		if (contextOwner.Get<UIFreeCamContext>() == null)
		{
			// the free cam screen hides the race HUD while the player places trackside cameras
			contextOwner.Preload<UIFreeCamContext>().SubscribeContextUI(m_hud);
		}
		contextOwner.Preload<UICountDownContext>();
		contextOwner.Preload<UIFinishContext>();
		contextOwner.Add<UIXDSInfoContext>();
		StartCoroutine(WaitForLoading());
	}

	public override void OnExit()
	{
		ReleaseRace();
		base.OnExit();
	}

	// the race's settings: the time limit and the laps of the configuration
	protected virtual void Init()
	{
		TrackMetaConfig config = currentConfig;
		if (config != null && config.raceMode == raceMode)
		{
			m_totalTimeLimitSeconds = config.timeLimit;
			return;
		}
		// without a configuration of the mode a cup race has the track's time limit
		DB.Meta.Track track = m_model.GetById<DB.Meta.Track>(m_prefs.globals.lastTrackId);
		m_totalTimeLimitSeconds = track != null && raceMode.HasCups() ? track.totalTimeLimit : 0f;
	}

	// the race scene's parts this state drives
	protected virtual void SetupScene()
	{
		SceneLoadController scene = SceneLoadController.current;
		checkpointManager = scene != null ? scene.checkpointManager : FindObjectOfType<CheckpointManager>();
		if (checkpointManager != null)
		{
			TrackMetaConfig config = currentConfig;
			checkpointManager.lapsToFinish = config != null && config.raceMode == raceMode ? Mathf.Max(0, config.laps) : 1;
			checkpointManager.OnRaceEnd -= OnCheckpointsRaceEnd;
			checkpointManager.OnRaceEnd += OnCheckpointsRaceEnd;
			checkpointManager.OnLapCompleted -= OnLapCompleted;
			checkpointManager.OnLapCompleted += OnLapCompleted;
		}
	}

	private IEnumerator WaitForLoading()
	{
		yield return null;
		if (m_loadingContext == null)
		{
			ContinuePlay();
			yield break;
		}
		m_loadingContext.ContinueClickEvent = ContinuePlay;
		m_loadingContext.SetLoadedAndShowContinuePlay(() => IsReadyHideLoadingScreen);
	}

	protected void ShowLoadingContext()
	{
		if (m_loadingContext == null)
		{
			m_loadingContext = contextOwner.Push<UILoadingScreenContext>();
		}
	}

	public void DestroyLoadingContext()
	{
		if (m_loadingContext != null)
		{
			m_loadingContext.ContinueClickEvent = null;
			m_loadingContext.HideAndDestroy();
			contextOwner.ClearFromCache(m_loadingContext.name);
			m_loadingContext = null;
		}
	}

	public override void ForceContinuePlay()
	{
		ContinuePlay();
	}

	// the player left the loading screen: the play starts
	private void ContinuePlay()
	{
		if (startPlayPressed)
		{
			return;
		}
		startPlayPressed = true;
		DestroyLoadingContext();
		StartPlay();
	}

	// the HUD shows and the race begins (after the countdown when the mode has one)
	protected virtual void StartPlay()
	{
		ShowUI(true);
		SoundController.PlayMusic(JukeBox.MusicSignal.Race);
		StartBestGhost();
		if (isCountdownEnabled)
		{
			UICountDownContext countdown = contextOwner.Get<UICountDownContext>();
			if (countdown != null)
			{
				Action begin = null;
				begin = () =>
				{
					countdown.onFinishedEvent -= begin;
					BeginRace();
				};
				countdown.onFinishedEvent += begin;
				countdown.DoStart();
				return;
			}
		}
		BeginRace();
	}

	// the race clock starts and the car is let go
	protected virtual void BeginRace()
	{
		m_raceRunning = true;
		m_raceStartTime = Time.time;
		SetPlayerControlState(true);
		if (userCar != null)
		{
			userCar.lockState = isStartingStopped;
			m_lastCarPosition = userCar.getTransform.position;
		}
		if (m_bestGhost != null)
		{
			m_bestGhost.Play();
		}
		if (isGhostRecordEnabled && userCar != null)
		{
			m_recorder = userCar.GetComponent<GhostData.Recorder>() ?? userCar.gameObject.AddComponent<GhostData.Recorder>();
			m_recorder.StartRecording(new GhostData());
		}
	}

	// the race from the start again, with the same car
	public override void RestartRace()
	{
		StopCountDownAndFinish();
		contextOwner.Hide<UIPostCombatContext>();
		contextOwner.Hide<UIPostCombatCustomEventContext>();
		ReleaseReplay();
		if (m_endEventSent == false && m_raceRunning)
		{
			SendRaceEnd(false);
		}
		Reset(true, true);
		SetPlayerControlState(false);
		SetAiControlState(false);
		if (userCar != null)
		{
			userCar.lockState = true;
			userCar.gameObject.SetActive(true);
			CameraSwitch.instance?.ActivateCamera(CameraSwitch.ECameraType.Race, CameraSwitch.instance.raceCameraIndex);
		}
		m_endEventSent = false;
		GameEvents.OnRaceLoaded.Invoke(new GameEvents.EventInfo());
		StartPlay();
	}

	// the race's progress from nothing: points, laps, time, the track's gates; the car back at the start
	public virtual void Reset(bool resetCarPosition, bool resetStatsEvents)
	{
		isRaceEnded = false;
		m_raceRunning = false;
		m_outOfTime = false;
		m_driftPoints = 0;
		m_bonusTime = 0f;
		m_raceStartTime = 0f;
		m_finishTime = 0f;
		m_lapTimes.Clear();
		m_currentAward = new DetailedRaceAward();
		m_raceResult = null;
		if (m_recorder != null && m_recorder.isRecording)
		{
			m_recorder.StopRecording();
		}
		if (m_bestGhost != null)
		{
			m_bestGhost.Pause();
			m_bestGhost.progress = 0f;
		}
		if (checkpointManager != null)
		{
			checkpointManager.ResetAll();
		}
		if (resetCarPosition)
		{
			PlaceCarAtStart();
		}
		if (m_driftController != null)
		{
			ConfigureDriftController();
		}
		if (resetStatsEvents)
		{
			UIDriftEventsContext.ResetStatsEvents();
		}
	}

	public void ResetPoints()
	{
		m_driftPoints = 0;
	}

	// more time on the race's clock
	public void IncTimer(float seconds)
	{
		m_bonusTime += seconds;
	}

	public override void ForceFinishRace()
	{
		FinishRace(false);
	}

	// the player leaves the race (to the garage): it does not count
	public void ForceExitRace()
	{
		if (!m_endEventSent)
		{
			SendRaceEnd(false);
		}
		Shutdown();
		ReleaseRace();
	}

	protected void FinishRace(bool outOfTime)
	{
		if (isRaceEnded)
		{
			return;
		}
		if (m_driftController != null)
		{
			m_driftController.StopDrift();
		}
		isRaceEnded = true;
		m_raceRunning = false;
		m_outOfTime = outOfTime;
		m_finishTime = Time.time;
		if (m_recorder != null && m_recorder.isRecording)
		{
			m_lastRun = m_recorder.StopRecording().Copy();
		}
		if (m_bestGhost != null)
		{
			m_bestGhost.Pause();
		}
		OnRaceCompletedHandle();
	}

	// the race is over: its award and results, then the finish banner
	protected virtual void OnRaceCompletedHandle()
	{
		m_currentAward = BuildAward();
		CalculateAward(ref m_currentAward);
		m_currentAward.totalAward = Mathf.RoundToInt(m_currentAward.finishAward + m_currentAward.cupAward + m_currentAward.leftTimeAward);
		if (m_currentAward.totalAward > 0 && paysAwardOnFinish)
		{
			DependencyInjector.Resolve<TransactionManager>().OnRaceEndAward(m_currentAward.totalAward);
		}
		StoreResult();
		SendRaceEnd(!m_outOfTime);

		if (isStoppingOnFinish)
		{
			SetPlayerControlState(false);
			if (userCar != null)
			{
				userCar.lockState = true;
			}
		}
		else
		{
			SetPlayerControlState(false);
			SetAiControlState(true);
		}
		// the results follow the finish banner, however the mode plays it (a disqualification's own text too)
		UIFinishContext finish = contextOwner.Preload<UIFinishContext>();
		finish.onFinishedEvent -= ShowPostCombat;
		finish.onFinishedEvent += ShowPostCombat;
		ShowFinish();
	}

	protected virtual void ShowFinish()
	{
		contextOwner.Push<UIFinishContext>().Play(m_outOfTime);
	}

	protected virtual void ShowPostCombat()
	{
		ShowUI(false);
		GhostPlayer replay = CreateReplay();
		if (destroyCarByFinish && userCar != null)
		{
			userCar.gameObject.SetActive(false);
		}
		// the results screen plays the replay behind it from its start
		UIPostCombatContext postCombat = contextOwner.Preload<UIPostCombatContext>();
		postCombat.SetGhostPlayer(replay);
		contextOwner.Push<UIPostCombatContext>();
		StartCoroutine(postCombat.SetResult(this, raceMode, m_raceResult, m_currentAward));
	}

	// the award before the mode's own rules: points, times, the cup by the norms and its coins, the coins for
	// finishing and for the time left (all times the car's and the game's coin factors)
	private DetailedRaceAward BuildAward()
	{
		var award = new DetailedRaceAward
		{
			isOutOfTime = m_outOfTime,
			raceDriftPoints = m_driftPoints,
			raceTimeSpent = raceTime,
			raceTimeLeft = timeLimit > 0f ? Mathf.Max(0f, timeLimit - raceTime) : 0f,
			bonusTime = m_bonusTime
		};
		if (m_outOfTime)
		{
			return award;
		}
		float factor = m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor;
		RaceResultNorm norms = GetNorms();
		if (norms != null && raceMode.HasCups())
		{
			award.cupIndex = norms.GetCupIndex(raceMode == RaceMode.TimeAttack ? GetResultTime() : m_driftPoints);
			if (award.cupIndex > 0)
			{
				award.cupAward = UIUtils.GetCupNormAward(norms, (UIUtils.ECup)award.cupIndex) * factor;
			}
		}
		award.finishAward = Mathf.Round(m_driftPoints * COINS_PER_DRIFT_POINT) * factor;
		award.leftTimeAward = Mathf.Round(award.raceTimeLeft * COINS_PER_SECOND_LEFT) * factor;
		return award;
	}

	// the mode's own award rules
	protected virtual void CalculateAward(ref DetailedRaceAward award)
	{
	}

	// the result the cups are judged by in a timed mode: the best lap (the race's time without laps)
	protected virtual float GetResultTime()
	{
		if (m_lapTimes.Count == 0)
		{
			return raceTime;
		}
		float best = float.MaxValue;
		foreach (float lap in m_lapTimes)
		{
			best = Mathf.Min(best, lap);
		}
		return best;
	}

	protected RaceResultNorm GetNorms()
	{
		int carId = m_prefs.globals.lastCarId;
		return m_model.GetNorms(carId, m_prefs.carSettings.GetProfileIdForCar(carId), m_prefs.globals.lastTrackId, raceMode);
	}

	// the race added to the player's results and stats; a record run is kept as the best ghost
	protected virtual void StoreResult()
	{
		int carId = m_prefs.globals.lastCarId;
		int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
		int trackId = m_prefs.globals.lastTrackId;
		PrefsModels.StatsModel stats = m_prefs.stats;
		RaceResult previous = stats.GetRaceResult(trackId, carId, profileId, raceMode);
		float previousRecord = previous != null ? previous.recordDriftPoints : 0f;
		float previousBestLap = previous != null ? previous.GetBestLapTime() : 0f;
		m_raceResult = previous ?? new RaceResult();
		if (!m_outOfTime)
		{
			m_raceResult.Add(m_driftPoints, m_lapTimes);
			stats.SetRaceResult(trackId, carId, profileId, raceMode, m_raceResult);
		}
		if (raceMode == RaceMode.Drift)
		{
			stats.driftRacesPlayed++;
			stats.averagePointsPerRace += (m_driftPoints - stats.averagePointsPerRace) / stats.driftRacesPlayed;
		}
		else if (raceMode == RaceMode.TimeAttack)
		{
			stats.timeAttackRacesPlayed++;
		}
		stats.maxPointsPerRace = Mathf.Max(stats.maxPointsPerRace, m_driftPoints);
		stats.Save();

		bool record = !m_outOfTime && (raceMode == RaceMode.TimeAttack
			? previousBestLap <= 0f || m_raceResult.GetBestLapTime() < previousBestLap
			: m_driftPoints > previousRecord);
		if (record && m_lastRun != null && !m_lastRun.isEmpty)
		{
			m_lastRun.Save(BestGhostKey());
		}
	}

	private string BestGhostKey()
	{
		return string.Format(BEST_GHOST_KEY, m_prefs.globals.lastTrackId, raceMode);
	}

	private void SendRaceEnd(bool completed)
	{
		m_endEventSent = true;
		GameEvents.OnRaceEnd.Invoke(new GameEvents.RaceEndInfo(completed) { award = m_currentAward });
	}

	// the replay of the race on the player's car (null: nothing was recorded)
	protected GhostPlayer CreateReplay()
	{
		ReleaseReplay();
		if (m_lastRun == null || m_lastRun.isEmpty || userCar == null)
		{
			return null;
		}
		SetAiControlState(false);
		m_replay = GhostPlayer.Create("RaceReplay");
		m_replay.transform.SetParent(transform, false);
		m_replay.AddPlayer(userCar, m_lastRun, false);
		return m_replay;
	}

	private void ReleaseReplay()
	{
		if (m_replay != null)
		{
			m_replay.Stop();
			Destroy(m_replay.gameObject);
			m_replay = null;
		}
	}

	// the player's best run on the track as a ghost car beside the player (when the player shows ghosts)
	private void StartBestGhost()
	{
		if (m_bestGhost != null || !isGhostEnabled)
		{
			return;
		}
		GhostData best = GhostData.Load(BestGhostKey());
		if (best == null || best.isEmpty)
		{
			return;
		}
		RaceCar car = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(best.carId, best.profileId);
		if (car == null)
		{
			return;
		}
		car.name = "BestGhost";
		foreach (Collider collider in car.GetComponentsInChildren<Collider>(true))
		{
			collider.enabled = false;
		}
		ParentToScene(car);
		m_bestGhost = GhostPlayer.Create("BestGhost");
		m_bestGhost.transform.SetParent(transform, false);
		m_bestGhost.AddPlayer(car, best, true);
		m_bestGhost.progress = 0f;
	}

	// the player's car of the race: the car and setup chosen last, behind the start line
	protected virtual void SpawnUserCar()
	{
		int carId = m_prefs.globals.lastCarId;
		int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
		userCar = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(carId, profileId);
		if (userCar == null)
		{
			GameLog.Print(AlertLevel.Error, "Race", $"No car {carId} to race with", null);
			return;
		}
		ParentToScene(userCar);
		userCar.driverCamSwitchHandler = userCar.GetComponent<CarCameraSwitchHandler>() ?? userCar.gameObject.AddComponent<CarCameraSwitchHandler>();
		PlaceCarAtStart();
	}

	private static void ParentToScene(RaceCar car)
	{
		if (SceneLoadController.current != null)
		{
			car.transform.SetParent(SceneLoadController.current.transform, true);
		}
	}

	// the car at the first spawn point of the configuration, else on the centre line behind the start line
	protected void PlaceCarAtStart()
	{
		if (userCar == null)
		{
			return;
		}
		Transform carTransform = userCar.getTransform;
		StartPointsData points = ConfigurationManager.instance != null ? ConfigurationManager.instance.GetDataByType<StartPointsData>() : null;
		StartPosition start = points != null ? points.GetStartPosition(0) : null;
		if (start != null)
		{
			start.GetPose(out Vector3 position, out Quaternion rotation);
			carTransform.SetPositionAndRotation(position, rotation);
		}
		else if (TrackLayout.Track.instance != null && TrackLayout.Track.instance.centerLine != null)
		{
			float startDistance = checkpointManager != null ? checkpointManager.GetStartLineDistance() : 0f;
			TrackLayout.Track.instance.centerLine.SamplePoint(startDistance - userCar.lengthFront - 5f, out Vector3 position, out Vector3 direction);
			carTransform.SetPositionAndRotation(position, Quaternion.LookRotation(direction, Vector3.up));
		}
		userCar.AlignCarPositionAtSpawn(true);
		userCar.ResetSteer();
		userCar.positionOnSpline.SetDirty();
	}

	// the car goes with the scene's cameras, controls, gates and minimap; it is the local car (its layer)
	protected virtual void SetupCarInScene(RaceCar car)
	{
		if (car == null)
		{
			return;
		}
		car.gameObject.layer = LayerMask.NameToLayer("LocalCar");
		// its physics collider is on the car physics layer, which the track's triggers (clipping zones) look for
		if (car.bodyCollider != null)
		{
			car.bodyCollider.gameObject.layer = CAR_PHYSICS_LAYER;
		}
		if (checkpointManager != null)
		{
			checkpointManager.AddCar(car);
		}
		if (PlayerCarControl.instance != null)
		{
			PlayerCarControl.instance.SetCar(car);
		}
		if (CameraSwitch.instance != null)
		{
			CameraSwitch.instance.SetCar(car, true);
		}
		MinimapIcon icon = car.GetComponent<MinimapIcon>() ?? car.gameObject.AddComponent<MinimapIcon>();
		icon.host = car;
		icon.color = Color.white;
		car.UpdateDriverVisibility();
		UIHUDMiniMapContext minimap = contextOwner.Get<UIHUDMiniMapContext>();
		if (minimap != null && minimap.isActive && checkpointManager != null)
		{
			minimap.Init(car, checkpointManager);
		}
	}

	// the drift scoring of the player's car for this race
	protected virtual void ConfigureDriftController()
	{
		if (userCar == null)
		{
			return;
		}
		if (m_driftController != null)
		{
			m_driftController.earnedPointsEvent -= OnDriftPointsEarned;
		}
		m_driftController = userCar.GetComponent<DriftController>() ?? userCar.gameObject.AddComponent<DriftController>();
		m_driftController.Configure(raceMode == RaceMode.Freeride, true, true, checkpointManager);
		m_driftController.earnedPointsEvent += OnDriftPointsEarned;
	}

	private void OnDriftPointsEarned(int points)
	{
		if (m_raceRunning && !isRaceEnded)
		{
			m_driftPoints += points;
			m_prefs.stats.maxPointsPerDrift = Mathf.Max(m_prefs.stats.maxPointsPerDrift, points);
		}
	}

	public void SetPlayerControlState(bool enabled)
	{
		if (PlayerCarControl.instance != null)
		{
			PlayerCarControl.instance.SetControlEnabled(enabled);
		}
		// the wheel's force feedback and the pad's vibration run while the player drives
		if (GameInput.InputManager.instance != null)
		{
			if (enabled)
				GameInput.InputManager.instance.EnableAllInputFX();
			else
				GameInput.InputManager.instance.StopAllInputFX();
		}
		if (enabled)
		{
			m_aiControl = false;
		}
	}

	// the AI drives the car slowly along the racing line (after the finish)
	public void SetAiControlState(bool enabled)
	{
		m_aiControl = enabled;
		if (!enabled && userCar != null && userCar.pelvaLix != null)
		{
			userCar.pelvaLix.accelerate = 0f;
		}
	}

	// the race HUD and its panels (the minimap, the XDS panel, the input overlay), or none of them
	public void ShowUI(bool isShow)
	{
		if (isShow)
		{
			if (m_hud == null)
			{
				m_hud = UIRaceModeContext.GetContext(contextOwner, this);
			}
			contextOwner.Add(m_hud.GetType());
			contextOwner.Add<UIXDSInfoContext>();
			contextOwner.Add<UIInputOverlayContext>();
			UIHUDMiniMapContext minimap = contextOwner.Add<UIHUDMiniMapContext>();
			if (userCar != null && checkpointManager != null)
			{
				minimap.Init(userCar, checkpointManager);
			}
		}
		else
		{
			if (m_hud != null)
			{
				contextOwner.Hide(m_hud);
			}
			contextOwner.Hide<UIHUDMiniMapContext>();
			contextOwner.Hide<UIInputOverlayContext>();
		}
	}

	protected void StopCountDownAndFinish()
	{
		UICountDownContext countdown = contextOwner.Get<UICountDownContext>();
		if (countdown != null)
		{
			countdown.Stop();
		}
		UIFinishContext finish = contextOwner.Get<UIFinishContext>();
		if (finish != null && finish.isActive)
		{
			finish.Stop();
		}
	}

	// what the race leaves in the player's stats when it is left
	protected virtual void Shutdown()
	{
		m_driftDistanceUpdater.SendCurrentToStat();
		m_travelUpdater.SendCurrentToStat();
	}

	private void OnCheckpointsRaceEnd(RaceCar[] classification)
	{
		if (Array.IndexOf(classification, userCar) >= 0)
		{
			FinishRace(false);
		}
	}

	private void OnLapCompleted(RaceCar car, int lap, float lapTime, bool personalBest, bool absoluteBest)
	{
		if (car == userCar && m_raceRunning)
		{
			m_lapTimes.Add(lapTime);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (!m_raceRunning || isRaceEnded)
		{
			return;
		}
		if (timeLimit > 0f && raceTime >= timeLimit)
		{
			FinishRace(true);
		}
	}

	private void FixedUpdate()
	{
		if (userCar == null)
		{
			return;
		}
		if (m_raceRunning)
		{
			float km = Vector3.Distance(userCar.getTransform.position, m_lastCarPosition) * 0.001f;
			m_travelUpdater.AddDelta(km);
			if (m_driftController != null && m_driftController.isDrift)
			{
				m_driftDistanceUpdater.AddDelta(km);
			}
		}
		m_lastCarPosition = userCar.getTransform.position;
		if (m_aiControl)
		{
			DriveByAi();
		}
	}

	private void DriveByAi()
	{
		if (userCar.pelvaLix == null || userCar.positionOnSpline.track == null)
		{
			return;
		}
		userCar.positionOnSpline.GetTarget(AI_LOOK_AHEAD, out Vector3 target, out Vector3 _, out float _);
		Vector3 local = userCar.getTransform.InverseTransformPoint(target);
		float steer = Mathf.Clamp(Mathf.Atan2(local.x, Mathf.Max(local.z, 0.1f)) * 2f, -1f, 1f);
		userCar.pelvaLix.SetSteer(steer, true, Time.fixedDeltaTime);
		userCar.pelvaLix.accelerate = userCar.pelvaLix.speedKMH < 40f ? AI_THROTTLE : 0f;
		userCar.pelvaLix.brake = 0f;
		userCar.pelvaLix.handbrake = 0f;
	}

	// another main state came: the race is over for good (a mode that leaves without its base cleanup too)
	private void OnAnyStateActivated(BaseState state)
	{
		if (state != this && !state.isPopupState && state.parent == null && States.mainCurrent == state)
		{
			ReleaseRace();
		}
	}

	// everything of the race goes: its screens, ghosts, the player's car and the race scene
	protected void ReleaseRace()
	{
		if (m_released)
		{
			return;
		}
		m_released = true;
		States.onStateActivate -= OnAnyStateActivated;
		if (m_raceRunning && !m_endEventSent)
		{
			SendRaceEnd(false);
		}
		m_raceRunning = false;
		m_aiControl = false;
		SetPlayerControlState(false);
		StopCountDownAndFinish();
		ReleaseReplay();
		if (m_bestGhost != null)
		{
			Destroy(m_bestGhost.gameObject);
			m_bestGhost = null;
		}
		if (checkpointManager != null)
		{
			checkpointManager.OnRaceEnd -= OnCheckpointsRaceEnd;
			checkpointManager.OnLapCompleted -= OnLapCompleted;
		}
		if (m_driftController != null)
		{
			m_driftController.earnedPointsEvent -= OnDriftPointsEarned;
			m_driftController = null;
		}
		DestroyLoadingContext();
		contextOwner.HideAll();
		// the free cam screen holds the track's points: the next race makes its own
		contextOwner.ClearFromCache(nameof(UIFreeCamContext));
		if (userCar != null)
		{
			Destroy(userCar.gameObject);
		}
		userCar = null;
		checkpointManager = null;
		m_hud = null;
		if (!keepSceneOnExit)
		{
			SceneLoadController.UnloadRaceScene();
		}
		UISpinner.Hide();
	}
}
