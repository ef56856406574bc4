// Stand-in for the game's web backend (web config, login, profile sync, reports), which is a game server and is
// not rebuilt here. It runs in this process and answers WebApiClient's calls: the web config comes from
// Resources/WebBackend/config (its multiplayer region is this machine), a login needs a Steam user id and an
// auth ticket and gives a session token that runs out after the config's tokenLifetime, and what the
// backend keeps (player profiles, reports) lives in persistentDataPath/WebBackend, so it outlasts a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SimpleJSON;
using UnityEngine;
using WebApiModels.Enums;

public static class WebBackend
{
	public const string METHOD_CONFIG = "config";
	public const string METHOD_LOGIN = "login";
	public const string METHOD_PING = "ping";
	public const string METHOD_PROFILE_GET = "profile/get";
	public const string METHOD_PROFILE_SET = "profile/set";
	public const string METHOD_PROFILE_CLEAR = "profile/clear";
	public const string METHOD_REPORT = "report/complaintReport";

	private const string CONFIG_RESOURCE = "WebBackend/config";

	// what a call gets back
	public struct Answer
	{
		public WebApiResultCode code;
		public string message;
		public string json;

		public Answer(WebApiResultCode code, string message, string json = "{}")
		{
			this.code = code;
			this.message = message;
			this.json = json;
		}
	}

	// the web config as the backend keeps it
	public class Config
	{
		public string defaultServer = string.Empty;
		public Dictionary<string, string> servers = new Dictionary<string, string>();
		public Dictionary<string, string> localized = new Dictionary<string, string>();
		public bool allowCrossPlatform;
		public int crossPlatformMask;
		public string cdnRoot = string.Empty;
		public float tokenLifetime = 3600f;
	}

	public class LoginAnswer
	{
		public string token = string.Empty;
		public string playerId = string.Empty;
		public float tokenLifetime;
	}

	public class ProfileAnswer
	{
		public string syncKey = string.Empty;
		public string data = string.Empty;
	}

	private class Session
	{
		public string playerId;
		public float expireTime;
	}

	private class StoredProfile
	{
		public int revision;
		public string data = string.Empty;
	}

	private static readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
	private static Config m_config;
	private static int m_reportsCount;

