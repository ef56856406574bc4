using System;
using GameInput;

// A state with its own screens.
public class BaseGameState : BaseState
{
	// asked first when the player escapes; a handler that returns true takes the escape
	public static event Func<bool> escapeHandlers;

	public ContextOwner contextOwner { get; private set; }

	public override void OnInit()
	{
		base.OnInit();
		contextOwner = new ContextOwner(transform);
	}

	public override void OnEnter()
	{
		base.OnEnter();
	}

	public override void OnExit()
	{
		base.OnExit();
		contextOwner.HideAll();
	}

	// the escape goes to the handlers, then to the top screen; true when one of them took it
	public bool Escape()
	{
		if (escapeHandlers != null)
		{
			foreach (Func<bool> handler in escapeHandlers.GetInvocationList())
			{
				if (handler())
				{
					return true;
				}
			}
		}
		BaseContext top = contextOwner.topContext;
		return top != null && top.Escape();
	}

	protected virtual void Update()
	{
		InputManager input = InputManager.instance;
		if (input != null && !HotkeyManager.IsHokeyRegistered(ActionType.NavBack) && input.IsActionPressed(ActionType.NavBack))
		{
			Escape();
		}
	}
}
