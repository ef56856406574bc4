using System;
using System.Collections;
using System.Collections.Generic;
using DI;
using GameOverlay;
using UnityEngine;

// The player's session with the game's web backend: login with the platform's auth ticket (a session
// token, renewed when it runs out), and the sync of the saved profile (SyncPlayerProfileModel) with the
// backend's copy. GlobalModel.syncKey holds the backend revision the local profile matches: an empty key
// (a new or a lost save) takes the backend's copy, an equal key sends the local changes, and a key the
// backend has moved past takes the backend's copy. Multiplayer needs an authorized session.
public static class GameSync
{
	[Flags]
	public enum ConnectionError
	{
		None = 0,
		WebConfig = 1 << 0,
		Authorization = 1 << 1,
		Sync = 1 << 2,
		TokenDepleted = 1 << 3
	}

	private const float REAUTHORIZE_DELAY = 60f;
	private const float SYNC_DELAY = 30f;

	private static readonly WebApiClient m_apiClient = new WebApiClient();
	private static ConnectionError m_errors = ConnectionError.None;
	private static bool m_needSync;
	private static bool m_syncInProgress;
	private static float m_nextAuthorizeTime = float.MaxValue;
	private static float m_tokenExpireTime;
	private static float m_nextSyncTime;

	public static WebApiClient apiClient
	{
		get { return m_apiClient; }
	}

	public static bool isAuthorized
	{
		get { return !string.IsNullOrEmpty(m_apiClient.token) && Time.realtimeSinceStartup < m_tokenExpireTime; }
	}

	public static bool isAuthorizationInProgress { get; private set; }

	// the local profile changed: it is sent to the backend at the next sync
	public static void SetNeedSync()
	{
		m_needSync = true;
	}

	public static int GetConnectionErrorFlags()
	{
		ConnectionError errors = m_errors;
		if (WebConfigManager.status == QueryResultStatus.FAILED)
			errors |= ConnectionError.WebConfig;
		return (int)errors;
	}

	public static string GetCurrentSyncStateMessage()
	{
		return Overlay.instance.GetStateMessage(isAuthorized);
	}

	// the backend refused the token: the session is over until the next login
	public static void RaiseTokenDepletedState()
	{
		m_apiClient.token = string.Empty;
		m_errors |= ConnectionError.TokenDepleted;
		GameLog.Print(AlertLevel.Warning, "GameSync", "Session token depleted");
	}

	// log in again at the next update
	public static void ForceAuthorizeTime()
	{
		m_nextAuthorizeTime = 0f;
	}

	public static void TryEnterToMPZone(Action approvedAction, Action<string> disabledAction)
	{
		Overlay.instance.TryEnterToMPZone(isAuthorized, approvedAction, disabledAction);
	}

	// Login, then the profile sync (StartState).
	public static IEnumerator Sync()
	{
		if (!isAuthorized)
			yield return Authorize(20);

		if (!isAuthorized)
			yield break;

		yield return SyncProfile();
	}

	public static IEnumerator Authorize(int timeoutSeconds)
	{
		if (isAuthorizationInProgress)
		{
			while (isAuthorizationInProgress)
				yield return null;
			yield break;
		}

		isAuthorizationInProgress = true;
		m_nextAuthorizeTime = Time.realtimeSinceStartup + REAUTHORIZE_DELAY;
		float timeOut = Time.realtimeSinceStartup + timeoutSeconds;

		if (!Overlay.instance.IsSessionTicketValid())
			yield return Overlay.instance.GetAuthSessionTicket();

		var prms = new Dictionary<string, string>();
		string method = Overlay.instance.GetLoginCmd(prms);

		bool done = false;
		WebBackend.LoginAnswer login = null;
		Error error = null;
		m_apiClient.CallPost<WebBackend.LoginAnswer>(method, (answer, e) =>
		{
			login = answer;
			error = e;
			done = true;
		}, null, prms);

		while (!done && Time.realtimeSinceStartup < timeOut)
			yield return null;

		if (done && !error.isError && login != null && !string.IsNullOrEmpty(login.token))
		{
			m_apiClient.token = login.token;
			m_tokenExpireTime = Time.realtimeSinceStartup + login.tokenLifetime;
			m_errors &= ~(ConnectionError.Authorization | ConnectionError.TokenDepleted);
			m_nextAuthorizeTime = m_tokenExpireTime - REAUTHORIZE_DELAY;
			GameLog.Print(AlertLevel.Notify, "GameSync", $"Authorized as {login.playerId}");
		}
		else
		{
			m_apiClient.token = string.Empty;
			m_errors |= ConnectionError.Authorization;
			Overlay.instance.OnLoginError(error ?? new Error(Error.EType.Connection, "timeout"));
			GameLog.Print(AlertLevel.Error, "GameSync", "Authorization failed: " + (done ? error.ToString() : "timeout"));
		}

		isAuthorizationInProgress = false;
	}

