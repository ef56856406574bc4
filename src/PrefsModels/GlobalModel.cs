/*
 * Holds player-wide preferences and progress: camera, HUD, sound, chat, lobby and last-room
 * choices, player experience and feature unlock levels. Most properties wrap a private field. On
 * assignment they may call Save, push the change into live scene objects (cameras, the player's
 * car, SoundController, ChatManager) or raise a change callback; some do several of these and some
 * do none. The three Reset methods restore defaults through these setters and then call Save once.
 * PostLoad fills the installation GUID and the feature lock tables that GetLockLevelForFeature
 * reads. Apply re-pushes camera and volume state to the scene.
 */
using System.Collections.Generic;
using PelvaLix;
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using SimpleJSON;
using SyncMultiplayer;
using UnityEngine;

namespace PrefsModels
{
	public class GlobalModel : BasePrefsModel
	{
		/// <summary>
		/// The numbers do not follow the names: AssistV2 is 1 and AssistV1 is 2, so anything
		/// comparing raw ints must keep this mapping. Gamepads default to AssistV2 and wheels to
		/// None.
		/// </summary>
		public enum SteeringAssist
		{
			None = 0,
			AssistV2 = 1,
			AssistV1 = 2
		}

		public enum VinylsShowOptions
		{
			All = 0,
			NotShow = 1,
			CurrentPlatform = 2
		}

		public class RearviewMirrorInfo
		{
			public Vector2 pos;

			public Vector2 size;
		}

		/// <summary>
		/// OFF sits below zero at -1, and Count equals the number of values from Legacy upward;
		/// ResetGameSettings puts the cockpit camera back to OFF.
		/// </summary>
		public enum DynamicCockpitCamMode
		{
			OFF = -1,
			Legacy = 0,
			Improved = 1,
			Count = 2
		}

		public enum InclinometerMode
		{
			AutoHide,
			Off,
			On
		}

		private FreeDroneCameraSettings m_freeDroneSettings = new FreeDroneCameraSettings();

		public SteeringAssist steeringAssistentGamepad = SteeringAssist.AssistV2;

		public SteeringAssist steeringAssistentWheel;

		/// <summary>
		/// -1 means no car or track has been recorded; PrefsModelCustomCameras refuses to read or
		/// store cameras while lastTrackId is -1.
		/// </summary>
		public int lastCarId = -1;

		public int lastTrackId = -1;

		public int lastHintId = 1;

		public int lastLevelNotify = 1;

		public VinylsShowOptions vinylsShowOption;

		private string m_lastGameVersion = string.Empty;

		public LobbyFilterState lobbyFilterState = new LobbyFilterState();

		public string lobbyTrackNameSwitcherFilter = string.Empty;

		public string lobbyRoomNameInputFilter = string.Empty;

		/// <summary>
		/// Kept as an ObscuredInt, given a fresh crypto key in the constructor and accessed through
		/// playerExp.
		/// </summary>
		private ObscuredInt m_playerExp = 0;

		private string m_syncKey = "";

		public float autoBrake;

		public List<Championship.Top32ChampRaceAttempt> trainAttempts;

		public List<Championship.Top32ChampRaceAttempt> qualificationAttempts;

		public ulong lastExternalID;

		[JsonIgnore]
		public TrackLayout.Data.TrackMetaConfig lastMetaConfig;

		public int lastCameraId;

		private int m_lastReplayCameraIndex;

		[JsonIgnore]
		private string m_installationGUID = "";

		public string currentRegion;

		/// <summary>
		/// Filled in PostLoad from FeatuersLocksInfo. TryUnlockGameFeaturesRequiredLevels may
		/// overwrite it with level 1 for every feature.
		/// </summary>
		[JsonIgnore]
		public Dictionary<GameGlobalFeature, int> gameFeaturesRequiredLevels = new Dictionary<GameGlobalFeature, int>();

		/// <summary>
		/// Copied entry by entry in PostLoad into this separate dictionary, so unlock writes to
		/// gameFeaturesRequiredLevels leave these values intact. GetLockLevelForFeature returns
		/// from here when the FreeContent DLC is not installed.
		/// </summary>
		[JsonIgnore]
		private Dictionary<GameGlobalFeature, int> m_gameFeaturesDefaultRequiredLevels = new Dictionary<GameGlobalFeature, int>();

