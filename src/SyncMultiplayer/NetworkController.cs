/*
 * Keeps one static NetworkGame and feeds it Unity's Update, LateUpdate and FixedUpdate calls,
 * retrying the connection while the lobby is active and disconnected. Invitations are stored by
 * SaveInvitation and handled by UpdateInvitation once no loading state is running.
 * ProceedInvitation then starts the auto-join coroutine, or restarts the game when not in the
 * multiplayer state. ProceedAutoJoin waits in CheckRoomAvailability for the lobby and the room
 * lookup, then passes through CheckAdhAndJoin, which compares the car's tire adhesion with the
 * room limit and can change the saved car profile before JoinRoom runs. Most state is static and
 * shared by these steps; the car profile fields live on the single local instance.
 */
using System;
using System.Collections;
using UnityEngine;

using System.Collections.Generic;
using DI;
using DB;
using DB.Meta;
using System.Linq;
using GameOverlay;
using static SyncMultiplayer.SmartfoxLobby;

namespace SyncMultiplayer
{
	/// <summary>
	/// Обертка для NetworkGame
	/// </summary>
	public class NetworkController: MonoBehaviour
	{
		/// <summary>
		/// Created by the first Awake only; every static helper below relies on it.
		/// </summary>
		public static NetworkGame InstanceGame { get; private set; }

        private const string HOST = "127.0.0.1";
		private const int PORT = 9933;
		/// <summary>
		/// Caps the reconnect attempts in TryReconnect and is also used by Reconnect as the number
		/// of seconds between attempts.
		/// </summary>
		public const int MAX_RECONNECT_TIMES = 5;

		/// <summary>
		/// Read and then cleared by LobbyExit to choose between preparing for a map change and
		/// leaving chat.
		/// </summary>
		public static bool IsMapChanging = false;
		/// <summary>
		/// Set by LobbyEnter and cleared by LobbyExit and engine stop; Reconnect and TryReconnect
		/// do nothing while it is false.
		/// </summary>
		public static bool IsActive { get; private set; }

		/// <summary>
		/// Starts at float.MinValue, so the first Reconnect check passes at once.
		/// </summary>
		private static float m_LastConnectionTime = -3.4028235E+38f;
		/// <summary>
		/// Counts reconnect attempts and is reset only through TryShowConnectionRestoreMsg after a
		/// lost-connection message.
		/// </summary>
		private static int m_curReconnectCounter = 0;
		/// <summary>
		/// Lets the static methods start coroutines and reach the per-instance prefs and car
		/// profile.
		/// </summary>
		private static NetworkController m_LocalInstance;

		private GamePrefs m_prefs;
		#region Autojoin variables

		/// <summary>
		/// Seconds allowed for each of the two waits in CheckRoomAvailability.
		/// </summary>
		private const float INVITE_PROCESSING_PERIOD = 35;

		/// <summary>
		/// A non-empty value makes NeedAutoJoin true; it is cleared after the availability check or
		/// when entry to multiplayer is denied.
		/// </summary>
		private static string m_autoJoinRoomIdOrName;
		/// <summary>
		/// Set from the part after '|' of an invitation, and cleared by ChangeRegionIfNeed only
		/// after it switches server.
		/// </summary>
		private static string m_autoJoinRoomRegion;
		/// <summary>
		/// Pending invitation; UpdateInvitation handles it once and then empties it.
		/// </summary>
		private static string m_savedInvitation;
		/// <summary>
		/// Hides the auto-join banners and makes failures show the wrong-password text; reset after
		/// each join attempt.
		/// </summary>
		private static bool  m_joinByPassword;
		private static bool m_isSelfAutoInvation; // Taken from lang: god_voice_autojoin_activity vs god_voice_autojoin_invitation
		/// <summary>
		/// Makes the connection-lost message appear once per outage.
		/// </summary>
		private static bool m_shownConnectionLostMsg;
		/// <summary>
		/// Set for the length of ProceedAutoJoin so a second invitation or coroutine is ignored.
		/// </summary>
		private static bool m_isAutoJoinInProgress;
        /// <summary>
        /// Copy of the last car's profile made by UpdateCurrentCarProfile; null means no matching
        /// record was found.
        /// </summary>
        private ProfilesInfo.Profile m_currentCarProfile;

