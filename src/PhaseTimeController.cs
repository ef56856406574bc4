using UnityEngine;

// A phase from 0 to 1 over a length of time on a clock (forwards, or backwards when reversed): played once,
// looped or there and back; its value can be eased (smoothed at both ends).
public class PhaseTimeController
{
	private readonly PhaseControllerTimerMode m_timerMode;
	private readonly PhaseControllerWorkMode m_workMode;
	private readonly bool m_smooth;
	private float m_startTime;
	private bool m_playing;

	public float Length { get; set; }

	public bool IsReversed { get; set; }

	// the phase is running (a phase played once stops at its end)
	public bool IsActive
	{
		get
		{
			if (m_playing && m_workMode == PhaseControllerWorkMode.Once && Elapsed() >= Length)
			{
				m_playing = false;
			}
			return m_playing;
		}
	}

	public PhaseTimeController(PhaseControllerTimerMode timerMode, PhaseControllerWorkMode workMode, float length, bool smooth)
	{
		m_timerMode = timerMode;
		m_workMode = workMode;
		Length = length;
		m_smooth = smooth;
	}

	public void Reset()
	{
		m_playing = false;
		m_startTime = Now();
	}

	public void Play()
	{
		m_startTime = Now();
		m_playing = true;
	}

	public void Stop()
	{
		m_playing = false;
	}

	// the phase 0..1 (1..0 when reversed)
	public float Phase()
	{
		float t = Length > 0f ? Elapsed() / Length : 1f;
		switch (m_workMode)
		{
			case PhaseControllerWorkMode.Loop:
				t = Mathf.Repeat(t, 1f);
				break;
			case PhaseControllerWorkMode.PingPong:
				t = Mathf.PingPong(t, 1f);
				break;
			default:
				t = Mathf.Clamp01(t);
				break;
		}
		if (m_smooth)
		{
			t = t * t * (3f - 2f * t);
		}
		return IsReversed ? 1f - t : t;
	}

	// the phase scaled to a maximum
	public float getLaxitySlideFValue(float max)
	{
		return Phase() * max;
	}

	private float Elapsed()
	{
		return Mathf.Max(0f, Now() - m_startTime);
	}

	private float Now()
	{
		switch (m_timerMode)
		{
			case PhaseControllerTimerMode.ScaledTime:
				return Time.time;
			case PhaseControllerTimerMode.RealTime:
				return Time.realtimeSinceStartup;
			default:
				return Time.unscaledTime;
		}
	}
}
