using System.Collections;
using SyncMultiplayer;
using UnityEngine;

/// <summary>
/// The race state of a multiplayer room: a freeride on the room's track with the other players' cars
/// (NetworkGame runs its systems while this state is the main one). Subrooms start their competitions inside
/// it: they set a time limit, show the starter and the finish, and read the points, the lap time and the
/// time-attack penalty of the local player.
/// </summary>
[AddComponentMenu("Scripts/States/SyncNetFreeride")]
public class SyncNetFreerideRaceModeState : FreerideRaceModeState
{
	public override RaceMode raceMode { get { return RaceMode.NetworkFreeride; } }

	// tandems: a tie of the two runs stands, no "one more time" run is driven
	public bool doNotAllowOMT;

	private int m_pointsOffset;
	private float m_penaltyTime;
	private bool m_penaltyGrowing;
	private bool m_starterShown;
	private Coroutine m_penaltyRoutine;

	// the race is being played: the loading screen is gone
	public bool IsLoadingScreenHided { get; private set; }

	// the drift points of the local player since the last ResetPoints
	public new int currentDriftPoints
	{
		get
		{
			int points = base.currentDriftPoints;
			if (points < m_pointsOffset)
			{
				// the race counted from zero again
				m_pointsOffset = 0;
			}
			return points - m_pointsOffset;
		}
	}

	// penalty seconds of the local player's time attack subrace (time spent off the track); null outside one
	public float? currentPenaltyTime
	{
		get
		{
			return GetTimeAttackRoom() != null ? m_penaltyTime : (float?)null;
		}
	}

	// the penalty is growing right now (the car is off the track)
	public bool isPenaltyGrowing => m_penaltyGrowing;

	public DriftController driftController => userCar != null ? userCar.GetComponent<DriftController>() : null;

	public override void OnEnter()
	{
		IsLoadingScreenHided = false;
		m_starterShown = false;
		m_pointsOffset = 0;
		m_penaltyTime = 0f;
		m_penaltyGrowing = false;
		base.OnEnter();
		// the room's connection: kept from the lobby, or made again after a map change
		if (NetworkController.InstanceGame != null)
		{
			NetworkController.LobbyEnter();
		}
		ChatManager.SetActive(true);
		// the room's panels that the HUD looks up when it shows: the players, the reports, the competitions to join
		contextOwner.Preload<HUD.UIRaceStatsContext>();
		contextOwner.Preload<UIReportContext>();
		contextOwner.Preload<HUD.UIJoinCompetitionContext>();
		if (m_penaltyRoutine != null)
		{
			StopCoroutine(m_penaltyRoutine);
		}
		m_penaltyRoutine = StartCoroutine(UpdatePenalty());
	}

	public override void OnExit()
	{
		if (m_penaltyRoutine != null)
		{
			StopCoroutine(m_penaltyRoutine);
			m_penaltyRoutine = null;
		}
		HideStarter();
		ChatManager.SetActive(false);
		if (NetworkController.InstanceGame != null)
		{
			NetworkController.LobbyExit();
		}
		base.OnExit();
	}

	protected override void StartPlay()
	{
		base.StartPlay();
		IsLoadingScreenHided = true;
	}

	// the player's car is the local network player's: its pose goes out to the room
	protected override void SetupCarInScene(RaceCar car)
	{
		base.SetupCarInScene(car);
		var game = NetworkController.InstanceGame;
		if (game != null && car != null)
		{
			game.LocalPlayer.userCar = car;
			car.networkPlayer = game.LocalPlayer;
		}
	}

	// a competition puts the car at its start (NetworkPlayer.Restart): the ride goes on, its clock from zero
	public override void Reset(bool resetCarPosition, bool resetStatsEvents)
	{
		bool running = isRaceRunning;
		base.Reset(resetCarPosition, resetStatsEvents);
		if (running)
		{
			BeginRace();
		}
	}

	// 0: no limit; subrooms set it while their race runs
	public void SetupTimeLimit(int seconds)
	{
		m_totalTimeLimitSeconds = seconds;
	}

	// the points (and the time-attack penalty) start again from zero
	public void ResetPoints()
	{
		m_pointsOffset = base.currentDriftPoints;
		m_penaltyTime = 0f;
		m_penaltyGrowing = false;
	}

	public void StopDrift()
	{
		var controller = driftController;
		if (controller != null)
		{
			controller.StopDrift();
		}
	}

	// the car the local player chases in a tandem (null: none)
	public void SetupTandemLead(RaceCar leadCar)
	{
		var controller = driftController;
		if (controller != null)
		{
			controller.tandemLeader = leadCar;
		}
		if (UIXDSInfoContext.instance)
		{
			UIXDSInfoContext.instance.SetupTandemLead(leadCar);
		}
	}

	// seconds before a subrace starts: the starter runs its last seconds; a negative value hides it
	public void ShowCountDown(int seconds)
	{
		if (seconds < 0)
		{
			HideStarter();
			return;
		}
		if (m_starterShown)
		{
			return;
		}
		var countdown = contextOwner.Get<UICountDownContext>();
		if (countdown && seconds <= countdown.GetCountdownTime())
		{
			m_starterShown = true;
			countdown.DoStart();
		}
	}

	public void HideStarter()
	{
		if (!m_starterShown)
		{
			return;
		}
		m_starterShown = false;
		var countdown = contextOwner.Get<UICountDownContext>();
		if (countdown)
		{
			countdown.Stop();
		}
	}

	// the end of the local player's subrace: a text of its own (a disqualification), or the usual finish
	// (failed with no text: the time is out)
	public void ShowRaceFinish(string text, bool failed)
	{
		m_starterShown = false;
		var finish = contextOwner.Push<UIFinishContext>();
		if (string.IsNullOrEmpty(text))
		{
			finish.Play(failed);
		}
		else
		{
			finish.PlayCustom(text, failed);
		}
	}

	// the local player's time attack subroom while it is raced
	private SubroomInfo GetTimeAttackRoom()
	{
		var game = NetworkController.InstanceGame;
		if (game == null || !game.systems)
		{
			return null;
		}
		var room = game.systems.Get<NetGameSubroomsSystem>().myRoom;
		return room != null && room.subroomMode.IsTime() ? room : null;
	}

	// each frame of a time attack subrace off the track adds to the penalty
	private IEnumerator UpdatePenalty()
	{
		while (true)
		{
			yield return null;
			var room = GetTimeAttackRoom();
			var car = userCar;
			m_penaltyGrowing = room != null
				&& room.state == SubroomState.Race
				&& Time.unscaledTime > room.launchTime
				&& car != null
				&& car.positionOnSpline != null
				&& !car.positionOnSpline.isInsideTrack;
			if (m_penaltyGrowing)
			{
				m_penaltyTime += Time.deltaTime;
			}
		}
	}
}
