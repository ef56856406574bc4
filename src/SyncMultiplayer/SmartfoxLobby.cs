using System;
using System.Collections.Generic;
using DB;
using DI;
using GameOverlay;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;

namespace SyncMultiplayer
{
    /// <summary>
    /// The multiplayer lobby: a SmartFox client logged in to the game server node of the chosen region, which
    /// lists the rooms of the node (all of them, and those that pass the player's lobby filters), creates and
    /// joins rooms, and hands the client that joined a room over to NetworkGame.
    /// </summary>
    public class SmartfoxLobby
    {
        /// <summary>A room as the lobby lists it.</summary>
        public class RoomLobbyInfo
        {
            // the room's name on the server (the room code for locked rooms)
            public string roomId;

            public SmartfoxRoomOptions options;

            // when the lobby saw the room last (unscaled time)
            public float updateTime;
        }

        /// <summary>A room of the server's list, its settings as text values (the keys of SmartfoxRoomOptions).</summary>
        public class RoomSingleInfo
        {
            public string name;

            public int usersNumber;

            public Dictionary<string, string> properties = new Dictionary<string, string>();
        }

        // the zone of the game on the SmartFox server, the port of a server node
        private const string ZONE = "DriftGame";
        private const int PORT = 9933;
        private const string ROOM_GROUP = "default";
        private const float LOBBY_REQUEST_PERIOD = 5f;
        private const int MAX_ROOM_VARIABLES = 32;

        // the lobby asks the server for its rooms (true) and has the answer (false)
        public static event Action<bool> sendLobbyRequestAction;

        public static bool lobbyPostRequestInProgress { get; private set; }

        private readonly string m_playerId;
        private readonly SmartfoxPlayerProperties m_playerProperties;
        private readonly List<SmartfoxRoomClient> m_nodes = new List<SmartfoxRoomClient>();
        private readonly Dictionary<string, RoomSingleInfo> m_lastInfos = new Dictionary<string, RoomSingleInfo>();
        private SmartfoxRoomClient m_client;
        private string m_pendingRoomName;
        private float m_nextLobbyRequestTime;

        public event Action JoinedLobby;
        public event RoomEvent RoomAdded;
        public event Action<SmartfoxRoomClient, SmartfoxRoomOptions> RoomUpdated;
        public event RoomEvent RoomRemoved;
        public event RoomEvent JoinedRoom;
        public event ErrorDelegate JoinRoomError;
        public event ErrorDelegate CreateRoomError;
        public event ErrorDelegate AuthenticationError;

        // every room of the node
        public List<RoomLobbyInfo> UnfilteredRooms { get; private set; } = new List<RoomLobbyInfo>();

        // the rooms the player can join that pass his lobby filters
        public List<RoomLobbyInfo> Rooms { get; private set; } = new List<RoomLobbyInfo>();

        public bool RestrictCrossMpByAdmin { get; private set; }

        public long RestrictCrossMpByAdminTimeEnd { get; private set; }

        public bool RestrictAcessMpByAdmin { get; private set; }

        public long RestrictAcessMpByAdminTimeEnd { get; private set; }

        public ClientState State => m_client != null ? m_client.State : ClientState.Uninitialized;

        public SmartfoxLobby(string playerId, SmartfoxPlayerProperties playerProperties)
        {
            m_playerId = playerId;
            m_playerProperties = playerProperties;
        }

        public void Connect()
        {
            if (m_client != null)
            {
                return;
            }
            m_client = new SmartfoxRoomClient(m_playerId, string.Empty, GetServerHost(), PORT, m_playerProperties);
            m_client.JoinedLobby += OnJoinedLobby;
            m_client.RoomAdded += OnRoomAdded;
            m_client.RoomRemoved += OnRoomRemoved;
            m_client.JoinedRoom += OnJoinedRoom;
            m_client.JoinRoomError += OnJoinRoomError;
            m_client.CreateRoomError += OnCreateRoomError;
            m_client.AuthenticationError += OnAuthenticationError;
            m_client.SocketError += OnSocketError;
            m_client.InternalError += OnInternalError;
            m_nodes.Add(m_client);
            m_client.Connect(ZONE);
        }

