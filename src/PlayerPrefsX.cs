using System;
using SimpleJSON;
using UnityEngine;

// Arrays in PlayerPrefs (the backup list of PrefsReserveSystem), kept as a JSON array under the key.
public static class PlayerPrefsX
{
	public static bool SetStringArray(string key, string[] values)
	{
		if (string.IsNullOrEmpty(key))
			return false;
		try
		{
			PlayerPrefs.SetString(key, JSON.Serialize(values ?? new string[0]));
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError($"PlayerPrefsX.SetStringArray({key}): {e.Message}");
			return false;
		}
	}

	// the array stored under the key; empty when there is none or it is unreadable
	public static string[] GetStringArray(string key)
	{
		if (string.IsNullOrEmpty(key) || !PlayerPrefs.HasKey(key))
			return new string[0];
		try
		{
			return JSON.Parse<string[]>(PlayerPrefs.GetString(key, string.Empty)) ?? new string[0];
		}
		catch (Exception e)
		{
			Debug.LogError($"PlayerPrefsX.GetStringArray({key}): {e.Message}");
			return new string[0];
		}
	}
}
