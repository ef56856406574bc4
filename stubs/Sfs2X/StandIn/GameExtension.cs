// Stand-in for the game's server-side room extension (not part of the client API): the few commands SyncMultiplayer expects an answer to.
//   "1"  realtime data: relayed to the other users of the room (only to the ids in "rs" when given).
//   "p"  time ping: answered to the sender with the same generation "g" and the server time "t" (ms).
//   "ku" knowledge update (ki, kd, kt): stored per room and sent to every user of the room (also to users joining later);
//        "kao"/"kro" add/remove the sender as an owner; an entry without owners is removed ("kr") once its "kt" seconds have passed.
//   "sv" vote start: sent to the whole room; the "v" user variables set during the vote decide it ("vf" with "vr" = yes/no),
//        or it expires after 60 s ("vr" = expired). A second vote while one runs gets "e" (cmd, em).
//   any other command: relayed unchanged to the other users of the room.
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace Sfs2X.StandIn
{
    internal sealed class GameExtension
    {
        public const string CMD_REALTIME = "1";
        public const string CMD_PING = "p";
        public const string CMD_KNOWLEDGE_UPDATE = "ku";
        public const string CMD_KNOWLEDGE_ADD_OWNER = "kao";
        public const string CMD_KNOWLEDGE_REMOVE_OWNER = "kro";
        public const string CMD_KNOWLEDGE_REMOVED = "kr";
        public const string CMD_START_VOTE = "sv";
        public const string CMD_VOTE_FINISHED = "vf";
        public const string CMD_ERROR = "e";
        public const string VOTE_VARIABLE = "v";
        public const long VOTE_DURATION_MS = 60000;

        internal sealed class Knowledge
        {
            public string Id;
            public ISFSObject Data;
            public int TtlSeconds;
            public int Generation;
            public readonly HashSet<int> Owners = new HashSet<int>();
            public long OrphanedAtMs = -1;
        }

        internal sealed class Vote
        {
            public ISFSObject Params;
            public long StartedMs;
            public readonly Dictionary<int, bool> Votes = new Dictionary<int, bool>();
        }

        internal sealed class RoomState
        {
            public readonly Dictionary<string, Knowledge> Knowledge = new Dictionary<string, Knowledge>();
            public readonly List<string> KnowledgeOrder = new List<string>();
            public Vote Vote;
        }

        private readonly LocalServer m_server;

        public GameExtension(LocalServer server)
        {
            m_server = server;
        }

        public void Handle(LocalServer.ServerUser user, LocalServer.ServerRoom room, string cmd, ISFSObject parameters)
        {
            switch (cmd)
            {
                case CMD_PING:
                {
                    SFSObject answer = new SFSObject();
                    answer.PutByte("g", parameters.GetByte("g"));
                    answer.PutInt("t", (int)m_server.NowMs);
                    LocalServer.SendExtension(user, CMD_PING, answer, room);
                    return;
                }
                case CMD_REALTIME:
                    Relay(user, room, cmd, parameters, parameters.ContainsKey("rs") ? parameters.GetIntArray("rs") : null);
                    return;
                case CMD_KNOWLEDGE_UPDATE:
                    UpdateKnowledge(user, room, parameters);
                    return;
                case CMD_KNOWLEDGE_ADD_OWNER:
                    ChangeOwner(user, room, parameters.GetUtfString("ki"), true);
                    return;
                case CMD_KNOWLEDGE_REMOVE_OWNER:
                    ChangeOwner(user, room, parameters.GetUtfString("ki"), false);
                    return;
                case CMD_START_VOTE:
                    StartVote(user, room, parameters);
                    return;
                default:
                    Relay(user, room, cmd, parameters, null);
                    return;
            }
        }

        private static void Relay(LocalServer.ServerUser sender, LocalServer.ServerRoom room, string cmd, ISFSObject parameters, int[] only)
        {
            if (room == null)
            {
                return;
            }
            HashSet<int> recipients = only == null ? null : new HashSet<int>(only);
            foreach (LocalServer.ServerUser member in room.Users)
            {
                if (member == sender || (recipients != null && !recipients.Contains(member.Id)))
                {
                    continue;
                }
                LocalServer.SendExtension(member, cmd, parameters, room);
            }
        }

        private static void Broadcast(LocalServer.ServerRoom room, string cmd, ISFSObject parameters)
        {
            foreach (LocalServer.ServerUser member in room.Users)
            {
                LocalServer.SendExtension(member, cmd, parameters, room);
            }
        }

        #region Knowledge

        private static SFSObject KnowledgeMessage(Knowledge entry)
        {
            SFSObject message = new SFSObject();
            message.PutUtfString("ki", entry.Id);
            message.PutSFSObject("kd", entry.Data);
            message.PutInt("kt", entry.TtlSeconds);
            message.PutInt("kg", entry.Generation);
            return message;
        }

        private void UpdateKnowledge(LocalServer.ServerUser user, LocalServer.ServerRoom room, ISFSObject parameters)
        {
            string id = parameters.GetUtfString("ki");
            if (room == null || string.IsNullOrEmpty(id))
            {
                return;
            }
            RoomState state = room.Extension;
            Knowledge entry;
            if (!state.Knowledge.TryGetValue(id, out entry))
            {
                entry = new Knowledge();
                entry.Id = id;
                state.Knowledge[id] = entry;
                state.KnowledgeOrder.Add(id);
            }
            if (parameters.ContainsKey("kt"))
            {
                entry.TtlSeconds = parameters.GetInt("kt");
            }
            entry.Data = parameters.GetSFSObject("kd") ?? new SFSObject();
            entry.Generation++;
            entry.Owners.Add(user.Id);
            entry.OrphanedAtMs = -1;
            Broadcast(room, CMD_KNOWLEDGE_UPDATE, KnowledgeMessage(entry));
        }

        private void ChangeOwner(LocalServer.ServerUser user, LocalServer.ServerRoom room, string id, bool add)
        {
            Knowledge entry;
            if (room == null || id == null || !room.Extension.Knowledge.TryGetValue(id, out entry))
            {
                return;
            }
            if (add)
            {
                entry.Owners.Add(user.Id);
                entry.OrphanedAtMs = -1;
            }
            else
            {
                entry.Owners.Remove(user.Id);
                CheckOrphan(room, entry);
            }
        }

        private void CheckOrphan(LocalServer.ServerRoom room, Knowledge entry)
        {
            if (entry.Owners.Count > 0 || entry.OrphanedAtMs >= 0)
            {
                return;
            }
            entry.OrphanedAtMs = m_server.NowMs;
            if (entry.TtlSeconds <= 0)
            {
                RemoveKnowledge(room, entry);
            }
        }

        private static void RemoveKnowledge(LocalServer.ServerRoom room, Knowledge entry)
        {
            room.Extension.Knowledge.Remove(entry.Id);
            room.Extension.KnowledgeOrder.Remove(entry.Id);
            SFSObject message = new SFSObject();
            message.PutUtfString("ki", entry.Id);
            Broadcast(room, CMD_KNOWLEDGE_REMOVED, message);
        }

        #endregion

        #region Votes

        private void StartVote(LocalServer.ServerUser user, LocalServer.ServerRoom room, ISFSObject parameters)
        {
            if (room == null)
            {
                return;
            }
            if (room.Extension.Vote != null)
            {
                SFSObject error = new SFSObject();
                error.PutUtfString("cmd", CMD_START_VOTE);
                error.PutUtfString("em", "A vote is already in progress");
                LocalServer.SendExtension(user, CMD_ERROR, error, room);
                return;
            }
            Vote vote = new Vote();
            vote.Params = parameters;
            vote.StartedMs = m_server.NowMs;
            room.Extension.Vote = vote;
            Broadcast(room, CMD_START_VOTE, parameters);
        }

        private void Evaluate(LocalServer.ServerRoom room)
        {
            Vote vote = room.Extension.Vote;
            if (vote == null)
            {
                return;
            }
            int voters = room.Users.Count;
            int yes = 0;
            int no = 0;
            foreach (bool value in vote.Votes.Values)
            {
                if (value)
                {
                    yes++;
                }
                else
                {
                    no++;
                }
            }
            if (yes * 2 > voters)
            {
                FinishVote(room, "yes");
            }
            else if (no * 2 >= voters || yes + no >= voters)
            {
                FinishVote(room, "no");
            }
        }

        private static void FinishVote(LocalServer.ServerRoom room, string result)
        {
            Vote vote = room.Extension.Vote;
            room.Extension.Vote = null;
            SFSObject message = new SFSObject();
            foreach (string key in vote.Params.GetKeys())
            {
                message.Put(key, vote.Params.GetData(key));
            }
            message.PutUtfString("vr", result);
            Broadcast(room, CMD_VOTE_FINISHED, message);
        }

        #endregion

        public void OnUserJoined(LocalServer.ServerRoom room, LocalServer.ServerUser user)
        {
            foreach (string id in room.Extension.KnowledgeOrder)
            {
                LocalServer.SendExtension(user, CMD_KNOWLEDGE_UPDATE, KnowledgeMessage(room.Extension.Knowledge[id]), room);
            }
        }

        public void OnUserLeft(LocalServer.ServerRoom room, LocalServer.ServerUser user)
        {
            foreach (string id in room.Extension.KnowledgeOrder.ToArray())
            {
                Knowledge entry;
                if (room.Extension.Knowledge.TryGetValue(id, out entry) && entry.Owners.Remove(user.Id))
                {
                    CheckOrphan(room, entry);
                }
            }
            Vote vote = room.Extension.Vote;
            if (vote != null)
            {
                vote.Votes.Remove(user.Id);
                if (room.Users.Count == 0)
                {
                    room.Extension.Vote = null;
                }
                else
                {
                    Evaluate(room);
                }
            }
        }

        public void OnUserVariablesChanged(LocalServer.ServerUser user, List<string> names)
        {
            if (!names.Contains(VOTE_VARIABLE))
            {
                return;
            }
            LocalServer.ServerVariable variable = user.GetVariable(VOTE_VARIABLE);
            foreach (LocalServer.ServerRoom room in user.Rooms.ToArray())
            {
                Vote vote = room.Extension.Vote;
                if (vote == null)
                {
                    continue;
                }
                if (variable == null)
                {
                    vote.Votes.Remove(user.Id);
                }
                else
                {
                    vote.Votes[user.Id] = variable.Encoded.GetBool(2);
                }
                Evaluate(room);
            }
        }

        public void Tick(LocalServer.ServerRoom room)
        {
            long now = m_server.NowMs;
            Vote vote = room.Extension.Vote;
            if (vote != null && now - vote.StartedMs >= VOTE_DURATION_MS)
            {
                FinishVote(room, "expired");
            }
            foreach (string id in room.Extension.KnowledgeOrder.ToArray())
            {
                Knowledge entry = room.Extension.Knowledge[id];
                if (entry.Owners.Count == 0 && entry.OrphanedAtMs >= 0 && now - entry.OrphanedAtMs >= entry.TtlSeconds * 1000L)
                {
                    RemoveKnowledge(room, entry);
                }
            }
        }
    }
}
