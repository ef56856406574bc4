/*
 * Wraps a SmartFox connection for multiplayer. Connect starts a chain of steps: a successful
 * connection triggers the crypto handshake, and a successful handshake sends the login. Login then
 * starts UDP, subscribes to the "default" room group and turns on the lag monitor. The group
 * subscription publishes the player's user variables and then tells the events handler the lobby
 * is joined. With ThreadSafeMode on, library events are dispatched from ProcessEvents; each
 * listener runs its handler at once during PreciseTime's Update phase and otherwise parks the
 * event in an inner FIFO queue that Update drains, while realtime extension data skips that queue
 * and a sent-versus-received timestamp pair drives a forced disconnect.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;

namespace SyncMultiplayer
{
    public class SmartfoxClient
    {
        /// <summary>
        /// Shared by every instance. It stays -1 until the first PING_PONG event arrives, which can
        /// only happen after login enables the lag monitor; from then on it holds the reported lag
        /// value.
        /// </summary>
        public static int SmartfoxRTT { get; private set; } = -1;

        public SmartFox Sfs { get; private set; }
	    /// <summary>
	    /// Moves from Uninitialized or StartedConnection through ConnectedToGameserver,
	    /// Authenticated and JoinedLobby to Joined as the handlers below succeed; login, lobby,
	    /// crypto, socket and connection failures set it back to Uninitialized or Disconnected.
	    /// </summary>
	    public ClientState State { get; private set; }

        /// <summary>
        /// Extension command name for unreliable realtime payloads. Send uses it for outgoing data,
        /// and OnExtensionResponse uses it to keep these messages out of the deferred queue.
        /// </summary>
        private const string REALTIME_DATA_CMD = "1";
		private const string NOT_ALLOWED_ENTER_CMD = "na";
		private const short ERROR_ALREADY_SUBSCRIBED = 24;
		/// <summary>
		/// Key under which Send stores the sender's user id; on receipt it is read back to drop the
		/// client's own echoes and to look up the sender.
		/// </summary>
		private const string REALTIME_DATA_USER_KEY = "_";
		/// <summary>
		/// Key holding the int array of recipient ids when Send targets only some users.
		/// </summary>
		private const string REALTIME_DATA_RECIPIENTS = "rs";
		private string m_nickname;
		private string m_token;
		private string m_host;
		private string m_zone;
		/// <summary>
		/// Holds events that arrive outside the Update phase, each paired with the handler to run
		/// for it. 22 is only the starting capacity, and the queue grows beyond it.
		/// </summary>
		private InnerEventQueue m_innerEventQueue = new InnerEventQueue(22);
		/// <summary>
		/// Time.realtimeSinceStartup of the last InitUDP call, used to space out retries triggered
		/// by warnings.
		/// </summary>
		private float m_lastInitUDPTime;
		private int m_udpPort;
		private SmartfoxPlayerProperties m_playerProperties;
		private ISmartfoxEventsHandler m_eventsHandler;
		/// <summary>
		/// Time.unscaledTime of the last realtime send, recorded only while the local car is
		/// loaded.
		/// </summary>
		private float m_extensionRequestSentTime;
		/// <summary>
		/// Time.unscaledTime of the last extension response counted for liveness;
		/// IsNeedForceDisconnect compares it with the send time.
		/// </summary>
		private float m_extensionRequestReceiveTime;
		private const float INIT_UDP_PERIOD = 3f;

		/// <summary>
		/// Seconds the last send may run ahead of the last counted response before Update forces a
		/// disconnect.
		/// </summary>
		private const int EXTENSION_DISCONNECT_TIMEOUT = 15;

		/// <summary>
		/// Only stores the arguments and wires listeners; nothing connects until Connect is called.
		/// ThreadSafeMode makes the library hold events until ProcessEvents is called, so the event
		/// listeners below are invoked from Update or EarlyUpdate.
		/// </summary>
		public SmartfoxClient(string nickname, string token, ISmartfoxEventsHandler eventsHandler, SmartfoxPlayerProperties playerProperties)
		{
			this.m_nickname = nickname;
			this.m_token = token;
			this.m_playerProperties = playerProperties;
			this.m_eventsHandler = eventsHandler;
			bool useWebSocket = false;
			this.Sfs = new SmartFox(useWebSocket);
			this.Sfs.ThreadSafeMode = true;
			this.Sfs.AddEventListener(SFSEvent.CONNECTION, this.OnConnection);
			this.Sfs.AddEventListener(SFSEvent.CONNECTION_LOST, this.OnConnectionLost);
			this.Sfs.AddEventListener(SFSEvent.LOGIN, this.OnLogin);
			this.Sfs.AddEventListener(SFSEvent.LOGIN_ERROR, this.OnLoginError);
			this.Sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE, this.OnJoinLobby);
			this.Sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, this.OnUserVariableUpdate);
			this.Sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, this.OnJoinLobbyError);
			this.Sfs.AddEventListener(SFSEvent.ROOM_ADD, this.OnRoomAdd);
			this.Sfs.AddEventListener(SFSEvent.ROOM_REMOVE, this.OnRoomRemoved);
			this.Sfs.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, this.OnRoomAddError);
			this.Sfs.AddEventListener(SFSEvent.ROOM_JOIN, this.OnRoomJoin);
			this.Sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, this.OnRoomJoinError);
			this.Sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, this.OnRoomVariablesUpdate);
			this.Sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, this.OnExtensionResponse);
			this.Sfs.AddEventListener(SFSEvent.OBJECT_MESSAGE, this.OnObjectMessage);
			this.Sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, this.OnUserEnterRoom);
			this.Sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, this.OnUserExitRoom);
			this.Sfs.AddEventListener(SFSEvent.SOCKET_ERROR, this.OnSocketError);
			this.Sfs.AddEventListener(SFSEvent.UDP_INIT, this.OnUDPInit);
			this.Sfs.AddEventListener(SFSEvent.CRYPTO_INIT, this.OnCryptoInit);
			this.Sfs.AddEventListener(SFSEvent.PING_PONG, this.OnPing);
			this.Sfs.AddLogListener(LogLevel.ERROR, this.OnInternalError);
			this.Sfs.AddLogListener(LogLevel.WARN, this.OnInternalWarning);
		}

		private void OnPing(BaseEvent evt)
		{
			// Same pattern as every deferring listener here: outside the Update phase the event
			// goes to m_innerEventQueue and Update replays it, so handlers reach the events
			// handler during Update.
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
            {
				this.m_innerEventQueue.AddToQueue(evt, this.OnPingHandler);
				return;
			}
			this.OnPingHandler(evt);
		}

		private void OnPingHandler(BaseEvent evt)
		{
			// Unboxed as int from "lagValue"; the static property makes the value readable without
			// a client reference.
			SmartfoxClient.SmartfoxRTT = (int)(evt.Params["lagValue"]);
		}

        private void OnInternalError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnInternalErrorHandler);
				return;
			}
			this.OnInternalErrorHandler(evt);
		}

		private void OnInternalErrorHandler(BaseEvent evt)
		{
			string message = (string)evt.Params["message"];
			this.m_eventsHandler.OnInternalError(message);
		}

		private void OnInternalWarning(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, new EventListenerDelegate(this.OnInternalWarningHandler));
				return;
			}
			this.OnInternalWarningHandler(evt);
		}

		private void OnInternalWarningHandler(BaseEvent evt)
		{
			string text = (string)evt.Params["message"];
			// Retries only for warnings that mention InitUDP(), and only once more than 3 seconds
			// have passed since the last attempt. With the last call at 10.0 s, a warning at 12.5
			// s is ignored and one at 13.2 s retries.
			bool isInitUdpWarning = text.Contains("InitUDP()");
			if (isInitUdpWarning && Time.realtimeSinceStartup - this.m_lastInitUDPTime > 3f)
			{
				UnityEngine.Debug.LogWarning("Do InitUDP by Internal warning: " + text);
				this.InitUDP();
			}
		}

		private void InitUDP()
		{
			// Stamped on every attempt, including the first one from OnLoginHandler, so the
			// warning-driven retry window measures from it.
			this.m_lastInitUDPTime = Time.realtimeSinceStartup;
			// Uses the host and UDP port saved by Connect, so it must not run before Connect.
			this.Sfs.InitUDP(this.m_host, this.m_udpPort);
		}

		public void Connect(string host, int port, string zone)
		{
			// A second call while a connection is in progress is ignored. From any other state,
			// including Joined, Connect is called again with the new settings.
			if (ClientState.StartedConnection == this.State)
			{
				return;
			}
			this.State = ClientState.StartedConnection;
			ConfigData configData = new ConfigData();
			configData.Host = host;
			configData.Port = port;
			configData.UdpHost = host;
			// UDP is expected on the port after the TCP one; for example, port 9933 gives UDP port
			// 9934. m_udpPort keeps it for later InitUDP retries.
			configData.UdpPort = port + 1;
			configData.HttpsPort = 8443;
			configData.Zone = zone;
			this.m_zone = zone;
			this.m_host = host;
			this.m_udpPort = configData.UdpPort;
			// Success or failure arrives later as a CONNECTION event, handled by
			// OnConnectionHandler.
			this.Sfs.Connect(configData);
		}

		/// <summary>
		/// Call once per frame in the Update phase. The stall check runs first, then events
		/// deferred earlier in the frame are replayed in arrival order. Only after that does
		/// ProcessEvents dispatch new library events, which now run directly, so deferred events
		/// run before the ones dispatched here.
		/// </summary>
		public void Update()
		{
			if (IsNeedForceDisconnect())
			{
				Disconnect();
			}
			if (m_innerEventQueue.Count > 0)
			{
				// ProcessQueue returns true after each dequeue, so this empty loop runs until the
				// queue is empty.
				do
				{
				} while (m_innerEventQueue.ProcessQueue());
			}
			Sfs.ProcessEvents();
		}

		/// <summary>
		/// Dispatches library events earlier in the frame, but only once a room is joined. Events
		/// dispatched here while PreciseTime is not in the Update phase are queued for the next
		/// drain, except realtime extension data, which is handled at once.
		/// </summary>
		public void EarlyUpdate()
		{
			if (State != ClientState.Joined)
			{
				return;
			}
			Sfs.ProcessEvents();
		}

		public void Disconnect()
		{
			this.Sfs.Disconnect();
		}

		/// <summary>
		/// The outcome comes back as ROOM_JOIN or ROOM_JOIN_ERROR; a null password is passed
		/// through unchanged.
		/// </summary>
		public void JoinRoom(string roomName, string password = null)
		{
			JoinRoomRequest request = new JoinRoomRequest(roomName, password);
			this.Sfs.Send(request);
		}

		public void LeaveRoom(Room room)
		{
			LeaveRoomRequest request = new LeaveRoomRequest(room);
			this.Sfs.Send(request);
		}

		/// <summary>
		/// Sends a TCP extension command to the last joined room and returns the local send time in
		/// ms. Unlike Send, it neither checks for a room nor updates the stall timestamps.
		/// </summary>
		public void SendServerCommand(string cmd, ISFSObject data, out long sentTime)
		{
			ExtensionRequest extensionRequest = new ExtensionRequest(cmd, data, this.Sfs.LastJoinedRoom, false);
			this.Sfs.Send(extensionRequest);
			sentTime = PreciseTime.realTimeMs;
		}

		public void Send(ISFSObject data, bool reliable, ICollection<User> recipients = null)
		{
			// Having no joined room counts as a lost connection for reliable and unreliable sends
			// alike: State becomes Disconnected and the handler gets code 0.
			bool noRoom = this.Sfs.LastJoinedRoom == null;
			if (noRoom)
			{
				this.State = ClientState.Disconnected;
				this.m_eventsHandler.OnSocketError(0, "Connection lost");
				return;
			}
			// Reliable messages go as object messages to the room, either to all users or to the
			// given subset; other clients receive them through OBJECT_MESSAGE.
			if (reliable)
			{
				bool toWholeRoom = recipients == null;
				if (toWholeRoom)
				{
					ObjectMessageRequest request = new ObjectMessageRequest(data, this.Sfs.LastJoinedRoom);
					this.Sfs.Send(request);
				}
				else
				{
					ObjectMessageRequest request2 = new ObjectMessageRequest(data, this.Sfs.LastJoinedRoom, recipients);
					this.Sfs.Send(request2);
				}
			}
			else
			{
				// Unreliable path: a null payload is dropped without notice. The caller's object
				// is modified in place, gaining the sender id and, when recipients are given,
				// their ids, and it keeps these keys afterwards.
				bool hasData = data != null;
				if (hasData)
				{
					data.PutInt(REALTIME_DATA_USER_KEY, this.Sfs.MySelf.Id);
					bool hasRecipients = recipients != null;
					if (hasRecipients)
					{
						int index = 0;
						// Example: recipients with ids 4 and 9 become [4, 9] under "rs", in the
						// collection's enumeration order.
						int[] recipientIds = new int[recipients.Count];
						foreach (User user in recipients)
						{
							recipientIds[index++] = user.Id;
						}
						data.PutIntArray(REALTIME_DATA_RECIPIENTS, recipientIds);
					}
					// The final true sends this extension request over UDP to the last joined
					// room.
					this.Sfs.Send(new ExtensionRequest(REALTIME_DATA_CMD, data, this.Sfs.LastJoinedRoom, true));
					// Only sends made while the local car is loaded count toward the stall check
					// in IsNeedForceDisconnect.
					if (NetworkController.IsLocalCarLoaded())
					{
						this.m_extensionRequestSentTime = Time.unscaledTime;
					}
				}
			}
		}

		private void OnConnection(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnConnectionHandler);
				return;
			}
			this.OnConnectionHandler(evt);
		}

		private void OnConnectionHandler(BaseEvent evt)
		{
			// On success the client moves on to the encryption handshake, and login waits for
			// CRYPTO_INIT. On failure the state returns to Uninitialized, so Connect may be called
			// again.
			bool success = (bool)evt.Params["success"];
			if (success)
			{
				this.State = ClientState.ConnectedToGameserver;
				this.Sfs.InitCrypto();
			}
			else
			{
				this.State = ClientState.Uninitialized;
				GameLog.Print(AlertLevel.Error, "Multiplayer", "OnConnection failed", null);
			}
		}

		/// <summary>
		/// Called only from OnCryptoInitHandler after a successful handshake. The token travels in
		/// the login parameters under "token", and the zone is the one saved by Connect.
		/// </summary>
		private void Login()
		{
			string text = this.m_token;
			ISFSObject loginParams = new SFSObject();
			loginParams.PutUtfString("token", text);
			this.Sfs.Send(new LoginRequest(this.m_nickname, "123", this.m_zone, loginParams));
		}

		private void OnConnectionLost(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnConnectionLostHandler);
				return;
			}
			this.OnConnectionLostHandler(evt);
		}

		private void OnConnectionLostHandler(BaseEvent evt)
		{
			// Only logs and marks Disconnected; the events handler is not notified here.
			this.State = ClientState.Disconnected;
			string text = (string)evt.Params["reason"];
			GameLog.Print(AlertLevel.Error, "Multiplayer", "Node connection lost, Reason : " + text, null);
		}

		private void OnLogin(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnLoginHandler);
				return;
			}
			this.OnLoginHandler(evt);
		}

		private void OnLoginHandler(BaseEvent evt)
		{
			// UDP setup, the room-group subscription and lag monitoring all start only after
			// authentication. The subscription's result arrives as ROOM_GROUP_SUBSCRIBE or its
			// error event.
			this.State = ClientState.Authenticated;
			this.InitUDP();
			this.Sfs.Send(new SubscribeRoomGroupRequest("default"));
			this.Sfs.EnableLagMonitor(true);
		}

		private void OnLoginError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnLoginErrorHandler);
				return;
			}
			this.OnLoginErrorHandler(evt);
		}

		private void OnLoginErrorHandler(BaseEvent evt)
		{
			this.State = ClientState.Uninitialized;
			if (this.m_eventsHandler != null)
			{
				short code;
				string message;
				SmartfoxClient.ExtractCodeAndMessage(evt, out code, out message);
				this.m_eventsHandler.OnLoginError(code, message);
			}
		}

		private void OnJoinLobby(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnJoinLobbyHandler);
				return;
			}
			this.OnJoinLobbyHandler(evt);
		}

		private void OnJoinLobbyHandler(BaseEvent evt)
		{
			this.State = ClientState.JoinedLobby;
			// The variables are applied to the local user object as well as sent to the server, so
			// MySelf reflects them at once.
			ICollection<UserVariable> collection = this.m_playerProperties.ToSfsVariables();
			this.Sfs.MySelf.SetVariables(collection);
			this.Sfs.Send(new SetUserVariablesRequest(collection));
			this.m_eventsHandler.OnJoinedLobby(this);
		}

		private void OnJoinLobbyError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnJoinLobbyErrorHandler);
				return;
			}
			this.OnJoinLobbyErrorHandler(evt);
		}

		private void OnJoinLobbyErrorHandler(BaseEvent evt)
		{
			// State drops to Uninitialized first. Code 24, the same value as
			// ERROR_ALREADY_SUBSCRIBED, is then treated as success and reruns the lobby handler,
			// which sets JoinedLobby; any other code is reported as a login error.
			this.State = ClientState.Uninitialized;
			short code;
			string message;
			SmartfoxClient.ExtractCodeAndMessage(evt, out code, out message);
			if (code == 24)
			{
				this.OnJoinLobbyHandler(evt);
			}
			else
			{
				this.m_eventsHandler.OnLoginError(code, message);
			}
		}

		/// <summary>
		/// True only while State is Joined and the game client's current room is known and is a
		/// different room, so events about other rooms are dropped. In every other state nothing is
		/// skipped.
		/// </summary>
		private bool IsNeedSkipEventsFrom(Room room)
		{
			if (this.State == ClientState.Joined)
			{
				Room currentRoom = NetworkController.InstanceGame?.Client?.CurrentRoom;
				if (currentRoom != null && currentRoom != room)
				{
					return true;
				}
			}
			return false;
		}

		private void OnRoomAdd(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomAddHandler);
				return;
			}
			this.OnRoomAddHandler(evt);
		}

		private void OnRoomAddHandler(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			this.m_eventsHandler.OnRoomAdded(room);
		}

		private void OnRoomRemoved(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomRemovedHandler);
				return;
			}
			this.OnRoomRemovedHandler(evt);
		}

		private void OnRoomRemovedHandler(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			this.m_eventsHandler.OnRoomRemoved(room);
		}

		private void OnRoomAddError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomAddErrorHandler);
				return;
			}
			this.OnRoomAddErrorHandler(evt);
		}

		private void OnRoomAddErrorHandler(BaseEvent evt)
		{
			if (this.m_eventsHandler != null)
			{
				short code;
				string message;
				SmartfoxClient.ExtractCodeAndMessage(evt, out code, out message);
				this.m_eventsHandler.OnRoomCreateError(code, message);
			}
		}

		private void OnRoomJoin(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomJoinHandler);
				return;
			}
			this.OnRoomJoinHandler(evt);
		}

		private void OnRoomJoinHandler(BaseEvent evt)
		{
			// Set before the skip check, so a join for a room other than the game client's current
			// one still moves State to Joined, but it is not forwarded and sends no variables.
			this.State = ClientState.Joined;
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			// Player variables are sent again on each forwarded room join.
			this.Sfs.Send(new SetUserVariablesRequest(this.m_playerProperties.ToSfsVariables()));
			this.m_eventsHandler.OnRoomJoined(room);
		}

		private void OnRoomJoinError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomJoinErrorHandler);
				return;
			}
			this.OnRoomJoinErrorHandler(evt);
		}

		private void OnRoomJoinErrorHandler(BaseEvent evt)
		{
			if (this.m_eventsHandler != null)
			{
				short code;
				string message;
				SmartfoxClient.ExtractCodeAndMessage(evt, out code, out message);
				this.m_eventsHandler.OnRoomJoinError(code, message);
			}
		}

		private void OnRoomVariablesUpdate(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnRoomVariablesUpdateHandler);
				return;
			}
			this.OnRoomVariablesUpdateHandler(evt);
		}

		private void OnRoomVariablesUpdateHandler(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			// Changed variable names are copied into a set; entries that are not strings become
			// null.
			ICollection collection = (ICollection)evt.Params["changedVars"];
			HashSet<string> hashSet = new HashSet<string>();
			foreach (object obj in collection)
			{
				hashSet.Add(obj as string);
			}
			this.m_eventsHandler.OnRoomVariablesUpdate(room, hashSet);
		}

		private void OnUserVariableUpdate(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnUserVariableUpdateHandler);
				return;
			}
			this.OnUserVariableUpdateHandler(evt);
		}

		private void OnUserVariableUpdateHandler(BaseEvent evt)
		{
			// User variable updates are not filtered by room, unlike the room events.
			User user = (User)evt.Params["user"];
			ICollection collection = (ICollection)evt.Params["changedVars"];
			HashSet<string> hashSet = new HashSet<string>();
			foreach (object changedVar in collection)
			{
				hashSet.Add(changedVar as string);
			}
			this.m_eventsHandler.OnUserVariablesUpdate(user, hashSet);
		}

		private void OnExtensionResponse(BaseEvent evt)
		{
			bool isRealtimeData = ((string)evt.Params["cmd"]).Equals(SmartfoxClient.REALTIME_DATA_CMD);
			// Precedence reads this as loaded && ((receiveTime == 0) | isRealtimeData). While the
			// local car is loaded, every realtime message refreshes the timestamp, and any other
			// response does so only when none has been recorded yet.
			bool needUpdateReceiveTime = NetworkController.IsLocalCarLoaded() && this.m_extensionRequestReceiveTime == 0f | isRealtimeData;
			if (needUpdateReceiveTime)
			{
				this.m_extensionRequestReceiveTime = Time.unscaledTime;
			}
			// Realtime data is handled immediately, even outside the Update phase; other commands
			// use the usual defer-or-run pattern.
			if (isRealtimeData)
			{
				this.OnExtensionResponseHandler(evt);
			}
			else
			{
				if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
				{
					this.m_innerEventQueue.AddToQueue(evt, this.OnExtensionResponseHandler);
					return;
				}
				this.OnExtensionResponseHandler(evt);
			}
		}

		/// <summary>
		/// Example: a last counted receive at 100 s and a last realtime send at 116 s give 16 &gt;
		/// 15, so Update disconnects. Both values come from Time.unscaledTime.
		/// </summary>
		private bool IsNeedForceDisconnect()
		{
			return NetworkController.IsLocalCarLoaded() && this.m_extensionRequestSentTime - this.m_extensionRequestReceiveTime > EXTENSION_DISCONNECT_TIMEOUT;
		}

		private void OnExtensionResponseHandler(BaseEvent evt)
		{
			string text = (string)evt.Params["cmd"];
			// Non-realtime commands go straight to the events handler with their params object.
			if (!text.Equals(SmartfoxClient.REALTIME_DATA_CMD))
			{
				this.m_eventsHandler.OnServerCommand(text, (ISFSObject)evt.Params["params"]);
			}
			else
			{
				Room lastJoinedRoom = this.Sfs.LastJoinedRoom;
				// Realtime data with no joined room counts as a loss, unless the client is still
				// in the lobby; there it is ignored and State is left unchanged.
				if (lastJoinedRoom == null)
				{
					if (this.State != ClientState.JoinedLobby)
					{
						this.State = ClientState.Disconnected;
						this.m_eventsHandler.OnSocketError(0, "Connection lost");
					}
					return;
				}
				ISFSObject messageData = (ISFSObject)evt.Params["params"];
				int senderId = messageData.GetInt(REALTIME_DATA_USER_KEY);
				// Own messages echoed back are dropped using the sender id that Send wrote under
				// "_".
				if (senderId == this.Sfs.MySelf.Id)
				{
					return;
				}
				User roomUser = (User) lastJoinedRoom.GetUserById(senderId);
				// A sender missing from the room still gets its message forwarded, with a null
				// user. If the game knows that player, its Ping is set to -200 when the game
				// client's current room differs from the last joined room, otherwise to -100.
				if (roomUser == null)
				{
					NetworkPlayer networkPlayer = null;
					var isWrongRoom = false;
					if (NetworkController.InstanceGame != null)
					{
						networkPlayer = NetworkController.InstanceGame.FindPlayerByNetworkId(senderId);
						var currentRoom = NetworkController.InstanceGame.Client?.CurrentRoom;
						var lastRoom = lastJoinedRoom;
						isWrongRoom = currentRoom != lastRoom;
					}
                    if (networkPlayer != null)
                    {
	                    networkPlayer.Ping = isWrongRoom ? -200 : -100;
                    }
				}
				this.m_eventsHandler.OnRoomMessage(roomUser, messageData);
			}
		}

		private void OnObjectMessage(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnObjectMessageHandler);
				return;
			}
			this.OnObjectMessageHandler(evt);
		}

		private void OnObjectMessageHandler(BaseEvent evt)
		{
			// Reliable messages from Send arrive here with the sender supplied by the library.
			// They reach the same OnRoomMessage as realtime data.
			User roomUser = (User)evt.Params["sender"];
			ISFSObject message = (ISFSObject)evt.Params["message"];
			m_eventsHandler.OnRoomMessage(roomUser, message);
		}

		private void OnUserEnterRoom(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnUserEnterRoomHandler);
				return;
			}
			this.OnUserEnterRoomHandler(evt);
		}

		private void OnUserEnterRoomHandler(BaseEvent evt)
		{
			// Entry and exit events for other rooms are dropped by the same skip rule used for
			// room events.
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			User user = (User)evt.Params["user"];
			this.m_eventsHandler.OnPlayerJoinedRoom(user);
		}

		private void OnUserExitRoom(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnUserExitRoomHandler);
				return;
			}
			this.OnUserExitRoomHandler(evt);
		}

		private void OnUserExitRoomHandler(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			if (this.IsNeedSkipEventsFrom(room))
			{
				return;
			}
			User user = (User)evt.Params["user"];
			this.m_eventsHandler.OnPlayerLeftRoom(user);
		}

		private void OnUDPInit(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnUDPInitHandler);
				return;
			}
			this.OnUDPInitHandler(evt);
		}

		private void OnUDPInitHandler(BaseEvent evt)
		{
			// A UDP failure is only logged and shown on screen. State is unchanged, and later
			// retries come only from InitUDP warnings.
			bool success = (bool)evt.Params["success"];
			if (!success)
			{
				GameLog.Print(AlertLevel.Warning, "Multiplayer", "UDP failed!", null);
				GUICommonGodVoice.ShowText("UDP failed!", 3f, null, false);
			}
		}

		private void OnCryptoInit(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnCryptoInitHandler);
				return;
			}
			this.OnCryptoInitHandler(evt);
		}

		private void OnCryptoInitHandler(BaseEvent evt)
		{
			// Success is the step that sends the login. Failure marks Disconnected, shows a
			// localized error, releases the UI input lock and logs a fatal error.
			bool success = (bool)evt.Params["success"];
			if (success)
			{
				this.Login();
			}
			else
			{
				this.State = ClientState.Disconnected;
				GUICommonGodVoice.ShowText(LocalizationKeys.error_server_error.Localized(), 3f, null, false);
				UILockInputContext.DisableLock();
				GameLog.Print(AlertLevel.FatalError, "Multiplayer", "CryptoInit failed!", null);
			}
		}

		private void OnSocketError(BaseEvent evt)
		{
			if (PreciseTime.loopPhase != PreciseTime.PlayerLoopPhase.Update)
			{
				this.m_innerEventQueue.AddToQueue(evt, this.OnSocketErrorHandler);
				return;
			}
			this.OnSocketErrorHandler(evt);
		}

		private void OnSocketErrorHandler(BaseEvent evt)
		{
			// Always sets Disconnected, even when no events handler is present.
			this.State = ClientState.Disconnected;
			if (this.m_eventsHandler != null)
			{
				short code;
				string message;
				SmartfoxClient.ExtractCodeAndMessage(evt, out code, out message);
				this.m_eventsHandler.OnSocketError(code, message);
			}
		}

		/// <summary>
		/// Fills defaults of -1 and the literal text "null" when the event, its params or either
		/// key is missing. errorCode must be boxed as a short, or the cast throws.
		/// </summary>
		private static void ExtractCodeAndMessage(BaseEvent evt, out short code, out string message)
		{
			code = -1;
			message = "null";
			bool hasParams = evt != null && evt.Params != null;
			if (hasParams)
			{
				bool hasCode = evt.Params.ContainsKey("errorCode");
				if (hasCode)
				{
					code = (short)evt.Params["errorCode"];
				}
				bool hasMessage = evt.Params.ContainsKey("errorMessage");
				if (hasMessage)
				{
					message = (string)evt.Params["errorMessage"];
				}
			}
		}

		/// <summary>
		/// Listeners are removed and the handler is swapped for a no-op one before the connection
		/// is killed, so later handler calls go to the no-op handler. Exceptions from
		/// KillConnection are swallowed, and deferred events are discarded.
		/// </summary>
		public void Destroy()
		{
			this.Sfs.RemoveAllEventListeners();
			this.m_eventsHandler = new SmartfoxEventsNOOPHandler();
			try
			{
				this.Sfs.KillConnection();
			}
			catch
			{
			}
			this.m_innerEventQueue.Clear();
		}
	    
	    /// <summary>
	    /// FIFO of events paired with the handler to replay them with. It has no locking: listeners
	    /// run by ProcessEvents add to it, and Update drains it.
	    /// </summary>
	    private class InnerEventQueue
		{
			private Queue<(BaseEvent, EventListenerDelegate)> m_queue;

			public int Count => this.m_queue.Count;

			public InnerEventQueue(int capacity)
			{
				this.m_queue = new Queue<(BaseEvent, EventListenerDelegate)>(capacity);
			}

			public void AddToQueue(BaseEvent evt, EventListenerDelegate callback)
			{
				this.m_queue.Enqueue((evt, callback));
			}

			public void Clear()
			{
				this.m_queue.Clear();
			}

			/// <summary>
			/// Replays one entry per call and returns true whenever one was dequeued, even if it
			/// was skipped for a null event or callback. This is why Update's loop stops only on an
			/// empty queue.
			/// </summary>
			public bool ProcessQueue()
			{
				if (m_queue.Count > 0)
				{
					var evt = m_queue.Dequeue();
					if(evt.Item2 != null && evt.Item1 != null)
						evt.Item2(evt.Item1);
					return true;
				}
				return false;
			}
		}
	}
}
