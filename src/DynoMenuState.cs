using System;
using UnityEngine;

// The dyno stand between test drives: it shows over the race scene of the test drive; a test drive starts
// DynoRaceModeState again on the same scene, and leaving goes to the garage (with the screen to open there).
[AddComponentMenu("Scripts/States/DynoMenu")]
public class DynoMenuState : BaseGameState
{
	// the screen the garage opens when the stand is left (null: the main menu)
	public Type startContextOnExitToGarage { get; set; }

	public UIDynostandContext context { get; private set; }

	public override void OnEnter()
	{
		base.OnEnter();
		if (GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(false);
		}
		context = contextOwner.HideStackAndPush<UIDynostandContext>();
	}

	public override void OnExit()
	{
		// the stand made its own car for this state
		if (context != null && context.userCar != null)
		{
			Destroy(context.userCar.gameObject);
		}
		base.OnExit();
	}
}