        public void Update()
        {
            if (m_client == null)
            {
                return;
            }
            m_client.Update();
            if (m_client != null && State == ClientState.JoinedLobby && Time.unscaledTime >= m_nextLobbyRequestTime)
            {
                RequestRooms();
            }
        }

        // closes every node but the one that joined a room (null: all of them)
        public void DisconnectFromNodesExcept(SmartfoxRoomClient client)
        {
            foreach (var node in m_nodes)
            {
                Unsubscribe(node);
                if (node != client)
                {
                    node.Disconnect();
                    node.Destroy();
                }
            }
            m_nodes.Clear();
            m_client = null;
            m_pendingRoomName = null;
        }

        public void FindRoomLobbyInfoRequest(string roomIdOrName, Action<RoomLobbyInfo> callback)
        {
            RoomLobbyInfo found = null;
            if (State == ClientState.JoinedLobby && !RestrictAcessMpByAdmin && !string.IsNullOrEmpty(roomIdOrName))
            {
                RequestRooms();
                found = UnfilteredRooms.Find(info => info.roomId == roomIdOrName || RoomName(info.options) == roomIdOrName);
                if (found == null)
                {
                    found = UnfilteredRooms.Find(info => string.Equals(info.options.NotFilteredCaption, roomIdOrName, StringComparison.OrdinalIgnoreCase));
                }
            }
            callback?.Invoke(found);
        }

        public void ShowAdminRestrictAccessError(long timeEnd, LocalizationKeys.Key localizedFormatkey = null, bool isSeconds = true)
        {
            var end = isSeconds ? DateTimeOffset.FromUnixTimeSeconds(timeEnd) : DateTimeOffset.FromUnixTimeMilliseconds(timeEnd);
            var key = localizedFormatkey ?? LocalizationKeys.mp_ban_date_msg;
            GUICommonGodVoice.ShowText(key.LocalizedFormat(end.ToLocalTime().ToString("g")), 10f);
        }

        // creates the room with these options and joins it; joins it when a room of that name is already there
        public void CreateMPRoomAndJoin(SmartfoxRoomOptions options)
        {
            if (options == null || m_pendingRoomName != null)
            {
                return;
            }
            if (RestrictAcessMpByAdmin)
            {
                ShowAdminRestrictAccessError(RestrictAcessMpByAdminTimeEnd, LocalizationKeys.mp_ban_date_msg);
                CreateRoomError?.Invoke(0, string.Empty);
                return;
            }
            if (State != ClientState.JoinedLobby)
            {
                CreateRoomError?.Invoke(-1, "Not connected to the lobby [" + State + "]");
                return;
            }

            string name = RoomName(options);
            if (name.Length == 0)
            {
                CreateRoomError?.Invoke(-1, "The room has no name");
                return;
            }
            m_pendingRoomName = name;
            if (m_client.GetRoomByName(name) != null)
            {
                m_client.OnJoinRoom(name);
                return;
            }

            var settings = new Sfs2X.Requests.RoomSettings(name)
            {
                GroupId = ROOM_GROUP,
                IsGame = true,
                MaxUsers = (short)Mathf.Clamp(options.MaxPlayers, 1, short.MaxValue),
                MaxVariables = MAX_ROOM_VARIABLES,
                Variables = ToRoomVariables(options.ToRoomSettings())
            };
            m_client.SendRAW(new CreateRoomRequest(settings, true));
        }