        private CarProfile.CarProfileChanger m_frontAdhChanger;
        private CarProfile.CarProfileChanger m_rearAdhChanger;
        private bool m_canTuneCar;

        public static event Action onAutoJoinRoomError;
		public static event Action OnDisconnectDetected;
		#endregion

		/// <summary>
		/// Set once reconnect attempts are used up; LobbyEnter clears it.
		/// </summary>
		public static bool ReconnectFailed { get; private set; }

		public static bool isAutoJoinInProgress {
			get {
				return m_isAutoJoinInProgress;
			}
		}

		void Awake() 
		{
            if (InstanceGame != null) 
			{
                // Destroys only this component, keeping the first instance's game.
                Destroy(this);
                return;
            }

			m_prefs = DependencyInjector.Resolve<GamePrefs>();

            InstanceGame = new NetworkGame();
            m_LocalInstance = this;

			GameOverlay.Overlay.OnReady += OnOverlayReady;

			GameConsole.SetCmd("disconnect", () => InstanceGame.Disconnect(), GameConsole.Flags.None);
        }

		private void OnOverlayReady()
		{
		}

		private void Update()
		{
			if (InstanceGame == null)
				return;

			// Reconnect runs before the game update so a reconnect started here is updated in the
			// same frame.
			Reconnect();
			InstanceGame.Update();

			UpdateInvitation();
		}

		private void UpdateInvitation()
		{
			// Returns early while a loading state is active, so the invitation waits until loading
			// has finished.
			if (string.IsNullOrEmpty(m_savedInvitation))
				return;

			if (CheckIsLoadingState())
				return;

			InstanceGame?.SetToNullCrossMPCreatedRoom();

			ForceContinuePlayIfNeed();

			ProceedInvitation(m_savedInvitation);

			// Cleared after handling so one invitation is processed once.
			m_savedInvitation = string.Empty;
		}

		private void LateUpdate()
		{
			InstanceGame?.LateUpdate();
		}

		private void FixedUpdate()
		{
			InstanceGame?.FixedUpdate();
		}

		private void Reconnect()
		{
			if (!IsActive)
				return;

			if (InstanceGame.State != ClientState.Disconnected && InstanceGame.State != ClientState.None)
				return;
			
			// Retries at most once per 5 seconds of unscaled time, e.g. an attempt at t=10 allows
			// the next only after t=15.
			if (Time.unscaledTime > m_LastConnectionTime + MAX_RECONNECT_TIMES)
			{
                m_LastConnectionTime = Time.unscaledTime;
				TryReconnect();
			}
		}
		
		public static bool IsLocalCarLoaded()
		{
			if (InstanceGame == null)
				return false;

			RaceCar localRaceCar = InstanceGame.LocalPlayer?.userCar;
			if (localRaceCar == null)
				return false;

			// True only when there is a game, a local player car, and its visuals are loaded.
			return localRaceCar != null && localRaceCar.IsVisualLoaded;
		}

		public static bool CheckIsLoadingState()
		{
			if (States.mainCurrent is LoadRaceState)
				return true;
			if (States.current is LoadRaceState)
				return true;
			if (States.current is LoadSceneState)
				return true;

			return false;
		}

		public static void ForceContinuePlayIfNeed()
		{
			var br = States.mainCurrent as BaseRaceState;
			if (br != null)
			{
				if (!br.startPlayPressed)
					br.ForceContinuePlay();
			}
		}

		public static void TryReconnect()
		{
			if (IsActive)
			{
				// Raised on every call while active, even after attempts run out.
				OnDisconnectDetected.SafeCall();

				if (!m_shownConnectionLostMsg)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized());
					m_shownConnectionLostMsg = true;
				}

