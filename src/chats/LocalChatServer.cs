// Stand-in for the game's chat server (not part of the client): one in-process server per local address
// ("localhost" or a loopback address), reached through ChatClientEndpoint. It keeps the rooms and their users,
// relays phrases to a room (private phrases to the receiver's private room and back to the sender), answers
// every request with ACK or ERROR, and keeps the data of each user in a file of the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Google.Protobuf;
using UnityEngine;

namespace chats
{
    internal sealed class LocalChatServer
    {
        private const string USER_DATA_FILE = "chat_server_userdata.txt";
        private const int MAX_PHRASE_LENGTH = 1000;

        private sealed class Member
        {
            public ChatClientEndpoint endpoint;
            public string userId;
            public string name;
        }

        private static readonly Dictionary<string, LocalChatServer> m_servers = new Dictionary<string, LocalChatServer>();

        private readonly Dictionary<string, List<Member>> m_rooms = new Dictionary<string, List<Member>>();
        private readonly Dictionary<string, Dictionary<string, List<string>>> m_userData = new Dictionary<string, Dictionary<string, List<string>>>();
        private readonly string m_userDataPath;

        private LocalChatServer(string host)
        {
            m_userDataPath = Path.Combine(Application.persistentDataPath, host + "_" + USER_DATA_FILE);
            LoadUserData();
        }

        // the server at the url's host when it is this machine, else null (nothing to connect to)
        public static LocalChatServer Connect(ChatClientEndpoint endpoint, string serverUrl)
        {
            string host = HostOf(serverUrl);
            if (!IsLocalHost(host))
            {
                return null;
            }
            host = host.ToLowerInvariant();
            LocalChatServer server;
            if (!m_servers.TryGetValue(host, out server))
            {
                server = new LocalChatServer(host);
                m_servers[host] = server;
            }
            return server;
        }

        public void Disconnect(ChatClientEndpoint endpoint)
        {
            foreach (var roomId in new List<string>(m_rooms.Keys))
            {
                var members = m_rooms[roomId];
                members.RemoveAll(member => member.endpoint == endpoint);
                if (members.Count == 0)
                {
                    m_rooms.Remove(roomId);
                }
            }
        }

