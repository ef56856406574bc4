// Stand-in for the SmartFoxServer 2X server the game talks to: one in-process server shared by every SmartFox instance of the process.
// It accepts connections only to this machine ("localhost", loopback addresses, or the value of SFS_HOST), keeps zones, users, rooms and
// variables, and puts what each client must see into that client's queue (serialised, so no object is ever shared between clients).
using System;
using System.Collections.Generic;
using System.Net;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X.StandIn
{
    /// <summary>Kinds of server-to-client messages.</summary>
    internal static class Proto
    {
        public const string CONNECT = "connect";
        public const string CONNECTION_LOST = "lost";
        public const string UDP_INIT = "udp";
        public const string CRYPTO_INIT = "crypto";
        public const string ERROR = "error";
        public const string LOGIN = "login";
        public const string LOGOUT = "logout";
        public const string GROUP_SUBSCRIBE = "groupSub";
        public const string GROUP_UNSUBSCRIBE = "groupUnsub";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string JOIN = "join";
        public const string USER_ENTER = "userEnter";
        public const string USER_EXIT = "userExit";
        public const string USER_COUNT = "userCount";
        public const string ROOM_VARS = "roomVars";
        public const string USER_VARS = "userVars";
        public const string PUBLIC_MESSAGE = "pubMsg";
        public const string OBJECT_MESSAGE = "objMsg";
        public const string EXTENSION = "ext";
    }

    public sealed class LocalServer
    {
        /// <summary>Environment variable naming one more host name or address that counts as this machine.</summary>
        public const string HOST_VARIABLE = "SFS_HOST";

        public const string DEFAULT_GROUP = "default";

        // Error codes the game's code reads (SmartfoxClient / SmartfoxRoomClient / NetworkGame).
        internal const short ERR_ZONE_MISSING = 1;
        internal const short ERR_ALREADY_LOGGED = 6;
        internal const short ERR_ROOM_CREATE = 18;
        internal const short ERR_ALREADY_JOINED = 19;
        internal const short ERR_ROOM_FULL = 20;
        internal const short ERR_WRONG_PASSWORD = 21;
        internal const short ERR_ROOM_MISSING = 22;
        internal const short ERR_GROUP_SUBSCRIBED = 24;
        internal const short ERR_ROOM_EXISTS = 24;
        internal const short ERR_GROUP_NOT_SUBSCRIBED = 26;

        private static LocalServer s_instance = new LocalServer();
        private static readonly object s_sync = new object();

        private readonly Dictionary<SmartFox, Session> m_sessions = new Dictionary<SmartFox, Session>();
        private readonly Dictionary<int, ServerUser> m_users = new Dictionary<int, ServerUser>();
        private readonly Dictionary<int, ServerRoom> m_rooms = new Dictionary<int, ServerRoom>();
        private readonly List<ServerRoom> m_roomOrder = new List<ServerRoom>();
        private long m_clockBaseMs;
        private long m_lastNowMs;
        private readonly GameExtension m_extension;
        private int m_nextUserId = 1;
        private int m_nextRoomId = 1;

        private LocalServer()
        {
            m_extension = new GameExtension(this);
        }

        internal static LocalServer Instance => s_instance;

        /// <summary>Drops every session, user and room (clients still connected get CONNECTION_LOST on their next ProcessEvents).</summary>
        public static void Reset()
        {
            lock (s_sync)
            {
                foreach (SmartFox client in s_instance.m_sessions.Keys)
                {
                    SFSObject payload = new SFSObject();
                    payload.PutUtfString("reason", ClientDisconnectionReason.UNKNOWN);
                    client.Deliver(Proto.CONNECTION_LOST, payload);
                }
                s_instance = new LocalServer();
            }
        }

        /// <summary>True for a host that means this machine: "localhost", a loopback address, or the value of SFS_HOST (default 127.0.0.1).</summary>
        public static bool IsLocalHost(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }
            host = host.Trim();
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string configured = Environment.GetEnvironmentVariable(HOST_VARIABLE);
            if (string.IsNullOrWhiteSpace(configured))
            {
                configured = IPAddress.Loopback.ToString();
            }
            if (string.Equals(host, configured.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress address;
            return IPAddress.TryParse(host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address);
        }

        public static int UserCount
        {
            get
            {
                lock (s_sync)
                {
                    return s_instance.m_users.Count;
                }
            }
        }

        // the server's clock runs with the game's real time (its frames), on from where it was when a new start resets that
        internal long NowMs
        {
            get
            {
                long now = m_clockBaseMs + (long)(UnityEngine.Time.realtimeSinceStartupAsDouble * 1000.0);
                if (now < m_lastNowMs)
                {
                    m_clockBaseMs += m_lastNowMs - now;
                    now = m_lastNowMs;
                }
                m_lastNowMs = now;
                return now;
            }
        }

        #region Data

        internal sealed class RoomSpec
        {
            public string Name;
            public string Password;
            public string GroupId;
            public bool IsGame;
            public int MaxUsers;
            public int MaxSpectators;
            public int MaxVariables;
            public string ExtensionId;
            public string ExtensionClass;
            public byte[] Variables;
        }

        private sealed class Session
        {
            public SmartFox Client;
            public string Host;
            public int Port;
            public ServerUser User;
        }

        internal sealed class ServerVariable
        {
            public string Name;
            public ISFSArray Encoded;
            public bool IsPrivate;
            public int OwnerId;
        }

        internal sealed class ServerUser
        {
            public int Id;
            public string Name;
            public string Zone;
            public short PrivilegeId;
            public SmartFox Client;
            public readonly List<ServerVariable> Variables = new List<ServerVariable>();
            public readonly HashSet<string> Groups = new HashSet<string>();
            public readonly List<ServerRoom> Rooms = new List<ServerRoom>();
            public readonly Dictionary<int, int> PlayerIds = new Dictionary<int, int>();

            public ServerVariable GetVariable(string name)
            {
                return Variables.Find(v => v.Name == name);
            }
        }

        internal sealed class ServerRoom
        {
            public int Id;
            public string Name;
            public string Zone;
            public string GroupId;
            public bool IsGame;
            public bool IsHidden;
            public string Password;
            public int MaxUsers;
            public int MaxSpectators;
            public int MaxVariables;
            public string ExtensionId;
            public string ExtensionClass;
            public ServerUser Owner;
            public readonly List<ServerVariable> Variables = new List<ServerVariable>();
            public readonly List<ServerUser> Users = new List<ServerUser>();
            public readonly GameExtension.RoomState Extension = new GameExtension.RoomState();

            public bool IsPasswordProtected => !string.IsNullOrEmpty(Password);

            public ServerVariable GetVariable(string name)
            {
                return Variables.Find(v => v.Name == name);
            }

            public int PlayerCount
            {
                get
                {
                    if (!IsGame)
                    {
                        return Users.Count;
                    }
                    int count = 0;
                    foreach (ServerUser user in Users)
                    {
                        int playerId;
                        if (user.PlayerIds.TryGetValue(Id, out playerId) && playerId > 0)
                        {
                            count++;
                        }
                    }
                    return count;
                }
            }

            public int SpectatorCount => IsGame ? Users.Count - PlayerCount : 0;
        }

        #endregion

        #region Wire forms

        private static ISFSArray EncodeRoom(ServerRoom room)
        {
            SFSArray arr = new SFSArray();
            arr.AddInt(room.Id);
            arr.AddUtfString(room.Name);
            arr.AddUtfString(room.GroupId);
            arr.AddBool(room.IsGame);
            arr.AddBool(room.IsHidden);
            arr.AddBool(room.IsPasswordProtected);
            arr.AddShort((short)room.PlayerCount);
            arr.AddShort((short)room.MaxUsers);
            SFSArray vars = new SFSArray();
            foreach (ServerVariable variable in room.Variables)
            {
                vars.AddSFSArray(variable.Encoded);
            }
            arr.AddSFSArray(vars);
            arr.AddShort((short)room.SpectatorCount);
            arr.AddShort((short)room.MaxSpectators);
            return arr;
        }

        /// <summary>The user as the recipient may see it (private user variables only for the user itself).</summary>
        private static ISFSArray EncodeUser(ServerUser user, ServerRoom room, ServerUser recipient)
        {
            SFSArray arr = new SFSArray();
            arr.AddInt(user.Id);
            arr.AddUtfString(user.Name);
            arr.AddShort(user.PrivilegeId);
            int playerId = 0;
            if (room != null)
            {
                user.PlayerIds.TryGetValue(room.Id, out playerId);
            }
            arr.AddShort((short)playerId);
            SFSArray vars = new SFSArray();
            foreach (ServerVariable variable in user.Variables)
            {
                if (!variable.IsPrivate || recipient == user)
                {
                    vars.AddSFSArray(variable.Encoded);
                }
            }
            arr.AddSFSArray(vars);
            return arr;
        }

        private ISFSArray EncodeRoomList(ServerUser user)
        {
            SFSArray rooms = new SFSArray();
            foreach (ServerRoom room in m_roomOrder)
            {
                if (room.Zone == user.Zone && user.Groups.Contains(room.GroupId))
                {
                    rooms.AddSFSArray(EncodeRoom(room));
                }
            }
            return rooms;
        }

        #endregion

        #region Delivery

        private static void Send(SmartFox client, string kind, ISFSObject payload)
        {
            client.Deliver(kind, payload);
        }

        internal static void Send(ServerUser user, string kind, ISFSObject payload)
        {
            user.Client.Deliver(kind, payload);
        }

        private static void SendError(SmartFox client, string eventType, short code, string message)
        {
            SFSObject payload = new SFSObject();
            payload.PutUtfString("event", eventType);
            payload.PutShort("errorCode", code);
            payload.PutUtfString("errorMessage", message);
            Send(client, Proto.ERROR, payload);
        }

        /// <summary>Sends an extension response (cmd + params) to a user.</summary>
        internal static void SendExtension(ServerUser user, string cmd, ISFSObject parameters, ServerRoom room)
        {
            SFSObject payload = new SFSObject();
            payload.PutUtfString("cmd", cmd);
            payload.PutSFSObject("params", parameters ?? new SFSObject());
            if (room != null)
            {
                payload.PutInt("roomId", room.Id);
            }
            Send(user, Proto.EXTENSION, payload);
        }

        private Session SessionOf(SmartFox client)
        {
            Session session;
            m_sessions.TryGetValue(client, out session);
            return session;
        }

        private ServerUser UserOf(SmartFox client)
        {
            Session session = SessionOf(client);
            return session == null ? null : session.User;
        }

        private ServerRoom RoomOf(int id)
        {
            ServerRoom room;
            m_rooms.TryGetValue(id, out room);
            return room;
        }

        private IEnumerable<ServerUser> ZoneSubscribers(ServerRoom room)
        {
            foreach (ServerUser user in m_users.Values)
            {
                if (user.Zone == room.Zone && user.Groups.Contains(room.GroupId))
                {
                    yield return user;
                }
            }
        }

        #endregion

        #region Connection

        internal void Connect(SmartFox client, string host, int port)
        {
            lock (s_sync)
            {
                Session old = SessionOf(client);
                if (old != null)
                {
                    DropSession(old);
                }
                SFSObject payload = new SFSObject();
                if (!IsLocalHost(host) || port <= 0 || port > 65535)
                {
                    payload.PutBool("success", false);
                    payload.PutUtfString("errorMessage", "Connection refused: the stand-in SmartFoxServer only listens on this machine (" + host + ":" + port + ")");
                    Send(client, Proto.CONNECT, payload);
                    return;
                }
                Session session = new Session();
                session.Client = client;
                session.Host = host;
                session.Port = port;
                m_sessions[client] = session;
                payload.PutBool("success", true);
                Send(client, Proto.CONNECT, payload);
            }
        }

        internal void Disconnect(SmartFox client, string reason)
        {
            lock (s_sync)
            {
                Session session = SessionOf(client);
                if (session == null)
                {
                    return;
                }
                DropSession(session);
                SFSObject payload = new SFSObject();
                payload.PutUtfString("reason", reason);
                Send(client, Proto.CONNECTION_LOST, payload);
            }
        }

        private void DropSession(Session session)
        {
            if (session.User != null)
            {
                RemoveUser(session.User);
                session.User = null;
            }
            m_sessions.Remove(session.Client);
        }

        internal void InitUdp(SmartFox client, string host, int port)
        {
            lock (s_sync)
            {
                Session session = SessionOf(client);
                if (session == null)
                {
                    return;
                }
                SFSObject payload = new SFSObject();
                payload.PutBool("success", session.User != null && IsLocalHost(host) && port > 0 && port <= 65535);
                Send(client, Proto.UDP_INIT, payload);
            }
        }

        internal void InitCrypto(SmartFox client)
        {
            lock (s_sync)
            {
                if (SessionOf(client) == null)
                {
                    return;
                }
                SFSObject payload = new SFSObject();
                payload.PutBool("success", true);
                Send(client, Proto.CRYPTO_INIT, payload);
            }
        }

        #endregion

        #region Login

        internal void Login(SmartFox client, string userName, string password, string zone, byte[] parameters)
        {
            lock (s_sync)
            {
                Session session = SessionOf(client);
                if (session == null)
                {
                    return;
                }
                if (session.User != null)
                {
                    SendError(client, SFSEvent.LOGIN_ERROR, ERR_ALREADY_LOGGED, "User " + session.User.Name + " is already logged in Zone " + session.User.Zone);
                    return;
                }
                if (string.IsNullOrEmpty(zone))
                {
                    SendError(client, SFSEvent.LOGIN_ERROR, ERR_ZONE_MISSING, "Requested Zone " + zone + " does not exist");
                    return;
                }
                int id = m_nextUserId;
                string name = string.IsNullOrEmpty(userName) ? "Guest#" + id : userName;
                foreach (ServerUser other in m_users.Values)
                {
                    if (other.Zone == zone && other.Name == name)
                    {
                        SendError(client, SFSEvent.LOGIN_ERROR, ERR_ALREADY_LOGGED, "User " + name + " is already logged in Zone " + zone);
                        return;
                    }
                }
                m_nextUserId++;
                ServerUser user = new ServerUser();
                user.Id = id;
                user.Name = name;
                user.Zone = zone;
                user.PrivilegeId = (short)(string.IsNullOrEmpty(userName) ? 0 : 1);
                user.Client = client;
                user.Groups.Add(DEFAULT_GROUP);
                m_users[id] = user;
                session.User = user;

                SFSObject payload = new SFSObject();
                payload.PutSFSArray("user", EncodeUser(user, null, user));
                payload.PutUtfString("zone", zone);
                payload.PutUtfStringArray("groups", new List<string>(user.Groups).ToArray());
                payload.PutSFSArray("rooms", EncodeRoomList(user));
                payload.PutSFSObject("data", new SFSObject());
                Send(client, Proto.LOGIN, payload);
            }
        }

        internal void Logout(SmartFox client)
        {
            lock (s_sync)
            {
                Session session = SessionOf(client);
                if (session == null || session.User == null)
                {
                    return;
                }
                string zone = session.User.Zone;
                RemoveUser(session.User);
                session.User = null;
                SFSObject payload = new SFSObject();
                payload.PutUtfString("zone", zone);
                Send(client, Proto.LOGOUT, payload);
            }
        }

        private void RemoveUser(ServerUser user)
        {
            foreach (ServerRoom room in user.Rooms.ToArray())
            {
                LeaveInternal(user, room, false);
            }
            m_users.Remove(user.Id);
            foreach (ServerRoom room in m_roomOrder.ToArray())
            {
                if (room.Owner == user && room.Users.Count == 0)
                {
                    RemoveRoom(room);
                }
            }
        }

        #endregion

        #region Groups

        internal void SubscribeGroup(SmartFox client, string groupId)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                if (user.Groups.Contains(groupId))
                {
                    SendError(client, SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, ERR_GROUP_SUBSCRIBED, "Group " + groupId + " is already subscribed");
                    return;
                }
                user.Groups.Add(groupId);
                SFSArray rooms = new SFSArray();
                foreach (ServerRoom room in m_roomOrder)
                {
                    if (room.Zone == user.Zone && room.GroupId == groupId)
                    {
                        rooms.AddSFSArray(EncodeRoom(room));
                    }
                }
                SFSObject payload = new SFSObject();
                payload.PutUtfString("groupId", groupId);
                payload.PutSFSArray("rooms", rooms);
                Send(client, Proto.GROUP_SUBSCRIBE, payload);
            }
        }

        internal void UnsubscribeGroup(SmartFox client, string groupId)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                if (!user.Groups.Remove(groupId))
                {
                    SendError(client, SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, ERR_GROUP_NOT_SUBSCRIBED, "Group " + groupId + " is not subscribed");
                    return;
                }
                SFSObject payload = new SFSObject();
                payload.PutUtfString("groupId", groupId);
                Send(client, Proto.GROUP_UNSUBSCRIBE, payload);
            }
        }

        #endregion

        #region Rooms

        internal void CreateRoom(SmartFox client, RoomSpec spec, bool autoJoin, int roomToLeaveId)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                foreach (ServerRoom existing in m_roomOrder)
                {
                    if (existing.Zone == user.Zone && existing.Name == spec.Name)
                    {
                        SendError(client, SFSEvent.ROOM_CREATION_ERROR, ERR_ROOM_EXISTS, "A Room with the same name already exists: " + spec.Name);
                        return;
                    }
                }
                if (spec.MaxUsers <= 0 || spec.MaxSpectators < 0)
                {
                    SendError(client, SFSEvent.ROOM_CREATION_ERROR, ERR_ROOM_CREATE, "Room creation failed, wrong parameter: maxUsers");
                    return;
                }
                ServerRoom room = new ServerRoom();
                room.Id = m_nextRoomId++;
                room.Name = spec.Name;
                room.Zone = user.Zone;
                room.GroupId = spec.GroupId;
                room.IsGame = spec.IsGame;
                room.Password = spec.Password;
                room.MaxUsers = spec.MaxUsers;
                room.MaxSpectators = spec.MaxSpectators;
                room.MaxVariables = spec.MaxVariables;
                room.ExtensionId = spec.ExtensionId;
                room.ExtensionClass = spec.ExtensionClass;
                room.Owner = user;
                ApplyVariables(room.Variables, Snapshot.ToArray(spec.Variables), user, null);
                m_rooms[room.Id] = room;
                m_roomOrder.Add(room);

                HashSet<ServerUser> told = new HashSet<ServerUser>(ZoneSubscribers(room));
                told.Add(user);
                foreach (ServerUser other in told)
                {
                    SFSObject payload = new SFSObject();
                    payload.PutSFSArray("room", EncodeRoom(room));
                    Send(other, Proto.ROOM_ADD, payload);
                }
                if (autoJoin)
                {
                    JoinInternal(user, room, null, false, false, roomToLeaveId);
                }
            }
        }

        internal void JoinRoom(SmartFox client, string roomName, int roomId, string password, int roomToLeaveId, bool asSpectator)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                ServerRoom room = null;
                if (roomName != null)
                {
                    room = m_roomOrder.Find(r => r.Zone == user.Zone && r.Name == roomName);
                }
                else
                {
                    room = RoomOf(roomId);
                    if (room != null && room.Zone != user.Zone)
                    {
                        room = null;
                    }
                }
                if (room == null)
                {
                    SendError(client, SFSEvent.ROOM_JOIN_ERROR, ERR_ROOM_MISSING, "Requested Room does not exist");
                    return;
                }
                JoinInternal(user, room, password, true, asSpectator, roomToLeaveId);
            }
        }

        private void JoinInternal(ServerUser user, ServerRoom room, string password, bool checkPassword, bool asSpectator, int roomToLeaveId)
        {
            if (room.Users.Contains(user))
            {
                SendError(user.Client, SFSEvent.ROOM_JOIN_ERROR, ERR_ALREADY_JOINED, "User " + user.Name + " already joined in Room " + room.Name);
                return;
            }
            if (checkPassword && room.IsPasswordProtected && password != room.Password)
            {
                SendError(user.Client, SFSEvent.ROOM_JOIN_ERROR, ERR_WRONG_PASSWORD, "Wrong password for Room " + room.Name);
                return;
            }
            bool spectator = room.IsGame && asSpectator;
            if (spectator ? room.SpectatorCount >= room.MaxSpectators : room.PlayerCount >= room.MaxUsers)
            {
                SendError(user.Client, SFSEvent.ROOM_JOIN_ERROR, ERR_ROOM_FULL, "Room " + room.Name + " is full");
                return;
            }
            int playerId = 0;
            if (room.IsGame)
            {
                playerId = spectator ? -1 : FreePlayerId(room);
            }
            room.Users.Add(user);
            user.Rooms.Add(room);
            user.PlayerIds[room.Id] = playerId;

            SFSArray users = new SFSArray();
            foreach (ServerUser member in room.Users)
            {
                users.AddSFSArray(EncodeUser(member, room, user));
            }
            SFSObject joinPayload = new SFSObject();
            joinPayload.PutSFSArray("room", EncodeRoom(room));
            joinPayload.PutSFSArray("users", users);
            Send(user, Proto.JOIN, joinPayload);

            foreach (ServerUser member in room.Users)
            {
                if (member != user)
                {
                    SFSObject payload = new SFSObject();
                    payload.PutInt("roomId", room.Id);
                    payload.PutSFSArray("user", EncodeUser(user, room, member));
                    Send(member, Proto.USER_ENTER, payload);
                }
            }
            SendUserCount(room);
            m_extension.OnUserJoined(room, user);

            ServerRoom toLeave = RoomOf(roomToLeaveId);
            if (toLeave != null && toLeave != room && toLeave.Users.Contains(user))
            {
                LeaveInternal(user, toLeave, true);
            }
        }

        private static int FreePlayerId(ServerRoom room)
        {
            HashSet<int> used = new HashSet<int>();
            foreach (ServerUser member in room.Users)
            {
                int id;
                if (member.PlayerIds.TryGetValue(room.Id, out id))
                {
                    used.Add(id);
                }
            }
            int playerId = 1;
            while (used.Contains(playerId))
            {
                playerId++;
            }
            return playerId;
        }

        internal void LeaveRoom(SmartFox client, int roomId)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                ServerRoom room = RoomOf(roomId);
                if (user == null || room == null)
                {
                    return;
                }
                LeaveInternal(user, room, true);
            }
        }

        private void LeaveInternal(ServerUser user, ServerRoom room, bool notifySelf)
        {
            if (!room.Users.Contains(user))
            {
                return;
            }
            List<ServerUser> told = new List<ServerUser>(room.Users);
            if (!notifySelf)
            {
                told.Remove(user);
            }
            room.Users.Remove(user);
            user.Rooms.Remove(room);
            user.PlayerIds.Remove(room.Id);
            foreach (ServerUser member in told)
            {
                SFSObject payload = new SFSObject();
                payload.PutInt("roomId", room.Id);
                payload.PutInt("userId", user.Id);
                Send(member, Proto.USER_EXIT, payload);
            }
            SendUserCount(room);
            m_extension.OnUserLeft(room, user);
            if (room.Users.Count == 0)
            {
                RemoveRoom(room);
            }
        }

        private void RemoveRoom(ServerRoom room)
        {
            if (!m_rooms.Remove(room.Id))
            {
                return;
            }
            m_roomOrder.Remove(room);
            foreach (ServerUser user in ZoneSubscribers(room))
            {
                SFSObject payload = new SFSObject();
                payload.PutInt("roomId", room.Id);
                Send(user, Proto.ROOM_REMOVE, payload);
            }
        }

        private void SendUserCount(ServerRoom room)
        {
            foreach (ServerUser user in ZoneSubscribers(room))
            {
                if (!room.Users.Contains(user))
                {
                    SFSObject payload = new SFSObject();
                    payload.PutInt("roomId", room.Id);
                    payload.PutInt("uCount", room.PlayerCount);
                    payload.PutInt("sCount", room.SpectatorCount);
                    Send(user, Proto.USER_COUNT, payload);
                }
            }
        }

        #endregion

        #region Variables

        /// <summary>Sets or (for null-typed entries) deletes variables; a private variable is changed only by its owner. Returns the applied entries.</summary>
        private static List<ServerVariable> ApplyVariables(List<ServerVariable> store, ISFSArray incoming, ServerUser setter, HashSet<string> hiddenNames)
        {
            List<ServerVariable> applied = new List<ServerVariable>();
            if (incoming == null)
            {
                return applied;
            }
            for (int i = 0; i < incoming.Size(); i++)
            {
                ISFSArray encoded = incoming.GetSFSArray(i);
                string name = encoded.GetUtfString(0);
                bool isNull = encoded.GetByte(1) == (byte)VariableType.NULL;
                bool isPrivate = encoded.Size() > 3 && encoded.GetBool(3);
                ServerVariable existing = store.Find(v => v.Name == name);
                if (existing != null && existing.IsPrivate && setter != null && existing.OwnerId != setter.Id)
                {
                    continue;
                }
                ServerVariable variable = new ServerVariable();
                variable.Name = name;
                variable.Encoded = encoded;
                variable.IsPrivate = isPrivate;
                variable.OwnerId = setter == null ? 0 : setter.Id;
                if (isNull)
                {
                    if (existing == null)
                    {
                        continue;
                    }
                    store.Remove(existing);
                }
                else if (existing != null)
                {
                    store[store.IndexOf(existing)] = variable;
                }
                else
                {
                    store.Add(variable);
                }
                applied.Add(variable);
            }
            return applied;
        }

        internal void SetRoomVariables(SmartFox client, int roomId, byte[] variables)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                ServerRoom room = RoomOf(roomId);
                if (user == null || room == null || !room.Users.Contains(user))
                {
                    return;
                }
                List<ServerVariable> applied = ApplyVariables(room.Variables, Snapshot.ToArray(variables), user, null);
                if (applied.Count == 0)
                {
                    return;
                }
                SFSArray vars = new SFSArray();
                foreach (ServerVariable variable in applied)
                {
                    vars.AddSFSArray(variable.Encoded);
                }
                foreach (ServerUser member in room.Users)
                {
                    SFSObject payload = new SFSObject();
                    payload.PutInt("roomId", room.Id);
                    payload.PutSFSArray("vars", vars);
                    Send(member, Proto.ROOM_VARS, payload);
                }
            }
        }

        internal void SetUserVariables(SmartFox client, byte[] variables)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                List<ServerVariable> applied = ApplyVariables(user.Variables, Snapshot.ToArray(variables), user, null);
                if (applied.Count == 0)
                {
                    return;
                }
                HashSet<ServerUser> told = new HashSet<ServerUser>();
                told.Add(user);
                foreach (ServerRoom room in user.Rooms)
                {
                    foreach (ServerUser member in room.Users)
                    {
                        told.Add(member);
                    }
                }
                foreach (ServerUser member in told)
                {
                    SFSArray vars = new SFSArray();
                    foreach (ServerVariable variable in applied)
                    {
                        if (!variable.IsPrivate || member == user)
                        {
                            vars.AddSFSArray(variable.Encoded);
                        }
                    }
                    if (vars.Size() == 0)
                    {
                        continue;
                    }
                    SFSObject payload = new SFSObject();
                    payload.PutInt("userId", user.Id);
                    payload.PutSFSArray("vars", vars);
                    Send(member, Proto.USER_VARS, payload);
                }
                List<string> names = applied.ConvertAll(v => v.Name);
                m_extension.OnUserVariablesChanged(user, names);
            }
        }

        #endregion

        #region Messages

        internal void PublicMessage(SmartFox client, int roomId, string message, byte[] parameters)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                ServerRoom room = RoomOf(roomId);
                if (user == null || room == null || !room.Users.Contains(user))
                {
                    return;
                }
                SFSObject data = Snapshot.ToObject(parameters);
                foreach (ServerUser member in room.Users)
                {
                    SFSObject payload = new SFSObject();
                    payload.PutInt("roomId", room.Id);
                    payload.PutInt("senderId", user.Id);
                    payload.PutUtfString("message", message);
                    if (data != null)
                    {
                        payload.PutSFSObject("data", data);
                    }
                    Send(member, Proto.PUBLIC_MESSAGE, payload);
                }
            }
        }

        internal void ObjectMessage(SmartFox client, int roomId, byte[] message, int[] recipients)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                ServerRoom room = RoomOf(roomId);
                if (user == null || room == null || !room.Users.Contains(user))
                {
                    return;
                }
                SFSObject data = Snapshot.ToObject(message);
                HashSet<int> only = recipients == null ? null : new HashSet<int>(recipients);
                foreach (ServerUser member in room.Users)
                {
                    if (member == user || (only != null && !only.Contains(member.Id)))
                    {
                        continue;
                    }
                    SFSObject payload = new SFSObject();
                    payload.PutInt("roomId", room.Id);
                    payload.PutInt("senderId", user.Id);
                    payload.PutSFSObject("message", data);
                    Send(member, Proto.OBJECT_MESSAGE, payload);
                }
            }
        }

        internal void Extension(SmartFox client, string cmd, byte[] parameters, int roomId)
        {
            lock (s_sync)
            {
                ServerUser user = UserOf(client);
                if (user == null)
                {
                    return;
                }
                ServerRoom room = roomId < 0 ? null : RoomOf(roomId);
                if (room != null && !room.Users.Contains(user))
                {
                    room = null;
                }
                m_extension.Handle(user, room, cmd, Snapshot.ToObject(parameters) ?? new SFSObject());
            }
        }

        #endregion

        /// <summary>Runs the server's timers (vote expiry, knowledge expiry); called by every SmartFox.ProcessEvents.</summary>
        internal void Tick()
        {
            lock (s_sync)
            {
                if (s_instance != this)
                {
                    return;
                }
                foreach (ServerRoom room in m_roomOrder.ToArray())
                {
                    m_extension.Tick(room);
                }
            }
        }
    }
}
