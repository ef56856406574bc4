// Adds to a player statistic in batches: the deltas are summed and sent once they reach the threshold (or
// when asked to send what there is).
public class StatsCachedUpdater
{
	private readonly StatsManager.EStats m_stat;
	private readonly float m_threshold;
	private float m_cached;

	public StatsCachedUpdater(StatsManager.EStats stat, int threshold)
	{
		m_stat = stat;
		m_threshold = threshold;
	}

	public float cached => m_cached;

	public void AddDelta(float delta)
	{
		if (delta <= 0f)
		{
			return;
		}
		m_cached += delta;
		if (m_cached >= m_threshold)
		{
			SendCurrentToStat();
		}
	}

	public void SendCurrentToStat()
	{
		if (m_cached <= 0f)
		{
			return;
		}
		StatsManager.AddToStat(m_stat, m_cached);
		m_cached = 0f;
	}
}
