using System;
using System.Collections;
using System.Collections.Generic;
using DI;
using SimpleJSON;
using UnityEngine;

// The web config the game asks its backend for at start (StartState): the multiplayer regions and their
// SmartFox master-server addresses, cross-platform play, the CDN root and the server-side texts. It keeps the
// player's region (GlobalModel.currentRegion) and tells the lobby when it changes. The last config received
// is kept in PlayerPrefs (GamePrefs.WebConfigKey), so the regions are known even when the backend is not.
public static class WebConfigManager
{
	private const float REQUEST_TIMEOUT = 10f;

	private static int m_platformMask;
	private static WebBackend.Config m_config;
	private static readonly Dictionary<string, string> m_availableServers = new Dictionary<string, string>();
	private static string m_currentServer = string.Empty;

	public static QueryResultStatus status { get; private set; } = QueryResultStatus.NONE;

	// the new region's name, after the player or an invitation changed it
	public static Action<string> changeRegionAction;

	// region name -> master-server address ("sfs://host:port")
	public static Dictionary<string, string> availableServers
	{
		get { return m_availableServers; }
	}

	public static bool ServerAllowCrossPlatform
	{
		get { return m_config != null && m_config.allowCrossPlatform; }
	}

	// the platforms whose players this one may meet (a UserPlatform mask)
	public static int CrossPlatformMask
	{
		get { return m_config != null && m_config.allowCrossPlatform ? m_config.crossPlatformMask : m_platformMask; }
	}

	public static string CdnRootUrl
	{
		get { return m_config != null ? m_config.cdnRoot : string.Empty; }
	}

	// the master-server address of the current region ("sfs://host:port")
	public static string MultiplayerMasterServerUrl
	{
		get
		{
			string url;
			return m_availableServers.TryGetValue(m_currentServer, out url) ? url : string.Empty;
		}
	}

	// the platforms the request is made for
	public static void UpdateWebConfigMask(int platformMask)
	{
		m_platformMask = platformMask;
	}

	public static IEnumerator TryInit()
	{
		status = QueryResultStatus.IN_PROGRESS;

		bool done = false;
		WebBackend.Config received = null;
		GameOverlay.Error error = null;
		var fields = new Dictionary<string, string> { { "platformMask", m_platformMask.ToString() } };
		GameSync.apiClient.CallPost<WebBackend.Config>(WebBackend.METHOD_CONFIG, (config, e) =>
		{
			received = config;
			error = e;
			done = true;
		}, null, fields);

		float timeOut = Time.realtimeSinceStartup + REQUEST_TIMEOUT;
		while (!done && Time.realtimeSinceStartup < timeOut)
			yield return null;

		if (done && !error.isError && received != null)
		{
			PlayerPrefs.SetString(GamePrefs.WebConfigKey, JSON.Serialize(received));
			ApplyConfig(received);
			status = QueryResultStatus.SUCCESS;
			GameLog.Print(AlertLevel.Notify, "GameSync", $"Web config received: {m_availableServers.Count} server(s), region {m_currentServer}");
		}
		else
		{
			string cached = PlayerPrefs.GetString(GamePrefs.WebConfigKey, string.Empty);
			if (!string.IsNullOrEmpty(cached))
				ApplyConfig(JSON.Parse<WebBackend.Config>(cached));
			status = QueryResultStatus.FAILED;
			GameLog.Print(AlertLevel.Error, "GameSync", "Web config request failed: " + (done ? error.ToString() : "timeout"));
		}
	}

	private static void ApplyConfig(WebBackend.Config config)
	{
		if (config == null)
			return;
		m_config = config;
		m_availableServers.Clear();
		if (config.servers != null)
		{
			foreach (KeyValuePair<string, string> server in config.servers)
				m_availableServers[server.Key] = server.Value;
		}

		// the saved region if the config still has it, else the config's default
		string region = prefs != null ? prefs.globals.currentRegion : null;
		if (string.IsNullOrEmpty(region) || !m_availableServers.ContainsKey(region))
			region = config.defaultServer;
		if (!m_availableServers.ContainsKey(region ?? string.Empty))
			region = m_availableServers.Count > 0 ? new List<string>(m_availableServers.Keys)[0] : string.Empty;
		SetCurrent(region, false);
	}

	// the region's text: the backend's translation if it sent one, else the name itself
	public static string GetLocalizedServer(string caption)
	{
		if (string.IsNullOrEmpty(caption))
			return string.Empty;
		string text;
		if (m_config != null && m_config.localized != null && m_config.localized.TryGetValue(caption, out text) && !string.IsNullOrEmpty(text))
			return text;
		return caption;
	}

	// the current region's name
	public static string GetCurrentServer()
	{
		return m_currentServer;
	}

	public static void SetMultiplayerMasterServerUrl(string region, bool forceLobbyReconnect = false, bool selectedByPlayer = false)
	{
		if (string.IsNullOrEmpty(region) || !m_availableServers.ContainsKey(region))
		{
			GameLog.Print(AlertLevel.Warning, "Multiplayer", $"Unknown server region '{region}'");
			return;
		}
		if (region == m_currentServer)
			return;

		SetCurrent(region, selectedByPlayer);
		GameLog.Print(AlertLevel.Notify, "Multiplayer", $"Server region changed to {region} ({MultiplayerMasterServerUrl})");
		changeRegionAction.SafeCall(region);

		if (forceLobbyReconnect && SyncMultiplayer.NetworkController.IsActive)
		{
			SyncMultiplayer.NetworkController.LobbyExit();
			SyncMultiplayer.NetworkController.LobbyEnter();
		}
	}

	private static void SetCurrent(string region, bool selectedByPlayer)
	{
		m_currentServer = region ?? string.Empty;
		GamePrefs gamePrefs = prefs;
		if (gamePrefs == null || !gamePrefs.ready || string.IsNullOrEmpty(m_currentServer))
			return;
		if (gamePrefs.globals.currentRegion != m_currentServer)
		{
			gamePrefs.globals.currentRegion = m_currentServer;
			gamePrefs.globals.Save();
		}
		if (selectedByPlayer)
		{
			gamePrefs.stats.serversStats.TryGetValue(m_currentServer, out int chosen);
			gamePrefs.stats.serversStats[m_currentServer] = chosen + 1;
			gamePrefs.stats.Save();
		}
	}

	private static GamePrefs prefs
	{
		get { return DependencyInjector.Resolve<GamePrefs>(); }
	}
}