		private DynamicCamParameters m_dynamicCamParams = new DynamicCamParameters();

		public bool respawnCarOnlyOnSpline;

		private int m_chatFont;

		private bool m_nightModeActive;

		public int lobbyAdhLimitFilter;

		public FreeDroneCameraSettings freeDroneSettings
		{
			get
			{
				return m_freeDroneSettings;
			}
			set
			{
				m_freeDroneSettings = value;
			}
		}

		[JsonIgnore]
		public string lightPresetName { get; set; }

		[JsonIgnore]
		public string sceneName { get; set; }

		public int lastReplayCameraIndex
		{
			get
			{
				return m_lastReplayCameraIndex;
			}
			set
			{
				// Saves on every assignment, even when the index is unchanged.
				m_lastReplayCameraIndex = value;
				Save();
			}
		}

		public int chatFont
		{
			get
			{
				return m_chatFont;
			}
			set
			{
				if (value != m_chatFont)
				{
					m_chatFont = value;
					Save();
				}
			}
		}

		public string lastGameVersion
		{
			get
			{
				return m_lastGameVersion;
			}
			set
			{
				if (value != m_lastGameVersion)
				{
					m_lastGameVersion = value;
					Save();
				}
			}
		}

		public bool nightModeActive
		{
			get
			{
				return m_nightModeActive;
			}
			set
			{
				if (value != m_nightModeActive)
				{
					m_nightModeActive = value;
					Save();
				}
			}
		}

		[JsonIgnore]
		public System.Action PlayerExpChanged;

		/// <summary>
		/// Only a real change saves. PlayerExpChanged runs after Save, so listeners see a value
		/// that has already been stored.
		/// </summary>
		public int playerExp
		{
			get
			{
				return m_playerExp;
			}
			set
			{
				if (value != m_playerExp)
				{
					m_playerExp = value;
					Save();
					PlayerExpChanged.SafeCall();
				}
			}
		}

