// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Requests): login, rooms, variables, messages and extension calls, served by Sfs2X.StandIn.LocalServer.
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.StandIn;
using Sfs2X.Util;

namespace Sfs2X.Requests
{
    public class LoginRequest : BaseRequest
    {
        private readonly string m_userName;
        private readonly string m_password;
        private readonly string m_zoneName;
        private readonly ISFSObject m_params;

        public LoginRequest(string userName, string password = "", string zoneName = "", ISFSObject parameters = null)
        {
            m_userName = userName;
            m_password = password;
            m_zoneName = zoneName;
            m_params = parameters;
        }

        private string Zone(SmartFox sfs)
        {
            if (!string.IsNullOrEmpty(m_zoneName))
            {
                return m_zoneName;
            }
            return sfs.Config == null ? null : sfs.Config.Zone;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            if (sfs.MySelf != null)
            {
                errors.Add("You are already logged in. Logout first");
            }
            if (string.IsNullOrEmpty(Zone(sfs)))
            {
                errors.Add("Missing Zone name");
            }
            Throw("LoginRequest", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.Login(sfs, m_userName, m_password, Zone(sfs), Snapshot.Of(m_params));
        }
    }

    public class LogoutRequest : BaseRequest
    {
        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            Throw("LogoutRequest", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.Logout(sfs);
        }
    }

    public class RoomExtension
    {
        private readonly string m_id;
        private readonly string m_className;

        public RoomExtension(string id, string className)
        {
            m_id = id;
            m_className = className;
        }

        public string Id => m_id;

        public string ClassName => m_className;
    }

    public class RoomSettings
    {
        private string m_name;

        public RoomSettings(string name)
        {
            m_name = name;
            Password = string.Empty;
            GroupId = "default";
            MaxUsers = 10;
            MaxVariables = 5;
            MaxSpectators = 0;
            Variables = new List<RoomVariable>();
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Password { get; set; }

        public string GroupId { get; set; }

        public bool IsGame { get; set; }

        public short MaxUsers { get; set; }

        public short MaxVariables { get; set; }

        public short MaxSpectators { get; set; }

        public List<RoomVariable> Variables { get; set; }

        public RoomExtension Extension { get; set; }
    }

    public class CreateRoomRequest : BaseRequest
    {
        private readonly RoomSettings m_settings;
        private readonly bool m_autoJoin;
        private readonly Room m_roomToLeave;

        public CreateRoomRequest(RoomSettings settings, bool autoJoin = false, Room roomToLeave = null)
        {
            m_settings = settings;
            m_autoJoin = autoJoin;
            m_roomToLeave = roomToLeave;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (m_settings == null)
            {
                errors.Add("Missing room settings");
            }
            else
            {
                if (string.IsNullOrEmpty(m_settings.Name))
                {
                    errors.Add("Missing room name");
                }
                if (m_settings.MaxUsers <= 0)
                {
                    errors.Add("maxUsers must be > 0");
                }
                if (m_settings.Variables != null && m_settings.Variables.Count > m_settings.MaxVariables && m_settings.MaxVariables > 0)
                {
                    errors.Add("Variables count exceeds the maximum allowed: " + m_settings.MaxVariables);
                }
            }
            Throw("CreateRoomRequest", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.RoomSpec spec = new LocalServer.RoomSpec();
            spec.Name = m_settings.Name;
            spec.Password = m_settings.Password;
            spec.GroupId = string.IsNullOrEmpty(m_settings.GroupId) ? "default" : m_settings.GroupId;
            spec.IsGame = m_settings.IsGame;
            spec.MaxUsers = m_settings.MaxUsers;
            spec.MaxSpectators = m_settings.MaxSpectators;
            spec.MaxVariables = m_settings.MaxVariables;
            spec.ExtensionId = m_settings.Extension == null ? null : m_settings.Extension.Id;
            spec.ExtensionClass = m_settings.Extension == null ? null : m_settings.Extension.ClassName;
            spec.Variables = Snapshot.OfRoomVariables(m_settings.Variables);
            int leaveId = -1;
            if (m_autoJoin)
            {
                Room leave = m_roomToLeave ?? sfs.LastJoinedRoom;
                leaveId = leave == null ? -1 : leave.Id;
            }
            LocalServer.Instance.CreateRoom(sfs, spec, m_autoJoin, leaveId);
        }
    }

