// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.User/SFSUser): a client-side view of a user (id, name, player ids by room, variables).
// The game passes User and SFSUser to each other in both directions, so here User is the entity class and SFSUser
// is a twin that converts implicitly both ways (one twin per user, so identity is kept).
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public class User
    {
        private readonly int m_id;
        private readonly string m_name;
        private short m_privilegeId;
        private bool m_isItMe;
        private readonly Dictionary<int, int> m_playerIdByRoomId = new Dictionary<int, int>();
        private readonly Dictionary<string, UserVariable> m_variables = new Dictionary<string, UserVariable>();
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();
        private SFSUser m_twin;
        internal SmartFox m_owner;

        public User(int id, string name) : this(id, name, false)
        {
        }

        public User(int id, string name, bool isItMe)
        {
            m_id = id;
            m_name = name;
            m_isItMe = isItMe;
        }

        public int Id => m_id;

        public string Name => m_name;

        /// <summary>Player id in the last joined room (0 when not a player there).</summary>
        public int PlayerId => GetPlayerId(m_owner?.LastJoinedRoom);

        public bool IsPlayer => PlayerId > 0;

        public bool IsSpectator => !IsPlayer;

        public int PrivilegeId
        {
            get { return m_privilegeId; }
            set { m_privilegeId = (short)value; }
        }

        public bool IsItMe
        {
            get { return m_isItMe; }
            internal set { m_isItMe = value; }
        }

        public Dictionary<string, object> Properties
        {
            get { return m_properties; }
            set { m_properties = value; }
        }

        internal SFSUser Twin
        {
            get
            {
                if (m_twin == null)
                {
                    m_twin = new SFSUser(this);
                }
                return m_twin;
            }
        }

        public bool IsGuest()
        {
            return m_privilegeId == 0;
        }

        public bool IsStandardUser()
        {
            return m_privilegeId == 1;
        }

        public bool IsModerator()
        {
            return m_privilegeId == 2;
        }

        public bool IsAdmin()
        {
            return m_privilegeId == 3;
        }

        public int GetPlayerId(Room room)
        {
            int playerId;
            if (room != null && m_playerIdByRoomId.TryGetValue(room.Id, out playerId))
            {
                return playerId;
            }
            return 0;
        }

        public void SetPlayerId(int id, Room room)
        {
            if (room != null)
            {
                m_playerIdByRoomId[room.Id] = id;
            }
        }

        public void RemovePlayerId(Room room)
        {
            if (room != null)
            {
                m_playerIdByRoomId.Remove(room.Id);
            }
        }

        public bool IsJoinedInRoom(Room room)
        {
            return room != null && room.ContainsUser(this);
        }

        public bool IsPlayerInRoom(Room room)
        {
            return GetPlayerId(room) > 0;
        }

        public bool IsSpectatorInRoom(Room room)
        {
            return IsJoinedInRoom(room) && GetPlayerId(room) <= 0;
        }

        public List<UserVariable> GetVariables()
        {
            return new List<UserVariable>(m_variables.Values);
        }

        public UserVariable GetVariable(string varName)
        {
            UserVariable variable;
            if (varName != null && m_variables.TryGetValue(varName, out variable))
            {
                return variable;
            }
            return null;
        }

        public void SetVariable(UserVariable userVariable)
        {
            if (userVariable == null)
            {
                return;
            }
            if (userVariable.IsNull())
            {
                m_variables.Remove(userVariable.Name);
            }
            else
            {
                m_variables[userVariable.Name] = userVariable;
            }
        }

        public void SetVariables(ICollection<UserVariable> userVariables)
        {
            if (userVariables == null)
            {
                return;
            }
            foreach (UserVariable variable in userVariables)
            {
                SetVariable(variable);
            }
        }

        public bool ContainsVariable(string name)
        {
            return name != null && m_variables.ContainsKey(name);
        }

        public override string ToString()
        {
            return "[User: " + m_name + ", Id: " + m_id + ", isMe: " + m_isItMe + "]";
        }
    }

    public class SFSUser
    {
        private readonly User m_user;

        internal SFSUser(User user)
        {
            m_user = user;
        }

        public SFSUser(int id, string name) : this(new User(id, name))
        {
        }

        public SFSUser(int id, string name, bool isItMe) : this(new User(id, name, isItMe))
        {
        }

        public static implicit operator User(SFSUser user)
        {
            return user?.m_user;
        }

        public static implicit operator SFSUser(User user)
        {
            return user?.Twin;
        }

        public int Id => m_user.Id;

        public string Name => m_user.Name;

        public int PlayerId => m_user.PlayerId;

        public bool IsPlayer => m_user.IsPlayer;

        public bool IsSpectator => m_user.IsSpectator;

        public int PrivilegeId
        {
            get { return m_user.PrivilegeId; }
            set { m_user.PrivilegeId = value; }
        }

        public bool IsItMe => m_user.IsItMe;

        public Dictionary<string, object> Properties
        {
            get { return m_user.Properties; }
            set { m_user.Properties = value; }
        }

        public bool IsGuest() { return m_user.IsGuest(); }
        public bool IsStandardUser() { return m_user.IsStandardUser(); }
        public bool IsModerator() { return m_user.IsModerator(); }
        public bool IsAdmin() { return m_user.IsAdmin(); }
        public int GetPlayerId(Room room) { return m_user.GetPlayerId(room); }
        public void SetPlayerId(int id, Room room) { m_user.SetPlayerId(id, room); }
        public void RemovePlayerId(Room room) { m_user.RemovePlayerId(room); }
        public bool IsJoinedInRoom(Room room) { return m_user.IsJoinedInRoom(room); }
        public bool IsPlayerInRoom(Room room) { return m_user.IsPlayerInRoom(room); }
        public bool IsSpectatorInRoom(Room room) { return m_user.IsSpectatorInRoom(room); }
        public List<UserVariable> GetVariables() { return m_user.GetVariables(); }
        public UserVariable GetVariable(string varName) { return m_user.GetVariable(varName); }
        public void SetVariable(UserVariable userVariable) { m_user.SetVariable(userVariable); }
        public void SetVariables(ICollection<UserVariable> userVariables) { m_user.SetVariables(userVariables); }
        public bool ContainsVariable(string name) { return m_user.ContainsVariable(name); }

        public override string ToString()
        {
            return m_user.ToString();
        }
    }
}