        // a request of the session of a user on the connection, about a room
        public void Handle(ChatClientEndpoint endpoint, string userId, ChsIncomingMessageTypes type, int requestId, string roomId, ByteString content)
        {
            try
            {
                switch (type)
                {
                    case ChsIncomingMessageTypes.Enter:
                        Enter(endpoint, userId, requestId, RtuAuthenticationCredentialsDTO.Parser.ParseFrom(content));
                        break;
                    case ChsIncomingMessageTypes.Leave:
                        Leave(endpoint, userId, requestId, RtuAuthenticationCredentialsDTO.Parser.ParseFrom(content));
                        break;
                    case ChsIncomingMessageTypes.Message:
                        Say(endpoint, userId, requestId, roomId, ChsContentItemDTO.Parser.ParseFrom(content));
                        break;
                    case ChsIncomingMessageTypes.PrivateMessage:
                        SayPrivately(endpoint, userId, requestId, roomId, ChsContentItemDTO.Parser.ParseFrom(content));
                        break;
                    case ChsIncomingMessageTypes.AddData:
                    case ChsIncomingMessageTypes.RemoveData:
                        ChangeUserData(endpoint, userId, requestId, roomId, type == ChsIncomingMessageTypes.AddData, ChsKeyValueDTO.Parser.ParseFrom(content));
                        break;
                    default:
                        Error(endpoint, userId, requestId, roomId, ChsErrorTypes.NoPermission, "Unsupported request " + type);
                        break;
                }
            }
            catch (InvalidProtocolBufferException e)
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.InternalError, e.Message);
            }
        }

        private void Enter(ChatClientEndpoint endpoint, string userId, int requestId, RtuAuthenticationCredentialsDTO credentials)
        {
            if (string.IsNullOrEmpty(userId) || credentials.GlobalToken?.UserId != userId || string.IsNullOrEmpty(credentials.RoomId))
            {
                Error(endpoint, userId, requestId, credentials.RoomId, ChsErrorTypes.NoPermission, "Unknown user or room");
                return;
            }
            // a private room belongs to its user alone
            if (credentials.RoomId.StartsWith(Client.PRIVATE_ROOM_PREFIX, StringComparison.Ordinal)
                && credentials.RoomId != Client.PRIVATE_ROOM_PREFIX + userId)
            {
                Error(endpoint, userId, requestId, credentials.RoomId, ChsErrorTypes.NoPermission, "Private room of another user");
                return;
            }

            List<Member> members;
            if (!m_rooms.TryGetValue(credentials.RoomId, out members))
            {
                members = new List<Member>();
                m_rooms[credentials.RoomId] = members;
            }
            members.RemoveAll(member => member.endpoint == endpoint && member.userId == userId);
            members.Add(new Member { endpoint = endpoint, userId = userId, name = credentials.Name });

            // the answer carries what is stored for the user
            var data = new ChsContentItemDTO { AuthorId = userId, AuthorName = credentials.Name };
            Dictionary<string, List<string>> userData;
            if (m_userData.TryGetValue(userId, out userData))
            {
                foreach (var pair in userData)
                {
                    foreach (var value in pair.Value)
                    {
                        data.Properties.Add(new ChsKeyValueDTO { Key = pair.Key, Value = value });
                    }
                }
            }
            Answer(endpoint, userId, requestId, credentials.RoomId, ChsOutcomingMessageTypes.Ack, data.ToByteString());
        }

        private void Leave(ChatClientEndpoint endpoint, string userId, int requestId, RtuAuthenticationCredentialsDTO credentials)
        {
            List<Member> members;
            if (m_rooms.TryGetValue(credentials.RoomId, out members))
            {
                members.RemoveAll(member => member.endpoint == endpoint && member.userId == userId);
                if (members.Count == 0)
                {
                    m_rooms.Remove(credentials.RoomId);
                }
            }
            Answer(endpoint, userId, requestId, credentials.RoomId, ChsOutcomingMessageTypes.Ack, ByteString.Empty);
        }

        private void Say(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, ChsContentItemDTO phrase)
        {
            Member author;
            if (!TryGetMember(endpoint, userId, roomId, out author))
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.NoPermission, "Not in the room");
                return;
            }
            if (!CheckPhrase(endpoint, userId, requestId, roomId, phrase))
            {
                return;
            }
            var message = Stamp(phrase, author);
            foreach (var member in m_rooms[roomId].ToArray())
            {
                Push(member, roomId, ChsOutcomingMessageTypes.UserMessage, message);
            }
            Answer(endpoint, userId, requestId, roomId, ChsOutcomingMessageTypes.Ack, ByteString.Empty);
        }

        private void SayPrivately(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, ChsContentItemDTO phrase)
        {
            Member author;
            if (!TryGetMember(endpoint, userId, roomId, out author))
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.NoPermission, "Not in the room");
                return;
            }
            if (!CheckPhrase(endpoint, userId, requestId, roomId, phrase))
            {
                return;
            }
            List<Member> receivers;
            string targetRoom = Client.PRIVATE_ROOM_PREFIX + phrase.TargetId;
            if (!m_rooms.TryGetValue(targetRoom, out receivers) || receivers.Count == 0)
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.NoMessageReceivers, phrase.TargetId);
                return;
            }
            phrase.TargetName = receivers[0].name ?? string.Empty;
            var message = Stamp(phrase, author);
            foreach (var member in receivers.ToArray())
            {
                Push(member, targetRoom, ChsOutcomingMessageTypes.UserMessage, message);
            }
            // the sender sees what he said, in the room he said it from
            if (targetRoom != roomId)
            {
                Push(author, roomId, ChsOutcomingMessageTypes.UserMessage, message);
            }
            Answer(endpoint, userId, requestId, roomId, ChsOutcomingMessageTypes.Ack, ByteString.Empty);
        }

        private void ChangeUserData(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, bool add, ChsKeyValueDTO pair)
        {
            Member member;
            if (!TryGetMember(endpoint, userId, roomId, out member) || string.IsNullOrEmpty(pair.Key))
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.NoPermission, "Not in the room");
                return;
            }
            Dictionary<string, List<string>> userData;
            if (!m_userData.TryGetValue(member.userId, out userData))
            {
                userData = new Dictionary<string, List<string>>();
                m_userData[member.userId] = userData;
            }
            List<string> values;
            if (!userData.TryGetValue(pair.Key, out values))
            {
                values = new List<string>();
                userData[pair.Key] = values;
            }
            if (add)
            {
                if (!values.Contains(pair.Value))
                {
                    values.Add(pair.Value);
                }
            }
            else if (string.IsNullOrEmpty(pair.Value))
            {
                values.Clear();
            }
            else
            {
                values.Remove(pair.Value);
            }
            SaveUserData();
            Answer(endpoint, userId, requestId, roomId, ChsOutcomingMessageTypes.Ack, ByteString.Empty);
        }

        private bool CheckPhrase(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, ChsContentItemDTO phrase)
        {
            if (string.IsNullOrEmpty(phrase.Text) || phrase.Text.Length > MAX_PHRASE_LENGTH)
            {
                Error(endpoint, userId, requestId, roomId, ChsErrorTypes.FilterRestriction, ChsFilterNames.MessageLength.ToString());
                return false;
            }
            return true;
        }

        private bool TryGetMember(ChatClientEndpoint endpoint, string userId, string roomId, out Member found)
        {
            found = null;
            List<Member> members;
            if (roomId == null || !m_rooms.TryGetValue(roomId, out members))
            {
                return false;
            }
            found = members.Find(member => member.endpoint == endpoint && member.userId == userId);
            return found != null;
        }

        // the phrase as the room gets it: the author is the one the server knows
        private static ChsContentItemDTO Stamp(ChsContentItemDTO phrase, Member author)
        {
            var message = phrase.Clone();
            message.AuthorId = author.userId;
            message.AuthorName = author.name ?? string.Empty;
            message.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return message;
        }

        private static void Push(Member member, string roomId, ChsOutcomingMessageTypes type, IMessage content)
        {
            member.endpoint.Deliver(member.userId, new ChsOutcomingMessageDTO { Type = type, RoomId = roomId, Content = content.ToByteString() }.ToByteArray());
        }

        private static void Answer(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, ChsOutcomingMessageTypes type, ByteString content)
        {
            endpoint.Deliver(userId, new ChsOutcomingMessageDTO { Type = type, RoomId = roomId ?? string.Empty, RequestId = requestId, Content = content }.ToByteArray());
        }

        private static void Error(ChatClientEndpoint endpoint, string userId, int requestId, string roomId, ChsErrorTypes errorType, string payload)
        {
            var error = new ChsErrorInfoDTO { ErrorType = errorType, Code = (int)errorType, Payload = ByteString.CopyFromUtf8(payload ?? string.Empty) };
            Answer(endpoint, userId, requestId, roomId, ChsOutcomingMessageTypes.Error, error.ToByteString());
        }

        // one line per stored value: user id, key and value separated by tabs
        private void LoadUserData()
        {
            if (!File.Exists(m_userDataPath))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(m_userDataPath))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                Dictionary<string, List<string>> userData;
                if (!m_userData.TryGetValue(parts[0], out userData))
                {
                    userData = new Dictionary<string, List<string>>();
                    m_userData[parts[0]] = userData;
                }
                List<string> values;
                if (!userData.TryGetValue(parts[1], out values))
                {
                    values = new List<string>();
                    userData[parts[1]] = values;
                }
                values.Add(parts[2]);
            }
        }

        private void SaveUserData()
        {
            var lines = new List<string>();
            foreach (var user in m_userData)
            {
                foreach (var pair in user.Value)
                {
                    foreach (var value in pair.Value)
                    {
                        lines.Add(user.Key + "\t" + pair.Key + "\t" + value.Replace('\t', ' ').Replace('\n', ' '));
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_userDataPath));
            File.WriteAllLines(m_userDataPath, lines);
        }

        private static string HostOf(string serverUrl)
        {
            Uri uri;
            if (Uri.TryCreate(serverUrl, UriKind.Absolute, out uri))
            {
                return uri.Host;
            }
            return serverUrl;
        }

        private static bool IsLocalHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress address;
            return IPAddress.TryParse(host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address);
        }
    }
}