	private static IEnumerator SyncProfile()
	{
		if (m_syncInProgress)
			yield break;
		m_syncInProgress = true;

		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		while (!prefs.ready)
			yield return null;

		bool done = false;
		WebBackend.ProfileAnswer remote = null;
		Error error = null;
		m_apiClient.CallPost<WebBackend.ProfileAnswer>(WebBackend.METHOD_PROFILE_GET, (answer, e) =>
		{
			remote = answer;
			error = e;
			done = true;
		}, null, null);
		while (!done)
			yield return null;

		if (error.isError || remote == null)
		{
			SyncFailed(error);
			yield break;
		}

		string localKey = prefs.globals.syncKey;
		bool remoteExists = !string.IsNullOrEmpty(remote.syncKey) && !string.IsNullOrEmpty(remote.data);
		if (remoteExists && (string.IsNullOrEmpty(localKey) || localKey != remote.syncKey))
		{
			// the backend has a profile this one does not match: take it
			if (SyncPlayerProfileModel.Apply(prefs, remote.data))
			{
				prefs.globals.syncKey = remote.syncKey;
				GameLog.Print(AlertLevel.Notify, "GameSync", $"Profile taken from the server, revision {remote.syncKey}");
			}
			else
			{
				GameLog.Print(AlertLevel.Error, "GameSync", "Server profile is unreadable; the local one is kept");
			}
			m_needSync = false;
		}
		else if (!remoteExists || m_needSync)
		{
			done = false;
			WebBackend.ProfileAnswer stored = null;
			var fields = new Dictionary<string, string> { { "data", SyncPlayerProfileModel.Collect(prefs) } };
			m_needSync = false;
			m_apiClient.CallPost<WebBackend.ProfileAnswer>(WebBackend.METHOD_PROFILE_SET, (answer, e) =>
			{
				stored = answer;
				error = e;
				done = true;
			}, null, fields);
			while (!done)
				yield return null;

			if (error.isError || stored == null)
			{
				m_needSync = true;
				SyncFailed(error);
				yield break;
			}
			prefs.globals.syncKey = stored.syncKey;
			GameLog.Print(AlertLevel.Notify, "GameSync", $"Profile sent to the server, revision {stored.syncKey}");
		}

		// setting the key saves the globals, which is not a change to send
		m_needSync = false;
		m_errors &= ~ConnectionError.Sync;
		m_nextSyncTime = Time.realtimeSinceStartup + SYNC_DELAY;
		m_syncInProgress = false;
	}

	private static void SyncFailed(Error error)
	{
		m_errors |= ConnectionError.Sync;
		if (error != null && error.type == Error.EType.Authorization)
		{
			RaiseTokenDepletedState();
			ForceAuthorizeTime();
		}
		m_nextSyncTime = Time.realtimeSinceStartup + SYNC_DELAY;
		m_syncInProgress = false;
	}

	// Drops the backend's profile and resets the local one (console "ClearPrefs").
	public static IEnumerator Clear()
	{
		while (m_syncInProgress)
			yield return null;
		m_syncInProgress = true;

		if (isAuthorized)
		{
			bool done = false;
			m_apiClient.CallPost<WebBackend.ProfileAnswer>(WebBackend.METHOD_PROFILE_CLEAR, (answer, e) => done = true, null, null);
			while (!done)
				yield return null;
		}

		SyncPlayerProfileModel.ClearGamePrefs();
		DependencyInjector.Resolve<GamePrefs>().globals.syncKey = string.Empty;
		m_needSync = true;
		m_syncInProgress = false;
	}

	// Called every frame (KeepAliveManager): renews the login when due and sends pending profile changes.
	public static void Update()
	{
		if (!Overlay.IsReady() || WebConfigManager.status != QueryResultStatus.SUCCESS || isAuthorizationInProgress)
			return;

		float now = Time.realtimeSinceStartup;
		if (now >= m_nextAuthorizeTime || (!string.IsNullOrEmpty(m_apiClient.token) && now >= m_tokenExpireTime))
		{
			TimeController.StartNow(Authorize(20));
			return;
		}

		if (m_needSync && isAuthorized && !m_syncInProgress && now >= m_nextSyncTime)
		{
			TimeController.StartNow(SyncProfile());
		}
	}
}
