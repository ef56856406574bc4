using System;
using System.Collections.Generic;

// The game's state machine. The states are components of the scene's state machine object; the main
// state is replaced by a change, popup states run over it until they are popped.
public static class States
{
	private static readonly List<BaseState> m_stack = new List<BaseState>();
	private static readonly Dictionary<Type, BaseState> m_states = new Dictionary<Type, BaseState>();

	public static event Action<BaseState> onStateActivate;

	public static BaseState current => Prune() > 0 ? m_stack[m_stack.Count - 1] : null;

	public static BaseState mainCurrent => Prune() > 0 ? m_stack[0] : null;

	// the states of a scene that is gone are left
	private static int Prune()
	{
		m_stack.RemoveAll(state => state == null);
		return m_stack.Count;
	}

	public static T State<T>() where T : BaseState
	{
		if (!m_states.TryGetValue(typeof(T), out BaseState state) || state == null)
		{
			state = UnityEngine.Object.FindObjectOfType<T>(true);
			if (state == null)
			{
				GameLog.Print(AlertLevel.Error, "System", $"States: no state {typeof(T).Name} in the scene", null);
				return null;
			}
			m_states[typeof(T)] = state;
		}
		if (!state.m_initialized)
		{
			state.m_initialized = true;
			state.OnInit();
		}
		return (T)state;
	}

	public static T Change<T>() where T : BaseState
	{
		T next = State<T>();
		if (next == null)
		{
			return null;
		}
		Prune();
		if (next.isPopupState && current != null)
		{
			next.parent = current;
		}
		else
		{
			while (m_stack.Count > 0)
			{
				Exit(m_stack[m_stack.Count - 1]);
			}
		}
		m_stack.Add(next);
		next.enabled = true;
		next.OnEnter();
		onStateActivate?.Invoke(next);
		return next;
	}

	// leaves the popup state, back to the state under it
	public static void Pop()
	{
		if (m_stack.Count < 2)
		{
			return;
		}
		Exit(current);
		onStateActivate?.Invoke(current);
	}

	private static void Exit(BaseState state)
	{
		m_stack.Remove(state);
		state.OnExit();
		state.enabled = false;
		state.parent = null;
	}
}
