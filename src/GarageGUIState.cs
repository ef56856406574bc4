using System;
using System.Reflection;
using UnityEngine;

// The garage: the main menu over the 3D view of the player's cars. Entering it leaves any race scene behind;
// a screen may be asked to open over the menu (GotoContext).
[AddComponentMenu("Scripts/States/Garage")]
public class GarageGUIState : BaseGameState
{
	private Type m_startContext;

	// from anywhere (a race, a room, the dyno stand) back to the garage
	public static void ExitToGarage()
	{
		var race = States.mainCurrent as BaseRaceModeState;
		if (!(States.current is GarageGUIState))
		{
			States.Change<GarageGUIState>();
		}
		if (race != null)
		{
			race.ForceExitRace();
		}
	}

	// the garage with a screen open over its menu (null: just the menu)
	public void GotoContext(Type contextType)
	{
		m_startContext = contextType;
		if (States.current == this)
		{
			OpenStartContext();
			return;
		}
		States.Change<GarageGUIState>();
	}

	// the garage's car is built and its visual loaded (nothing to wait for without a 3D view)
	public bool IsRaceCarLoaded()
	{
		GarageCar3dViewContext view = contextOwner.Get<GarageCar3dViewContext>();
		if (view == null)
		{
			return true;
		}
		RaceCar car = view.GetRaceCar();
		return car != null && car.IsVisualLoaded;
	}

	public override void OnEnter()
	{
		base.OnEnter();
		SceneLoadController.UnloadRaceScene();
		if (GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(false);
		}
		DayNightController.GetOrCreate();
		SoundController.PlayMusic(JukeBox.MusicSignal.Menu);
		contextOwner.Add<GarageCar3dViewContext>();
		// the garage screen finds its catalog ready (XDSRaceModeState preloads it the same way)
		contextOwner.Preload<UICarsCatalogContext>();
		contextOwner.Push<UIMainMenuContext>();
		GameEvents.OnGarageEnter.Invoke(new GameEvents.EventInfo());
		OpenStartContext();
	}

	private void OpenStartContext()
	{
		Type type = m_startContext;
		m_startContext = null;
		if (type == null || !typeof(BaseContext).IsAssignableFrom(type))
		{
			return;
		}
		typeof(ContextOwner).GetMethod(nameof(ContextOwner.HideStackAndPush), BindingFlags.Public | BindingFlags.Instance)
			.MakeGenericMethod(type).Invoke(contextOwner, null);
	}
}
