/*
 * Runs the client side of a SmartFox multiplayer session. A lobby connection lives from Connect
 * until a room is joined; OnJoinedRoom then hands every event over to the room client, rebuilds
 * the player roster with RoomFound and starts loading the race. The roster is kept both as a list
 * and as a map keyed by user id, and the player with the lowest network id is flagged as master.
 * Room packets go to the packet handler and server commands go to registered delegates. The caller
 * must pump Update, LateUpdate and FixedUpdate; these poll whichever connection exists and tick
 * the attached sync systems only while the freeride sync state is current and its race has not
 * ended.
 */
using CarSystems.StateSync;
using static CarVisualManager;
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DI;
using GameOverlay;
using HUD;
using RacesData;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections.Generic;
using TrackLayout.Data;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetworkGame
	{
		/// <summary>
		/// Set through DefineRaceMode and saved per track by LoadRace when it loads a local track.
		/// </summary>
		private RaceMode m_raceMode = RaceMode.NetworkFreeride;

		/// <summary>
		/// Invoked with null once the lobby is joined, and with m_cachedRoomList when lobby rooms
		/// change while not in a joined room.
		/// </summary>
		public Action<List<string>> OnGameListUpdate;

		/// <summary>
		/// Last error text built by the internal and authentication error handlers; it is also
		/// logged through DebugReturn.
		/// </summary>
		private string m_ErrorMessageToShow;

		/// <summary>
		/// Exists from Connect until a room is entered or Disconnect runs. While it is set, State
		/// and Update go through it and not through the room client.
		/// </summary>
		private SmartfoxLobby m_lobby;

		/// <summary>
		/// Room client received from the lobby's JoinedRoom event; InitializeClientAfterEnterRoom
		/// attaches the room-level handlers to it.
		/// </summary>
		private SmartfoxRoomClient m_client;

		/// <summary>
		/// Maps a command name to its handler delegate. SubscribeOnServerCommand combines several
		/// delegates under one key, and OnServerMessage invokes them.
		/// </summary>
		private Dictionary<string, Action<ISFSObject>> m_serverCommandsHandler = new Dictionary<string, Action<ISFSObject>>();

		private NetworkLOD m_networkLOD;

		private NetworkGameStats m_stats = new NetworkGameStats();

		/// <summary>
		/// Set by CreateRoom, JoinRoom and PrepareForChangeMap. The next RoomFound then applies the
		/// room-wide settings and calls OnGameConnect once, and clears the flag.
		/// </summary>
		private bool m_firstRoomEnter;

		/// <summary>
		/// Cleared whenever a room is entered or released. Update sets it after moving the chat to
		/// the current room, so the chat moves once per room.
		/// </summary>
		private bool m_chatConnected;

		/// <summary>
		/// Guards RoomFound and ReleaseRoom so that each runs only once per stay in a room.
		/// </summary>
		private bool m_isInRoom;

		public static string USER_CREATED_ROOM_NAME = null;

		/// <summary>
		/// Options of the room last created or found. RestoreRoom recreates the room from them, and
		/// LoadRace reads the track, mod name and lighting from them.
		/// </summary>
		public SmartfoxRoomOptions lastRoomOptions = new SmartfoxRoomOptions();

		public static HashSet<string> reportedByVinylsPlayers = new HashSet<string>();

		/// <summary>
		/// Roster of the current room; RoomFound puts the local player at index 0.
		/// </summary>
		public List<NetworkPlayer> Players = new List<NetworkPlayer>();

		/// <summary>
		/// The same players keyed by SmartFox user id. Room messages and user variable updates from
		/// ids that are not in this map are ignored.
		/// </summary>
		private Dictionary<int, NetworkPlayer> m_playersByNetworkId = new Dictionary<int, NetworkPlayer>();

		/// <summary>
		/// Friends invited by this client. When one of them joins, the notice uses the invitation
		/// text and the entry is removed.
		/// </summary>
		private HashSet<PlayerId> m_invitedFriends = new HashSet<PlayerId>();

		/// <summary>
		/// Ids of enabled tracks. IsTrackIDAllowed fills it from the track table the first time it
		/// finds the set empty.
		/// </summary>
		private static HashSet<int> m_allowedTracks = new HashSet<int>();

		/// <summary>
		/// One list reused for every OnGameListUpdate call. It is cleared before each call, so a
		/// receiver that keeps the contents must copy them.
		/// </summary>
		private List<string> m_cachedRoomList = new List<string>();

		/// <summary>
		/// Raised by Disconnect and by a join error with code 504.
		/// </summary>
		public static event Action onLeaveRoomEvent;

		/// <summary>
		/// Raised at the end of OnJoinedRoom, after the roster is built and the race load has
		/// started.
		/// </summary>
		public static event Action onEnterRoomEvent;

		public SmartfoxRoomClient Client => m_client;

		public MasterPacketsHandlerSystem packetHandler { get; private set; }

		public NetGameSystemsManager systems { get; private set; }

		public BaseModel baseModel { get; private set; }

		public GamePrefs prefs { get; private set; }

		public NetworkGameStats stats => m_stats;

		/// <summary>
		/// Player with the lowest network id in the room; IsMasterClient is set on it.
		/// </summary>
		public NetworkPlayer MasterPlayer { get; private set; }

		/// <summary>
		/// The constructor creates it with network id -1. RoomFound replaces it with the room's own
		/// entry for this user.
		/// </summary>
		public NetworkPlayer LocalPlayer { get; private set; }

		/// <summary>
		/// Null until a room client exists.
		/// </summary>
		public Room CurrentRoom
		{
			get
			{
				if (m_client == null)
				{
					return null;
				}
				return m_client.LastJoinedRoom;
			}
		}

		public SmartfoxRoomOptions CurrentRoomOptions
		{
			get
			{
				if (m_client == null)
				{
					return null;
				}
				return m_client.RoomOptions;
			}
		}

		/// <summary>
		/// These four admin restriction values read false or 0 once the lobby has been dropped,
		/// which happens on room entry.
		/// </summary>
		public bool isRestrictCrossMpByAdmin => m_lobby != null && m_lobby.RestrictCrossMpByAdmin;

		public long restrictCrossMpByAdminTimeEnd => (m_lobby == null) ? 0L : m_lobby.RestrictCrossMpByAdminTimeEnd;

		public bool isRestrictAcessMpByAdmin => m_lobby != null && m_lobby.RestrictAcessMpByAdmin;

		public long restrictAcessMpByAdminTimeEnd => (m_lobby == null) ? 0L : m_lobby.RestrictAcessMpByAdminTimeEnd;

		/// <summary>
		/// Prefers the lobby state while the lobby exists, then the room client state, and
		/// otherwise reports Uninitialized.
		/// </summary>
		public ClientState State
		{
			get
			{
				if (m_lobby != null)
				{
					return m_lobby.State;
				}
				if (m_client != null)
				{
					return m_client.State;
				}
				return ClientState.Uninitialized;
			}
		}

		/// <summary>
		/// Update treats JoinedLobby during an active race as the cue to call RestoreRoom.
		/// </summary>
		public ClientState LobbyState
		{
			get
			{
				if (m_lobby != null)
				{
					return m_lobby.State;
				}
				return ClientState.Uninitialized;
			}
		}

		/// <summary>
		/// Linear search over the roster; returns null when no player matches.
		/// </summary>
		public NetworkPlayer FindPlayer(PlayerId playerId)
		{
			return Players.Find((NetworkPlayer x) => x.PlayerId.Equals(playerId));
		}

		/// <summary>
		/// Compares only the uid part of each player id.
		/// </summary>
		public NetworkPlayer FindPlayer(ulong playerUID)
		{
			return Players.Find((NetworkPlayer player) => player.PlayerId.uid == playerUID);
		}

		/// <summary>
		/// Returns null for an unknown id instead of throwing.
		/// </summary>
		public NetworkPlayer FindPlayerByNetworkId(int id)
		{
			NetworkPlayer value;
			m_playersByNetworkId.TryGetValue(id, out value);
			return value;
		}

		private void OnInternalError(string message)
		{
			m_ErrorMessageToShow = "Internal error " + message;
			DebugReturn(m_ErrorMessageToShow);
		}

		/// <summary>
		/// First looks for an exact match on the room Name, which CreateRoom sets to the password
		/// or a new GUID. If that fails, it looks for a case-insensitive match on the unfiltered
		/// caption. Returns null when there is no lobby.
		/// </summary>
		public SmartfoxLobby.RoomLobbyInfo FindInUnfilteredRooms(string roomIdOrName)
		{
			if (m_lobby != null)
			{
				SmartfoxLobby.RoomLobbyInfo roomLobbyInfo = m_lobby.UnfilteredRooms.Find((SmartfoxLobby.RoomLobbyInfo r) => r.options.Name == roomIdOrName);
				if (roomLobbyInfo == null)
				{
					roomIdOrName = roomIdOrName.ToLower();
					roomLobbyInfo = m_lobby.UnfilteredRooms.Find((SmartfoxLobby.RoomLobbyInfo r) => r.options.NotFilteredCaption.ToLower() == roomIdOrName);
				}
				return roomLobbyInfo;
			}
			return null;
		}

		/// <summary>
		/// Calls the lobby directly, so it may only be used while the lobby exists.
		/// </summary>
		public void FindRoomLobbyInfoRequest(string roomID, Action<SmartfoxLobby.RoomLobbyInfo> callback)
		{
			m_lobby.FindRoomLobbyInfoRequest(roomID, callback);
		}

		/// <summary>
		/// Moves a room from the unfiltered list back to the main list by name. The room is added
		/// only if no room of that name is already listed, so there are no duplicates.
		/// </summary>
		public void RestoreFilteredRoomToNormalList(SmartfoxLobby.RoomLobbyInfo roomLobbyInfo)
		{
			if (m_lobby != null)
			{
				m_lobby.UnfilteredRooms.RemoveAll((SmartfoxLobby.RoomLobbyInfo x) => x.options.Name == roomLobbyInfo.options.Name);
				if (m_lobby.Rooms.Find((SmartfoxLobby.RoomLobbyInfo x) => x.options.Name == roomLobbyInfo.options.Name) == null)
				{
					m_lobby.Rooms.Add(roomLobbyInfo);
				}
			}
		}

		/// <summary>
		/// Does nothing once the lobby is gone.
		/// </summary>
		public void ShowAdminRestrictAccessError(long timeEnd, LocalizationKeys.Key localizedFormatkey = null, bool isSeconds = true)
		{
			if (m_lobby != null)
			{
				m_lobby.ShowAdminRestrictAccessError(timeEnd, localizedFormatkey, isSeconds);
			}
		}

		/// <summary>
		/// Returns the lobby's own list, so changes made by the caller affect lobby data. Without a
		/// lobby it returns a new empty list.
		/// </summary>
		public List<SmartfoxLobby.RoomLobbyInfo> GetUnfilteredRooms()
		{
			if (m_lobby == null)
			{
				return new List<SmartfoxLobby.RoomLobbyInfo>();
			}
			return m_lobby.UnfilteredRooms;
		}

		/// <summary>
		/// Same as GetUnfilteredRooms: the live lobby list, or a new empty list when there is no
		/// lobby.
		/// </summary>
		public List<SmartfoxLobby.RoomLobbyInfo> GetRooms()
		{
			if (m_lobby == null)
			{
				return new List<SmartfoxLobby.RoomLobbyInfo>();
			}
			return m_lobby.Rooms;
		}

		/// <summary>
		/// -1 when no master has been chosen.
		/// </summary>
		public int MasterClientId
		{
			get
			{
				if (MasterPlayer != null)
				{
					return MasterPlayer.NetworkID;
				}
				return -1;
			}
		}

		private void OnJoinedLobby()
		{
			OnGameListUpdate?.Invoke(null);
		}

		/// <summary>
		/// Both the lobby and the room client route here. Besides logging, it raises the
		/// token-depleted state and forces an authorization time.
		/// </summary>
		private void OnAuthenticationError(short code, string message)
		{
			m_ErrorMessageToShow = "Authentication error: " + code + " " + message;
			DebugReturn(m_ErrorMessageToShow);
			GameSync.RaiseTokenDepletedState();
			GameSync.ForceAuthorizeTime();
		}

		/// <summary>
		/// Skips the event when a client exists but has no current room. The steps run in a set
		/// order: adopt and confirm the client, rewire handlers and drop the lobby, release the old
		/// room state, then build the roster. ReleaseRoom must come before RoomFound because
		/// RoomFound returns early while m_isInRoom is still set.
		/// </summary>
		private void OnJoinedRoom(SmartfoxRoomClient client, SmartfoxRoom room)
		{
			if (m_client != null && m_client.CurrentRoom == null)
			{
				return;
			}
			m_client = client;
			m_client.OnJoinConfirmed();
			CurrentRoomOptions.FilterCaption(null);
			InitializeClientAfterEnterRoom();
			ReleaseRoom();
			RoomFound();
			LoadRace();
			if (NetworkGame.onEnterRoomEvent != null)
			{
				NetworkGame.onEnterRoomEvent();
			}
		}

		private void OnRoomJoinedError(short code, string message)
		{
			// In the freeride sync state, code 22 is dropped silently.
			if (States.mainCurrent as SyncNetFreerideRaceModeState != null && code == 22)
			{
				return;
			}
			if (code == 504 && NetworkGame.onLeaveRoomEvent != null)
			{
				NetworkGame.onLeaveRoomEvent();
			}
			// Room Name can be the password set by CreateRoom, so names in the message are
			// replaced with captions before it is shown.
			ReplaceRoomnameIfNeed(ref message);
			UILockInputContext.DisableLock();
			GUICommonGodVoice.ShowText("Join room error: " + code + " " + message);
			NetworkController.TryReturnToGarageFromJoinRoomError();
		}

		private void OnCreateRoomError(short code, string message)
		{
			ReplaceRoomnameIfNeed(ref message);
			UILockInputContext.DisableLock();
			// Code 0 with the "[CREATE_ROOM]" tag shows the localized self-ban vote text; any
			// other failure shows the raw code and message.
			if (code == 0 && !string.IsNullOrEmpty(message) && message.Contains("[CREATE_ROOM]"))
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_self.Localized());
			}
			else
			{
				GUICommonGodVoice.ShowText("Create room error: " + code + " " + message);
			}
		}

		/// <summary>
		/// Bumps spawnGeneration before the collision manager sees the spawn. The manager is
		/// reached through NetworkController.InstanceGame, not through this instance's systems.
		/// </summary>
		public void OnLocalPlayerPlacedOnTrack()
		{
			LocalPlayer.spawnGeneration++;
			NetworkController.InstanceGame.systems.Get<NetGameCollisionManager>().PlayerSpawned(LocalPlayer);
		}

		private void ReplaceRoomnameIfNeed(ref string message)
		{
			// Every listed room whose Name occurs in the message is replaced. Without a lobby,
			// GetRooms is empty and the message is left unchanged.
			foreach (SmartfoxLobby.RoomLobbyInfo room in GetRooms())
			{
				if (room != null && room.options != null && !string.IsNullOrEmpty(message) && message.Contains(room.options.Name))
				{
					message = message.Replace(room.options.Name, room.options.Caption);
				}
			}
		}

		/// <summary>
		/// For each player whose visual settings reference the ready package, network parts are
		/// converted to local parts. The car is flagged ready to build only when networkparts goes
		/// from non-empty to empty. Example: with 2 parts and 1 left after conversion, the car is
		/// not flagged.
		/// </summary>
		private void UGCReadyHandle(GameEvents.UGCReadyInfo info)
		{
			foreach (NetworkPlayer player in Players)
			{
				if (!player.PlayerProperties.VisualSettings.networkparts.ContainsKey(info.packageId))
				{
					continue;
				}
				VisualSettings visualSettings = player.PlayerProperties.VisualSettings;
				int count = player.PlayerProperties.VisualSettings.networkparts.Count;
				player.PlayerProperties.VisualSettings = visualSettings.MutateToLocalParts();
				if (count != 0 && player.PlayerProperties.VisualSettings.networkparts.Count == 0)
				{
					player.ugcCarReadyForConstruction = true;
				}
			}
		}

		private void OnPlayerJoined(User user)
		{
			// A rejoin under the same user id removes the old entry from Players first. The map
			// entry for that id is overwritten further down.
			if (m_playersByNetworkId.TryGetValue(user.Id, out var value))
			{
				Players.Remove(value);
			}
			SmartfoxPlayerProperties playerProperties = new SmartfoxPlayerProperties(user);
			// A player with an invalid id is not added.
			if (playerProperties.PlayerID.IsInvalid)
			{
				return;
			}
			NetworkPlayer networkPlayer = CreatePlayer(isLocal: false, playerProperties);
			networkPlayer.NetworkID = user.Id;
			m_playersByNetworkId[user.Id] = networkPlayer;
			Players.Add(networkPlayer);
			string filteredNickName = networkPlayer.FilteredNickName;
			PlayerId playerId = networkPlayer.PlayerId;
			UINotifications instance = UINotifications.instance;
			// The friend notice needs the notification UI and a friend relation; the invitation
			// text is used once per invite.
			if ((UnityEngine.Object)instance != (UnityEngine.Object)null && Overlay.instance.IsFriend(playerId))
			{
				Color color = Color.green;
				string text = string.Empty;
				if (m_invitedFriends.Contains(playerId))
				{
					m_invitedFriends.Remove(playerId);
					text = LocalizationKeys.mp_joined_friend_by_invitation.LocalizedFormat(filteredNickName);
				}
				else
				{
					text = LocalizationKeys.mp_joined_friend.LocalizedFormat(filteredNickName);
				}
				instance.Add(text, color);
			}
			// The system hooks and the played-with record run only when the systems manager
			// evaluates true.
			if ((bool)systems)
			{
				systems.DoPlayerEnter(networkPlayer);
				Overlay.instance.SetPlayedWith(networkPlayer.PlayerId);
			}
			// The first player seen becomes master, and a newcomer with a lower id takes over.
			// Example: master 7 and joiner 3 give master 3, with the flag cleared on 7.
			if (MasterPlayer == null)
			{
				MasterPlayer = networkPlayer;
				MasterPlayer.IsMasterClient = true;
			}
			else if (MasterPlayer.NetworkID > networkPlayer.NetworkID)
			{
				MasterPlayer.IsMasterClient = false;
				MasterPlayer = networkPlayer;
				MasterPlayer.IsMasterClient = true;
			}
			UpdateRoomMaskByMaster(networkPlayer, isLeft: false);
		}

		/// <summary>
		/// When the master leaves, the search starts from LocalPlayer and takes the lowest id among
		/// the players left. Example: remaining ids 5 and 9 give 5. With nobody left, LocalPlayer
		/// stays master.
		/// </summary>
		private void OnPlayerLeft(User user)
		{
			if (m_playersByNetworkId.TryGetValue(user.Id, out var value))
			{
				// A departing local entry gets network id -1, the same value a released room uses.
				if (value.IsLocal)
				{
					LocalPlayer.NetworkID = -1;
				}
				value.OnLeave();
				Players.Remove(value);
				m_playersByNetworkId.Remove(user.Id);
				if (MasterPlayer == value)
				{
					MasterPlayer = LocalPlayer;
					int num = int.MaxValue;
					foreach (NetworkPlayer player in Players)
					{
						if (player.NetworkID < num)
						{
							MasterPlayer = player;
							num = player.NetworkID;
						}
					}
					MasterPlayer.IsMasterClient = true;
				}
				// Tells the overlay whether more than one player is still present.
				Overlay.NotifyMPFeature(Players.Count > 1);
			}
			UpdateRoomMaskByMaster(value, isLeft: true);
		}

		/// <summary>
		/// Only the master recomputes the room's cross-play mask. It starts from the room's initial
		/// mask and ANDs the mask of every player still present, leaving out the one who left.
		/// Example: initial 7 with players 3 and 6 gives 2. The room options are sent only if the
		/// result differs from the current mask.
		/// </summary>
		private void UpdateRoomMaskByMaster(NetworkPlayer player, bool isLeft)
		{
			if (!LocalPlayer.IsMasterClient)
			{
				return;
			}
			int num = CurrentRoomOptions.InitialCrossPlayMask;
			int currentCrossPlayMask = CurrentRoomOptions.CurrentCrossPlayMask;
			foreach (NetworkPlayer player2 in Players)
			{
				if (!isLeft || player2 != player)
				{
					num &= player2.PlayerProperties.CrossPlayMask;
				}
			}
			// A zero intersection would admit no platform, so the current mask is kept instead.
			if (num == 0)
			{
				num = currentCrossPlayMask;
			}
			// After a leave, a result numerically lower than the current mask is thrown away.
			// Example: current 7 and result 2 keep 7, so a departure never narrows the room.
			if (isLeft && num < currentCrossPlayMask)
			{
				num = currentCrossPlayMask;
			}
			string text = $"Master update room from: {currentCrossPlayMask} to: {num} after player: {player?.FilteredNickName}({player?.PlayerProperties.CrossPlayMask}) {((!isLeft) ? "entered" : "left")}";
			GameLog.Print(AlertLevel.Notify, "Multiplayer", text);
			if (num != currentCrossPlayMask)
			{
				SmartfoxRoomOptions smartfoxRoomOptions = CurrentRoomOptions.Clone();
				smartfoxRoomOptions.CurrentCrossPlayMask = num;
				SendChangedRoomOptions(smartfoxRoomOptions);
			}
		}

		/// <summary>
		/// The commands "na" and "e" are shown directly. Other commands go to subscribed handlers,
		/// and a command with no handler is ignored.
		/// </summary>
		private void OnServerMessage(string cmd, ISFSObject parameters)
		{
			if (cmd.Equals("na"))
			{
				GUICommonGodVoice.ShowText("Access denided!");
				return;
			}
			if (cmd.Equals("e"))
			{
				GUICommonGodVoice.ShowText(parameters.GetUtfString("cmd") + ": " + parameters.GetUtfString("em"));
				return;
			}
			if (m_serverCommandsHandler.TryGetValue(cmd, out Action<ISFSObject> value) && value != null)
			{
				value.Invoke(parameters);
			}
		}

		/// <summary>
		/// Packets with no sender, or from a user not in the roster, are dropped before reaching
		/// the packet handler.
		/// </summary>
		private void OnRoomMessage(SFSUser sender, SmartfoxDataPackage data)
		{
			if (sender == null)
			{
				return;
			}
			if (m_playersByNetworkId.TryGetValue(sender.Id, out var value))
			{
				packetHandler.Handle(value, data);
			}
		}

		/// <summary>
		/// Lobby room changes are forwarded only while not in a joined room; for additions the list
		/// passed on is empty.
		/// </summary>
		private void OnRoomAdded(SmartfoxRoomClient client, SmartfoxRoom room)
		{
			if (State != ClientState.Joined)
			{
				m_cachedRoomList.Clear();
				OnGameListUpdate?.Invoke(m_cachedRoomList);
			}
		}

		/// <summary>
		/// Same as OnRoomAdded: an empty list is passed on, and only outside a joined room.
		/// </summary>
		private void OnRoomUpdated(SmartfoxRoomClient client, SmartfoxRoomOptions options)
		{
			if (State != ClientState.Joined)
			{
				m_cachedRoomList.Clear();
				OnGameListUpdate?.Invoke(m_cachedRoomList);
			}
		}

		/// <summary>
		/// Here the list passed on holds only the removed room's name.
		/// </summary>
		private void OnRoomRemoved(SmartfoxRoomClient client, SmartfoxRoom room)
		{
			if (State != ClientState.Joined)
			{
				m_cachedRoomList.Clear();
				m_cachedRoomList.Add(room.Room.Name.ToString());
				OnGameListUpdate?.Invoke(m_cachedRoomList);
			}
		}

		/// <summary>
		/// LocalPlayer starts as a placeholder with id -1, so FillLocalPlayerData reuses its
		/// properties. Systems are built here because FillLocalPlayerData reads the input system.
		/// The net_test console command and the UGC-ready subscription are also set up here.
		/// </summary>
		public NetworkGame()
		{
			prefs = DependencyInjector.Resolve<GamePrefs>();
			baseModel = DependencyInjector.Resolve<BaseModel>();
			m_networkLOD = new NetworkLOD(this);
			LocalPlayer = new NetworkPlayer(this, isLocal: false, new SmartfoxPlayerProperties());
			LocalPlayer.NetworkID = -1;
			packetHandler = MasterPacketsHandlerSystem.GetInstance();
			systems = new NetGameSystemsManager(this)
			{
				new NetGameSyncTimeSystem(),
				new NetGameSyncSupport(),
				new NetGameSyncPosSystem(),
				new NetGameSyncPointsSystem(),
				new NetGameSyncCarLightsSystem(),
				new NetGameSubroomsSystem(),
				new NetGameCollisionManager(),
				new NetGameServerVoteSystem(),
				new DataSyncManager(),
				new NetRoomPlayersListSystem(),
				new NetPlayerInputSystem()
			}.AttachSystems();
			GameConsole.SetCmd("net_test", delegate
			{
				NetworkController.CreateRoom(15, string.Empty, "Dev room", 15, false, 0, true, string.Empty);
			}, GameConsole.Flags.Debug);
			GameEvents.OnUGCReady += UGCReadyHandle;
		}

		/// <summary>
		/// Disconnect runs first, so a repeated call does not leave handlers on an old lobby. Local
		/// player properties are filled before the lobby is built from them, and the lobby is keyed
		/// by the player id string.
		/// </summary>
		public void Connect()
		{
			Disconnect();
			FillLocalPlayerData();
			m_lobby = new SmartfoxLobby(LocalPlayer.PlayerId.ToString(), LocalPlayer.PlayerProperties);
			m_lobby.JoinedLobby += OnJoinedLobby;
			m_lobby.RoomAdded += OnRoomAdded;
			m_lobby.RoomUpdated += OnRoomUpdated;
			m_lobby.RoomRemoved += OnRoomRemoved;
			m_lobby.JoinedRoom += OnJoinedRoom;
			m_lobby.JoinRoomError += OnRoomJoinedError;
			m_lobby.CreateRoomError += OnCreateRoomError;
			m_lobby.AuthenticationError += OnAuthenticationError;
			m_lobby.Connect();
		}

		/// <summary>
		/// Handlers are detached before each connection is closed, so none of this class's
		/// callbacks run during teardown. onLeaveRoomEvent fires once for each of lobby and client
		/// that existed.
		/// </summary>
		public void Disconnect()
		{
			if (m_lobby != null)
			{
				m_lobby.JoinedLobby -= OnJoinedLobby;
				m_lobby.RoomAdded -= OnRoomAdded;
				m_lobby.RoomUpdated -= OnRoomUpdated;
				m_lobby.RoomRemoved -= OnRoomRemoved;
				m_lobby.JoinedRoom -= OnJoinedRoom;
				m_lobby.JoinRoomError -= OnRoomJoinedError;
				m_lobby.CreateRoomError -= OnCreateRoomError;
				m_lobby.AuthenticationError -= OnAuthenticationError;
				m_lobby.DisconnectFromNodesExcept(null);
				m_lobby = null;
				onLeaveRoomEvent?.Invoke();
			}
			if (m_client != null)
			{
				onLeaveRoomEvent?.Invoke();
				m_client.InternalError -= OnInternalError;
				m_client.AuthenticationError -= OnAuthenticationError;
				m_client.JoinedRoom -= OnJoinedRoom;
				m_client.RoomOptionsChanged -= OnRoomOptionsChanged;
				m_client.UserVariablesUpdate -= OnUserVariablesUpdate;
				m_client.JoinRoomError -= OnRoomJoinedError;
				m_client.StateChanged -= OnStateChanged;
				m_client.PlayerJoined -= OnPlayerJoined;
				m_client.PlayerLeft -= OnPlayerLeft;
				m_client.RoomMessage -= OnRoomMessage;
				m_client.ServerCommand -= OnServerMessage;
				m_client.SocketError -= OnSocketError;
				m_client.Disconnect();
				m_client.Destroy();
				m_client = null;
			}
		}

		/// <summary>
		/// Every NetworkPlayer in this class is created here, with this game as its owner.
		/// </summary>
		protected NetworkPlayer CreatePlayer(bool isLocal, SmartfoxPlayerProperties playerProperties)
		{
			return new NetworkPlayer(this, isLocal, playerProperties);
		}

		/// <summary>
		/// Unlike Update and FixedUpdate, this does not require the Joined state.
		/// </summary>
		public void LateUpdate()
		{
			SyncNetFreerideRaceModeState syncNetFreerideRaceModeState = States.mainCurrent as SyncNetFreerideRaceModeState;
			if ((bool)syncNetFreerideRaceModeState && !syncNetFreerideRaceModeState.isRaceEnded)
			{
				systems.LateUpdate();
			}
		}

		/// <summary>
		/// Polls the lobby or, without it, the room client, never both. During an active race it
		/// reacts to the state: when disconnected it goes back to the lobby, on JoinedLobby it
		/// restores the room, and when Joined it moves chat once and ticks the systems and the
		/// network LOD.
		/// </summary>
		public void Update()
		{
			if (m_lobby != null)
			{
				m_lobby.Update();
			}
			else if (m_client != null)
			{
				m_client.Update();
			}
			SyncNetFreerideRaceModeState syncNetFreerideRaceModeState = States.mainCurrent as SyncNetFreerideRaceModeState;
			if ((bool)syncNetFreerideRaceModeState && !syncNetFreerideRaceModeState.isRaceEnded)
			{
				if (State == ClientState.Disconnected || State == ClientState.Disconnecting)
				{
					NetworkController.LobbyEnter();
				}
				if (LobbyState == ClientState.JoinedLobby)
				{
					RestoreRoom();
					NetworkController.TryShowConnectionRestoreMsg(showMsg: true);
				}
				if (State == ClientState.Joined)
				{
					if (!m_chatConnected)
					{
						m_chatConnected = true;
						NetworkChat.ChangeRoom(CurrentRoom.Name);
					}
					systems.Update();
					m_networkLOD.Update();
				}
			}
		}

		/// <summary>
		/// Physics-rate system tick, only in the active race while Joined.
		/// </summary>
		public void FixedUpdate()
		{
			SyncNetFreerideRaceModeState syncNetFreerideRaceModeState = States.mainCurrent as SyncNetFreerideRaceModeState;
			if ((bool)syncNetFreerideRaceModeState && !syncNetFreerideRaceModeState.isRaceEnded && State == ClientState.Joined)
			{
				systems.FixedUpdate();
			}
		}

		/// <summary>
		/// Gizmos are drawn only while Joined and the systems manager evaluates true.
		/// </summary>
		public void OnDrawGizmos()
		{
			if ((bool)systems && State == ClientState.Joined)
			{
				systems.OnDrawGizmos();
			}
		}

		/// <summary>
		/// A trackID of -1 marks workshop content. Winter tires are then skipped, TrackID is stored
		/// as 1 and ModName is "#" plus the map id. Example: map 123 gives "#123", which LoadRace
		/// parses back to load the external race.
		/// </summary>
		public void CreateRoom(int trackID, ulong customMapID, string password, string roomName, byte flags, bool nightMode, int adhLimit, bool crossPlay, string lightPreset)
		{
			bool roomWithWorkshopContent = trackID == -1;
			// With the ChampionshipMode console flag, a room without a password is refused before
			// any options are built.
			if (GameConsole.Bool["ChampionshipMode"] && string.IsNullOrEmpty(password))
			{
				UILockInputContext.DisableLock();
				GUICommonGodVoice.ShowText("Championship rooms should be password protected.");
				return;
			}
			if (!roomWithWorkshopContent)
			{
				SetWinterTires(trackID);
			}
			SetTireProtector(trackID, adhLimit);
			FillLocalPlayerData();
			lastRoomOptions = new SmartfoxRoomOptions();
			lastRoomOptions.MaxPlayers = GameConsole.Int["sv_maxplayers"];
			lastRoomOptions.TrackID = ((!roomWithWorkshopContent) ? trackID : 1);
			// A given password becomes the room Name; otherwise the Name is a new GUID.
			lastRoomOptions.Name = ((!string.IsNullOrEmpty(password)) ? password : Guid.NewGuid().ToString());
			lastRoomOptions.Caption = roomName;
			lastRoomOptions.Version = GameVersion.networkVersion;
			lastRoomOptions.InitialCrossPlayMask = GetCrossPlayMaskFromFlag(crossPlay);
			lastRoomOptions.ModName = (roomWithWorkshopContent ? ("#" + customMapID) : ModelValidator.modelName);
			lastRoomOptions.RoomSettings = (RoomData.RoomSettingFlags)flags;
			lastRoomOptions.XboxRoomGuid = string.Empty;
			lastRoomOptions.RoomPlayersList = string.Empty;
			lastRoomOptions.RoomCreatorId = Overlay.instance.player.id.ToString();
			lastRoomOptions.RoomNightMode = nightMode;
			lastRoomOptions.RoomLightPreset = lightPreset;
			lastRoomOptions.RoomAdhLimit = adhLimit;
			lastRoomOptions.ChampModeRoom = false;
			// In championship rooms, the tire-type controllers are removed from the local profile
			// before the room is created.
			ValidatePlayerData((lastRoomOptions.RoomSettings & RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE) > RoomData.RoomSettingFlags.NONE);
			DefineRaceMode(RaceMode.NetworkFreeride);
			m_lobby.CreateMPRoomAndJoin(lastRoomOptions);
			m_firstRoomEnter = true;
			m_chatConnected = false;
		}

		public void AddToInvitedFriends(PlayerId playerId)
		{
			m_invitedFriends.Add(playerId);
		}

		/// <summary>
		/// Order of choice: the per-room override in isCrossMPCreatedRoom, then the global
		/// cross-platform setting, then the player's own platform mask.
		/// </summary>
		public int GetCurrentCrossPlayMask()
		{
			if (prefs.globals.isCrossMPCreatedRoom.HasValue)
			{
				return GetCrossPlayMaskFromFlag(prefs.globals.isCrossMPCreatedRoom.Value);
			}
			if (prefs.globals.crossPlatformPlay)
			{
				return WebConfigManager.CrossPlatformMask;
			}
			return Overlay.playerId.platformMask;
		}

		private int GetCrossPlayMaskFromFlag(bool crossPlay)
		{
			if (!crossPlay)
			{
				return Overlay.playerId.platformMask;
			}
			return WebConfigManager.CrossPlatformMask;
		}

		/// <summary>
		/// True when the chosen mask differs from the player's own platform mask.
		/// </summary>
		public bool IsCrossPlatformGloballyEnabled()
		{
			return GetCurrentCrossPlayMask() != Overlay.playerId.platformMask;
		}

		public void SetToNullCrossMPCreatedRoom()
		{
			if (prefs.globals.isCrossMPCreatedRoom.HasValue)
			{
				prefs.globals.isCrossMPCreatedRoom = null;
			}
		}

		/// <summary>
		/// The table is queried while the cache is empty, so with no enabled track it is queried on
		/// every call.
		/// </summary>
		public static bool IsTrackIDAllowed(int trackId)
		{
			if (m_allowedTracks.Count == 0)
			{
				foreach (DB.Meta.Track item in NetworkController.InstanceGame.baseModel.QueryAll<DB.Meta.Track>())
				{
					if (item.enabled)
					{
						m_allowedTracks.Add(item.id);
					}
				}
			}
			return m_allowedTracks.Contains(trackId);
		}

		/// <summary>
		/// Collects every failed check as a bit in the flag. The room creator skips the cross-play
		/// check. The sv_crazyNetworkTracks console flag marks a room as wrong track whenever
		/// Random.value is above 0.5.
		/// </summary>
		public static JOIN_FLAG GetJoinFlag(SmartfoxRoomOptions options)
		{
			JOIN_FLAG jOIN_FLAG = JOIN_FLAG.ALLOW;
			bool flag = false;
			IPlayer player = Overlay.instance?.player;
			if (player != null)
			{
				flag = (options.RoomCreatorId == player.id.ToString());
			}
			if (string.IsNullOrEmpty(options.Version))
			{
				jOIN_FLAG |= JOIN_FLAG.EMPTY_V;
			}
			if (!flag && !NetworkController.InstanceGame.IsAllowCross(options.CurrentCrossPlayMask))
			{
				jOIN_FLAG |= JOIN_FLAG.CROSS_DISABLE;
			}
			if (options.Version != GameVersion.networkVersion)
			{
				jOIN_FLAG |= JOIN_FLAG.WRONG_V;
			}
			if (!IsTrackIDAllowed(options.TrackID))
			{
				jOIN_FLAG |= JOIN_FLAG.WRONG_TRACK;
			}
			if (GameConsole.Bool["sv_crazyNetworkTracks"] && UnityEngine.Random.value > 0.5f)
			{
				jOIN_FLAG |= JOIN_FLAG.WRONG_TRACK;
			}
			return jOIN_FLAG;
		}

		/// <summary>
		/// When cross play is off locally or on the server, the room mask must equal the own
		/// platform mask exactly. Otherwise some bit must be shared by the current mask, the room
		/// mask and the own mask. Example: own 1, current 3 and room 2 give 0, so false; room 3
		/// gives 1, so true.
		/// </summary>
		public bool IsAllowCross(int roomMask)
		{
			if (!prefs.globals.crossPlatformPlay || !WebConfigManager.ServerAllowCrossPlatform)
			{
				return roomMask == Overlay.playerId.platformMask;
			}
			return (GetCurrentCrossPlayMask() & roomMask & Overlay.playerId.platformMask) != 0;
		}

		public bool JoinRoom(SmartfoxLobby.RoomLobbyInfo meta)
		{
			// Tires and local properties are set for the target track before any of the checks
			// below.
			if (meta != null)
			{
				SmartfoxRoomOptions options = meta.options;
				SetWinterTires(options.TrackID);
			}
			if (meta != null)
			{
				SetTireProtector(meta.options.TrackID, meta.options.RoomAdhLimit);
			}
			FillLocalPlayerData();
			if (meta != null)
			{
				SmartfoxRoomOptions smartfoxRoomOptions = meta.options;
				// A room built for a different mod name is refused. The hint is shown only when
				// the current state is a BaseGameState.
				if (smartfoxRoomOptions.ModName != ModelValidator.modelName)
				{
					if (States.current as BaseGameState != null)
					{
						if (ModelValidator.isValid)
						{
							UIMessageBox.ShowHint(string.Empty, LocalizationKeys.mod_wrong_version_info.Localized(), LocalizationKeys.mod_wrong_version.Localized());
						}
						else
						{
							UIMessageBox.ShowHint(string.Empty, LocalizationKeys.mod_wrong_version_info2.Localized(), LocalizationKeys.mod_wrong_version.Localized());
						}
					}
					return false;
				}
				ValidatePlayerData((smartfoxRoomOptions.RoomSettings & RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE) > RoomData.RoomSettingFlags.NONE);
				// Championship rooms refuse a car that still has network parts.
				if ((smartfoxRoomOptions.RoomSettings & RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE) > RoomData.RoomSettingFlags.NONE && LocalPlayer.PlayerProperties.VisualSettings.networkparts.Count > 0)
				{
					if (States.current as BaseGameState != null)
					{
						UIMessageBox.ShowHint(string.Empty, LocalizationKeys.mod_wrong_version_info2.Localized(), LocalizationKeys.mod_wrong_version.Localized());
					}
					return false;
				}
			}
			else
			{
				// A null room is reported as a wrong password unless an auto-join is in progress.
				if (!NetworkController.isAutoJoinInProgress)
				{
					GUICommonGodVoice.ShowText(LocalizationKeys.wrong_room_pass.Localized(), 3f);
				}
				return false;
			}
			// The race mode and the first-entry and chat flags are set only when the lobby accepts
			// the join.
			if (m_lobby.JoinRoom(meta))
			{
				DefineRaceMode(RaceMode.NetworkFreeride);
				m_firstRoomEnter = true;
				m_chatConnected = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The lobby closes every node except the adopted client and is then dropped. Each handler
		/// is removed before being added, so wiring the same client again does not double the
		/// callbacks.
		/// </summary>
		private void InitializeClientAfterEnterRoom()
		{
			if (m_lobby != null)
			{
				m_lobby.DisconnectFromNodesExcept(m_client);
				m_lobby = null;
			}
			if (m_client != null)
			{
				m_client.InternalError -= OnInternalError;
				m_client.AuthenticationError -= OnAuthenticationError;
				m_client.JoinedRoom -= OnJoinedRoom;
				m_client.RoomOptionsChanged -= OnRoomOptionsChanged;
				m_client.UserVariablesUpdate -= OnUserVariablesUpdate;
				m_client.JoinRoomError -= OnRoomJoinedError;
				m_client.StateChanged -= OnStateChanged;
				m_client.PlayerJoined -= OnPlayerJoined;
				m_client.PlayerLeft -= OnPlayerLeft;
				m_client.RoomMessage -= OnRoomMessage;
				m_client.ServerCommand -= OnServerMessage;
				m_client.SocketError -= OnSocketError;
				m_client.InternalError += OnInternalError;
				m_client.AuthenticationError += OnAuthenticationError;
				m_client.JoinedRoom += OnJoinedRoom;
				m_client.RoomOptionsChanged += OnRoomOptionsChanged;
				m_client.UserVariablesUpdate += OnUserVariablesUpdate;
				m_client.JoinRoomError += OnRoomJoinedError;
				m_client.StateChanged += OnStateChanged;
				m_client.PlayerJoined += OnPlayerJoined;
				m_client.PlayerLeft += OnPlayerLeft;
				m_client.RoomMessage += OnRoomMessage;
				m_client.ServerCommand += OnServerMessage;
				m_client.SocketError += OnSocketError;
			}
		}

		/// <summary>
		/// Without a lobby this only disconnects. Otherwise it clears the roster and asks the lobby
		/// to create and join the room again from lastRoomOptions.
		/// </summary>
		public void RestoreRoom()
		{
			if (m_lobby == null)
			{
				Disconnect();
				return;
			}
			foreach (NetworkPlayer player in Players)
			{
				player.OnLeave();
			}
			Players.Clear();
			m_playersByNetworkId.Clear();
			m_invitedFriends.Clear();
			m_lobby.CreateMPRoomAndJoin(lastRoomOptions);
		}

		public void PrepareForChangeMap()
		{
			m_firstRoomEnter = true;
		}

		/// <summary>
		/// Builds the roster from the room's user list: the local user goes first, and the lowest
		/// id becomes master, falling back to LocalPlayer. Settings, stats reset and OnGameConnect
		/// run only on a first entry, while OnReconnect runs on every entry.
		/// </summary>
		private void RoomFound()
		{
			if (m_isInRoom)
			{
				return;
			}
			m_chatConnected = false;
			m_isInRoom = true;
			lastRoomOptions = m_client.RoomOptions;
			Players.Clear();
			int num = int.MaxValue;
			MasterPlayer = null;
			foreach (User user in m_client.CurrentRoom.PlayerList)
			{
				NetworkPlayer networkPlayer = CreatePlayer(m_client.SelfUser.Id == user.Id, new SmartfoxPlayerProperties(user));
				networkPlayer.NetworkID = user.Id;
				networkPlayer.IsMasterClient = false;
				m_playersByNetworkId[networkPlayer.NetworkID] = networkPlayer;
				if (m_client.SelfUser.Id == user.Id)
				{
					Players.Insert(0, networkPlayer);
					LocalPlayer = networkPlayer;
				}
				else
				{
					Players.Add(networkPlayer);
					Overlay.instance.SetPlayedWith(networkPlayer.PlayerId);
				}
				if (user.Id < num)
				{
					num = user.Id;
					MasterPlayer = networkPlayer;
				}
			}
			MasterPlayer = (MasterPlayer ?? LocalPlayer);
			MasterPlayer.IsMasterClient = true;
			if (m_firstRoomEnter)
			{
				GameConsole.SetCollisions((lastRoomOptions.RoomSettings & RoomData.RoomSettingFlags.COLLISIONS_ACTIVE) > RoomData.RoomSettingFlags.NONE);
				CheckNightModeWithRoomOptions();
				CheckLightPresetWithRoomOptions();
				m_firstRoomEnter = false;
				stats.Clear();
				systems.OnGameConnect();
			}
			systems.OnReconnect();
		}

		/// <summary>
		/// Tells the systems the game was lost and makes every player leave. It then empties the
		/// roster and returns master and id -1 to the local placeholder.
		/// </summary>
		public void ReleaseRoom()
		{
			if (m_isInRoom)
			{
				systems.GameLost();
				foreach (NetworkPlayer player in Players)
				{
					player.OnLeave();
				}
				MasterPlayer = LocalPlayer;
				Players.Clear();
				m_playersByNetworkId.Clear();
				m_invitedFriends.Clear();
				LocalPlayer.NetworkID = -1;
				m_chatConnected = false;
				m_isInRoom = false;
			}
		}

		/// <summary>
		/// Only raises a forced night-mode update on the vote system; it does not change the mode
		/// itself.
		/// </summary>
		private void CheckNightModeWithRoomOptions()
		{
			if (BaseRaceState.NightModeActive != lastRoomOptions.RoomNightMode)
			{
				systems.Get<NetGameServerVoteSystem>().forceUpdateNightMode = true;
			}
		}

		/// <summary>
		/// Works out the scene name for the room's track and night mode. If that name or the room's
		/// light preset differs from the saved values, it stores the scene name and asks the vote
		/// system for a forced light-preset update.
		/// </summary>
		private void CheckLightPresetWithRoomOptions()
		{
			if (lastRoomOptions != null)
			{
				DB.Meta.Track byId = baseModel.GetById<DB.Meta.Track>(lastRoomOptions.TrackID);
				if (byId != null && !(ScriptableSingleton<TrackLightVariantsBase>.instance == null))
				{
					string sceneName = ScriptableSingleton<TrackLightVariantsBase>.instance.GetSceneName(byId.scene, lastRoomOptions.RoomNightMode);
					if (lastRoomOptions.RoomLightPreset != prefs.globals.lightPresetName || sceneName != prefs.globals.sceneName)
					{
						prefs.globals.sceneName = sceneName;
						NetGameServerVoteSystem voteSystem = systems.Get<NetGameServerVoteSystem>();
						if (voteSystem != null)
						{
							voteSystem.forceUpdateLightPreset = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes into LocalPlayer's existing properties when there is one. The values come from
		/// the saved profile: name, the last car's profile, engine, cross-play mask, visuals
		/// converted to network parts, and the input device type.
		/// </summary>
		private void FillLocalPlayerData()
		{
			int profileIdForCar = prefs.carSettings.GetProfileIdForCar(prefs.globals.lastCarId);
			SmartfoxPlayerProperties smartfoxPlayerProperties = (LocalPlayer == null) ? new SmartfoxPlayerProperties() : LocalPlayer.PlayerProperties;
			smartfoxPlayerProperties.Name = prefs.playerProfile.name;
			smartfoxPlayerProperties.CarId = prefs.globals.lastCarId;
			smartfoxPlayerProperties.ProfileId = profileIdForCar;
			smartfoxPlayerProperties.SwapId = prefs.carSettings.GetEngineIdForCar(prefs.globals.lastCarId);
			smartfoxPlayerProperties.PlayerID = prefs.playerProfile.id;
			smartfoxPlayerProperties.CrossPlayMask = GetCurrentCrossPlayMask();
			smartfoxPlayerProperties.Profile = prefs.carSettings.GetProfileInfo(profileIdForCar).Copy();
			smartfoxPlayerProperties.VisualSettings = prefs.carSettings.GetVisualForCar(prefs.globals.lastCarId).Copy().MutateToNetworkParts();
			smartfoxPlayerProperties.InputDeviceType = systems.Get<NetPlayerInputSystem>().cachedDeviceType;
			if (LocalPlayer == null)
			{
				LocalPlayer = CreatePlayer(isLocal: true, smartfoxPlayerProperties);
				LocalPlayer.PlayerId = prefs.playerProfile.id;
			}
		}

		/// <summary>
		/// Championship rooms do not keep the front and rear tire type controllers in the local
		/// profile.
		/// </summary>
		private void ValidatePlayerData(bool championshipMode)
		{
			if (championshipMode && LocalPlayer != null)
			{
				ProfilesInfo.Profile profile = LocalPlayer.PlayerProperties.Profile;
				profile.controllers.Remove("front_tire_type");
				profile.controllers.Remove("rear_tire_type");
			}
		}

		public void DefineRaceMode(RaceMode raceMode)
		{
			if (m_raceMode != raceMode)
			{
				m_raceMode = raceMode;
			}
		}

		/// <summary>
		/// Does nothing while a load is already running. A one-shot OnRaceLoaded callback applies
		/// the room's night mode, light preset and scene name. Each load it starts also registers a
		/// one-shot callback to systems.OnRaceLoaded.
		/// </summary>
		public void LoadRace(bool isRoomNameChanged = false)
		{
			int trackId = lastRoomOptions.TrackID;
			SetWinterTires(trackId);
			if (!(States.mainCurrent is LoadRaceState))
			{
				SyncNetFreerideRaceModeState syncState = States.mainCurrent as SyncNetFreerideRaceModeState;
				GameEvents.OnRaceLoaded.Subscribe(GameEventFlag.OneCall, delegate
				{
					if (NetworkController.IsActive)
					{
						if (BaseRaceState.NightModeActive != lastRoomOptions.RoomNightMode)
						{
							BaseRaceState.NightModeActive = lastRoomOptions.RoomNightMode;
						}
						if (prefs.globals.lightPresetName != lastRoomOptions.RoomLightPreset)
						{
							prefs.globals.lightPresetName = lastRoomOptions.RoomLightPreset;
						}
						DB.Meta.Track byId = baseModel.GetById<DB.Meta.Track>(prefs.globals.lastTrackId);
						prefs.globals.sceneName = ScriptableSingleton<TrackLightVariantsBase>.instance.GetSceneName(byId.scene, lastRoomOptions.RoomNightMode);
					}
				});
				string modName = lastRoomOptions.ModName;
				ulong result = 0uL;
				// A ModName of "#" followed by digits selects an external race. It is reloaded
				// only outside the sync state or when the id differs. Example: "#42" in the sync
				// state with lastExternalID 42 does not reload.
				if (!string.IsNullOrEmpty(modName) && modName.StartsWith("#") && ulong.TryParse(modName.Substring(1), out result))
				{
					if (!syncState || prefs.globals.lastExternalID != result)
					{
						prefs.globals.lastExternalID = result;
						SoundController.PlayFX(FXSample.RaceStartSound);
						States.State<LoadRaceState>().LoadExternalRace(result);
						GameEvents.OnRaceLoaded.Subscribe(GameEventFlag.OneCall, delegate
						{
							if (NetworkController.IsActive)
							{
								systems.OnRaceLoaded();
							}
						});
					}
				}
				else if ((!syncState || prefs.globals.lastTrackId != trackId) || isRoomNameChanged)
				{
					SoundController.PlayFX(FXSample.RaceStartSound);
					prefs.globals.lastTrackId = trackId;
					prefs.stats.SetLastRaceModeForTrack(trackId, m_raceMode);
					States.State<LoadRaceState>().LoadLocalRace();
					GameEvents.OnRaceLoaded.Subscribe(GameEventFlag.OneCall, delegate
					{
						if (NetworkController.IsActive)
						{
							systems.OnRaceLoaded();
						}
					});
				}
			}
		}

		/// <summary>
		/// Saves the winter-tire choice for the last car according to whether the track has ice.
		/// </summary>
		private void SetWinterTires(int trackId)
		{
			prefs.carSettings.SetWinterTiresForcar(prefs.globals.lastCarId, TrackMetaDB.IsWinterTrackWithIce(trackId));
		}

		/// <summary>
		/// Does nothing on ice tracks, when there are no visuals, or when the limit is NONE or ALL.
		/// Otherwise it sets both tires to the mapped grip type and saves the visuals only if
		/// something changed.
		/// </summary>
		public void SetTireProtector(int trackId, int adhLimit)
		{
			if (!TrackMetaDB.IsWinterTrackWithIce(trackId))
			{
				RoomData.AdhLimitFlags adhLimitFlags = (RoomData.AdhLimitFlags)adhLimit;
				VisualSettings visualForCar = prefs.carSettings.GetVisualForCar(prefs.globals.lastCarId);
				if (visualForCar == null || adhLimitFlags == RoomData.AdhLimitFlags.NONE || adhLimitFlags == RoomData.AdhLimitFlags.ALL)
				{
					return;
				}
				TyreProtectorGripType tyreProtectorGripType = RoomData.AdhLimitToProtectorType(adhLimitFlags);
				bool flag = false;
				if (visualForCar.frontTire.ProtectorGrip != tyreProtectorGripType)
				{
					visualForCar.frontTire.ProtectorGrip = RoomData.AdhLimitToProtectorType(adhLimitFlags);
					flag = true;
				}
				if (visualForCar.rearTire.ProtectorGrip != tyreProtectorGripType)
				{
					visualForCar.rearTire.ProtectorGrip = RoomData.AdhLimitToProtectorType(adhLimitFlags);
					flag = true;
				}
				if (flag)
				{
					prefs.carSettings.SetVisualForCar(prefs.globals.lastCarId, visualForCar);
				}
			}
		}

		public void DebugReturn(string message)
		{
			GameLog.Print(AlertLevel.Notify, "Photon", message);
		}

		/// <summary>
		/// The connection is torn down fully before the warning is logged.
		/// </summary>
		public void OnSocketError(short code, string message)
		{
			Disconnect();
			Debug.LogWarning("Exception on connection level: " + code + " " + message);
		}

		/// <summary>
		/// Several handlers per command are combined into one multicast delegate.
		/// </summary>
		public void SubscribeOnServerCommand(string cmd, Action<ISFSObject> action)
		{
			if (m_serverCommandsHandler.TryGetValue(cmd, out Action<ISFSObject> value))
			{
				m_serverCommandsHandler[cmd] = (Action<ISFSObject>)Delegate.Combine(value, action);
			}
			else
			{
				m_serverCommandsHandler.Add(cmd, action);
			}
		}

		/// <summary>
		/// These send wrappers do nothing while there is no room client.
		/// </summary>
		public void SendServerCommand(string cmd, ISFSObject data)
		{
			m_client?.SendServerCommand(cmd, data, out _);
		}

		/// <summary>
		/// sentTime stays -1 when there is no client to send through.
		/// </summary>
		public void SendServerCommand(string cmd, ISFSObject data, out long sentTime)
		{
			sentTime = -1L;
			m_client?.SendServerCommand(cmd, data, out sentTime);
		}

		/// <summary>
		/// Realtime data is always sent unreliably; the overload below sends to one receiver.
		/// </summary>
		public void SendRealtimeData(SmartfoxDataPackage data)
		{
			m_client?.Send(data, reliable: false);
		}

		public void SendRealtimeData(SmartfoxDataPackage data, int receiver)
		{
			m_client?.Send(data, reliable: false, new int[1] { receiver });
		}

		public void SendOthers(SmartfoxDataPackage data, bool reliable)
		{
			m_client?.Send(data, reliable);
		}

		public void SendOthers(SmartfoxDataPackage data, bool reliable, params int[] receivers)
		{
			m_client?.Send(data, reliable, receivers);
		}

		public void SendIncludeSelf(SmartfoxDataPackage data, bool reliable)
		{
			m_client?.SendIncludingSelf(data, reliable);
		}

		/// <summary>
		/// Local tire and player properties are refreshed for the new track before the options are
		/// sent.
		/// </summary>
		public void SendChangedRoomOptions(SmartfoxRoomOptions options)
		{
			if (m_client != null)
			{
				SetWinterTires(options.TrackID);
				FillLocalPlayerData();
				m_client.SendChangedRoomOptions(options);
			}
		}

		public void SendRAW(IRequest data)
		{
			m_client?.SendRAW(data);
		}

		/// <summary>
		/// Applies only the changed user variables, and only in the sync race state. The vote
		/// system is then told which properties changed.
		/// </summary>
		private void OnUserVariablesUpdate(SmartfoxRoomClient client, SFSUser user, HashSet<string> changed)
		{
			if (user != null && States.mainCurrent is SyncNetFreerideRaceModeState)
			{
				if (m_playersByNetworkId.TryGetValue(user.Id, out var value))
				{
					value.PlayerProperties.SetFromUser(user, changed);
					systems.Get<NetGameServerVoteSystem>().OnUserPropsChanged(value.PlayerProperties, changed);
				}
			}
		}

		/// <summary>
		/// The night and light checks read lastRoomOptions for any room change; the vote system
		/// hears only about the current room.
		/// </summary>
		private void OnRoomOptionsChanged(SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changed)
		{
			if (!(CurrentRoom == null))
			{
				CheckNightModeWithRoomOptions();
				CheckLightPresetWithRoomOptions();
				if (options.Room.Id == CurrentRoom.Id)
				{
					systems.Get<NetGameServerVoteSystem>().OnRoomPropsChanged(options, changed);
				}
			}
		}

		/// <summary>
		/// Releases the room when the client has lost its current room or is disconnecting.
		/// </summary>
		private void OnStateChanged(ClientState previousState, ClientState newState)
		{
			if (m_client != null && m_client.CurrentRoom == null)
			{
				ReleaseRoom();
			}
			if (newState == ClientState.Disconnecting || newState == ClientState.Disconnected)
			{
				ReleaseRoom();
			}
		}

		/// <summary>
		/// Pumps only the room client; the lobby is not updated here.
		/// </summary>
		public void Service()
		{
			if (m_client != null)
			{
				m_client.Update();
			}
		}
	}
}
