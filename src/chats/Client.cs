using System;
using System.Collections.Generic;
using System.Text;
using GameOverlay;
using Google.Protobuf;

namespace chats
{
    /// <summary>
    /// A user in one room of the chat server, over a shared ChatClientEndpoint: enters and leaves the room,
    /// says phrases (to the room or privately to one user) and keeps the data the server stores for the user.
    /// </summary>
    public class Client
    {
        // the room of a user where his private phrases arrive: this prefix and his id
        public const string PRIVATE_ROOM_PREFIX = "private_";

        private ChatClientEndpoint m_endpoint;
        private readonly string m_roomName;
        private readonly string m_userId;
        private readonly string m_nickName;
        private readonly Dictionary<string, List<string>> m_userData = new Dictionary<string, List<string>>();
        private string m_roomId = string.Empty;

        // a phrase of the room (or a private one) and the room it came in
        public event Action<ChsContentItemDTO, string> onMessageReceived;

        public bool isInRoom { get; private set; }

        public string roomId => m_roomId;

        internal string userId => m_userId;

        public Client(string roomName, string userId, string nickName, ChatClientEndpoint endpoint)
        {
            m_roomName = roomName ?? string.Empty;
            m_userId = userId ?? string.Empty;
            m_nickName = nickName ?? string.Empty;
            m_endpoint = endpoint;
        }

        // the connection taken again by the room's node after it gave the last one back
        internal void SetEndpoint(ChatClientEndpoint endpoint)
        {
            m_endpoint = endpoint;
        }

        public void EnterRoom(string roomId, RequestFinishedDelegate callback)
        {
            if (m_endpoint == null)
            {
                return;
            }
            if (isInRoom && m_roomId != roomId)
            {
                m_endpoint.Unregister(this);
                isInRoom = false;
            }
            m_roomId = roomId ?? string.Empty;

            var credentials = new RtuAuthenticationCredentialsDTO
            {
                GlobalToken = new ChsGlobalTokenDTO { UserId = m_userId },
                RoomId = m_roomId,
                Name = m_nickName
            };
            credentials.Attributes.Add(new ChsKeyValueDTO
            {
                Key = ChsRoomAttributes.Name.ToString().ToLowerInvariant(),
                Value = m_roomName
            });

            m_endpoint.Register(this);
            m_endpoint.Send(ChsIncomingMessageTypes.Enter, this, credentials, answer =>
            {
                if (answer.Type == ChsOutcomingMessageTypes.Ack)
                {
                    isInRoom = true;
                    ReadUserData(ChsContentItemDTO.Parser.ParseFrom(answer.Content));
                }
                else
                {
                    isInRoom = false;
                    m_endpoint.Unregister(this);
                }
                callback?.Invoke(answer);
            });
        }

        public void LeaveRoom(RequestFinishedDelegate callback)
        {
            if (m_endpoint == null || !isInRoom)
            {
                return;
            }
            var credentials = new RtuAuthenticationCredentialsDTO
            {
                GlobalToken = new ChsGlobalTokenDTO { UserId = m_userId },
                RoomId = m_roomId,
                Name = m_nickName
            };
            m_endpoint.Send(ChsIncomingMessageTypes.Leave, this, credentials, answer =>
            {
                isInRoom = false;
                m_endpoint.Unregister(this);
                callback?.Invoke(answer);
            });
        }

        // to the whole room, or privately to the target when he is a valid player
        public void SayPhrase(string message, PlayerId target, RequestFinishedDelegate callback)
        {
            if (m_endpoint == null || !isInRoom)
            {
                return;
            }
            var phrase = new ChsContentItemDTO
            {
                AuthorId = m_userId,
                AuthorName = m_nickName,
                Text = message ?? string.Empty
            };
            var type = ChsIncomingMessageTypes.Message;
            if (!target.IsInvalid)
            {
                phrase.TargetId = target.ToString();
                type = ChsIncomingMessageTypes.PrivateMessage;
            }
            m_endpoint.Send(type, this, phrase, callback);
        }

        // the values the server keeps for this user under the key (known once in the room)
        public IEnumerable<string> GetUserData(string key)
        {
            List<string> values;
            if (key != null && m_userData.TryGetValue(key, out values))
            {
                return values.ToArray();
            }
            return Array.Empty<string>();
        }

        public void ChangeUserData(UserDataOperation operation, string key, string value, RequestFinishedDelegate callback = null)
        {
            if (string.IsNullOrEmpty(key) || value == null)
            {
                return;
            }
            ApplyUserData(operation, key, value);
            if (m_endpoint == null || !isInRoom)
            {
                return;
            }
            var type = operation == UserDataOperation.Remove ? ChsIncomingMessageTypes.RemoveData : ChsIncomingMessageTypes.AddData;
            if (operation == UserDataOperation.Replace)
            {
                // a replacement drops the old values of the key first
                m_endpoint.Send(ChsIncomingMessageTypes.RemoveData, this, new ChsKeyValueDTO { Key = key }, null);
            }
            m_endpoint.Send(type, this, new ChsKeyValueDTO { Key = key, Value = value }, callback);
        }

        public string BytesToString(ByteString bytes)
        {
            return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes.ToByteArray());
        }

        // a message of the room pushed by the server
        internal void OnServerMessage(ChsOutcomingMessageDTO message)
        {
            switch (message.Type)
            {
                case ChsOutcomingMessageTypes.UserMessage:
                case ChsOutcomingMessageTypes.SystemMessage:
                    onMessageReceived?.Invoke(ChsContentItemDTO.Parser.ParseFrom(message.Content), message.RoomId);
                    break;
                case ChsOutcomingMessageTypes.RoomClosed:
                    isInRoom = false;
                    break;
            }
        }

        // the connection to the server is gone
        internal void OnDisconnected()
        {
            isInRoom = false;
        }

        private void ReadUserData(ChsContentItemDTO data)
        {
            m_userData.Clear();
            foreach (var pair in data.Properties)
            {
                ApplyUserData(UserDataOperation.Add, pair.Key, pair.Value);
            }
        }

        private void ApplyUserData(UserDataOperation operation, string key, string value)
        {
            List<string> values;
            if (!m_userData.TryGetValue(key, out values))
            {
                values = new List<string>();
                m_userData[key] = values;
            }
            if (operation == UserDataOperation.Replace)
            {
                values.Clear();
            }
            if (operation == UserDataOperation.Remove)
            {
                values.Remove(value);
            }
            else if (!values.Contains(value))
            {
                values.Add(value);
            }
        }
    }
}
