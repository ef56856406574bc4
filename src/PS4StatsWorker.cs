/*
 * Stores named stats as floats in the GamePrefs fourStats dictionary and saves after each change
 * or clear. Init must run first to resolve GamePrefs, and the int overloads go through the float
 * ones.
 */
using DI;


public class PS4StatsWorker : IStatsWorker
{
	private GamePrefs m_prefs;

	public void Init()
	{
		m_prefs = DependencyInjector.Resolve<GamePrefs>();
	}

	public void SetStat(string key, int value)
	{
		SetStat(key, (float)value);
	}

	public void SetStat(string key, float value)
	{
		float curValue = 0;
		GetStat(key, out curValue);

		// An unchanged value is not written or saved; since a missing key reads as 0, setting 0 on
		// a missing key adds nothing.
		if (value == curValue)
		{
			return;
		}

		m_prefs.stats.fourStats[key] = value;
		m_prefs.stats.Save();
	}

	public void GetStat(string key, out int value)
	{
		float intermediateValue;
		GetStat(key, out intermediateValue);

		// The cast truncates toward zero, so a stored 2.9 reads as 2.
		value = (int)intermediateValue;
	}

	public void GetStat(string key, out float value)
	{
		if (!m_prefs.stats.fourStats.TryGetValue(key, out value))
		{
			value = 0;
		}
	}

	public void ClearStats()
	{
		m_prefs.stats.fourStats.Clear();
		m_prefs.stats.Save();
	}
}