	// the backend's own folder; made on first use
	private static string folder
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, "WebBackend");
			Directory.CreateDirectory(path);
			return path;
		}
	}

	private static Config config
	{
		get
		{
			if (m_config == null)
			{
				TextAsset asset = Resources.Load<TextAsset>(CONFIG_RESOURCE);
				m_config = asset != null ? JSON.Parse<Config>(asset.text) : null;
				m_config = m_config ?? new Config();
			}
			return m_config;
		}
	}

	// One call: the method name, the session token (empty before login) and the posted fields and files.
	public static Answer Handle(string method, string token, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
	{
		fields = fields ?? new Dictionary<string, string>();
		try
		{
			switch (method)
			{
				case METHOD_PING:
					return new Answer(WebApiResultCode.Ok, string.Empty);
				case METHOD_CONFIG:
					return GetConfig(fields);
				case METHOD_LOGIN:
					return Login(fields);
			}

			Session session;
			if (string.IsNullOrEmpty(token) || !m_sessions.TryGetValue(token, out session))
				return new Answer(WebApiResultCode.NotAuthorized, "no session");
			if (Time.realtimeSinceStartup > session.expireTime)
			{
				m_sessions.Remove(token);
				return new Answer(WebApiResultCode.NotAuthorized, "session token ran out");
			}

			switch (method)
			{
				case METHOD_PROFILE_GET:
					return GetProfile(session);
				case METHOD_PROFILE_SET:
					return SetProfile(session, fields);
				case METHOD_PROFILE_CLEAR:
					return ClearProfile(session);
				case METHOD_REPORT:
					return StoreReport(session, fields, files);
			}
			return new Answer(WebApiResultCode.UnknownMethod, "unknown method " + method);
		}
		catch (Exception e)
		{
			return new Answer(WebApiResultCode.ServerError, e.Message);
		}
	}

	private static Answer GetConfig(Dictionary<string, string> fields)
	{
		int platformMask;
		if (!fields.TryGetValue("platformMask", out string maskText) || !int.TryParse(maskText, out platformMask) || platformMask == 0)
			return new Answer(WebApiResultCode.BadRequest, "no platform mask");
		return new Answer(WebApiResultCode.Ok, string.Empty, JSON.Serialize(config));
	}

	private static Answer Login(Dictionary<string, string> fields)
	{
		fields.TryGetValue("steamUserId", out string steamUserId);
		fields.TryGetValue("authSessionTicket", out string ticket);
		if (string.IsNullOrEmpty(steamUserId) || !ulong.TryParse(steamUserId, out ulong uid) || uid == 0)
			return new Answer(WebApiResultCode.BadRequest, "no user id");
		if (string.IsNullOrEmpty(ticket))
			return new Answer(WebApiResultCode.NotAuthorized, "no auth ticket");

		string token = Guid.NewGuid().ToString("N");
		m_sessions[token] = new Session { playerId = steamUserId, expireTime = Time.realtimeSinceStartup + config.tokenLifetime };
		var answer = new LoginAnswer { token = token, playerId = steamUserId, tokenLifetime = config.tokenLifetime };
		return new Answer(WebApiResultCode.Ok, string.Empty, JSON.Serialize(answer));
	}

	private static string ProfilePath(Session session)
	{
		string dir = Path.Combine(folder, "profiles");
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, session.playerId + ".json");
	}

	private static StoredProfile ReadProfile(Session session)
	{
		string path = ProfilePath(session);
		if (!File.Exists(path))
			return null;
		return JSON.Parse<StoredProfile>(File.ReadAllText(path, Encoding.UTF8));
	}

	private static Answer GetProfile(Session session)
	{
		StoredProfile profile = ReadProfile(session);
		var answer = new ProfileAnswer();
		if (profile != null)
		{
			answer.syncKey = profile.revision.ToString();
			answer.data = profile.data;
		}
		return new Answer(WebApiResultCode.Ok, string.Empty, JSON.Serialize(answer));
	}

	private static Answer SetProfile(Session session, Dictionary<string, string> fields)
	{
		if (!fields.TryGetValue("data", out string data) || string.IsNullOrEmpty(data))
			return new Answer(WebApiResultCode.BadRequest, "no profile data");
		StoredProfile profile = ReadProfile(session) ?? new StoredProfile();
		profile.revision++;
		profile.data = data;
		File.WriteAllText(ProfilePath(session), JSON.Serialize(profile), Encoding.UTF8);
		var answer = new ProfileAnswer { syncKey = profile.revision.ToString(), data = string.Empty };
		return new Answer(WebApiResultCode.Ok, string.Empty, JSON.Serialize(answer));
	}

	private static Answer ClearProfile(Session session)
	{
		string path = ProfilePath(session);
		if (File.Exists(path))
			File.Delete(path);
		return new Answer(WebApiResultCode.Ok, string.Empty);
	}

	private static Answer StoreReport(Session session, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
	{
		if (!fields.ContainsKey("to") || !fields.ContainsKey("reasonType"))
			return new Answer(WebApiResultCode.BadRequest, "no reported player or reason");

		string dir = Path.Combine(folder, "reports");
		Directory.CreateDirectory(dir);
		string name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}_{session.playerId}_{++m_reportsCount}";
		var report = new Dictionary<string, string>(fields) { ["reporter"] = session.playerId };
		File.WriteAllText(Path.Combine(dir, name + ".json"), JSON.Serialize(report), Encoding.UTF8);
		if (files != null)
		{
			foreach (KeyValuePair<string, byte[]> file in files)
			{
				if (file.Value != null)
					File.WriteAllBytes(Path.Combine(dir, name + "_" + file.Key + ".bin"), file.Value);
			}
		}
		return new Answer(WebApiResultCode.Ok, string.Empty);
	}
}