				// Calls 1 to 5 reconnect; call 6 logs, shows the second message, sets
				// ReconnectFailed and exits to the garage; later calls only raise the event and
				// count.
				m_curReconnectCounter ++;
				if (m_curReconnectCounter > MAX_RECONNECT_TIMES)
				{
					if (m_curReconnectCounter == MAX_RECONNECT_TIMES + 1)
					{
						GameLog.Print(AlertLevel.Error, "Multiplayer", "Reached max reconnection counter: " + MAX_RECONNECT_TIMES, null);

						GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection2.Localized(), 10f);
						ReconnectFailed = true;

						GarageGUIState.ExitToGarage();
					} 
				}
				else
				{
					GameLog.Print(AlertLevel.Warning, "Multiplayer", "Trying reconnection #" + m_curReconnectCounter, null);
					Connect ();
				}
			}
		}

		public static void LobbyEnter()
		{
			// Connects only from the None state, so entering the lobby while already connected
			// starts no new connection.
			if (InstanceGame.State == ClientState.None)
			{
				Connect ();
			}

			IsActive = true;
			// Resets the attempt counter without showing the restored message.
			TryShowConnectionRestoreMsg(showMsg: false);
			ReconnectFailed = false;
		}

		public static void TryShowConnectionRestoreMsg(bool showMsg = true)
		{
			if (m_shownConnectionLostMsg)
			{
				// The counter and flag are reset only when a lost message was shown.
				m_curReconnectCounter = 0;
				m_shownConnectionLostMsg = false;

				if (showMsg)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.connection_restored.Localized());
				}
			}
		}

        private static void Connect()
        {
			InstanceGame.Connect();
        }

		public static string GetCurrentRoomName()
		{
			if (InstanceGame != null)
			{
				// A room whose creator the overlay reports as blocked shows the default name
				// instead of its caption.
				if (IsRoomCreatorBlocked(InstanceGame.CurrentRoomOptions?.RoomCreatorId))
				{
					return LocalizationKeys.network_game_servername_default.Localized();
				}
			}

			// A user-created room name wins over the room caption; with neither, the result is
			// empty.
			if(!string.IsNullOrEmpty(NetworkGame.USER_CREATED_ROOM_NAME))
				return NetworkGame.USER_CREATED_ROOM_NAME;

			if (InstanceGame == null || InstanceGame.CurrentRoomOptions == null)
				return string.Empty;

			return InstanceGame.CurrentRoomOptions.Caption;
		}

		public static bool IsRoomCreatorBlocked(string playerId)
		{
			if (string.IsNullOrEmpty(playerId)) return false;

			PlayerId parsedPlayerId;
			// A creator id that fails to parse counts as not blocked.
			return PlayerId.TryParse(playerId, out parsedPlayerId) && GameOverlay.Overlay.instance.IsBlockedUser(parsedPlayerId);
		}

		public static void LobbyExit()
		{
			// IsActive is cleared after releasing the room so Reconnect does not reconnect the
			// disconnect below.
			InstanceGame.ReleaseRoom ();

			IsActive = false;

			if (IsMapChanging)
			{
                InstanceGame.PrepareForChangeMap();
			}
			else
			{
				NetworkChat.ChangeRoom("");
			}

            InstanceGame.Disconnect();

			IsMapChanging = false;

        }

		public static bool JoinRoom(RoomLobbyInfo meta)
		{
			// Joins only while the client is in the lobby; otherwise returns false without calling
			// the game.
			return InstanceGame != null && InstanceGame.State == ClientState.JoinedLobby && InstanceGame.JoinRoom (meta);
		}

		public string GenerateRoomCode()
		{
			if (InstanceGame == null)
				return "";
			// Range's upper bound is exclusive for ints, giving six digits from 100000 to 999999.
			return UnityEngine.Random.Range (100000, 1000000).ToString ();
		}

		public static string DecorateRoomCode(string code)
		{
			// E.g. "123456" becomes "@123456"; null or empty gives "".
			if(!string.IsNullOrEmpty(code))
				return "@" + code;
			else
				return "";
		}

        public static void CreateRoom(int trackID, string password, string roomName, byte flags, bool nightMode, int adhLimit, bool crossPlay, string lightPreset = "")
        {
            if (InstanceGame != null && InstanceGame.State == ClientState.JoinedLobby)
            {
                // The room is created only if the adhesion check passes or the user agrees to
                // change tires; input stays locked during creation.
                CheckAdhAndJoin(adhLimit, (canJoin) =>
                {
                    if (canJoin)
                    {
                        UILockInputContext.EnableLock();
                        InstanceGame.CreateRoom(trackID, 0, password, roomName, flags, nightMode, adhLimit, crossPlay, lightPreset);
                    }
                });
            }
            else
            {
                UILockInputContext.DisableLock();
                GUICommonGodVoice.ShowText(
                    LocalizationKeys.unknown_error.Localized() +
                    string.Format(" [{0}]", InstanceGame.State)
                );
            }
        }

		public void OnApplicationPause (bool willPause)
		{
			if (InstanceGame == null)
				return;
			if (!willPause) {
				// On resume, Service is called on the game; pausing does nothing here.
				InstanceGame.Service ();
			}
		}
			

		void OnEnable()
		{
			GameEvents.OnGameEngineStop += OnGameEngineStop;
		}

		void OnDisable()
		{
			GameEvents.OnGameEngineStop -= OnGameEngineStop;
		}

		void OnGameEngineStop(GameEvents.EventInfo e)
		{
			// Clears IsActive first so Reconnect does not try again after this disconnect.
			IsActive = false;
			if (InstanceGame != null)
			{
				InstanceGame.Disconnect ();
			}
		}

		public static void JoinByPass(string roomID)
		{
			// Set before SaveInvitation so it returns before showing an invitation banner.
			m_joinByPassword	= true;
			SaveInvitation(roomID);
		}

		public static void SaveInvitation(string roomName, bool selfAutoInvation = false)
		{
			if (string.IsNullOrEmpty(roomName))
			{
				// Empty names are logged and leave any earlier saved invitation in place.
				GameLog.Print(AlertLevel.Warning, "Multiplayer", "SaveInvitation - roomName is null", null);
				return;
			}

			m_isSelfAutoInvation = selfAutoInvation;
			m_savedInvitation = roomName;

			if (m_joinByPassword)
				return;

            if (m_isSelfAutoInvation)
            {
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin_activity.Localized() ?? "");
			}
            else
            {
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin_invitation.Localized() ?? "");
			}
        }

        private static void ProceedInvitation(string roomNameAndRegion)
		{
			string roomName = roomNameAndRegion;

			// If we have room name with region in format [roomname|region],
			// format it to [roomname]
			string[] arr = roomNameAndRegion.Split('|');
			if (arr.Length > 1)
			{
				// E.g. "Room1|eu" gives room "Room1" and region "eu"; the region is cut at its
				// first NUL character if one is present.
				roomName = arr[0];
				m_autoJoinRoomRegion = arr[1];
				var invalidCharID = m_autoJoinRoomRegion.IndexOf('\0');
				if (invalidCharID != -1)
					m_autoJoinRoomRegion = m_autoJoinRoomRegion.Substring(0, invalidCharID);
			}

			// With no '|' the whole string is the room name, and any region saved earlier is kept.
			if (string.IsNullOrEmpty(roomName))
				return;

			if (InstanceGame != null && InstanceGame.CurrentRoom != null && roomName == InstanceGame.CurrentRoom.Name)
			{	
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_you_here.Localized());
				return;
			}
			
			// Checked after the already-here test, so that message still shows during an
			// auto-join.
			if (m_isAutoJoinInProgress)
				return;

			m_autoJoinRoomIdOrName = roomName;

            if (States.current is MultiplayerPCState)
            {
                // Already in mp lobby and just need to join the room
                UILockInputContext.EnableLock();
                StartAutoJoin();
            }
            else
            {
                // Trigger garage->mp transition
                // to disable offline race (because garage to offline race 
                // transitions is allowed for testing purposes).
                GameManager.GameRestart();
            }
        }

		public static void TryEnterToMultiplayer(ContextOwner owner, bool needLock = true)
		{
			if (needLock)
			{
				UILockInputContext.SetLock(owner);
			}

			// Multiplayer is entered only through the approved callback; the denied callback gets
			// a message to show.
			GameSync.TryEnterToMPZone(ApprovedEnterToMultiplayer,
				(msg) => DisabledEnterToMultiplayer(msg));
		}

		private static void ApprovedEnterToMultiplayer()
		{
			UILockInputContext.DisableLock();

			States.Change<MultiplayerPCState>();
		}

		private static void DisabledEnterToMultiplayer(string msg, bool forceExitToGarage = false)
		{
			m_autoJoinRoomIdOrName = string.Empty;
			UILockInputContext.DisableLock();

			GUICommonGodVoice.ShowText(msg, 10f);
			// With the default forceExitToGarage false, the garage exit happens only while the
			// start screen is shown.
			TryReturnToGarageFromJoinRoomError(forceExitToGarage);
		}

		public static bool StartAutoJoin()
		{
			if (!NeedAutoJoin())
				return false;
			// Uses the local instance because coroutines need a MonoBehaviour.
			m_LocalInstance.StartCoroutine(m_LocalInstance.ProceedAutoJoin());
			return true;
		}

		public static bool NeedAutoJoin()
		{
			return !string.IsNullOrEmpty(m_autoJoinRoomIdOrName);
		}

		IEnumerator ProceedAutoJoin()
		{
			// Only one auto-join runs at a time; a second one is ignored.
			if (m_isAutoJoinInProgress)
			{
				Debug.LogError("AutoJoin in progress. Ingored.");
				yield break;
			}

			m_isAutoJoinInProgress = true;
			
			if (!m_joinByPassword)
			{
				if (m_isSelfAutoInvation)
				{
                    GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin_activity.Localized() ?? "");
                }
                else
                {
					GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin_invitation.Localized() ?? "");
				}
			}

			RoomLobbyInfo meta = null;
			// meta stays null on every failed check in CheckRoomAvailability.
			yield return CheckRoomAvailability(result =>
			{
				meta = result;
			});
			
			// Cleared before the join so NeedAutoJoin is false from here on.
			m_autoJoinRoomIdOrName = string.Empty;
			// With a null meta the limit falls back to 15, and the join path below then returns to
			// the garage.
			CheckAdhAndJoin(meta?.options.RoomAdhLimit ?? 15, canJoin => 
			{
				if (!canJoin)
				{
					UILockInputContext.DisableLock();
					TryReturnToGarageFromJoinRoomError();
					m_isAutoJoinInProgress = false;
					m_joinByPassword = false;
					return;
				}
				else
				{
					UILockInputContext.EnableLock(); 
					bool success = JoinRoom(meta);
					// Clearing this makes GetCurrentRoomName use the joined room's caption.
					if (success)
						NetworkGame.USER_CREATED_ROOM_NAME = null;
					if(meta == null || !success)
					{
						UILockInputContext.DisableLock();
						TryReturnToGarageFromJoinRoomError();
					}
					// Both flags are reset on every path so the next invitation starts clean.
					m_isAutoJoinInProgress = false;
					m_joinByPassword = false;
				}
			});
		}

		public static void TryReturnToGarageFromJoinRoomError(bool forceExit = true)
		{
			// Raises the error event before deciding whether to leave for the garage.
			onAutoJoinRoomError.Call();

			if (forceExit || UIStartScreen.IsShown)
			{
				GarageGUIState.ExitToGarage();
			}
		}

		IEnumerator CheckRoomAvailability(Action<RoomLobbyInfo> onCanJoin)
		{
			// Changes server region before waiting, so the lobby join below is on the invited
			// region.
			ChangeRegionIfNeed();
			
			float timeOutTime = Time.unscaledTime + INVITE_PROCESSING_PERIOD;
			
			// Waits up to 35 seconds for the lobby, and the room lookup gets its own 35 seconds.
			yield return new WaitUntil(
				() => InstanceGame.LobbyState == ClientState.JoinedLobby || Time.unscaledTime > timeOutTime);
			
			if (InstanceGame.LobbyState != ClientState.JoinedLobby)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.invite_parse_error.Localized());
				onCanJoin?.Invoke(null);
				yield break;
			}
			
			if (InstanceGame.CurrentRoom != null && InstanceGame.CurrentRoom.Name == m_autoJoinRoomIdOrName)
			{	
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_you_here.Localized(), 10f);
				onCanJoin?.Invoke(null);
				yield break;
			}
			
			RoomLobbyInfo roomMeta = null;
			bool roomLobbyInfoRequestDone = false;
			
			// The callback may give a null meta; roomMeta then stays null and takes the not-found
			// path.
			InstanceGame.FindRoomLobbyInfoRequest(m_autoJoinRoomIdOrName,
				(meta) =>
				{
					roomMeta = meta;
					roomLobbyInfoRequestDone = true;
				});
			
			timeOutTime = Time.unscaledTime + INVITE_PROCESSING_PERIOD;
			
			yield return new WaitUntil(
				() => roomLobbyInfoRequestDone || Time.unscaledTime > timeOutTime);
			
			if (roomMeta != null)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_autojoin.Localized() + " " + roomMeta.options.Caption);

				// Don't try to go to cross-platform room if restricted on marketplace-level
				bool crossMPRestrictionCheckDone = false;
				bool crossMPRestricted = false;

				// This wait has no timeout and relies on the overlay calling back.
				GameOverlay.Overlay.instance.CheckSystemCrossPlatformAbility((isRestricted) =>
				{
					crossMPRestrictionCheckDone = true;
					crossMPRestricted = isRestricted;
					if (isRestricted)
					{
						m_prefs.globals.crossPlatformPlay = false;
					}
				});

				yield return new WaitUntil(() => crossMPRestrictionCheckDone);

                // Full rooms are refused before any join flag is looked at.
                if (roomMeta.options.PlayerCount >= roomMeta.options.MaxPlayers)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.network_game_room_full.Localized());
					onCanJoin?.Invoke(null);
					yield break;
				}

				JOIN_FLAG flag = NetworkGame.GetJoinFlag(roomMeta.options);

				// Only CROSS_DISABLE with cross-play off reaches the question; any other non-NONE
				// flag leaves canGo false and fails.
				if (flag != JOIN_FLAG.NONE)
				{
					bool processed = false;
					bool canGo = false;

					if (flag == JOIN_FLAG.CROSS_DISABLE && !m_prefs.globals.crossPlatformPlay)
					{
						if (InstanceGame.isRestrictCrossMpByAdmin)
						{
							m_prefs.globals.crossPlatformPlay = false;
							InstanceGame.ShowAdminRestrictAccessError(InstanceGame.restrictCrossMpByAdminTimeEnd, LocalizationKeys.admin_restricted_cross_mp, true);
							onCanJoin?.Invoke(null);
							yield break;
						}

						if (crossMPRestricted)
						{
							onCanJoin?.Invoke(null);
							yield break;
						}

						UILockInputContext.DisableLock();
						// The first callback is Cancel and refuses; the second, Ok, turns on
						// cross-play and returns the room to the normal list.
						UIMessageBox.ShowQuestion(LocalizationKeys.autojoin_to_crossplatform_room.Localized(), () =>
						{
							processed = true;
							canGo = false;
						},
						LocalizationKeys.Cancel.Localized(), () => {

							UILockInputContext.EnableLock();
							
							processed = true;
							canGo = true;

							m_prefs.globals.crossPlatformPlay = true;
							InstanceGame.RestoreFilteredRoomToNormalList(roomMeta);
						}, LocalizationKeys.Ok.Localized());

						yield return new WaitUntil(() => processed);
					}

					if (!canGo)
					{
						if (m_joinByPassword)
							GUICommonGodVoice.ShowText(LocalizationKeys.wrong_room_pass.Localized());
						else
							GUICommonGodVoice.ShowText(LocalizationKeys.invite_parse_error.Localized());

						onCanJoin?.Invoke(null);
						yield break;
					}
				}

				onCanJoin?.Invoke(roomMeta);
			}
			else
			{
				// Waits one frame before reading the admin restriction.
				yield return null;
				if (InstanceGame.isRestrictAcessMpByAdmin)
				{
					InstanceGame.ShowAdminRestrictAccessError(InstanceGame.restrictAcessMpByAdminTimeEnd, LocalizationKeys.mp_ban_date_msg);
				}
				else if (m_joinByPassword)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.wrong_room_pass.Localized());
				}
				else
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.network_room_not_exist.Localized());
				}
				onCanJoin?.Invoke(null);
			}
		}

		private void ChangeRegionIfNeed()
		{
			// If we are not changing the region -- do nothing
			if (string.IsNullOrEmpty(m_autoJoinRoomRegion))
				return;

			// If the region is changed correctly -- do nothing
			if (WebConfigManager.GetCurrentServer() == m_autoJoinRoomRegion)
				return;
			
			WebConfigManager.SetMultiplayerMasterServerUrl(m_autoJoinRoomRegion);

			m_autoJoinRoomRegion = string.Empty;
		}

        public static void UpdateCurrentCarProfile()
        {
            if (m_LocalInstance == null) return;

            // Uses the last selected car's active profile.
            int carId = m_LocalInstance.m_prefs.globals.lastCarId;

            // Save auto ADH to current car profile if not possible to change
            int currentProfileIdForDriveModeCar = m_LocalInstance.m_prefs.carSettings.GetProfileIdForCar(carId);
            m_LocalInstance.m_currentCarProfile = m_LocalInstance.m_prefs.carSettings.GetProfileInfo(currentProfileIdForDriveModeCar).Copy();
            PlayerCarProfile carEditProfile = DependencyInjector.Resolve<BaseModel>()
                .QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, (el) => el.carId == carId)
                .Find(x => x.id == m_LocalInstance.m_currentCarProfile.id);
            // A null profile tells CheckAdhAndJoin that adhesion could not be read, so joining is
            // refused.
            if (carEditProfile == null)
            {
                m_LocalInstance.m_currentCarProfile = null;
                return;
            }
            // Decides whether CheckAdhAndJoin may offer to change the tires.
            m_LocalInstance.m_canTuneCar = UIDynostandContext.IsCanDynoAdjust(carEditProfile.name, carEditProfile.dynoInfo);

            // Load tire adhesion data from the profile
            m_LocalInstance.m_frontAdhChanger = carEditProfile.dynoInfo
                .GetChanger(CarProfile.CarProfileControllerType.Wheels, DB.Meta.CarProfile.CarProfileParameterType.FrontTireType);
            m_LocalInstance.m_rearAdhChanger = carEditProfile.dynoInfo
                .GetChanger(CarProfile.CarProfileControllerType.Wheels, DB.Meta.CarProfile.CarProfileParameterType.RearTireType);
        }

        public static void CheckAdhAndJoin(int adhLimit, Action<bool> onProceedJoining)
        {
            // Reloads the profile on every call, so the check uses the current car.
            UpdateCurrentCarProfile();

            if (m_LocalInstance.m_currentCarProfile == null)
            {
                if (States.mainCurrent is MultiplayerPCState)
                {
                    GUICommonGodVoice.ShowText("Unable to join the room. Failed to get/set car tire adhesion", 10f);
                }

                UILockInputContext.DisableLock();
                // The callback gets false on every refused path and true only when the check
                // passes or the user agrees to change tires.
                onProceedJoining?.SafeCall(false);

                return;
            }

            // Check if we can or can't join w/o adh correction
            if (!m_LocalInstance.CheckAdh((RoomData.AdhLimitFlags)adhLimit))
            {
                UILockInputContext.DisableLock();

                if (!m_LocalInstance.m_canTuneCar)
                {
                    var msgKey = LocalizationKeys.top32_unable_to_proceed_with_adh;

                    if (States.mainCurrent is MultiplayerPCState)
                    {
                        msgKey = LocalizationKeys.network_game_unable_to_create_room_with_adh;
                    }

                    GUICommonGodVoice.ShowText(msgKey.Localized(), 10f);
                    onProceedJoining?.SafeCall(false);

                    return;
                }

                // The first callback is No and refuses; the second, Yes, rewrites the profile and
                // proceeds.
                UIMessageBox.ShowQuestion(LocalizationKeys.network_game_change_adh_to_continue.Localized(), () =>
                {
                    onProceedJoining?.SafeCall(false);
                },
                LocalizationKeys.No.Localized(), () =>
                {
                    m_LocalInstance.SetAdhToServerStateLimit((RoomData.AdhLimitFlags)adhLimit);
                    onProceedJoining?.SafeCall(true);
                }, LocalizationKeys.Yes.Localized());
            }
            else
            {
                onProceedJoining?.SafeCall(true);
            }
        }

        //
        // If adh = drift (0) or the same as car profile filter
        // then we have correct adheshion for that server and camn join
        private bool CheckAdh(RoomData.AdhLimitFlags limit)
        {
            // ALL and NONE always pass; otherwise both tires must match the limit, and a missing
            // tire passes only when the limit is ADH_100. E.g. ADH_100 with no tire values gives
            // true.
            if (limit == RoomData.AdhLimitFlags.ALL || limit == RoomData.AdhLimitFlags.NONE)
            {
                return true;
            }

            bool isMinAdh = limit == RoomData.AdhLimitFlags.ADH_100;

            // Case of null is normal in case of drift car
            float currF;
            bool hasF = m_currentCarProfile.values.TryGetValue("front_tire_type", out currF);
            float currR;
            bool hasR = m_currentCarProfile.values.TryGetValue("rear_tire_type", out currR);

            float limit_f = RoomData.AdhLimitAsFloat(limit);

            if (hasF && hasR)
            {
                return Mathf.Approximately(currF, limit_f) && Mathf.Approximately(currR, limit_f);
            }
            else if (hasF && !hasR)
            {
                return Mathf.Approximately(currF, limit_f) && isMinAdh;
            }
            else if (!hasF && hasR)
            {
                return Mathf.Approximately(currR, limit_f) && isMinAdh;
            }
            else
            {
                return isMinAdh;
            }
        }

        private void SetAdhToServerStateLimit(RoomData.AdhLimitFlags limit)
        {
            bool hasF = true;
            float currF;
            // A missing tire is treated as already at ADH_100, so for an ADH_100 limit nothing is
            // added for it.
            if (!m_currentCarProfile.values.TryGetValue("front_tire_type", out currF))
            {
                hasF = false;
                currF = RoomData.AdhLimitAsFloat(RoomData.AdhLimitFlags.ADH_100);
            }

            bool hasR = true;
            float currR;
            if (!m_currentCarProfile.values.TryGetValue("rear_tire_type", out currR))
            {
                hasR = false;
                currR = RoomData.AdhLimitAsFloat(RoomData.AdhLimitFlags.ADH_100);
            }

            float limit_f = RoomData.AdhLimitAsFloat(limit);

            if (!Mathf.Approximately(currF, limit_f))
            {
                if (hasF)
                {
                    // For a tire that has a value, only its controller entry is replaced, with the
                    // changer's phase for the limit.
                    m_currentCarProfile.controllers["front_tire_type"] = m_frontAdhChanger.EvaluatePhase(limit_f);
                }
                else
                {
                    m_currentCarProfile.values.Add("front_tire_type", limit_f);
                    m_currentCarProfile.controllers.Add("front_tire_type", m_frontAdhChanger.EvaluatePhase(limit_f));
                }
            }

            if (!Mathf.Approximately(currR, limit_f))
            {
                if (hasR)
                {
                    m_currentCarProfile.controllers["rear_tire_type"] = m_rearAdhChanger.EvaluatePhase(limit_f);
                }
                else
                {
                    m_currentCarProfile.values.Add("rear_tire_type", limit_f);
                    m_currentCarProfile.controllers.Add("rear_tire_type", m_rearAdhChanger.EvaluatePhase(limit_f));
                }
            }

            // Saves the changed copy back into the car settings under its profile id.
            m_prefs.carSettings.SetProfileInfo(m_currentCarProfile.id, m_currentCarProfile);
        }
    }
}
