using UnityEngine;

// A state of the game's state machine: a component of the scene's state machine object, enabled while it
// is the current state.
public class BaseState : MonoBehaviour
{
	internal bool m_initialized;

	// the state under a popup state
	public BaseState parent { get; internal set; }

	// a popup state runs over the current state instead of replacing it
	public virtual bool isPopupState => false;

	public virtual void OnInit()
	{
	}

	public virtual void OnEnter()
	{
	}

	public virtual void OnExit()
	{
	}
}
