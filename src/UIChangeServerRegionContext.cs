/*
 * Modal region picker. On activation it builds one list entry per available server, marks the
 * entry whose caption equals the saved current region and selects it. Selection changes move each
 * entry's highlight flag. A click or the submit hotkey applies the chosen region, only if it
 * differs from the saved one, and then hides the screen. The static reconnect flag is set by Show
 * before the push and read when the region is applied. Deactivation unsubscribes and clears both
 * collections, so each activation rebuilds the list.
 */
using System.Collections.Generic;
using Binding;
using Binding.Base;
using DI;

[GameHotkeyBlocker(true)]
[RaycastBlocker(true)]
public class UIChangeServerRegionContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Row data for one server: its URL, its unlocalized caption, and bindable display state filled
	/// in by the asynchronous callbacks.
	/// </summary>
	public class ServerRegionItem : BaseListElementData
	{
		private string m_url;

		private string m_serverNameNotLocalized;

		private StringProperty m_serverName = new StringProperty();

		private BoolProperty m_current = new BoolProperty();

		private BoolProperty m_isSelected = new BoolProperty();

		private BoolProperty m_inLobbyRooms = new BoolProperty();

		private IntProperty m_roomsCount = new IntProperty();

		private IntProperty m_usersCount = new IntProperty();

		private FloatProperty m_ping = new FloatProperty();

		public string serverUrl => m_url;

		public string serverName => m_serverName.value;

		public bool isCurrent => m_current.value;

		public string serverNameNotLocalized => m_serverNameNotLocalized;

		public ServerRegionItem(string serverCaption, string url, string lastRegion)
		{
			m_url = url;
			m_serverNameNotLocalized = serverCaption;
			string localizedServer = WebConfigManager.GetLocalizedServer(serverCaption);
			m_serverName.value = localizedServer;
			// The match is the case-sensitive string Equals, so the caption must not be null. A
			// matching entry also starts out selected.
			m_current.value = serverCaption.Equals(lastRegion);
			m_isSelected.value = m_current.value;
			m_inLobbyRooms.value = States.mainCurrent is MultiplayerPCState;
		}

		public void UpdatePing(float ping)
		{
			m_ping.value = ping;
		}

		public void UpdateRoomUserCount(int roomsCount, int usersCount)
		{
			m_roomsCount.value = roomsCount;
			m_usersCount.value = usersCount;
		}

		public void SetSelected(bool selected)
		{
			m_isSelected.value = selected;
		}
	}

	/// <summary>
	/// Static so that the value given to Show is still there when the pushed instance later applies
	/// the region.
	/// </summary>
	private static bool m_forceLobbyReconnect;

	private bool ENABLE_PING;

	/// <summary>
	/// Seconds between ping refreshes, measured against unscaled time.
	/// </summary>
	private float m_pingUpdatePeriod = 2f;

	private float m_currTime;

	[Dependency]
	private GamePrefs m_prefs;

	private ListProperty m_serversList = new ListProperty();

	private BoolProperty m_inLobbyRooms = new BoolProperty();

	/// <summary>
	/// Maps each entry to its unlocalized caption, which is the key passed to the region setter.
	/// </summary>
	private Dictionary<ServerRegionItem, string> m_serverNames = new Dictionary<ServerRegionItem, string>();

	public static void Show(ContextOwner owner, bool lobbyReconnect = true)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UIChangeServerRegionContext.Show", "owner");
			return;
		}
		m_forceLobbyReconnect = lobbyReconnect;
		owner.Push<UIChangeServerRegionContext>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		InitList();
		m_serversList.OnSelectionChanged += OnListSelectionChangedHandler;
		m_serversList.OnClick += OnClickHandler;
		m_inLobbyRooms.value = States.mainCurrent is MultiplayerPCState;
		if (ENABLE_PING)
		{
			TimeController.onUpdate += OnUpdateHandler;
			m_currTime = UnityEngine.Time.unscaledTime;
		}
	}

	protected override void OnDeactivate()
	{
		m_serversList.OnSelectionChanged -= OnListSelectionChangedHandler;
		m_serversList.OnClick -= OnClickHandler;
		if (ENABLE_PING)
		{
			TimeController.onUpdate -= OnUpdateHandler;
		}
		m_serverNames.Clear();
		m_serversList.Clear();
		base.OnDeactivate();
	}

	private void OnUpdateHandler()
	{
		// For example, with m_currTime 10 and a period of 2, the next refresh happens on the first
		// update after unscaled time passes 12. Using unscaled time keeps the refresh going when
		// the time scale is changed.
		if (m_currTime + m_pingUpdatePeriod < UnityEngine.Time.unscaledTime)
		{
			m_currTime = UnityEngine.Time.unscaledTime;
			for (int i = 0; i < m_serversList.count; i++)
			{
				// The periodic refresh only re-pings; room and user counts are requested once,
				// when the list is built.
				UpdateServerRegionInfo(m_serversList[i] as ServerRegionItem, updatePing: true, updateRoomsUsersCount: false);
			}
		}
	}

	private void InitList()
	{
		foreach (KeyValuePair<string, string> availableServer in WebConfigManager.availableServers)
		{
			ServerRegionItem serverRegionItem = new ServerRegionItem(availableServer.Key, availableServer.Value, m_prefs.globals.currentRegion);
			// At build time only room and user counts are requested; pings come from the update
			// handler.
			UpdateServerRegionInfo(serverRegionItem, updatePing: false);
			m_serverNames.Add(serverRegionItem, availableServer.Key);
			m_serversList.Add(serverRegionItem);
		}
		m_serversList.Selection(GetCurrentServerRegion(), true);
	}

	private void UpdateServerRegionInfo(ServerRegionItem item, bool updatePing = true, bool updateRoomsUsersCount = true)
	{
		if (item == null)
		{
			return;
		}
		if (updatePing)
		{
			NetworkRequestsUtils.CheckPing(item.serverUrl, delegate(float ping)
			{
				item.UpdatePing(ping);
			});
		}
		if (updateRoomsUsersCount)
		{
			NetworkRequestsUtils.GetRoomsUsersCount(item.serverUrl, delegate(int roomsCount, int usersCount)
			{
				item.UpdateRoomUserCount(roomsCount, usersCount);
			});
		}
	}

	private ServerRegionItem GetCurrentServerRegion()
	{
		// Returns the first entry that started as the saved region, or null if none matched.
		return m_serversList.Find((BaseListElementData item) => (item as ServerRegionItem).isCurrent) as ServerRegionItem;
	}

	private void OnListSelectionChangedHandler(BaseListElementData baseListElement)
	{
		for (int i = 0; i < m_serversList.count; i++)
		{
			ServerRegionItem serverRegionItem = m_serversList[i] as ServerRegionItem;
			if (serverRegionItem != null)
			{
				// Compares by reference, so only the entry passed in ends up flagged as selected.
				serverRegionItem.SetSelected(m_serversList[i] == baseListElement);
			}
		}
	}

	private void ChangeRegionAndQuit(ServerRegionItem item)
	{
		if (item != null)
		{
			string text = m_prefs.globals.currentRegion;
			// Uses the unlocalized caption, and falls back to the displayed name only when the
			// caption is empty.
			string text2 = (string.IsNullOrEmpty(m_serverNames[item]) ? item.serverName : m_serverNames[item]);
			if (!text.Equals(text2))
			{
				// The reconnect flag set by Show decides whether the lobby connection is forced to
				// reconnect.
				WebConfigManager.SetMultiplayerMasterServerUrl(text2, m_forceLobbyReconnect, true);
			}
		}
		// Hides in every case, including a null item or an unchanged region.
		Hide();
	}

	private void OnClickHandler(BaseListElementData baseListElement)
	{
		ChangeRegionAndQuit(baseListElement as ServerRegionItem);
	}

	[GameHotkey(GameInput.ActionType.NavSelectBtnA, false, false)]
	public void NavigationSubmit()
	{
		ChangeRegionAndQuit(m_serversList.GetSelected() as ServerRegionItem);
	}

	[GameHotkey(GameInput.ActionType.NavCancelBtnB, false, false)]
	public void NavigationClose()
	{
		Hide();
	}

	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	public void NavDown()
	{
		// Moves the selection one index down; a change fires OnListSelectionChangedHandler, which
		// updates the highlight flags.
		m_serversList.Selection(m_serversList.GetSelectedIndex() + 1, true);
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	public void NavUp()
	{
		m_serversList.Selection(m_serversList.GetSelectedIndex() - 1, true);
	}
}
