using System.Collections.Generic;
using System.Linq;
using PartyGames;

// The game's analytics events, reported to every analytics backend given at Init (Overlay.InitAnalyticsService).
// Events raised before Init wait and go out with it.
public static class AnalyticsService
{
	private static readonly List<ICommonGameAnalytics> m_services = new List<ICommonGameAnalytics>();
	private static readonly List<KeyValuePair<string, Dictionary<string, object>>> m_pending = new List<KeyValuePair<string, Dictionary<string, object>>>();
	private static bool m_inited;

	public static void Init(string userId, List<ICommonGameAnalytics> services)
	{
		m_services.Clear();
		if (services != null)
			m_services.AddRange(services.Where(s => s != null));
		foreach (ICommonGameAnalytics service in m_services)
			service.Init(userId);
		m_inited = true;

		foreach (KeyValuePair<string, Dictionary<string, object>> e in m_pending)
			Send(e.Key, e.Value);
		m_pending.Clear();
	}

	private static void Log(string eventName, Dictionary<string, object> parameters = null)
	{
		if (!m_inited)
		{
			m_pending.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, parameters));
			return;
		}
		Send(eventName, parameters);
	}

	private static void Send(string eventName, Dictionary<string, object> parameters)
	{
		foreach (ICommonGameAnalytics service in m_services)
			service.LogEvent(eventName, parameters);
	}

	public static void LogLaunchGame()
	{
		Log("launch_game");
	}

	public static void LogRetryRace(RaceMode raceMode)
	{
		Log("retry_race", new Dictionary<string, object> { { "mode", raceMode.ToString() } });
	}

	public static void LogUnlockCar(string carName)
	{
		Log("unlock_car", new Dictionary<string, object> { { "car", carName } });
	}

	public static void LogUnlockTrack(string trackName)
	{
		Log("unlock_track", new Dictionary<string, object> { { "track", trackName } });
	}

	public static void LogUnlockProfile(string carName, string profileName)
	{
		Log("unlock_profile", new Dictionary<string, object> { { "car", carName }, { "profile", profileName } });
	}

	public static void LogUnlockCustomizationItem(string partType, int partId)
	{
		Log("unlock_customization", new Dictionary<string, object> { { "type", partType }, { "id", partId } });
	}

	public static void EarnExp(int exp)
	{
		Log("earn_exp", new Dictionary<string, object> { { "exp", exp } });
	}

	public static void DynoTime(float seconds)
	{
		Log("dyno_time", new Dictionary<string, object> { { "seconds", seconds } });
	}

	public static void DynoChangedParams(ICollection<string> changedParams)
	{
		Log("dyno_changed_params", new Dictionary<string, object> { { "params", string.Join(",", changedParams) } });
	}

	public static void DynoWheelAngle(string carName, float angle)
	{
		Log("dyno_wheel_angle", new Dictionary<string, object> { { "car", carName }, { "angle", angle } });
	}

	public static void MultiplayerRoomSpawned(string subroomMode, string pointName)
	{
		Log("mp_room_spawned", new Dictionary<string, object> { { "mode", subroomMode }, { "point", pointName } });
	}

	public static void MultiplayerRoomStarted()
	{
		Log("mp_room_started");
	}

	public static void MultiplayerRoomCanceled()
	{
		Log("mp_room_canceled");
	}

	public static void MultiplayerRaceResult(bool isWin, string carName)
	{
		Log("mp_race_result", new Dictionary<string, object> { { "win", isWin }, { "car", carName } });
	}

	public static void OnBodyPaintClick()
	{
		Log("paint_body");
	}

	public static void OnInteriorPaintClick()
	{
		Log("paint_interior");
	}

	public static void OnSuspensionPaintClick()
	{
		Log("paint_suspension");
	}

	public static void OnGlassPaintClick()
	{
		Log("paint_glass");
	}

	public static void OnSmokePaintClick()
	{
		Log("paint_smoke");
	}
}