        public bool JoinRoom(RoomLobbyInfo meta)
        {
            if (meta == null || meta.options == null || m_pendingRoomName != null)
            {
                return false;
            }
            if (RestrictAcessMpByAdmin)
            {
                ShowAdminRestrictAccessError(RestrictAcessMpByAdminTimeEnd, LocalizationKeys.mp_ban_date_msg);
                return false;
            }
            if (State != ClientState.JoinedLobby)
            {
                return false;
            }
            m_pendingRoomName = RoomName(meta.options);
            m_client.OnJoinRoom(m_pendingRoomName);
            return true;
        }

        #region Room list

        // reads the room list of the node: every room, and those the player may join and wants to see
        private void RequestRooms()
        {
            m_nextLobbyRequestTime = Time.unscaledTime + LOBBY_REQUEST_PERIOD;
            lobbyPostRequestInProgress = true;
            sendLobbyRequestAction?.Invoke(true);

            var changed = new List<RoomLobbyInfo>();
            var unfiltered = new List<RoomLobbyInfo>();
            var filtered = new List<RoomLobbyInfo>();
            var seen = new HashSet<string>();
            if (!RestrictAcessMpByAdmin)
            {
                foreach (var room in m_client.Rooms)
                {
                    if (room == null || room.GroupId != ROOM_GROUP || room.IsHidden)
                    {
                        continue;
                    }
                    var single = ToSingleInfo(room);
                    var info = new RoomLobbyInfo
                    {
                        roomId = single.name,
                        options = new SmartfoxRoomOptions(single),
                        updateTime = Time.unscaledTime
                    };
                    seen.Add(single.name);
                    unfiltered.Add(info);
                    if (IsShown(info.options))
                    {
                        filtered.Add(info);
                    }

                    RoomSingleInfo last;
                    if (!m_lastInfos.TryGetValue(single.name, out last) || !IsSame(last, single))
                    {
                        changed.Add(info);
                    }
                    m_lastInfos[single.name] = single;
                }
            }
            foreach (var name in new List<string>(m_lastInfos.Keys))
            {
                if (!seen.Contains(name))
                {
                    m_lastInfos.Remove(name);
                }
            }
            UnfilteredRooms = unfiltered;
            Rooms = filtered;

            lobbyPostRequestInProgress = false;
            sendLobbyRequestAction?.Invoke(false);

            // the listeners keep a listed room alive only while the lobby reports it
            if (changed.Count == 0)
            {
                RoomUpdated?.Invoke(m_client, null);
            }
            foreach (var info in changed)
            {
                RoomUpdated?.Invoke(m_client, info.options);
            }
        }

        private static RoomSingleInfo ToSingleInfo(Room room)
        {
            var single = new RoomSingleInfo
            {
                name = room.Name,
                usersNumber = room.UserCount
            };
            foreach (var variable in room.GetVariables())
            {
                if (variable == null || variable.IsNull() || string.IsNullOrEmpty(variable.Name))
                {
                    continue;
                }
                single.properties[variable.Name] = variable.Type == VariableType.ARRAY
                    ? JoinArray(variable.GetSFSArrayValue())
                    : variable.GetStringValue();
            }
            // the room's capacity is the server's
            single.properties[SmartfoxRoomOptions.MAX_USERS_KEY] = room.MaxUsers.ToString();
            return single;
        }

        private static string JoinArray(ISFSArray array)
        {
            if (array == null)
            {
                return string.Empty;
            }
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < array.Size(); i++)
            {
                text.Append(array.GetElementAt(i)).Append(',');
            }
            return text.ToString();
        }

        private static bool IsSame(RoomSingleInfo a, RoomSingleInfo b)
        {
            if (a.usersNumber != b.usersNumber || a.properties.Count != b.properties.Count)
            {
                return false;
            }
            foreach (var pair in a.properties)
            {
                string value;
                if (!b.properties.TryGetValue(pair.Key, out value) || value != pair.Value)
                {
                    return false;
                }
            }
            return true;
        }

