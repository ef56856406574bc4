using System;
using System.Collections;
using Binding.Base;
using UnityEngine;

// The start countdown: 3, 2, 1, go, a second each, shown by the start screen (with its sounds); when it is
// over onFinishedEvent is raised. Stop cancels it.
public class UICountDownContext : BaseBindingBehaviourTarget
{
	public const int COUNTDOWN_SECONDS = 3;

	private readonly Binding.IntProperty m_count = new Binding.IntProperty(-1);
	private Coroutine m_countdown;

	public event Action onFinishedEvent;

	public float GetCountdownTime()
	{
		return COUNTDOWN_SECONDS;
	}

	public void DoStart()
	{
		Stop();
		if (!isActive)
		{
			owner.Add<UICountDownContext>();
		}
		m_countdown = StartCoroutine(Countdown());
	}

	public void Stop()
	{
		if (m_countdown != null)
		{
			StopCoroutine(m_countdown);
			m_countdown = null;
		}
		m_count.value = -1;
		UIStartContext start = owner != null ? owner.Get<UIStartContext>() : null;
		if (start != null && start.isActive)
		{
			start.Hide();
		}
		if (isActive)
		{
			Hide();
		}
	}

	private IEnumerator Countdown()
	{
		UIStartContext start = owner.Get<UIStartContext>();
		if (start == null || !start.isActive)
		{
			start = owner.Add<UIStartContext>();
		}
		for (int seconds = COUNTDOWN_SECONDS; seconds > 0; seconds--)
		{
			m_count.value = seconds;
			start.Play(seconds);
			yield return new WaitForSeconds(1f);
		}
		m_count.value = 0;
		start.Play(0);
		m_countdown = null;
		onFinishedEvent?.Invoke();
		yield return new WaitForSeconds(1f);
		if (m_countdown == null)
		{
			start.Hide();
			Hide();
		}
	}
}
