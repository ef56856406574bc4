using DI;

// The Steam user stats of the player. The Steamworks stand-in has no user-stats service, so the values are
// kept where Steam would keep them for the player: in the player's own save (StatsModel.steamStats).
public class SteamStatsWorker : IStatsWorker
{
	// the prefs of the game now running (a restart of the game on other saves has other prefs)
	private GamePrefs m_prefs => DependencyInjector.Resolve<GamePrefs>();

	public void Init()
	{
	}

	public void SetStat(string key, int value)
	{
		SetStat(key, (float)value);
	}

	public void SetStat(string key, float value)
	{
		PrefsModels.StatsModel stats = m_prefs != null ? m_prefs.stats : null;
		if (stats == null)
			return;
		if (stats.steamStats.TryGetValue(key, out float current) && current == value)
			return;
		stats.steamStats[key] = value;
		stats.Save();
	}

	public void GetStat(string key, out int value)
	{
		GetStat(key, out float floatValue);
		value = (int)floatValue;
	}

	public void GetStat(string key, out float value)
	{
		PrefsModels.StatsModel stats = m_prefs != null ? m_prefs.stats : null;
		if (stats == null || !stats.steamStats.TryGetValue(key, out value))
			value = 0f;
	}

	public void ClearStats()
	{
		PrefsModels.StatsModel stats = m_prefs != null ? m_prefs.stats : null;
		if (stats == null)
			return;
		stats.steamStats.Clear();
		stats.Save();
	}
}
