using System;
using System.Collections.Generic;
using chats;
using GameOverlay;
using UnityEngine;

/// <summary>
/// The game's text chat: three channels, each a room of the chat server (chats.NetworkChatNode): the global
/// one, the one of the current multiplayer room, and the player's private room where private phrases arrive.
/// Handlers of a channel get its messages; the last messages of each channel are kept for handlers that
/// register later.
/// </summary>
public static class NetworkChat
{
	public enum ChannelType
	{
		Main,
		Room,
		Private
	}

	public enum MessageContext
	{
		// made by the game itself (results, notices)
		Unknown,
		// said by a user through the chat server
		Chat
	}

	public class Message
	{
		public PlayerId authorId = PlayerId.Invalid;
		public string author = string.Empty;
		public PlayerId targetId = PlayerId.Invalid;
		public string target = string.Empty;
		public string message = string.Empty;
		// Color.clear: no colour mark
		public Color colorTag = Color.clear;
		public bool isSelf;
		public MessageContext context;

		public static Message SystemMessage(string text, Color color, MessageContext context)
		{
			return new Message
			{
				message = text ?? string.Empty,
				colorTag = color,
				context = context
			};
		}

		public static Message SystemMessage(string text, MessageContext context)
		{
			return SystemMessage(text, Color.clear, context);
		}
	}

	// the chat server of this machine
	private const string SERVER_URL = "ws://localhost/chat";
	private const string MAIN_ROOM_ID = "main";
	private const string MAIN_ROOM_NAME = "Global";
	private const string ROOM_ID_PREFIX = "room_";
	private const int HISTORY_SIZE = 100;

	private static readonly Dictionary<ChannelType, NetworkChatNode> m_nodes = new Dictionary<ChannelType, NetworkChatNode>();
	private static readonly Dictionary<ChannelType, List<Action<Message>>> m_handlers = new Dictionary<ChannelType, List<Action<Message>>>();
	private static readonly Dictionary<ChannelType, List<Action<NetworkChatNode>>> m_connectedHandlers = new Dictionary<ChannelType, List<Action<NetworkChatNode>>>();
	private static readonly Dictionary<ChannelType, List<Message>> m_history = new Dictionary<ChannelType, List<Message>>();
	private static string m_roomName = string.Empty;
	private static bool m_initialized;

	// connects the private channel and the global one
	public static void Initialize()
	{
		if (m_initialized)
		{
			// the game starts again in this process: what the earlier start had open is closed first
			Close();
		}
		var player = Overlay.instance?.player;
		if (player == null)
		{
			GameLog.Print(AlertLevel.Warning, "Chat", "No player: the chat stays off");
			return;
		}
		m_initialized = true;
		Connect(ChannelType.Private, player.nickName, Client.PRIVATE_ROOM_PREFIX + player.id);
		SetMainState(true);
		States.onStateActivate += OnStateActivate;
	}

	private static void Close()
	{
		States.onStateActivate -= OnStateActivate;
		foreach (var channel in new List<ChannelType>(m_nodes.Keys))
		{
			Disconnect(channel);
		}
		ChatClientEndpointManager.DisconnectAll();
		m_history.Clear();
		m_roomName = string.Empty;
		m_initialized = false;
	}

	// the global channel is on everywhere but in the races where the player turned it off
	public static void SetMainState(bool enabled)
	{
		if (!m_initialized)
		{
			return;
		}
		if (enabled)
		{
			if (!m_nodes.ContainsKey(ChannelType.Main))
			{
				Connect(ChannelType.Main, MAIN_ROOM_NAME, MAIN_ROOM_ID);
			}
		}
		else
		{
			Disconnect(ChannelType.Main);
		}
	}

	// the room channel follows the multiplayer room; an empty name leaves it
	public static void ChangeRoom(string roomName)
	{
		roomName = roomName ?? string.Empty;
		if (roomName == m_roomName && (roomName.Length == 0 || m_nodes.ContainsKey(ChannelType.Room)))
		{
			return;
		}
		Disconnect(ChannelType.Room);
		GetHistory(ChannelType.Room).Clear();
		m_roomName = roomName;
		if (m_initialized && roomName.Length > 0)
		{
			Connect(ChannelType.Room, roomName, ROOM_ID_PREFIX + roomName);
		}
	}

	// replayHistory: the handler also gets the messages the channel already had
	public static void RegisterHandler(ChannelType channel, Action<Message> handler, bool replayHistory)
	{
		if (handler == null)
		{
			return;
		}
		var handlers = GetHandlers(channel);
		handlers.Remove(handler);
		handlers.Add(handler);
		if (replayHistory)
		{
			foreach (var message in GetHistory(channel).ToArray())
			{
				handler(message);
			}
		}
	}

	public static void UnregisterHandler(ChannelType channel, Action<Message> handler)
	{
		GetHandlers(channel).Remove(handler);
	}

