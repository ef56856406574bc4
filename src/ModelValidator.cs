using System.Collections.Generic;
using GameOverlay;
using UnityEngine;

// Tells whether the running game is the unmodified one (StartState, after the engine start). A game
// with a mod loader (BepInEx) runs modified code and data: its modelName names the loaded mods and goes
// into the rooms it creates, and only games with the same modelName may join them; an unmodified game has
// an empty modelName and is valid.
public static class ModelValidator
{
	private const string MOD_MANAGER_OBJECT = "BepInEx_Manager";
	private const string MOD_LOADER_NAME = "BepInEx";

	public static bool isValid { get; private set; } = true;

	public static string modelName { get; private set; } = string.Empty;

	public static void ValidateModel()
	{
		var mods = new List<string>();
		GameObject manager = GameObject.Find(MOD_MANAGER_OBJECT);
		if (manager != null)
		{
			foreach (Component component in manager.GetComponents<Component>())
			{
				if (component != null && !(component is Transform))
					mods.Add(component.GetType().Name);
			}
		}
		bool loaderFound = Overlay.instance != null && Overlay.instance.modLoaderFound;

		isValid = mods.Count == 0 && !loaderFound;
		if (isValid)
		{
			modelName = string.Empty;
		}
		else
		{
			mods.Sort(System.StringComparer.Ordinal);
			modelName = mods.Count > 0 ? string.Join("+", mods) : MOD_LOADER_NAME;
		}
		GameLog.Print(AlertLevel.Notify, "System", isValid ? "Game data: unmodified" : $"Game data: modified ({modelName})");
	}
}