        // a room is listed when it can be joined and passes the lobby filters of the player
        private bool IsShown(SmartfoxRoomOptions options)
        {
            if (NetworkController.InstanceGame != null && NetworkGame.GetJoinFlag(options) != JOIN_FLAG.NONE)
            {
                return false;
            }

            var prefs = DependencyInjector.Resolve<GamePrefs>();
            if (prefs == null)
            {
                return true;
            }
            var globals = prefs.globals;

            string nameFilter = globals.lobbyRoomNameInputFilter;
            if (!string.IsNullOrEmpty(nameFilter))
            {
                string caption = options.NotFilteredCaption ?? string.Empty;
                if (caption.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) < 0 && RoomName(options) != NetworkController.DecorateRoomCode(nameFilter))
                {
                    return false;
                }
            }

            string trackFilter = globals.lobbyTrackNameSwitcherFilter;
            if (!string.IsNullOrEmpty(trackFilter) && trackFilter != LocalizationKeys.lobby_all_tracks_filter.KeyValue)
            {
                var model = DependencyInjector.Resolve<BaseModel>();
                var track = model != null ? model.GetById<DB.Meta.Track>(options.TrackID) : null;
                if (track == null || track.name != trackFilter)
                {
                    return false;
                }
            }

            if (globals.lobbyAdhLimitFilter != 0 && globals.lobbyAdhLimitFilter != options.RoomAdhLimit)
            {
                return false;
            }