		public string syncKey
		{
			get
			{
				return m_syncKey;
			}
			set
			{
				if (value != m_syncKey)
				{
					m_syncKey = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Read-only here; PostLoad assigns it only when it is empty.
		/// </summary>
		public string installationGUID
		{
			get
			{
				return m_installationGUID;
			}
		}

		private bool m_camDynamic = true;

		/// <summary>
		/// A change reapplies effects to every scene camera but does not call Save;
		/// ResetGameSettings saves afterwards.
		/// </summary>
		public bool camDynamic
		{
			get
			{
				return m_camDynamic;
			}
			set
			{
				if (m_camDynamic != value)
				{
					m_camDynamic = value;
					ApplyCamEffects();
				}
			}
		}

		/// <summary>
		/// Replacing the whole object reapplies effects. Changing a field of the existing object,
		/// as ResetGameSettings does with cockpitCamMode, does not.
		/// </summary>
		public DynamicCamParameters dynamicCamParams
		{
			get
			{
				return m_dynamicCamParams;
			}
			set
			{
				m_dynamicCamParams = value;
				ApplyCamEffects();
			}
		}

		private bool m_highRevsShakeCam;

		public bool highRevsShakeCam
		{
			get
			{
				return m_highRevsShakeCam;
			}
			set
			{
				if (m_highRevsShakeCam != value)
				{
					m_highRevsShakeCam = value;
					ApplyCamEffects();
				}
			}
		}

		[JsonIgnore]
		public event System.Action<bool> ShowGhostChanged;

		private bool m_showGhost = true;

		/// <summary>
		/// Raises ShowGhostChanged with the new value only on an actual change, and does not save.
		/// </summary>
		public bool showGhost
		{
			get
			{
				return m_showGhost;
			}
			set
			{
				if (m_showGhost != value)
				{
					m_showGhost = value;
					this.ShowGhostChanged.Call(value);
				}
			}
		}

		[JsonIgnore]
		public System.Action onShowMinimapChanged;

		private bool m_showMinimap = true;

		public bool showMinimap
		{
			get
			{
				return m_showMinimap;
			}
			set
			{
				if (m_showMinimap != value)
				{
					m_showMinimap = value;
					onShowMinimapChanged.Call();
				}
			}
		}

		private bool m_hideDriver;

		/// <summary>
		/// Saves and refreshes the player's car even when the value is unchanged; hideWheel behaves
		/// the same way.
		/// </summary>
		public bool hideDriver
		{
			get
			{
				return m_hideDriver;
			}
			set
			{
				m_hideDriver = value;
				UpdateDriverVisibility();
				Save();
			}
		}

		private bool m_hideWheel;

		public bool hideWheel
		{
			get
			{
				return m_hideWheel;
			}
			set
			{
				m_hideWheel = value;
				UpdateDriverVisibility();
				Save();
			}
		}

		private bool m_hideWindows;

		/// <summary>
		/// Refreshes the car windows only on a change and does not save.
		/// </summary>
		public bool hideWindows
		{
			get
			{
				return m_hideWindows;
			}
			set
			{
				if (value != m_hideWindows)
				{
					m_hideWindows = value;
					UpdateWindowVisibility();
				}
			}
		}

		private bool m_rearviewMirror;

		[JsonIgnore]
		public System.Action onRearviewMirrorChanged;

		public RearviewMirrorInfo rearviewMirrorInfo;

		/// <summary>
		/// Every assignment saves and fires onRearviewMirrorChanged, including one that repeats the
		/// current value.
		/// </summary>
		public bool isRearviewMirrorVisible
		{
			get
			{
				return m_rearviewMirror;
			}
			set
			{
				m_rearviewMirror = value;
				Save();
				onRearviewMirrorChanged.Call();
			}
		}

		private bool m_chatSingleplayer = true;

		/// <summary>
		/// On a change, shows or hides the chat through ChatManager without saving.
		/// </summary>
		public bool chatSingleplayer
		{
			get
			{
				return m_chatSingleplayer;
			}
			set
			{
				if (m_chatSingleplayer != value)
				{
					m_chatSingleplayer = value;
					ChatManager.SetVisible(value);
				}
			}
		}

		private bool m_hideDriftHud;

		public bool hideDriftHud
		{
			get
			{
				return m_hideDriftHud;
			}
			set
			{
				m_hideDriftHud = value;
			}
		}

		private bool m_hideDriftCounter;

		public bool hideDriftCounter
		{
			get
			{
				return m_hideDriftCounter;
			}
			set
			{
				m_hideDriftCounter = value;
			}
		}

		public Dictionary<PlayerId, string> chatIgnoredPlayers = new Dictionary<PlayerId, string>();

		public bool speedKmh = true;

		public bool pedalsIndicator = true;

		public event System.Action<bool> ShowKissTheWallChanged;

		private bool m_showKissTheWallHUD = true;

		public bool showKissTheWallHUD
		{
			get
			{
				return m_showKissTheWallHUD;
			}
			set
			{
				if (value != m_showKissTheWallHUD)
				{
					m_showKissTheWallHUD = value;
					this.ShowKissTheWallChanged.Call(value);
				}
			}
		}

		private bool m_displayBoostGauge = true;

		public bool displayBoostGauge
		{
			get
			{
				return m_displayBoostGauge;
			}
			set
			{
				if (m_displayBoostGauge != value)
				{
					m_displayBoostGauge = value;
					Save();
				}
			}
		}

		private InclinometerMode m_inclinometerMode;

		public InclinometerMode inclinometerMode
		{
			get
			{
				return m_inclinometerMode;
			}
			set
			{
				m_inclinometerMode = value;
				Save();
			}
		}

		private int m_cameraOrbitStick = 1;

		public int cameraOrbitStick
		{
			get
			{
				return m_cameraOrbitStick;
			}
			set
			{
				m_cameraOrbitStick = value;
			}
		}

		[JsonIgnore]
		public System.Action onCrossPlatformPlayChanged;

		private bool m_crossPlatformSteam = true;

		/// <summary>
		/// Backed by m_crossPlatformSteam. A change is saved before onCrossPlatformPlayChanged
		/// fires.
		/// </summary>
		public bool crossPlatformPlay
		{
			get
			{
				return m_crossPlatformSteam;
			}
			set
			{
				if (value != m_crossPlatformSteam)
				{
					m_crossPlatformSteam = value;
					Save();
					onCrossPlatformPlayChanged.Call();
				}
			}
		}

		private bool m_syncHeadlights = true;

		/// <summary>
		/// Turning sync off sets every network player's car headlights from the local time of day.
		/// They go on when a DayNightController exists and reports night, and off in daylight or
		/// when there is none. For example, at night enable is true for each car. Turning sync on
		/// changes no car, and both directions save.
		/// </summary>
		public bool syncHeadlights
		{
			get
			{
				return m_syncHeadlights;
			}
			set
			{
				if (value == m_syncHeadlights)
				{
					return;
				}
				m_syncHeadlights = value;
				if (!m_syncHeadlights)
				{
					DayNightController instance = DayNightController.instance;
					bool enable = instance != null && !instance.IsDayLight;
					// Without a game network controller no cars are updated, but the new value is
					// still saved.
					if (NetworkController.InstanceGame != null)
					{
						foreach (NetworkPlayer player in NetworkController.InstanceGame.Players)
						{
							if (player != null && player.userCar != null)
							{
								player.userCar.SetHeadlightsEnabled(enable, false, true);
							}
						}
					}
				}
				Save();
			}
		}

		/// <summary>
		/// Guarded setters fire their side effects only when the value actually differs. The final
		/// Save covers the properties whose setters do not save themselves.
		/// </summary>
		public void ResetGameSettings()
		{
			camDynamic = true;
			// Assigned on the existing object, so neither the dynamicCamParams setter nor
			// ApplyCamEffects runs for this line.
			dynamicCamParams.cockpitCamMode = DynamicCockpitCamMode.OFF;
			highRevsShakeCam = false;
			showGhost = true;
			showMinimap = true;
			hideDriver = false;
			hideWheel = false;
			hideWindows = false;
			isRearviewMirrorVisible = false;
			chatSingleplayer = true;
			speedKmh = true;
			pedalsIndicator = true;
			hideDriftCounter = false;
			showKissTheWallHUD = true;
			displayBoostGauge = true;
			inclinometerMode = InclinometerMode.AutoHide;
			cameraOrbitStick = 1;
			crossPlatformPlay = true;
			syncHeadlights = true;
			Save();
		}

		private int m_fov = 60;

		/// <summary>
		/// Used by every camera except cockpit cameras, which take cockpitFov. The setter reapplies
		/// effects but does not save.
		/// </summary>
		public int fov
		{
			get
			{
				return m_fov;
			}
			set
			{
				m_fov = value;
				ApplyCamEffects();
			}
		}

		private int m_cockpitFov = 60;

		public int cockpitFov
		{
			get
			{
				return m_cockpitFov;
			}
			set
			{
				m_cockpitFov = value;
				ApplyCamEffects();
			}
		}

		public void ResetGraphicsSettings()
		{
			fov = 60;
			cockpitFov = 60;
			Save();
		}

		private float m_masterVolume = 1f;

		/// <summary>
		/// Only stores the value; nothing is applied to sound or saved here.
		/// </summary>
		public float masterVolume
		{
			get
			{
				return m_masterVolume;
			}
			set
			{
				if (m_masterVolume != value)
				{
					m_masterVolume = value;
				}
			}
		}

		private float m_musicVolume = 1f;

		public float musicVolume
		{
			get
			{
				return m_musicVolume;
			}
			set
			{
				if (m_musicVolume != value)
				{
					m_musicVolume = value;
				}
			}
		}

		/// <summary>
		/// Stays null until a slider sets it, and the getter falls back to m_musicVolume, so an
		/// untouched slider shows the current volume. Each later SliderVal pair follows the same
		/// pattern.
		/// </summary>
		private float? m_musicVolumeSliderVal;

		public float musicVolumeSliderVal
		{
			get
			{
				return m_musicVolumeSliderVal ?? m_musicVolume;
			}
			set
			{
				m_musicVolumeSliderVal = value;
			}
		}

		private float m_soundFXVolume = 1f;

		public float soundFXVolume
		{
			get
			{
				return m_soundFXVolume;
			}
			set
			{
				if (m_soundFXVolume != value)
				{
					m_soundFXVolume = value;
					ApplySoundFXVolume();
				}
			}
		}

		private float? m_soundFXVolumeSliderVal;

		public float soundFXVolumeSliderVal
		{
			get
			{
				return m_soundFXVolumeSliderVal ?? m_soundFXVolume;
			}
			set
			{
				m_soundFXVolumeSliderVal = value;
			}
		}

		private float m_targetCarVolume = 1f;

		public float targetCarVolume
		{
			get
			{
				return m_targetCarVolume;
			}
			set
			{
				// Mathf.Epsilon is the smallest positive float, so practically any difference
				// counts as a change. seqTransmisonVolume uses Mathf.Approximately instead, which
				// ignores tiny differences.
				if (Mathf.Abs(m_targetCarVolume - value) >= Mathf.Epsilon)
				{
					m_targetCarVolume = value;
				}
			}
		}

		private float? m_targetCarVolumeSliderVal;

		public float targetCarVolumeSliderVal
		{
			get
			{
				return m_targetCarVolumeSliderVal ?? m_targetCarVolume;
			}
			set
			{
				m_targetCarVolumeSliderVal = value;
			}
		}

		private float m_otherCarsVolume = 0.6f;

		public float otherCarsVolume
		{
			get
			{
				return m_otherCarsVolume;
			}
			set
			{
				if (Mathf.Abs(m_otherCarsVolume - value) >= Mathf.Epsilon)
				{
					m_otherCarsVolume = value;
				}
			}
		}

		private float? m_otherCarsVolumeSliderVal;

		public float otherCarsVolumeSliderVal
		{
			get
			{
				return m_otherCarsVolumeSliderVal ?? m_otherCarsVolume;
			}
			set
			{
				m_otherCarsVolumeSliderVal = value;
			}
		}

		private float m_ambienceVolume = 1f;

		public float ambienceVolume
		{
			get
			{
				return m_ambienceVolume;
			}
			set
			{
				if (Mathf.Abs(m_ambienceVolume - value) >= Mathf.Epsilon)
				{
					m_ambienceVolume = value;
					ApplyAmbienceVolume();
				}
			}
		}

		private float? m_ambienceVolumeSliderVal;

		public float ambienceVolumeSliderVal
		{
			get
			{
				return m_ambienceVolumeSliderVal ?? m_ambienceVolume;
			}
			set
			{
				m_ambienceVolumeSliderVal = value;
			}
		}

		private float m_seqTransmisonVolume = 1f;

		public float seqTransmisonVolume
		{
			get
			{
				return m_seqTransmisonVolume;
			}
			set
			{
				if (!Mathf.Approximately(m_seqTransmisonVolume, value))
				{
					m_seqTransmisonVolume = value;
					Save();
				}
			}
		}

		private float? m_seqTransmisonVolumeSliderVal;

		public float seqTransmisonVolumeSliderVal
		{
			get
			{
				return m_seqTransmisonVolumeSliderVal ?? m_seqTransmisonVolume;
			}
			set
			{
				m_seqTransmisonVolumeSliderVal = value;
			}
		}

		public bool padSound = true;

		public bool voiceChatPushToTalk = true;

		public readonly float VELOCITY_SCALE = 0.7f;

		private bool m_workshopNetworkCars = true;

		public List<CarColorFavorite> favoriteColors = new List<CarColorFavorite>();

		public Dictionary<UIPaintCustomizationContext.StateType, string> selectedFavoriteId = new Dictionary<UIPaintCustomizationContext.StateType, string>();

		public bool colorSchemeRGB;

		private int m_newsInfoVersion;

		private string m_lastRoomName;

		private int m_lastRoomTrack;

		private bool m_lastRoomLocked;

		private bool m_lastRoomNight;

		private int m_lastRoomAdhLimitIndex;

		private int m_modsNotificationShown;

		/// <summary>
		/// otherCarsVolume returns to 0.6, its field initializer, while the other volumes return to
		/// 1. The slider values are then overwritten so the UI shows the defaults rather than old
		/// slider positions.
		/// </summary>
		public void ResetSoundsSettings()
		{
			masterVolume = 1f;
			musicVolume = 1f;
			soundFXVolume = 1f;
			targetCarVolume = 1f;
			otherCarsVolume = 0.6f;
			ambienceVolume = 1f;
			seqTransmisonVolume = 1f;
			UpdateSlidersToCurrentValues();
			Save();
		}

		/// <summary>
		/// Writes the backing fields directly, giving each nullable slider a value, so the slider
		/// getters stop falling back to the volumes.
		/// </summary>
		private void UpdateSlidersToCurrentValues()
		{
			m_musicVolumeSliderVal = musicVolume;
			m_soundFXVolumeSliderVal = soundFXVolume;
			m_targetCarVolumeSliderVal = targetCarVolume;
			m_otherCarsVolumeSliderVal = otherCarsVolume;
			m_ambienceVolumeSliderVal = ambienceVolume;
			m_seqTransmisonVolumeSliderVal = seqTransmisonVolume;
		}

		public bool workshopNetworkCars
		{
			get
			{
				return m_workshopNetworkCars;
			}
			set
			{
				m_workshopNetworkCars = value;
				Save();
			}
		}

		public int newsInfoVersion
		{
			get
			{
				return m_newsInfoVersion;
			}
			set
			{
				m_newsInfoVersion = value;
				Save();
			}
		}

		public string lastRoomName
		{
			get
			{
				return m_lastRoomName;
			}
			set
			{
				m_lastRoomName = value;
				Save();
			}
		}

		public int lastRoomTrack
		{
			get
			{
				return m_lastRoomTrack;
			}
			set
			{
				m_lastRoomTrack = value;
				Save();
			}
		}

		public bool lastRoomLocked
		{
			get
			{
				return m_lastRoomLocked;
			}
			set
			{
				m_lastRoomLocked = value;
				Save();
			}
		}

		private int m_lastRoomFlags = 31;

		public int lastRoomFlags
		{
			get
			{
				return m_lastRoomFlags;
			}
			set
			{
				m_lastRoomFlags = value;
				Save();
			}
		}

		public bool lastRoomNight
		{
			get
			{
				return m_lastRoomNight;
			}
			set
			{
				m_lastRoomNight = value;
				Save();
			}
		}

		private bool m_lastRoomCrossPlay = true;

		public bool lastRoomCrossPlay
		{
			get
			{
				return m_lastRoomCrossPlay;
			}
			set
			{
				m_lastRoomCrossPlay = value;
				Save();
			}
		}

		[JsonIgnore]
		public bool? isCrossMPCreatedRoom { get; set; }

		public int lastRoomAdhLimitIndex
		{
			get
			{
				return m_lastRoomAdhLimitIndex;
			}
			set
			{
				m_lastRoomAdhLimitIndex = value;
				Save();
			}
		}

		public int modsNotificationShown
		{
			get
			{
				return m_modsNotificationShown;
			}
			set
			{
				m_modsNotificationShown = value;
				Save();
			}
		}

		public GlobalModel()
		{
			// Gives the obscured experience value a new crypto key at construction.
			m_playerExp.ApplyNewCryptoKey();
		}

		public override void PostLoad()
		{
			// The GUID is generated only when empty and saved straight away.
			if (string.IsNullOrEmpty(m_installationGUID))
			{
				m_installationGUID = System.Guid.NewGuid().ToString();
				Save();
			}
			// Resolved through the DI container, so PostLoad needs BaseModel and its
			// FeatuersLocksInfo available.
			gameFeaturesRequiredLevels = DependencyInjector.Resolve<BaseModel>().GetSingle<FeatuersLocksInfo>().GetDispatchedLocks();
			foreach (KeyValuePair<GameGlobalFeature, int> gameFeaturesRequiredLevel in gameFeaturesRequiredLevels)
			{
				m_gameFeaturesDefaultRequiredLevels[gameFeaturesRequiredLevel.Key] = gameFeaturesRequiredLevel.Value;
			}
			// Subscribed with OneCall, so the unlock runs a single time at engine start. It still
			// does nothing unless the overlay is ready.
			GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, delegate
			{
				TryUnlockGameFeaturesRequiredLevels();
			});
		}

		private void UpdateDriverVisibility()
		{
			// Unity's bool conversion is false for a missing or destroyed object, so nothing
			// happens when there is no player car control or car.
			if ((bool)PlayerCarControl.instance)
			{
				RaceCar car = PlayerCarControl.instance.car;
				if ((bool)car)
				{
					car.UpdateDriverVisibility();
				}
			}
		}

		private void UpdateWindowVisibility()
		{
			if ((bool)PlayerCarControl.instance)
			{
				RaceCar car = PlayerCarControl.instance.car;
				if ((bool)car)
				{
					car.UpdateWindowsVisability();
				}
			}
		}

		/// <summary>
		/// Returns true when the reserve is not a GlobalModel. Otherwise only player experience is
		/// compared, so differing settings still count as a match.
		/// </summary>
		protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
		{
			GlobalModel globalModel = reserveModel as GlobalModel;
			if (globalModel == null)
			{
				return true;
			}
			return playerExp == globalModel.playerExp;
		}

		/// <summary>
		/// With the overlay ready and the FreeContent DLC installed, sets level 1 for every
		/// GameGlobalFeature value, adding any keys missing from the dispatched table. Otherwise
		/// the table is left untouched.
		/// </summary>
		public void TryUnlockGameFeaturesRequiredLevels()
		{
			if (Overlay.IsReady() && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
			{
				GameGlobalFeature[] array = (GameGlobalFeature[])System.Enum.GetValues(typeof(GameGlobalFeature));
				foreach (GameGlobalFeature key in array)
				{
					gameFeaturesRequiredLevels[key] = 1;
				}
			}
		}

		/// <summary>
		/// With the FreeContent DLC, a level other than 1 triggers a full unlock first, so the
		/// result is 1; without the DLC, the dispatched default is returned. Either dictionary
		/// lookup throws KeyNotFoundException for a feature missing from the table in use.
		/// </summary>
		public int GetLockLevelForFeature(GameGlobalFeature feature)
		{
			if (Overlay.IsReady() && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
			{
				if (gameFeaturesRequiredLevels[feature] != 1)
				{
					TryUnlockGameFeaturesRequiredLevels();
				}
				return gameFeaturesRequiredLevels[feature];
			}
			return m_gameFeaturesDefaultRequiredLevels[feature];
		}

		/// <summary>
		/// Pushes camera settings and the sound FX and ambience volumes into the scene whether or
		/// not they changed; other volumes are not applied here.
		/// </summary>
		public void Apply()
		{
			ApplyCamEffects();
			ApplySoundFXVolume();
			ApplyAmbienceVolume();
		}

		private void ApplyCamEffects()
		{
			// A FOV below 1 falls back to 60, so a stored 0 yields 60 while 75 passes through.
			// cockpitFov gets the same fallback.
			int num = m_fov;
			if (num < 1)
			{
				num = 60;
			}
			int num2 = m_cockpitFov;
			if (num2 < 1)
			{
				num2 = 60;
			}
			BaseCamera[] array = Object.FindObjectsOfType<BaseCamera>();
			if (array == null)
			{
				return;
			}
			BaseCamera[] array2 = array;
			foreach (BaseCamera baseCamera in array2)
			{
				// A rear camera is not a cockpit camera, so it also reaches the else branch and
				// gets the general fov along with its effect flags.
				PelvaLix.RearCamera pelvaLixRearCamera = baseCamera as PelvaLix.RearCamera;
				if ((bool)pelvaLixRearCamera)
				{
					pelvaLixRearCamera.effectIsOn = camDynamic;
					pelvaLixRearCamera.shakeCamOn = highRevsShakeCam;
				}
				PelvaLix.CockpitCamera pelvaLixCockpitCamera = baseCamera as PelvaLix.CockpitCamera;
				if ((bool)pelvaLixCockpitCamera)
				{
					pelvaLixCockpitCamera.velocityScale = dynamicCamParams.velocityScale;
					pelvaLixCockpitCamera.cameraSmooth = dynamicCamParams.cameraSmooth;
					pelvaLixCockpitCamera.accelSmooth = dynamicCamParams.accelSmooth;
					pelvaLixCockpitCamera.dynamicCameraMode = dynamicCamParams.cockpitCamMode;
					pelvaLixCockpitCamera.maxRotAngle = dynamicCamParams.maxRotAngle;
					pelvaLixCockpitCamera.maxRotSpeed = dynamicCamParams.maxRotSpeed;
					pelvaLixCockpitCamera.useAccel = dynamicCamParams.moveWithAccel;
					pelvaLixCockpitCamera.dynamicCamDeadZone = dynamicCamParams.dynamicCamDeadZone;
					pelvaLixCockpitCamera.dynamicCameraAimingMode = dynamicCamParams.camAimMode;
					baseCamera.SetFOV(num2);
				}
				else
				{
					baseCamera.SetFOV(num);
				}
			}
		}

		private void ApplySoundFXVolume()
		{
			SoundController.SetSoundFXVolume(soundFXVolume);
		}

		private void ApplyAmbienceVolume()
		{
			SoundController.SetSoundAmbienceVolume(ambienceVolume);
		}
	}
}
