using System;
using System.Collections;
using System.Reflection;
using DB;
using DI;
using TrackLayout.Data;
using UnityEngine;

// Loads a race: shows the loading screen, builds the race scene of the track (its scene, the layout of the
// race's configuration, the cameras and controls) and hands over to the state of the race's mode, which
// spawns the car and starts the race. A local race is on a track of the game (the last track and the mode
// last chosen for it); an external one on a map mod.
[AddComponentMenu("Scripts/States/LoadRace")]
public class LoadRaceState : BaseGameState
{
	public class StartArgs
	{
		public enum LoadingType
		{
			Normal,
			Restart,
			External
		}

		public RaceMode raceMode;
		public int trackId = -1;
		public string sceneName = string.Empty;
		public TrackLayoutData layout;
		public LoadingType loadingType = LoadingType.Normal;
		public ulong externalId;
	}

	[Dependency] private GamePrefs m_prefs;
	[Dependency] private BaseModel m_model;

	private StartArgs m_args;
	private Coroutine m_loading;

	// raised when the race's mode state has taken over
	public event Action<BaseState> onRaceStateActivatedEvent;

	public RaceMode currentRaceMode => m_args != null ? m_args.raceMode : RaceMode.Drift;

	public TrackLayoutData currentTrackLayout => m_args != null ? m_args.layout : null;

	public override void OnInit()
	{
		base.OnInit();
		DependencyInjector.MakeDependenciesInjected(this);
	}

	public StartArgs GetCurrentStartArgs()
	{
		return m_args;
	}

	// a race on the track chosen last, in the mode last chosen for it; layout: the configuration's layout (null:
	// the track's configuration for the mode); tiresPrepared: the caller has put the track's tyres on already
	public void LoadLocalRace(TrackLayoutData layout = null, StartArgs.LoadingType loadingType = StartArgs.LoadingType.Normal, bool tiresPrepared = false)
	{
		int trackId = m_prefs.globals.lastTrackId;
		RaceMode mode = m_prefs.stats.GetLastRaceModeForTrack(trackId);
		DB.Meta.Track track = m_model.GetById<DB.Meta.Track>(trackId);
		var args = new StartArgs
		{
			raceMode = mode,
			trackId = trackId,
			sceneName = track != null ? track.scene : string.Empty,
			loadingType = loadingType,
			layout = layout
		};
		if (args.layout == null && track != null)
		{
			TrackMetaConfig config = TrackMetaDB.GetConfig(track.scene, track.configuration, mode);
			if (config != null)
			{
				m_prefs.globals.lastMetaConfig = config;
				args.layout = config.data;
			}
			else
			{
				// a mode without a configuration of its own drives the track's first layout
				TrackMetaDB.TrackEntry entry = TrackMetaDB.GetTrack(track.scene);
				args.layout = entry != null && entry.configs.Count > 0 ? entry.configs[0].data : null;
			}
		}
		if (!tiresPrepared)
		{
			m_prefs.carSettings.SetWinterTiresForcar(m_prefs.globals.lastCarId, TrackMetaDB.IsWinterTrackWithIce(trackId));
		}
		Load(args);
	}

	// a room's race on a map mod; the room's track stands for it where the track is read (the loading screen)
	public void LoadExternalRace(ulong externalId)
	{
		m_prefs.globals.lastTrackId = SyncMultiplayer.NetworkController.InstanceGame.lastRoomOptions.TrackID;
		Load(new StartArgs
		{
			raceMode = RaceMode.NetworkFreeride,
			sceneName = "map_" + externalId,
			layout = Customization.MapModsDatabase.GetDefaultLayout(externalId),
			loadingType = StartArgs.LoadingType.External,
			externalId = externalId
		});
	}

	private void Load(StartArgs args)
	{
		if (args.layout == null)
		{
			GameLog.Print(AlertLevel.Warning, "Race", $"No layout for the race on {args.sceneName} ({args.raceMode})", null);
		}
		m_args = args;
		GameLog.Print(AlertLevel.Notify, "Race", $"Loading {args.raceMode} on {args.sceneName}", null);
		if (States.current == this)
		{
			OnEnter();
			return;
		}
		States.Change<LoadRaceState>();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		if (GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(false);
		}
		if (m_loading != null)
		{
			StopCoroutine(m_loading);
		}
		contextOwner.Push<UILoadingScreenContext>();
		m_loading = StartCoroutine(Loading());
	}

	public override void OnExit()
	{
		if (m_loading != null)
		{
			StopCoroutine(m_loading);
			m_loading = null;
		}
		base.OnExit();
	}

	private IEnumerator Loading()
	{
		yield return null;
		StartArgs args = m_args ?? new StartArgs();
		SceneLoadController scene = SceneLoadController.LoadRaceScene(args.sceneName, args.layout);
		yield return null;
		if (args.loadingType == StartArgs.LoadingType.External)
		{
			yield return Customization.MapModsDatabase.Instantiate(args.externalId);
		}
		m_loading = null;
		GameEvents.OnRaceLoaded.Invoke(new GameEvents.EventInfo());
		scene.LoadLighting();

		Type stateType = GetStateType(args.raceMode);
		var state = (BaseState)typeof(States).GetMethod(nameof(States.Change), BindingFlags.Public | BindingFlags.Static)
			.MakeGenericMethod(stateType).Invoke(null, null);
		if (state != null)
		{
			onRaceStateActivatedEvent?.Invoke(state);
		}
	}

	private static Type GetStateType(RaceMode mode)
	{
		switch (mode)
		{
			case RaceMode.Drift:
				return typeof(DriftRaceModeState);
			case RaceMode.TimeAttack:
				return typeof(TimeAttackRaceModeState);
			case RaceMode.HalloweenEvent:
				return typeof(HalloweenEventState);
			case RaceMode.XDS:
				return typeof(XDSRaceModeState);
			case RaceMode.Dyno:
				return typeof(DynoRaceModeState);
			case RaceMode.NetworkFreeride:
				return typeof(SyncNetFreerideRaceModeState);
			default:
				return typeof(FreerideRaceModeState);
		}
	}
}
