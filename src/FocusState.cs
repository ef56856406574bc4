using System;

// Whether the game's window has the focus. KeepAliveManager passes the application focus messages on;
// the game mutes its sound and stops reading input and force feedback while it is in the background.
public static class FocusState
{
	private static bool m_isActive = true;
	private static bool m_fixedActive = true;

	// the new focus, after a change
	public static event Action<bool> onChanged;

	public static bool IsActive
	{
		get { return m_isActive; }
	}

	// the focus as the current fixed step sees it: a change takes effect from the next fixed step, so
	// that a step never reads input half focused (TickManager latches it)
	public static bool IsRealFixedActive
	{
		get { return m_fixedActive && m_isActive; }
	}

	public static void SetFocus(bool focus)
	{
		if (m_isActive == focus)
			return;
		m_isActive = focus;
		GameLog.Print(AlertLevel.Notify, "System", focus ? "Application focused" : "Application lost focus");
		onChanged?.Invoke(focus);
	}

	// called by TickManager at the start of each fixed step
	public static void LatchFixedStep()
	{
		m_fixedActive = m_isActive;
	}
}