            var filters = globals.lobbyFilterState;
            if (filters != null)
            {
                var flags = options.RoomSettings;
                bool locked = RoomName(options).StartsWith("@") || options.VoteMapLocked;
                if (!Passes(filters, FilterButtonType.DriftMode, (flags & RoomData.RoomSettingFlags.DRIFT_ALLOWED) != 0)
                    || !Passes(filters, FilterButtonType.TimeAttack, (flags & RoomData.RoomSettingFlags.TIME_ALLOWED) != 0)
                    || !Passes(filters, FilterButtonType.ClippingPoints, (flags & RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) != 0)
                    || !Passes(filters, FilterButtonType.Collisions, (flags & RoomData.RoomSettingFlags.COLLISIONS_ACTIVE) != 0)
                    || !Passes(filters, FilterButtonType.Vote, (flags & RoomData.RoomSettingFlags.VOTE_ALLOWED) != 0)
                    || !Passes(filters, FilterButtonType.NightMode, options.RoomNightMode)
                    || !Passes(filters, FilterButtonType.Password, locked)
                    || !Passes(filters, FilterButtonType.FullRoom, options.PlayerCount >= options.MaxPlayers)
                    || !Passes(filters, FilterButtonType.Friends, HasFriend(options)))
                {
                    return false;
                }
            }
            return true;
        }

        private static string RoomName(SmartfoxRoomOptions options)
        {
            string name = options.Name;
            return name ?? string.Empty;
        }

        private static bool Passes(LobbyFilterState filters, FilterButtonType button, bool roomHasIt)
        {
            switch (filters.GetFlagValue(button))
            {
                case LobbyFilterState.Flag.On:
                    return roomHasIt;
                case LobbyFilterState.Flag.Off:
                    return !roomHasIt;
                default:
                    return true;
            }
        }

        // the room's player list (ids separated by ';') holds a friend of the player
        private static bool HasFriend(SmartfoxRoomOptions options)
        {
            var overlay = Overlay.instance;
            if (overlay == null || string.IsNullOrEmpty(options.RoomPlayersList))
            {
                return false;
            }
            foreach (var part in options.RoomPlayersList.Split(';'))
            {
                PlayerId id;
                if (PlayerId.TryParse(part.Trim(), out id) && !id.IsInvalid && overlay.IsFriend(id))
                {
                    return true;
                }
            }
            return false;
        }

        // the room variables of a new room: every option under its key
        private static List<RoomVariable> ToRoomVariables(ISFSObject settings)
        {
            var variables = new List<RoomVariable>();
            foreach (var key in settings.GetKeys())
            {
                var data = settings.GetData(key);
                if (data == null || data.Data == null)
                {
                    continue;
                }
                variables.Add(new SFSRoomVariable(key, data.Data) { IsPrivate = false });
            }
            return variables;
        }

        #endregion

        #region Node events

        private void OnJoinedLobby(SmartfoxClient client)
        {
            ReadAdminRestrictions();
            RequestRooms();
            JoinedLobby?.Invoke();
        }

        // the server lists the player's restrictions in his user variables
        private void ReadAdminRestrictions()
        {
            var self = m_client?.SelfUser;
            RestrictAcessMpByAdmin = false;
            RestrictCrossMpByAdmin = false;
            if (self == null)
            {
                return;
            }
            var reasons = self.GetVariable(SmartfoxPlayerProperties.BAN_REASON_TYPE);
            if (reasons == null || reasons.IsNull())
            {
                return;
            }
            string list = reasons.GetStringValue() ?? string.Empty;
            long timeEnd = 0;
            var expiration = self.GetVariable(SmartfoxPlayerProperties.BAN_REASON_TYPE_EXPIRATION);
            if (expiration != null && !expiration.IsNull())
            {
                timeEnd = (long)expiration.GetDoubleValue();
            }
            if (timeEnd > 0 && timeEnd < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return;
            }
            RestrictAcessMpByAdmin = list.Contains(AdminBanReason.ACCESS_MP.ToString() + ",") || list.EndsWith(AdminBanReason.ACCESS_MP.ToString());
            RestrictAcessMpByAdminTimeEnd = RestrictAcessMpByAdmin ? timeEnd : 0;
            RestrictCrossMpByAdmin = list.Contains(AdminBanReason.ACCESS_CROSS_MP.ToString());
            RestrictCrossMpByAdminTimeEnd = RestrictCrossMpByAdmin ? timeEnd : 0;
        }

        private void OnRoomAdded(SmartfoxRoomClient client, SmartfoxRoom room)
        {
            RequestRooms();
            RoomAdded?.Invoke(client, room);
        }

        private void OnRoomRemoved(SmartfoxRoomClient client, SmartfoxRoom room)
        {
            RequestRooms();
            RoomRemoved?.Invoke(client, room);
        }

        private void OnJoinedRoom(SmartfoxRoomClient client, SmartfoxRoom room)
        {
            m_pendingRoomName = null;
            JoinedRoom?.Invoke(client, room);
        }

        private void OnJoinRoomError(short code, string message)
        {
            m_pendingRoomName = null;
            JoinRoomError?.Invoke(code, message);
        }

        private void OnCreateRoomError(short code, string message)
        {
            m_pendingRoomName = null;
            CreateRoomError?.Invoke(code, message);
        }

        private void OnAuthenticationError(short code, string message)
        {
            AuthenticationError?.Invoke(code, message);
        }

        private void OnSocketError(short code, string message)
        {
            m_pendingRoomName = null;
            GameLog.Print(AlertLevel.Warning, "Multiplayer", "Lobby connection error: " + code + " " + message);
        }

        private void OnInternalError(string message)
        {
            GameLog.Print(AlertLevel.Warning, "Multiplayer", "Lobby client error: " + message);
        }

        private void Unsubscribe(SmartfoxRoomClient node)
        {
            node.JoinedLobby -= OnJoinedLobby;
            node.RoomAdded -= OnRoomAdded;
            node.RoomRemoved -= OnRoomRemoved;
            node.JoinedRoom -= OnJoinedRoom;
            node.JoinRoomError -= OnJoinRoomError;
            node.CreateRoomError -= OnCreateRoomError;
            node.AuthenticationError -= OnAuthenticationError;
            node.SocketError -= OnSocketError;
            node.InternalError -= OnInternalError;
        }

        // the node of the region chosen for multiplayer: the host of its master server address
        private static string GetServerHost()
        {
            Uri uri;
            string url = WebConfigManager.MultiplayerMasterServerUrl;
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return uri.Host;
            }
            return "localhost";
        }

        #endregion
    }
}