    public class JoinRoomRequest : BaseRequest
    {
        private readonly object m_id;
        private readonly string m_password;
        private readonly int? m_roomIdToLeave;
        private readonly bool m_asSpectator;

        /// <param name="id">Room name (string), id (int) or Room object.</param>
        /// <param name="roomIdToLeave">Room left after joining; by default the last joined room, a negative id leaves none.</param>
        public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null, bool asSpect = false)
        {
            m_id = id;
            m_password = pass;
            m_roomIdToLeave = roomIdToLeave;
            m_asSpectator = asSpect;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (m_id == null || (m_id is string name && name.Length == 0))
            {
                errors.Add("Missing Room id or name");
            }
            else if (!(m_id is string) && !(m_id is int) && !(m_id is Room))
            {
                errors.Add("Unsupported Room id type: " + m_id.GetType().Name);
            }
            Throw("JoinRoomRequest", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            int leaveId;
            if (m_roomIdToLeave.HasValue)
            {
                leaveId = m_roomIdToLeave.Value;
            }
            else
            {
                leaveId = sfs.LastJoinedRoom == null ? -1 : sfs.LastJoinedRoom.Id;
            }
            Room room = m_id as Room;
            if (room != null)
            {
                LocalServer.Instance.JoinRoom(sfs, null, room.Id, m_password, leaveId, m_asSpectator);
            }
            else if (m_id is int roomId)
            {
                LocalServer.Instance.JoinRoom(sfs, null, roomId, m_password, leaveId, m_asSpectator);
            }
            else
            {
                LocalServer.Instance.JoinRoom(sfs, (string)m_id, -1, m_password, leaveId, m_asSpectator);
            }
        }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        private readonly Room m_room;

        public LeaveRoomRequest(Room theRoom = null)
        {
            m_room = theRoom;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (sfs.JoinedRooms.Count < 1)
            {
                errors.Add("You are not joined in any rooms");
            }
            Throw("LeaveRoomRequest", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            if (room != null)
            {
                LocalServer.Instance.LeaveRoom(sfs, room.Id);
            }
        }
    }

    public class SubscribeRoomGroupRequest : BaseRequest
    {
        private readonly string m_groupId;

        public SubscribeRoomGroupRequest(string groupId)
        {
            m_groupId = groupId;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (string.IsNullOrEmpty(m_groupId))
            {
                errors.Add("Invalid groupId. Must be a string with at least 1 character.");
            }
            Throw("SubscribeGroup", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.SubscribeGroup(sfs, m_groupId);
        }
    }

    public class UnsubscribeRoomGroupRequest : BaseRequest
    {
        private readonly string m_groupId;

        public UnsubscribeRoomGroupRequest(string groupId)
        {
            m_groupId = groupId;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (string.IsNullOrEmpty(m_groupId))
            {
                errors.Add("Invalid groupId. Must be a string with at least 1 character.");
            }
            Throw("UnsubscribeGroup", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.UnsubscribeGroup(sfs, m_groupId);
        }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        private readonly ICollection<RoomVariable> m_variables;
        private readonly Room m_room;

        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room = null)
        {
            m_variables = roomVariables;
            m_room = room;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            Room room = m_room ?? sfs.LastJoinedRoom;
            if (room == null)
            {
                errors.Add("You are not joined in any rooms");
            }
            else if (!room.IsJoined)
            {
                errors.Add("You are not joined in the target Room: " + room.Name);
            }
            if (m_variables == null || m_variables.Count == 0)
            {
                errors.Add("No variables were specified");
            }
            Throw("SetRoomVariables", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            LocalServer.Instance.SetRoomVariables(sfs, room.Id, Snapshot.OfRoomVariables(m_variables));
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        private readonly ICollection<UserVariable> m_variables;

        public SetUserVariablesRequest(ICollection<UserVariable> userVariables)
        {
            m_variables = userVariables;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (m_variables == null || m_variables.Count == 0)
            {
                errors.Add("No variables were specified");
            }
            Throw("SetUserVariables", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.SetUserVariables(sfs, Snapshot.OfUserVariables(m_variables));
        }
    }

    public class PublicMessageRequest : BaseRequest
    {
        private readonly string m_message;
        private readonly ISFSObject m_params;
        private readonly Room m_room;

        public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null)
        {
            m_message = message;
            m_params = parameters;
            m_room = targetRoom;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (string.IsNullOrEmpty(m_message))
            {
                errors.Add("Public message is empty!");
            }
            Room room = m_room ?? sfs.LastJoinedRoom;
            if (room == null || !room.IsJoined)
            {
                errors.Add("You are not joined in the target Room");
            }
            Throw("PublicMessage", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            LocalServer.Instance.PublicMessage(sfs, room.Id, m_message, Snapshot.Of(m_params));
        }
    }

    public class ObjectMessageRequest : BaseRequest
    {
        private readonly ISFSObject m_object;
        private readonly Room m_room;
        private readonly ICollection<User> m_recipients;

        public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null, ICollection<User> recipients = null)
        {
            m_object = obj;
            m_room = targetRoom;
            m_recipients = recipients;
        }

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (m_object == null)
            {
                errors.Add("Object message is null!");
            }
            Room room = m_room ?? sfs.LastJoinedRoom;
            if (room == null || !room.IsJoined)
            {
                errors.Add("You are not joined in the target Room");
            }
            Throw("ObjectMessage", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            Room room = m_room ?? sfs.LastJoinedRoom;
            int[] recipients = null;
            if (m_recipients != null)
            {
                recipients = new int[m_recipients.Count];
                int i = 0;
                foreach (User user in m_recipients)
                {
                    recipients[i++] = user == null ? -1 : user.Id;
                }
            }
            LocalServer.Instance.ObjectMessage(sfs, room.Id, Snapshot.Of(m_object), recipients);
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        private readonly string m_command;
        private readonly ISFSObject m_params;
        private readonly Room m_room;
        private readonly bool m_useUDP;

        public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
        {
            m_command = extCmd;
            m_params = parameters ?? new SFSObject();
            m_room = room;
            m_useUDP = useUDP;
        }

        public bool UseUDP => m_useUDP;

        public override void Validate(SmartFox sfs)
        {
            List<string> errors = new List<string>();
            RequireLogin(sfs, errors);
            if (string.IsNullOrEmpty(m_command))
            {
                errors.Add("Missing extension command");
            }
            Throw("ExtensionCall", errors);
        }

        public override void Execute(SmartFox sfs)
        {
            LocalServer.Instance.Extension(sfs, m_command, Snapshot.Of(m_params), m_room == null ? -1 : m_room.Id);
        }
    }

    /// <summary>Copies taken at Send: the game may change or reuse its objects afterwards.</summary>
    internal static class Snapshot
    {
        public static byte[] Of(ISFSObject obj)
        {
            return obj == null ? null : obj.ToBinary().Bytes;
        }

        public static byte[] OfRoomVariables(ICollection<RoomVariable> variables)
        {
            SFSArray arr = new SFSArray();
            if (variables != null)
            {
                foreach (RoomVariable variable in variables)
                {
                    if (variable != null)
                    {
                        arr.AddSFSArray(VariableCodec.Encode(variable));
                    }
                }
            }
            return arr.ToBinary().Bytes;
        }

        public static byte[] OfUserVariables(ICollection<UserVariable> variables)
        {
            SFSArray arr = new SFSArray();
            if (variables != null)
            {
                foreach (UserVariable variable in variables)
                {
                    if (variable != null)
                    {
                        arr.AddSFSArray(VariableCodec.Encode(variable));
                    }
                }
            }
            return arr.ToBinary().Bytes;
        }

        public static SFSObject ToObject(byte[] bytes)
        {
            return bytes == null ? null : (SFSObject)SFSObject.NewFromBinaryData(new ByteArray(bytes));
        }

        public static SFSArray ToArray(byte[] bytes)
        {
            return bytes == null ? null : (SFSArray)SFSArray.NewFromBinaryData(new ByteArray(bytes));
        }
    }
}
