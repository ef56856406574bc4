/*
 * Keeps one chat client in one room on a chat endpoint borrowed from ChatClientEndpointManager by
 * server url. The constructor borrows the endpoint, builds the Client with the local player's id
 * string and nickname, and hooks Update, which calls TryConnect every 10 s while the client is
 * outside the room. Connect borrows again if the endpoint was released, waits up to 10 s for a
 * connection, then enters the room. Failures go through EnterRoomFailed, which gives the endpoint
 * back. LeaveRoom unhooks Update, leaves the room and releases the endpoint around calling the
 * caller's action.
 */
using UnityEngine;
using System;
using System.Collections;
using Google.Protobuf;
using GameOverlay;

namespace chats
{
    public class NetworkChatNode
    {
        ChatClientEndpoint m_server;

        string m_serverUrl;

        public Client client;

        /// <summary>
        /// Starts at 0, so Update's first retry waits until unscaled time passes 10 s.
        /// </summary>
        float m_lastReconnectTime;

        public Action<ChsContentItemDTO, string> onMessageReceived;

        public Action onEnterRoom;

        public Action<int, string, string> onEnterRoomFailed;

        public Action onLeaveAction;

        string m_roomId = "";

		string m_roomName = "";

		public bool isLeaving
		{
			get;
            private set;
		}

        public NetworkChatNode(string serverUrl, string roomName, string roomId)
        {
            isLeaving = false;

            m_serverUrl = serverUrl;
            m_server = ChatClientEndpointManager.Get(serverUrl);

            var player = Overlay.instance.player;

			m_roomName = roomName;
			m_roomId = roomId;

			client = new Client(m_roomName, player.id.ToString(), player.nickName, m_server);
            // Forwards through the field at call time, so onMessageReceived can be set or replaced
            // after construction.
            client.onMessageReceived += (c, m) =>
            {
                if (onMessageReceived != null)
                    onMessageReceived(c, m);
            };

            TimeController.onUpdate += Update;
		}

        void Update()
        {
            if (!client.isInRoom)
            {
                if (Time.unscaledTime > m_lastReconnectTime + 10f)
                {
                    m_lastReconnectTime = Time.unscaledTime;

                    TryConnect();
                }
            }
        }

		public void TryConnect()
		{
			KeepAliveManager.instance.StartCoroutine(Connect());
		}

		IEnumerator Connect()
        {
            isLeaving = false;
            // Removing before adding keeps Update subscribed once, and hooks it back after
            // LeaveRoom has unhooked it.
            TimeController.onUpdate -= Update;
            TimeController.onUpdate += Update;
            float time = Time.unscaledTime;

            // a failed entry gave the connection back: it is taken again
            if (m_server == null)
            {
                m_server = ChatClientEndpointManager.Get(m_serverUrl);
                client.SetEndpoint(m_server);
            }

            if (m_server == null)
            {
                EnterRoomFailed(0, null, null);
                yield break;
            }

            // The endpoint is checked after every frame because it may be released while this
            // coroutine waits.
            while (!m_server.isConnected && Time.unscaledTime < time + 10f)
            {
                yield return null;
                
                if (m_server == null)
                {
                    EnterRoomFailed(0, null, null);
                    yield break;
                }
            }

            if (!m_server.isConnected)
            {
                EnterRoomFailed(0, null, null);
                yield break;
            }

            // Without authorization this stops without reporting a failure; Update tries again 10
            // s later.
            if (!GameSync.isAuthorized)
                yield break;

			if (!client.isInRoom)
            {
                m_lastReconnectTime = Time.unscaledTime;
                // Error replies carry a ChsErrorInfoDTO whose code and payload text are reported
                // with the room id; any other reply counts as entry.
                client.EnterRoom(m_roomId, e =>
				{
					if (e.Type == ChsOutcomingMessageTypes.Error)
					{
						ChsErrorInfoDTO error = ChsErrorInfoDTO.Parser.ParseFrom(e.Content);
						EnterRoomFailed(error.Code, client.BytesToString(error.Payload), m_roomId);
					}
					else
					{
						if (onEnterRoom != null)
							onEnterRoom();
					}
				});
            }
        }

        /// <summary>
        /// A message sent while disconnected is dropped after a notice and a reconnect attempt; one
        /// sent outside the room is dropped with no notice.
        /// </summary>
        public void Say(string message, RequestFinishedDelegate callback, PlayerId target)
        {
			if (m_server == null || !m_server.isConnected)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_not_connect_chat_server.Localized(), 10, null, false);
				TryConnect();
				return;
			}

            if (!client.isInRoom)
                return;

            if (callback == null)
                callback = (e) => { };

            client.SayPhrase(message, target, callback);
        }

        /// <summary>
        /// With no endpoint, or with one that is disconnected or outside the room, onLeave runs at
        /// once; in the second case the endpoint is released first.
        /// </summary>
        public void LeaveRoom(Action onLeave)
        {
            onLeaveAction = onLeave;

            isLeaving = true;

            TimeController.onUpdate -= Update;

            if (m_server == null)
            {
                if (onLeaveAction != null)
                    onLeaveAction();

                return;
            }

            if (!m_server.isConnected || !client.isInRoom)
            {
                ChatClientEndpointManager.Release(ref m_server);

                if (onLeaveAction != null)
                    onLeaveAction();

                return;
            }

            // Whichever comes first, this 5 s timer or the server's leave reply, calls onLeave and
            // clears it so the other does not; only the reply releases the endpoint.
            TimeController.AddCallback(5f, () =>
            {
                if (onLeaveAction != null)
                {
                    onLeaveAction();
                    onLeaveAction = null;
                }
            });

            client.LeaveRoom(e =>
            {
                ChatClientEndpointManager.Release(ref m_server);

                if (onLeaveAction != null)
                {
                    onLeaveAction();
                    onLeaveAction = null;
                }
            });
        }

        void EnterRoomFailed(int code, string payload, string roomId)
        {
            ChatClientEndpointManager.Release(ref m_server);

            if (onEnterRoomFailed != null)
                onEnterRoomFailed(code, payload, roomId);
        }

        /// <summary>
        /// Fills the first 8 bytes with value in machine byte order, the next 4 with a random int,
        /// and leaves the last 4 zero. Guid2PlayerId reads back those first 8 bytes, so the round
        /// trip returns value even though the Guid differs on each call.
        /// </summary>
        public Guid PlayerId2Guid(ulong value)
        {
            byte[] array = new byte[16];
            Array.Copy(BitConverter.GetBytes(value), array, 8);
            Array.Copy(BitConverter.GetBytes(UnityEngine.Random.Range(int.MinValue, int.MaxValue)), 0, array, 8, 4);
            return new Guid(array);
        }

        public ulong Guid2PlayerId(Guid value)
        {
            return BitConverter.ToUInt64(value.ToByteArray(), 0);
        }

        /// <summary>
        /// Lets a node be tested directly as a condition: true for any non-null node.
        /// </summary>
        public static implicit operator bool(NetworkChatNode x)
        {
            return x != null;
        }
    }
}
