using System.Collections.Generic;
using Binding;
using Binding.Base;
using GameInput;
using UnityEngine;

// Moves the selection of the registered screens with the navigation actions and submits it.
public class NavigationInputModule : MonoBehaviour
{
	private readonly List<BaseBindingBehaviourTarget> m_contexts = new List<BaseBindingBehaviourTarget>();

	public static NavigationInputModule instance { get; private set; }

	private void Awake()
	{
		instance = this;
	}

	public void RegisterContext(BaseBindingBehaviourTarget context)
	{
		if (!m_contexts.Contains(context))
		{
			m_contexts.Add(context);
		}
	}

	public void UnregisterContext(BaseBindingBehaviourTarget context)
	{
		m_contexts.Remove(context);
	}

	// clicks the selected element of the last registered screen
	public void Submit()
	{
		BaseBindingBehaviourTarget context = Current();
		if (context != null)
		{
			context.SubmitCurrentSelected();
		}
	}

	private BaseBindingBehaviourTarget Current()
	{
		for (int i = m_contexts.Count - 1; i >= 0; i--)
		{
			if (m_contexts[i] != null && m_contexts[i].isActive && m_contexts[i].IsAllowNavigation())
			{
				return m_contexts[i];
			}
		}
		return null;
	}

	private void Update()
	{
		InputManager input = InputManager.instance;
		BaseBindingBehaviourTarget context = Current();
		if (input == null || context == null)
		{
			return;
		}
		if (input.IsActionPressed(ActionType.NavLeft))
		{
			context.SelectionMove(NavigateDirection.Left);
		}
		else if (input.IsActionPressed(ActionType.NavRight))
		{
			context.SelectionMove(NavigateDirection.Right);
		}
		else if (input.IsActionPressed(ActionType.NavUp))
		{
			context.SelectionMove(NavigateDirection.Up);
		}
		else if (input.IsActionPressed(ActionType.NavDown))
		{
			context.SelectionMove(NavigateDirection.Down);
		}
	}
}
