// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Room/SFSRoom): a client-side view of a room (settings, counts, users, variables).
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface Room
    {
        int Id { get; }
        string Name { get; set; }
        string GroupId { get; }
        bool IsJoined { get; set; }
        bool IsGame { get; set; }
        bool IsHidden { get; set; }
        bool IsPasswordProtected { get; set; }
        bool IsManaged { get; set; }
        int UserCount { get; set; }
        int MaxUsers { get; set; }
        int SpectatorCount { get; set; }
        int MaxSpectators { get; set; }
        int Capacity { get; }
        List<User> UserList { get; }
        List<User> PlayerList { get; }
        List<User> SpectatorList { get; }
        Dictionary<string, object> Properties { get; set; }
        void AddUser(User user);
        void RemoveUser(User user);
        bool ContainsUser(User user);
        User GetUserByName(string name);
        User GetUserById(int id);
        RoomVariable GetVariable(string name);
        List<RoomVariable> GetVariables();
        void SetVariable(RoomVariable roomVariable);
        void SetVariables(ICollection<RoomVariable> roomVariables);
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        private readonly int m_id;
        private string m_name;
        private readonly string m_groupId;
        private bool m_isJoined;
        private bool m_isGame;
        private bool m_isHidden;
        private bool m_isPasswordProtected;
        private bool m_isManaged = true;
        private int m_userCount;
        private int m_maxUsers;
        private int m_specCount;
        private int m_maxSpectators;
        private readonly Dictionary<int, User> m_users = new Dictionary<int, User>();
        private readonly Dictionary<string, RoomVariable> m_variables = new Dictionary<string, RoomVariable>();
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public SFSRoom(int id, string name) : this(id, name, "default")
        {
        }

        public SFSRoom(int id, string name, string groupId)
        {
            m_id = id;
            m_name = name;
            m_groupId = groupId;
        }

        public int Id => m_id;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string GroupId => m_groupId;

        public bool IsJoined
        {
            get { return m_isJoined; }
            set { m_isJoined = value; }
        }

        public bool IsGame
        {
            get { return m_isGame; }
            set { m_isGame = value; }
        }

        public bool IsHidden
        {
            get { return m_isHidden; }
            set { m_isHidden = value; }
        }

        public bool IsPasswordProtected
        {
            get { return m_isPasswordProtected; }
            set { m_isPasswordProtected = value; }
        }

        public bool IsManaged
        {
            get { return m_isManaged; }
            set { m_isManaged = value; }
        }

        /// <summary>In a joined room counted from the local user list (players only in a game room), else the count the server sent.</summary>
        public int UserCount
        {
            get
            {
                if (!m_isJoined)
                {
                    return m_userCount;
                }
                return m_isGame ? PlayerList.Count : m_users.Count;
            }
            set { m_userCount = value; }
        }

        public int MaxUsers
        {
            get { return m_maxUsers; }
            set { m_maxUsers = value; }
        }

        public int SpectatorCount
        {
            get
            {
                if (!m_isGame)
                {
                    return 0;
                }
                return m_isJoined ? SpectatorList.Count : m_specCount;
            }
            set { m_specCount = value; }
        }

        public int MaxSpectators
        {
            get { return m_maxSpectators; }
            set { m_maxSpectators = value; }
        }

        public int Capacity => m_maxUsers + m_maxSpectators;

        public List<User> UserList => new List<User>(m_users.Values);

        public List<User> PlayerList
        {
            get
            {
                List<User> list = new List<User>();
                foreach (User user in m_users.Values)
                {
                    if (user.IsPlayerInRoom(this))
                    {
                        list.Add(user);
                    }
                }
                return list;
            }
        }

        public List<User> SpectatorList
        {
            get
            {
                List<User> list = new List<User>();
                foreach (User user in m_users.Values)
                {
                    if (!user.IsPlayerInRoom(this))
                    {
                        list.Add(user);
                    }
                }
                return list;
            }
        }

        public Dictionary<string, object> Properties
        {
            get { return m_properties; }
            set { m_properties = value; }
        }

        public void AddUser(User user)
        {
            if (user != null)
            {
                m_users[user.Id] = user;
            }
        }

        public void RemoveUser(User user)
        {
            if (user != null)
            {
                m_users.Remove(user.Id);
            }
        }

        internal void ClearUsers()
        {
            m_users.Clear();
        }

        public bool ContainsUser(User user)
        {
            return user != null && m_users.ContainsKey(user.Id);
        }

        public User GetUserByName(string name)
        {
            foreach (User user in m_users.Values)
            {
                if (user.Name == name)
                {
                    return user;
                }
            }
            return null;
        }

        public User GetUserById(int id)
        {
            User user;
            m_users.TryGetValue(id, out user);
            return user;
        }

        public RoomVariable GetVariable(string name)
        {
            RoomVariable variable;
            if (name != null && m_variables.TryGetValue(name, out variable))
            {
                return variable;
            }
            return null;
        }

        public List<RoomVariable> GetVariables()
        {
            return new List<RoomVariable>(m_variables.Values);
        }

        public void SetVariable(RoomVariable roomVariable)
        {
            if (roomVariable == null)
            {
                return;
            }
            if (roomVariable.IsNull())
            {
                m_variables.Remove(roomVariable.Name);
            }
            else
            {
                m_variables[roomVariable.Name] = roomVariable;
            }
        }

        public void SetVariables(ICollection<RoomVariable> roomVariables)
        {
            if (roomVariables == null)
            {
                return;
            }
            foreach (RoomVariable variable in roomVariables)
            {
                SetVariable(variable);
            }
        }

        internal void ClearVariables()
        {
            m_variables.Clear();
        }

        public bool ContainsVariable(string name)
        {
            return name != null && m_variables.ContainsKey(name);
        }

        public override string ToString()
        {
            return "[Room: " + m_name + ", Id: " + m_id + ", GroupId: " + m_groupId + "]";
        }
    }
}