	// called each time the channel enters its chat room; callIfConnected: also now if it is in it already
	public static void RegisterConnectedHandler(ChannelType channel, Action<NetworkChatNode> handler, bool callIfConnected)
	{
		if (handler == null)
		{
			return;
		}
		var handlers = GetConnectedHandlers(channel);
		handlers.Remove(handler);
		handlers.Add(handler);
		NetworkChatNode node;
		if (callIfConnected && m_nodes.TryGetValue(channel, out node) && node.client.isInRoom)
		{
			handler(node);
		}
	}

	// a message made by the game, shown in the channel as if it had come from the server
	public static void RecvMessage(ChannelType channel, Message message)
	{
		if (message == null)
		{
			return;
		}
		var history = GetHistory(channel);
		history.Add(message);
		if (history.Count > HISTORY_SIZE)
		{
			history.RemoveAt(0);
		}
		foreach (var handler in GetHandlers(channel).ToArray())
		{
			try
			{
				handler(message);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public static void Say(ChannelType channel, string text)
	{
		NetworkChatNode node;
		if (channel == ChannelType.Private || !m_nodes.TryGetValue(channel, out node))
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_not_connect_chat_server.Localized(), 10f);
			return;
		}
		node.Say(text, null, PlayerId.Invalid);
	}

	// a private phrase to the target; the callback gets the server's answer (an error when he is offline)
	public static void Say(ChannelType channel, string text, PlayerId target, string targetName, RequestFinishedDelegate callback)
	{
		if (target.IsInvalid)
		{
			Say(channel, text);
			return;
		}
		NetworkChatNode node;
		if (!m_nodes.TryGetValue(ChannelType.Private, out node))
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_not_connect_chat_server.Localized(), 10f);
			return;
		}
		node.Say(text, callback, target);
	}

	// data the chat server keeps for the player (key "i": the players he ignores)
	public static void AddUserData(string key, string value)
	{
		NetworkChatNode node;
		if (m_nodes.TryGetValue(ChannelType.Private, out node))
		{
			node.client.ChangeUserData(UserDataOperation.Add, key, value);
		}
	}

	public static void RemoveUserData(string key, string value)
	{
		NetworkChatNode node;
		if (m_nodes.TryGetValue(ChannelType.Private, out node))
		{
			node.client.ChangeUserData(UserDataOperation.Remove, key, value);
		}
	}

	private static void OnStateActivate(BaseState state)
	{
		if (!(States.mainCurrent is BaseRaceModeState))
		{
			SetMainState(true);
		}
	}

	private static void Connect(ChannelType channel, string roomName, string roomId)
	{
		var node = new NetworkChatNode(SERVER_URL, roomName, roomId);
		node.onMessageReceived = (content, room) => OnMessageReceived(channel, content);
		node.onEnterRoom = () => OnEnterRoom(channel, node);
		node.onEnterRoomFailed = (code, payload, id) =>
			GameLog.Print(AlertLevel.Warning, "Chat", $"Can't enter chat room {id}: {code} {payload}");
		m_nodes[channel] = node;
		node.TryConnect();
	}

	private static void Disconnect(ChannelType channel)
	{
		NetworkChatNode node;
		if (m_nodes.TryGetValue(channel, out node))
		{
			m_nodes.Remove(channel);
			node.onMessageReceived = null;
			node.onEnterRoom = null;
			node.LeaveRoom(null);
		}
	}

	private static void OnEnterRoom(ChannelType channel, NetworkChatNode node)
	{
		NetworkChatNode current;
		if (!m_nodes.TryGetValue(channel, out current) || current != node)
		{
			return;
		}
		foreach (var handler in GetConnectedHandlers(channel).ToArray())
		{
			handler(node);
		}
	}

	private static void OnMessageReceived(ChannelType channel, ChsContentItemDTO content)
	{
		var message = new Message
		{
			author = content.AuthorName,
			target = content.TargetName,
			message = content.Text,
			context = MessageContext.Chat
		};
		PlayerId.TryParse(content.AuthorId, out message.authorId);
		if (!string.IsNullOrEmpty(content.TargetId))
		{
			PlayerId.TryParse(content.TargetId, out message.targetId);
		}
		message.isSelf = !message.authorId.IsInvalid && message.authorId == Overlay.playerId;
		RecvMessage(channel, message);
	}

	private static List<Action<Message>> GetHandlers(ChannelType channel)
	{
		List<Action<Message>> handlers;
		if (!m_handlers.TryGetValue(channel, out handlers))
		{
			handlers = new List<Action<Message>>();
			m_handlers[channel] = handlers;
		}
		return handlers;
	}

	private static List<Action<NetworkChatNode>> GetConnectedHandlers(ChannelType channel)
	{
		List<Action<NetworkChatNode>> handlers;
		if (!m_connectedHandlers.TryGetValue(channel, out handlers))
		{
			handlers = new List<Action<NetworkChatNode>>();
			m_connectedHandlers[channel] = handlers;
		}
		return handlers;
	}

	private static List<Message> GetHistory(ChannelType channel)
	{
		List<Message> history;
		if (!m_history.TryGetValue(channel, out history))
		{
			history = new List<Message>();
			m_history[channel] = history;
		}
		return history;
	}
}
