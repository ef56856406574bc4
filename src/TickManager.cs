using System;
using System.Collections.Generic;
using UnityEngine;

// Callbacks on the game's ticks, run by a hidden object: fixed-step callbacks in their order (and those
// registered with a rate, at that many calls a second), and early callbacks once a frame before anything
// else of the frame (network events, the multiplayer pre-simulation). A tag names the callback in logs.
public static class TickManager
{
	private class Entry
	{
		public Action callback;
		public int order;
		public string tag;
		// calls a second; 0 = every fixed step
		public float rate;
		public float accumulated;
		public bool removed;
	}

	// runs first among the scene's scripts
	[DefaultExecutionOrder(-10000)]
	private class Runner : MonoBehaviour
	{
		private void FixedUpdate()
		{
			FocusState.LatchFixedStep();
			RunEarlyOncePerFrame();
			RunFixed(Time.fixedDeltaTime);
		}

		private void Update()
		{
			RunEarlyOncePerFrame();
		}
	}

	private static readonly List<Entry> m_fixed = new List<Entry>();
	private static readonly List<Entry> m_early = new List<Entry>();
	private static Runner m_runner;
	private static int m_lastEarlyFrame = -1;
	private static bool m_isInterpolate = true;

	// car physics is drawn interpolated between fixed steps (console "SetInterpolate")
	public static bool isInterpolate
	{
		get { return m_isInterpolate; }
	}

	public static void ActivateInterpolateMode()
	{
		m_isInterpolate = true;
		GameLog.Print(AlertLevel.Notify, "System", "TickManager: interpolate mode");
	}

	public static void ActivateWithoutInterpolateMode()
	{
		m_isInterpolate = false;
		GameLog.Print(AlertLevel.Notify, "System", "TickManager: without interpolation");
	}

	public static void RegisterFixedUpdate(Action callback, int order = 0, string tag = null)
	{
		Register(m_fixed, callback, order, tag, 0f);
	}

	// a fixed-step callback called rate times a second
	public static void RegisterUpdate(Action callback, int rate, string tag = null)
	{
		Register(m_fixed, callback, 0, tag, Mathf.Max(1, rate));
	}

	public static void UnregisterFixedUpdate(Action callback)
	{
		Unregister(m_fixed, callback);
	}

	public static void RegisterEarlyUpdate(Action callback, int order = 0, string tag = null)
	{
		Register(m_early, callback, order, tag, 0f);
	}

	public static void UnregisterEarlyUpdate(Action callback)
	{
		Unregister(m_early, callback);
	}

	private static void Register(List<Entry> list, Action callback, int order, string tag, float rate)
	{
		if (callback == null)
			return;
		EnsureRunner();
		Unregister(list, callback);
		var entry = new Entry { callback = callback, order = order, tag = tag ?? string.Empty, rate = rate };
		int index = list.FindLastIndex(e => e.order <= order) + 1;
		list.Insert(index, entry);
	}

	private static void Unregister(List<Entry> list, Action callback)
	{
		list.RemoveAll(e =>
		{
			if (e.callback != callback)
				return false;
			e.removed = true;
			return true;
		});
	}

	private static void EnsureRunner()
	{
		if (m_runner != null)
			return;
		var go = new GameObject(nameof(TickManager));
		go.hideFlags = HideFlags.HideAndDontSave;
		UnityEngine.Object.DontDestroyOnLoad(go);
		m_runner = go.AddComponent<Runner>();
	}

	private static void RunEarlyOncePerFrame()
	{
		if (m_lastEarlyFrame == Time.frameCount)
			return;
		m_lastEarlyFrame = Time.frameCount;
		Run(m_early.ToArray(), 0f);
	}

	private static void RunFixed(float deltaTime)
	{
		Run(m_fixed.ToArray(), deltaTime);
	}

	private static void Run(Entry[] entries, float deltaTime)
	{
		foreach (Entry entry in entries)
		{
			// unregistered by a callback run before it in this tick
			if (entry.removed)
				continue;
			if (entry.rate > 0f)
			{
				entry.accumulated += deltaTime;
				float period = 1f / entry.rate;
				if (entry.accumulated < period)
					continue;
				entry.accumulated -= period;
				if (entry.accumulated > period)
					entry.accumulated = 0f;
			}
			try
			{
				entry.callback();
			}
			catch (Exception e)
			{
				GameLog.Print(AlertLevel.Error, "System", $"TickManager callback '{entry.tag}' failed: {e}");
			}
		}
	}
}
