// Stand-in for the SmartFoxServer 2X client API (Sfs2X.SmartFox): a client of the in-process stand-in server (Sfs2X.StandIn.LocalServer).
// Requests are handled by the server at Send; everything the server answers is queued and applied/dispatched only in ProcessEvents.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Exceptions;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.StandIn;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private const string VERSION = "1.8.0";

        private readonly object m_inboxLock = new object();
        private readonly Queue<Incoming> m_inbox = new Queue<Incoming>();
        private readonly Dictionary<string, List<EventListenerDelegate>> m_listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly Dictionary<LogLevel, List<EventListenerDelegate>> m_logListeners = new Dictionary<LogLevel, List<EventListenerDelegate>>();
        private readonly Logger m_logger;

        private readonly Dictionary<int, SFSRoom> m_rooms = new Dictionary<int, SFSRoom>();
        private readonly List<int> m_roomOrder = new List<int>();
        private readonly Dictionary<int, User> m_users = new Dictionary<int, User>();
        private readonly HashSet<string> m_groups = new HashSet<string>();

        private ConfigData m_config;
        private bool m_debug;
        private bool m_threadSafeMode = true;
        private bool m_connected;
        private bool m_connecting;
        private bool m_udpInited;
        private string m_currentIp;
        private int m_currentPort;
        private string m_currentZone;
        private User m_mySelf;
        private Room m_lastJoinedRoom;

        private bool m_lagMonitorOn;
        private long m_lagIntervalMs;
        private long m_nextLagPingMs;
        private readonly Stopwatch m_clock = Stopwatch.StartNew();

        public SmartFox()
        {
            m_logger = new Logger(this);
        }

        public SmartFox(bool debug) : this()
        {
            m_debug = debug;
        }

        public string Version => VERSION;

        public ConfigData Config => m_config;

        public Logger Logger => m_logger;

        public Logger Log => m_logger;

        public bool Debug
        {
            get { return m_debug; }
            set { m_debug = value; }
        }

        public bool ThreadSafeMode
        {
            get { return m_threadSafeMode; }
            set { m_threadSafeMode = value; }
        }

        public bool IsConnected => m_connected;

        public bool IsConnecting => m_connecting;

        public User MySelf
        {
            get { return m_mySelf; }
            set { m_mySelf = value; }
        }

        public Room LastJoinedRoom
        {
            get { return m_lastJoinedRoom; }
            set { m_lastJoinedRoom = value; }
        }

        public List<Room> JoinedRooms
        {
            get
            {
                List<Room> list = new List<Room>();
                foreach (int id in m_roomOrder)
                {
                    if (m_rooms[id].IsJoined)
                    {
                        list.Add(m_rooms[id]);
                    }
                }
                return list;
            }
        }

        public List<Room> RoomList
        {
            get
            {
                List<Room> list = new List<Room>(m_roomOrder.Count);
                foreach (int id in m_roomOrder)
                {
                    list.Add(m_rooms[id]);
                }
                return list;
            }
        }

        public List<User> UserList => new List<User>(m_users.Values);

        public Room GetRoomByName(string name)
        {
            foreach (int id in m_roomOrder)
            {
                if (m_rooms[id].Name == name)
                {
                    return m_rooms[id];
                }
            }
            return null;
        }

        public List<Room> GetRoomListFromGroup(string groupId)
        {
            List<Room> list = new List<Room>();
            foreach (int id in m_roomOrder)
            {
                if (m_rooms[id].GroupId == groupId)
                {
                    list.Add(m_rooms[id]);
                }
            }
            return list;
        }

        public User GetUserById(int id)
        {
            User user;
            m_users.TryGetValue(id, out user);
            return user;
        }

        #region Connection

        public void Connect()
        {
            Connect(m_config ?? new ConfigData());
        }

        public void Connect(string host)
        {
            ConfigData cfg = m_config ?? new ConfigData();
            cfg.Host = host;
            Connect(cfg);
        }

        public void Connect(string host, int port)
        {
            ConfigData cfg = m_config ?? new ConfigData();
            cfg.Host = host;
            cfg.Port = port;
            Connect(cfg);
        }

        public void Connect(ConfigData cfg)
        {
            if (cfg == null)
            {
                throw new ArgumentException("Missing ConfigData");
            }
            if (m_connected)
            {
                m_logger.Warn("Already connected");
                return;
            }
            if (m_connecting)
            {
                m_logger.Warn("A connection attempt is already in progress");
                return;
            }
            m_config = cfg;
            m_debug = m_debug || cfg.Debug;
            m_currentIp = cfg.Host;
            m_currentPort = cfg.Port;
            m_connecting = true;
            LocalServer.Instance.Connect(this, cfg.Host, cfg.Port);
        }

        public void Disconnect()
        {
            if (!m_connected && !m_connecting)
            {
                return;
            }
            m_connected = false;
            m_connecting = false;
            LocalServer.Instance.Disconnect(this, ClientDisconnectionReason.MANUAL);
        }

        /// <summary>Simulates an abrupt loss of the connection (CONNECTION_LOST with reason "unknown").</summary>
        public void KillConnection()
        {
            if (!m_connected && !m_connecting)
            {
                return;
            }
            m_connected = false;
            m_connecting = false;
            LocalServer.Instance.Disconnect(this, ClientDisconnectionReason.UNKNOWN);
        }

        public void InitUDP()
        {
            ConfigData cfg = m_config ?? new ConfigData();
            InitUDP(cfg.UdpHost, cfg.UdpPort);
        }

        public void InitUDP(string udpHost)
        {
            ConfigData cfg = m_config ?? new ConfigData();
            InitUDP(udpHost, cfg.UdpPort);
        }

        public void InitUDP(string udpHost, int udpPort)
        {
            if (!m_connected)
            {
                m_logger.Warn("Cannot initialize UDP protocol until the client is connected to SFS2X.");
                return;
            }
            if (m_udpInited)
            {
                m_logger.Warn("UDP Channel already initialized!");
                return;
            }
            LocalServer.Instance.InitUdp(this, udpHost, udpPort);
        }

        public void InitCrypto()
        {
            if (!m_connected)
            {
                m_logger.Error("Cannot initialize encryption until the client is connected to SFS2X.");
                return;
            }
            LocalServer.Instance.InitCrypto(this);
        }

        public void EnableLagMonitor(bool enabled)
        {
            EnableLagMonitor(enabled, 4, 10);
        }

        public void EnableLagMonitor(bool enabled, int interval)
        {
            EnableLagMonitor(enabled, interval, 10);
        }

        /// <summary>When on, a PING_PONG event (param "lagValue", the average round trip in ms) is raised every interval seconds.</summary>
        public void EnableLagMonitor(bool enabled, int interval, int queueSize)
        {
            if (m_mySelf == null)
            {
                m_logger.Warn("Lag Monitoring requires that you are logged in a Zone!");
                return;
            }
            m_lagMonitorOn = enabled;
            m_lagIntervalMs = Math.Max(1, interval) * 1000L;
            m_nextLagPingMs = m_clock.ElapsedMilliseconds + m_lagIntervalMs;
        }

        #endregion

        #region Requests

        public void Send(IRequest request)
        {
            if (request == null)
            {
                return;
            }
            if (!m_connected)
            {
                m_logger.Warn("You are not connected. Request cannot be sent: " + request.GetType().Name);
                return;
            }
            try
            {
                request.Validate(this);
            }
            catch (SFSValidationError error)
            {
                string message = error.Message;
                if (error.Errors.Count > 0)
                {
                    message += ": " + string.Join(", ", error.Errors);
                }
                m_logger.Error(message);
                return;
            }
            catch (SFSError error)
            {
                m_logger.Error(error.Message);
                return;
            }
            if (request is ExtensionRequest ext && ext.UseUDP && !m_udpInited)
            {
                m_logger.Warn("UDP protocol is not initialized yet. Please call InitUDP() first; the request is sent over TCP.");
            }
            request.Execute(this);
        }

        #endregion

        #region Events

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (eventType == null || listener == null)
            {
                return;
            }
            List<EventListenerDelegate> list;
            if (!m_listeners.TryGetValue(eventType, out list))
            {
                list = new List<EventListenerDelegate>();
                m_listeners[eventType] = list;
            }
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public void RemoveAllEventListeners()
        {
            m_listeners.Clear();
            m_logListeners.Clear();
        }

        public void AddLogListener(LogLevel logLevel, EventListenerDelegate eventListener)
        {
            if (eventListener == null)
            {
                return;
            }
            List<EventListenerDelegate> list;
            if (!m_logListeners.TryGetValue(logLevel, out list))
            {
                list = new List<EventListenerDelegate>();
                m_logListeners[logLevel] = list;
            }
            if (!list.Contains(eventListener))
            {
                list.Add(eventListener);
            }
        }

        /// <summary>Applies what the server sent since the last call to the local rooms/users and dispatches the events.</summary>
        public void ProcessEvents()
        {
            LocalServer.Instance.Tick();
            if (m_lagMonitorOn && m_connected && m_clock.ElapsedMilliseconds >= m_nextLagPingMs)
            {
                m_nextLagPingMs = m_clock.ElapsedMilliseconds + m_lagIntervalMs;
                Dictionary<string, object> args = new Dictionary<string, object>();
                // In-process round trip: no network in between.
                args["lagValue"] = 0;
                Enqueue(new Incoming(new SFSEvent(SFSEvent.PING_PONG, args)));
            }
            int count;
            lock (m_inboxLock)
            {
                count = m_inbox.Count;
            }
            for (int i = 0; i < count; i++)
            {
                Incoming item;
                lock (m_inboxLock)
                {
                    if (m_inbox.Count == 0)
                    {
                        break;
                    }
                    item = m_inbox.Dequeue();
                }
                BaseEvent evt = item.Ready ?? Apply(item.Kind, SFSObject.NewFromBinaryData(new ByteArray(item.Data)));
                if (evt != null)
                {
                    Dispatch(evt);
                }
            }
        }

        private void Dispatch(BaseEvent evt)
        {
            evt.Target = this;
            List<EventListenerDelegate> list;
            LoggerEvent logEvent = evt as LoggerEvent;
            if (logEvent != null)
            {
                if (!m_logListeners.TryGetValue(logEvent.Level, out list))
                {
                    return;
                }
            }
            else if (!m_listeners.TryGetValue(evt.Type, out list))
            {
                return;
            }
            foreach (EventListenerDelegate listener in list.ToArray())
            {
                listener(evt);
            }
        }

        internal void QueueLogEvent(LoggerEvent evt)
        {
            Enqueue(new Incoming(evt));
        }

        /// <summary>Called by the stand-in server: the payload is serialised at once, so the client never shares objects with anyone.</summary>
        internal void Deliver(string kind, ISFSObject payload)
        {
            Enqueue(new Incoming(kind, payload.ToBinary().Bytes));
        }

        private void Enqueue(Incoming item)
        {
            lock (m_inboxLock)
            {
                m_inbox.Enqueue(item);
            }
        }

        #endregion

        #region Applying server messages

        private static Dictionary<string, object> Args()
        {
            return new Dictionary<string, object>();
        }

        private BaseEvent Apply(string kind, ISFSObject data)
        {
            Dictionary<string, object> args = Args();
            switch (kind)
            {
                case Proto.CONNECT:
                {
                    bool success = data.GetBool("success");
                    m_connecting = false;
                    m_connected = success;
                    args["success"] = success;
                    if (!success)
                    {
                        args["errorMessage"] = data.GetUtfString("errorMessage");
                    }
                    return new SFSEvent(SFSEvent.CONNECTION, args);
                }
                case Proto.CONNECTION_LOST:
                {
                    ResetModel();
                    m_connected = false;
                    m_connecting = false;
                    m_udpInited = false;
                    m_lagMonitorOn = false;
                    args["reason"] = data.GetUtfString("reason");
                    return new SFSEvent(SFSEvent.CONNECTION_LOST, args);
                }
                case Proto.UDP_INIT:
                {
                    bool success = data.GetBool("success");
                    m_udpInited = success;
                    args["success"] = success;
                    return new SFSEvent(SFSEvent.UDP_INIT, args);
                }
                case Proto.CRYPTO_INIT:
                {
                    args["success"] = data.GetBool("success");
                    return new SFSEvent(SFSEvent.CRYPTO_INIT, args);
                }
                case Proto.ERROR:
                {
                    args["errorCode"] = data.GetShort("errorCode");
                    args["errorMessage"] = data.GetUtfString("errorMessage");
                    return new SFSEvent(data.GetUtfString("event"), args);
                }
                case Proto.LOGIN:
                    return ApplyLogin(data, args);
                case Proto.LOGOUT:
                {
                    ResetModel();
                    args["zoneName"] = data.GetUtfString("zone");
                    return new SFSEvent(SFSEvent.LOGOUT, args);
                }
                case Proto.GROUP_SUBSCRIBE:
                {
                    string group = data.GetUtfString("groupId");
                    m_groups.Add(group);
                    List<Room> newRooms = new List<Room>();
                    ISFSArray rooms = data.GetSFSArray("rooms");
                    for (int i = 0; i < rooms.Size(); i++)
                    {
                        newRooms.Add(UpdateRoom(rooms.GetSFSArray(i)));
                    }
                    args["groupId"] = group;
                    args["newRooms"] = newRooms;
                    return new SFSEvent(SFSEvent.ROOM_GROUP_SUBSCRIBE, args);
                }
                case Proto.GROUP_UNSUBSCRIBE:
                {
                    string group = data.GetUtfString("groupId");
                    m_groups.Remove(group);
                    foreach (Room room in GetRoomListFromGroup(group))
                    {
                        if (!room.IsJoined)
                        {
                            RemoveRoom(room.Id);
                        }
                    }
                    args["groupId"] = group;
                    return new SFSEvent(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, args);
                }
                case Proto.ROOM_ADD:
                {
                    args["room"] = UpdateRoom(data.GetSFSArray("room"));
                    return new SFSEvent(SFSEvent.ROOM_ADD, args);
                }
                case Proto.ROOM_REMOVE:
                {
                    SFSRoom room;
                    if (!m_rooms.TryGetValue(data.GetInt("roomId"), out room))
                    {
                        return null;
                    }
                    RemoveRoom(room.Id);
                    args["room"] = room;
                    return new SFSEvent(SFSEvent.ROOM_REMOVE, args);
                }
                case Proto.JOIN:
                    return ApplyJoin(data, args);
                case Proto.USER_ENTER:
                {
                    SFSRoom room;
                    if (!m_rooms.TryGetValue(data.GetInt("roomId"), out room))
                    {
                        return null;
                    }
                    User user = UpdateUser(data.GetSFSArray("user"), room);
                    room.AddUser(user);
                    args["user"] = user;
                    args["room"] = room;
                    return new SFSEvent(SFSEvent.USER_ENTER_ROOM, args);
                }
                case Proto.USER_EXIT:
                    return ApplyUserExit(data, args);
                case Proto.USER_COUNT:
                {
                    SFSRoom room;
                    if (!m_rooms.TryGetValue(data.GetInt("roomId"), out room))
                    {
                        return null;
                    }
                    room.UserCount = data.GetInt("uCount");
                    room.SpectatorCount = data.GetInt("sCount");
                    args["room"] = room;
                    args["uCount"] = data.GetInt("uCount");
                    args["sCount"] = data.GetInt("sCount");
                    return new SFSEvent(SFSEvent.USER_COUNT_CHANGE, args);
                }
                case Proto.ROOM_VARS:
                {
                    SFSRoom room;
                    if (!m_rooms.TryGetValue(data.GetInt("roomId"), out room))
                    {
                        return null;
                    }
                    ISFSArray vars = data.GetSFSArray("vars");
                    List<string> changed = new List<string>();
                    for (int i = 0; i < vars.Size(); i++)
                    {
                        RoomVariable variable = VariableCodec.DecodeRoomVariable(vars.GetSFSArray(i));
                        room.SetVariable(variable);
                        changed.Add(variable.Name);
                    }
                    args["room"] = room;
                    args["changedVars"] = changed;
                    return new SFSEvent(SFSEvent.ROOM_VARIABLES_UPDATE, args);
                }
                case Proto.USER_VARS:
                {
                    int userId = data.GetInt("userId");
                    User user = GetUserById(userId);
                    if (user == null)
                    {
                        return null;
                    }
                    ISFSArray vars = data.GetSFSArray("vars");
                    List<string> changed = new List<string>();
                    for (int i = 0; i < vars.Size(); i++)
                    {
                        UserVariable variable = VariableCodec.DecodeUserVariable(vars.GetSFSArray(i));
                        user.SetVariable(variable);
                        changed.Add(variable.Name);
                    }
                    args["user"] = user;
                    args["changedVars"] = changed;
                    return new SFSEvent(SFSEvent.USER_VARIABLES_UPDATE, args);
                }
                case Proto.PUBLIC_MESSAGE:
                {
                    SFSRoom room;
                    m_rooms.TryGetValue(data.GetInt("roomId"), out room);
                    args["room"] = room;
                    args["sender"] = room == null ? GetUserById(data.GetInt("senderId")) : room.GetUserById(data.GetInt("senderId"));
                    args["message"] = data.GetUtfString("message");
                    args["data"] = data.ContainsKey("data") ? data.GetSFSObject("data") : null;
                    return new SFSEvent(SFSEvent.PUBLIC_MESSAGE, args);
                }
                case Proto.OBJECT_MESSAGE:
                {
                    SFSRoom room;
                    m_rooms.TryGetValue(data.GetInt("roomId"), out room);
                    User sender = room == null ? null : room.GetUserById(data.GetInt("senderId"));
                    args["sender"] = sender ?? GetUserById(data.GetInt("senderId"));
                    args["message"] = data.GetSFSObject("message");
                    return new SFSEvent(SFSEvent.OBJECT_MESSAGE, args);
                }
                case Proto.EXTENSION:
                {
                    args["cmd"] = data.GetUtfString("cmd");
                    args["params"] = data.GetSFSObject("params");
                    if (data.ContainsKey("roomId"))
                    {
                        args["sourceRoom"] = data.GetInt("roomId");
                    }
                    args["packetId"] = -1L;
                    return new SFSEvent(SFSEvent.EXTENSION_RESPONSE, args);
                }
                default:
                    return null;
            }
        }

        private BaseEvent ApplyLogin(ISFSObject data, Dictionary<string, object> args)
        {
            ResetModel();
            m_currentZone = data.GetUtfString("zone");
            m_mySelf = UpdateUser(data.GetSFSArray("user"), null);
            m_mySelf.IsItMe = true;
            string[] groups = data.GetUtfStringArray("groups");
            foreach (string group in groups)
            {
                m_groups.Add(group);
            }
            ISFSArray rooms = data.GetSFSArray("rooms");
            for (int i = 0; i < rooms.Size(); i++)
            {
                UpdateRoom(rooms.GetSFSArray(i));
            }
            args["user"] = m_mySelf;
            args["zone"] = m_currentZone;
            args["data"] = data.GetSFSObject("data");
            return new SFSEvent(SFSEvent.LOGIN, args);
        }

        private BaseEvent ApplyJoin(ISFSObject data, Dictionary<string, object> args)
        {
            SFSRoom room = UpdateRoom(data.GetSFSArray("room"));
            room.ClearUsers();
            ISFSArray users = data.GetSFSArray("users");
            for (int i = 0; i < users.Size(); i++)
            {
                room.AddUser(UpdateUser(users.GetSFSArray(i), room));
            }
            room.IsJoined = true;
            m_lastJoinedRoom = room;
            args["room"] = room;
            return new SFSEvent(SFSEvent.ROOM_JOIN, args);
        }

        private BaseEvent ApplyUserExit(ISFSObject data, Dictionary<string, object> args)
        {
            SFSRoom room;
            if (!m_rooms.TryGetValue(data.GetInt("roomId"), out room))
            {
                return null;
            }
            User user = room.GetUserById(data.GetInt("userId")) ?? GetUserById(data.GetInt("userId"));
            if (user == null)
            {
                return null;
            }
            room.RemoveUser(user);
            user.RemovePlayerId(room);
            if (user.IsItMe)
            {
                room.IsJoined = false;
                room.ClearUsers();
                List<Room> joined = JoinedRooms;
                if (joined.Count == 0)
                {
                    m_lastJoinedRoom = null;
                }
                else if (m_lastJoinedRoom == room)
                {
                    m_lastJoinedRoom = joined[joined.Count - 1];
                }
                if (!m_groups.Contains(room.GroupId))
                {
                    RemoveRoom(room.Id);
                }
                ForgetUsersOutsideJoinedRooms();
            }
            else if (!IsInAnyJoinedRoom(user))
            {
                m_users.Remove(user.Id);
            }
            args["user"] = user;
            args["room"] = room;
            return new SFSEvent(SFSEvent.USER_EXIT_ROOM, args);
        }

        private bool IsInAnyJoinedRoom(User user)
        {
            foreach (SFSRoom room in m_rooms.Values)
            {
                if (room.IsJoined && room.ContainsUser(user))
                {
                    return true;
                }
            }
            return false;
        }

        private void ForgetUsersOutsideJoinedRooms()
        {
            List<int> gone = new List<int>();
            foreach (User user in m_users.Values)
            {
                if (user != m_mySelf && !IsInAnyJoinedRoom(user))
                {
                    gone.Add(user.Id);
                }
            }
            foreach (int id in gone)
            {
                m_users.Remove(id);
            }
        }

        private void ResetModel()
        {
            m_rooms.Clear();
            m_roomOrder.Clear();
            m_users.Clear();
            m_groups.Clear();
            m_mySelf = null;
            m_lastJoinedRoom = null;
        }

        private void RemoveRoom(int id)
        {
            SFSRoom room;
            if (m_rooms.TryGetValue(id, out room))
            {
                m_rooms.Remove(id);
                m_roomOrder.Remove(id);
                if (m_lastJoinedRoom == room)
                {
                    m_lastJoinedRoom = null;
                }
            }
        }

        /// <summary>Room wire form: [id, name, groupId, isGame, isHidden, isPasswordProtected, userCount, maxUsers, vars, specCount, maxSpectators].</summary>
        private SFSRoom UpdateRoom(ISFSArray arr)
        {
            int id = arr.GetInt(0);
            SFSRoom room;
            if (!m_rooms.TryGetValue(id, out room))
            {
                room = new SFSRoom(id, arr.GetUtfString(1), arr.GetUtfString(2));
                m_rooms[id] = room;
                m_roomOrder.Add(id);
            }
            room.Name = arr.GetUtfString(1);
            room.IsGame = arr.GetBool(3);
            room.IsHidden = arr.GetBool(4);
            room.IsPasswordProtected = arr.GetBool(5);
            room.UserCount = arr.GetShort(6);
            room.MaxUsers = arr.GetShort(7);
            room.SpectatorCount = arr.GetShort(9);
            room.MaxSpectators = arr.GetShort(10);
            room.IsManaged = m_groups.Contains(room.GroupId);
            room.ClearVariables();
            ISFSArray vars = arr.GetSFSArray(8);
            for (int i = 0; i < vars.Size(); i++)
            {
                room.SetVariable(VariableCodec.DecodeRoomVariable(vars.GetSFSArray(i)));
            }
            return room;
        }

        /// <summary>User wire form: [id, name, privilegeId, playerId (in the given room), vars].</summary>
        private User UpdateUser(ISFSArray arr, Room room)
        {
            int id = arr.GetInt(0);
            User user;
            if (!m_users.TryGetValue(id, out user))
            {
                user = new User(id, arr.GetUtfString(1), m_mySelf != null && m_mySelf.Id == id);
                user.m_owner = this;
                m_users[id] = user;
            }
            user.PrivilegeId = arr.GetShort(2);
            if (room != null)
            {
                user.SetPlayerId(arr.GetShort(3), room);
            }
            foreach (UserVariable old in user.GetVariables())
            {
                user.SetVariable(new SFSUserVariable(old.Name, null));
            }
            ISFSArray vars = arr.GetSFSArray(4);
            for (int i = 0; i < vars.Size(); i++)
            {
                user.SetVariable(VariableCodec.DecodeUserVariable(vars.GetSFSArray(i)));
            }
            return user;
        }

        #endregion

        private sealed class Incoming
        {
            public readonly string Kind;
            public readonly byte[] Data;
            public readonly BaseEvent Ready;

            public Incoming(string kind, byte[] data)
            {
                Kind = kind;
                Data = data;
            }

            public Incoming(BaseEvent ready)
            {
                Ready = ready;
            }
        }
    }
}
