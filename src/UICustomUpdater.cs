using System;
using System.Collections.Generic;

// UI work that must run after the cameras have moved (nickname plates over cars): scripts register it
// each frame, and the UI camera's UICameraCustomUpdateCaller runs what was registered, once, in its LateUpdate.
public static class UICustomUpdater
{
	private static readonly List<Action> m_actions = new List<Action>();

	// runs at the next Update (an action registered twice in a frame runs once)
	public static void RegisterAction(Action action)
	{
		if (action != null && !m_actions.Contains(action))
			m_actions.Add(action);
	}

	public static void Update()
	{
		if (m_actions.Count == 0)
			return;
		Action[] actions = m_actions.ToArray();
		m_actions.Clear();
		foreach (Action action in actions)
			action.SafeCall();
	}

	public static void Clear()
	{
		m_actions.Clear();
	}
}
