using System;
using System.Collections;
using UnityEngine;

// Runs coroutines, delayed calls and per-frame handlers for code that has no object of its own.
public class TimeController : MonoBehaviour
{
	private static TimeController m_instance;

	public static event Action onUpdate;

	private static TimeController instance
	{
		get
		{
			if (m_instance == null)
			{
				var go = new GameObject(nameof(TimeController));
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<TimeController>();
			}
			return m_instance;
		}
	}

	public static Coroutine StartNow(IEnumerator routine)
	{
		return instance.StartCoroutine(routine);
	}

	public static void StopNow(Coroutine coroutine)
	{
		if (coroutine != null && m_instance != null)
		{
			m_instance.StopCoroutine(coroutine);
		}
	}

	public static IEnumerator RunCoroutine(IEnumerator routine)
	{
		instance.StartCoroutine(routine);
		return routine;
	}

	public static void RemoveCoroutine(IEnumerator routine)
	{
		if (routine != null && m_instance != null)
		{
			m_instance.StopCoroutine(routine);
		}
	}

	public static void AddCallback(float delay, Action callback)
	{
		StartNow(Delayed(delay, callback));
	}

	private static IEnumerator Delayed(float delay, Action callback)
	{
		yield return new WaitForSecondsRealtime(delay);
		callback.SafeCall();
	}

	private void Update()
	{
		onUpdate.SafeCall();
	}
}
