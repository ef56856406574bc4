using System;

// Calls back once when a period has run out (by the time given to Update); Reset starts it again.
public class PeriodTimer
{
	private readonly float m_defaultPeriod;
	private readonly Action m_callback;
	private float m_period;
	private float m_elapsed;
	private bool m_fired;

	public PeriodTimer(float period, Action callback)
	{
		m_defaultPeriod = period;
		m_period = period;
		m_callback = callback;
	}

	public void Reset()
	{
		Reset(m_defaultPeriod);
	}

	public void Reset(float period)
	{
		m_period = period;
		m_elapsed = 0f;
		m_fired = false;
	}

	public void Update(float deltaTime)
	{
		if (m_fired)
		{
			return;
		}
		m_elapsed += deltaTime;
		if (m_elapsed >= m_period)
		{
			m_fired = true;
			m_callback?.Invoke();
		}
	}
}
