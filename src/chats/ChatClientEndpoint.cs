using System;
using System.Collections;
using System.Collections.Generic;
using Google.Protobuf;
using UnityEngine;

namespace chats
{
    /// <summary>
    /// The connection to one chat server, shared by the Clients of the rooms on it. Requests go out at once;
    /// what the server sends back waits in the inbox and is handled on the next update, as a network would
    /// deliver it: answers go to the callback of their request, room messages to the Client of the room.
    /// </summary>
    public class ChatClientEndpoint
    {
        private readonly Queue<KeyValuePair<string, byte[]>> m_inbox = new Queue<KeyValuePair<string, byte[]>>();
        private readonly Dictionary<int, RequestFinishedDelegate> m_requests = new Dictionary<int, RequestFinishedDelegate>();
        private readonly Dictionary<string, Client> m_clients = new Dictionary<string, Client>();
        private LocalChatServer m_server;
        private Coroutine m_pump;
        private int m_lastRequestId;

        public string serverUrl { get; private set; }

        public bool isConnected => m_server != null;

        // the users of ChatClientEndpointManager holding this connection
        internal int users;

        internal ChatClientEndpoint(string serverUrl)
        {
            this.serverUrl = serverUrl;
            m_server = LocalChatServer.Connect(this, serverUrl);
            if (m_server == null)
            {
                GameLog.Print(AlertLevel.Warning, "Chat", "No chat server at " + serverUrl);
                return;
            }
            m_pump = TimeController.StartNow(Pump());
        }

        internal void Register(Client client)
        {
            m_clients[Key(client.roomId, client.userId)] = client;
        }

        internal void Unregister(Client client)
        {
            Client registered;
            string key = Key(client.roomId, client.userId);
            if (m_clients.TryGetValue(key, out registered) && registered == client)
            {
                m_clients.Remove(key);
            }
        }

        // sends the client's request about its room; the callback gets the server's answer (ACK or ERROR)
        internal void Send(ChsIncomingMessageTypes type, Client client, IMessage content, RequestFinishedDelegate callback)
        {
            if (m_server == null)
            {
                return;
            }
            int requestId = ++m_lastRequestId;
            if (callback != null)
            {
                m_requests[requestId] = callback;
            }
            m_server.Handle(this, client.userId, type, requestId, client.roomId, content == null ? ByteString.Empty : content.ToByteString());
        }

        // called by the server: one serialized ChsOutcomingMessageDTO for the session of a user on this connection
        internal void Deliver(string userId, byte[] message)
        {
            m_inbox.Enqueue(new KeyValuePair<string, byte[]>(userId, message));
        }

        internal void Disconnect()
        {
            if (m_server != null)
            {
                m_server.Disconnect(this);
                m_server = null;
            }
            TimeController.StopNow(m_pump);
            m_pump = null;
            m_inbox.Clear();
            m_requests.Clear();
            foreach (var client in new List<Client>(m_clients.Values))
            {
                client.OnDisconnected();
            }
            m_clients.Clear();
        }

        // what arrived is handled once a frame, while connected
        private IEnumerator Pump()
        {
            while (m_server != null)
            {
                yield return null;
                HandleInbox();
            }
        }

        private void HandleInbox()
        {
            while (m_inbox.Count > 0)
            {
                var delivery = m_inbox.Dequeue();
                ChsOutcomingMessageDTO message;
                try
                {
                    message = ChsOutcomingMessageDTO.Parser.ParseFrom(delivery.Value);
                }
                catch (InvalidProtocolBufferException e)
                {
                    Debug.LogException(e);
                    continue;
                }

                if (message.RequestId != 0)
                {
                    RequestFinishedDelegate callback;
                    if (m_requests.TryGetValue(message.RequestId, out callback))
                    {
                        m_requests.Remove(message.RequestId);
                        Invoke(() => callback(message));
                    }
                    continue;
                }

                Client client;
                if (m_clients.TryGetValue(Key(message.RoomId, delivery.Key), out client))
                {
                    Invoke(() => client.OnServerMessage(message));
                }
            }
        }

        private static string Key(string roomId, string userId)
        {
            return roomId + "\n" + userId;
        }

        private static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
