using UnityEngine;

// The pause menu over a race (or over the dyno stand): a popup state showing the in-game menu; a single
// player race is paused while it is open.
[AddComponentMenu("Scripts/States/InGameMenu")]
public class InGameMenuState : BaseGameState
{
	private bool m_paused;

	private bool m_controlWasBlocked;

	public override bool isPopupState => true;

	public static void Show()
	{
		if (!(States.current is InGameMenuState))
		{
			States.Change<InGameMenuState>();
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		var race = States.mainCurrent as BaseRaceModeState;
		m_paused = race == null || !race.raceMode.IsNetworkRace();
		if (m_paused && GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(true);
		}
		if (SoundController.instance != null)
		{
			SoundController.instance.fxAudioPause = true;
		}
		if (PlayerCarControl.instance != null)
		{
			m_controlWasBlocked = PlayerCarControl.instance.blockControl;
			PlayerCarControl.instance.SetBlockControl(true);
		}
		contextOwner.HideStackAndPush<UIInGameMenuContext>();
	}

	public override void OnExit()
	{
		base.OnExit();
		if (m_paused && GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(false);
		}
		m_paused = false;
		if (SoundController.instance != null)
		{
			SoundController.instance.fxAudioPause = false;
		}
		if (PlayerCarControl.instance != null)
		{
			PlayerCarControl.instance.SetBlockControl(m_controlWasBlocked);
		}
		// a photo session opened from the menu leaves the photo camera on: the camera before it comes back
		if (CameraSwitch.instance != null && CameraSwitch.instance.cameraType == CameraSwitch.ECameraType.PhotoSession)
		{
			CameraSwitch.instance.ActivateLastSavedCam();
		}
	}
}
