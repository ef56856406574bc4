using System;
using System.Collections.Generic;
using DI;
using PrefsModels;
using SimpleJSON;
using UnityEngine;

// The part of the save that the web backend keeps a copy of (GameSync): the player's progress models,
// each as its own JSON under its type name. Machine settings (graphics, input) stay local.
public class SyncPlayerProfileModel
{
	public Dictionary<string, string> models = new Dictionary<string, string>();

	private static IEnumerable<BasePrefsModel> SyncedModels(GamePrefs prefs)
	{
		yield return prefs.globals;
		yield return prefs.carSettings;
		yield return prefs.locks;
		yield return prefs.money;
		yield return prefs.inventory;
		yield return prefs.stats;
		yield return prefs.eventsData;
	}

	// the JSON to send
	public static string Collect(GamePrefs prefs)
	{
		var profile = new SyncPlayerProfileModel();
		foreach (BasePrefsModel model in SyncedModels(prefs))
		{
			if (model != null)
				profile.models[model.GetType().Name] = JSON.Serialize(model);
		}
		return JSON.Serialize(profile);
	}

	// Fills the local models from the backend's copy and saves them; false if the copy is unreadable.
	public static bool Apply(GamePrefs prefs, string json)
	{
		SyncPlayerProfileModel profile;
		try
		{
			profile = JSON.Parse<SyncPlayerProfileModel>(json, simpleParse: false);
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "GameSync", "Bad profile data: " + e.Message);
			return false;
		}
		if (profile == null || profile.models == null || profile.models.Count == 0)
			return false;

		foreach (BasePrefsModel model in SyncedModels(prefs))
		{
			string modelJson;
			if (model == null || !profile.models.TryGetValue(model.GetType().Name, out modelJson))
				continue;
			try
			{
				JSON.Parse(modelJson, model);
				model.PostLoad();
				model.Start();
				model.Save();
			}
			catch (Exception e)
			{
				Debug.LogError($"GameSync: cannot apply {model.GetType().Name}: {e.Message}");
			}
		}
		return true;
	}

	// Resets the synced models to a new player's (a failed load, or the console's ClearPrefs), so that no
	// half-read profile is kept; the next sync takes the backend's copy if there is one.
	public static void ClearGamePrefs()
	{
		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		if (prefs == null)
			return;
		foreach (BasePrefsModel model in SyncedModels(prefs))
		{
			if (model == null)
				continue;
			model.Reset();
			model.Save();
		}
		GameLog.Print(AlertLevel.Warning, "GameSync", "Game prefs cleared");
	}
}
