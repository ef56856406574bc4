using UnityEngine;

// The free drone camera over a race: a popup state showing the drone camera screen; the car stays held while
// the drone flies. Closing the screen goes back to the pause menu.
[AddComponentMenu("Scripts/States/FreeDrone")]
public class FreeDroneState : BaseGameState
{
	private bool m_controlWasBlocked;

	public override bool isPopupState => true;

	public static void Show()
	{
		if (!(States.current is FreeDroneState))
		{
			States.Change<FreeDroneState>();
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		if (PlayerCarControl.instance != null)
		{
			m_controlWasBlocked = PlayerCarControl.instance.blockControl;
			PlayerCarControl.instance.SetBlockControl(true);
		}
		contextOwner.HideStackAndPush<UIFreeDroneCameraContext>();
	}

	public override void OnExit()
	{
		base.OnExit();
		if (PlayerCarControl.instance != null)
		{
			PlayerCarControl.instance.SetBlockControl(m_controlWasBlocked);
		}
	}
}
