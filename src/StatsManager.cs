using System;
using DB;
using DI;
using GameOverlay;

// The player's achievement statistics, kept by the platform's stats worker (Steam user stats) under the
// EStats names: counters the game increments, maxima it raises, and drift totals on special cars and tracks.
public static class StatsManager
{
	public enum EStats
	{
		None = 0,

		// drift achievements (BaseDriftAchievement.AchievementType)
		ATSpeed,
		ATSideChange,
		ATAngle,
		ATAccuracy,
		ATQuality,
		ATBackward,
		ATClippingZone,
		ATClippingPoint,

		// race cups
		CupsGold,
		CupsSilver,
		CupsBronze,
		CupsAllGold,

		// totals
		DriftScore,
		DriftDistance,
		Travel,
		ProfileLevel,
		StylishDrift,

		// multiplayer
		MpWins,
		MpFriendWins,
		WeatherHindrance,
		QuantityQuality,

		// drift points on special tracks and cars
		WinterDrift,
		Voodoo,
		DriftGuardian,

		// events
		HalloweenWin
	}

	private const string WINTERFALL_TRACK = "winterfall";
	private const string VOODOO_CAR = "voodoo";
	private const string CAMARO_CAR = "camaro";

	private static IStatsWorker m_worker;

	private static IStatsWorker worker
	{
		get
		{
			if (m_worker == null)
				Init();
			return m_worker;
		}
	}

	// makes the platform's stats worker (StartState); a use before that makes it too
	public static void Init()
	{
		if (m_worker != null)
			return;
		m_worker = Overlay.instance.CreateStatsWorker();
		m_worker.Init();
	}

	public static void SetStat(EStats stat, int value)
	{
		if (stat != EStats.None)
			worker.SetStat(stat.ToString(), value);
	}

	public static void SetStat(EStats stat, float value)
	{
		if (stat != EStats.None)
			worker.SetStat(stat.ToString(), value);
	}

	public static void GetStat(EStats stat, out int value)
	{
		value = 0;
		if (stat != EStats.None)
			worker.GetStat(stat.ToString(), out value);
	}

	public static void GetStat(EStats stat, out float value)
	{
		value = 0f;
		if (stat != EStats.None)
			worker.GetStat(stat.ToString(), out value);
	}

	public static void AddToStat(EStats stat, int value)
	{
		if (stat == EStats.None || value == 0)
			return;
		GetStat(stat, out int current);
		SetStat(stat, current + value);
	}

	public static void AddToStat(EStats stat, float value)
	{
		if (stat == EStats.None || value == 0f)
			return;
		GetStat(stat, out float current);
		SetStat(stat, current + value);
	}

	public static void IncStat(EStats stat)
	{
		AddToStat(stat, 1);
	}

	// raises the stat to the value if it is lower
	public static void TrySetMaxStat(EStats stat, int value)
	{
		GetStat(stat, out int current);
		if (value > current)
			SetStat(stat, value);
	}

	public static string GetStatAsString(EStats stat, string format)
	{
		GetStat(stat, out float value);
		return value.ToString(format, UIUtils.numbersFormatter);
	}

	public static void ClearStats()
	{
		worker.ClearStats();
	}

	public static bool IsWinterfallTrackActive()
	{
		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		string track = DependencyInjector.Resolve<BaseModel>().GetNameById<DB.Meta.Track>(prefs.globals.lastTrackId);
		return Contains(track, WINTERFALL_TRACK);
	}

	public static bool IsVoodoActive()
	{
		return Contains(CurrentCarName(), VOODOO_CAR);
	}

	public static bool IsCamaroActive()
	{
		return Contains(CurrentCarName(), CAMARO_CAR);
	}

	private static string CurrentCarName()
	{
		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		return DependencyInjector.Resolve<BaseModel>().GetNameById<DB.Meta.PlayerCar>(prefs.globals.lastCarId);
	}

	private static bool Contains(string name, string part)
	{
		return !string.IsNullOrEmpty(name) && name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
	}
}
