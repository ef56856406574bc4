/*
 * Stores each model in Unity PlayerPrefs as zipped JSON encoded to Base64, under a key that
 * EncodeName builds from an optional prefix. Read fills a model in place and resets it on any
 * error. Save writes the key and marks PlayerPrefs as changed, and FlushSave commits to disk only
 * when something was written. Remote storage is reported as unsupported, and its methods throw.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using PrefsModels;
using UnityEngine;
using Zip;

public class PCPrefsStorageSystem : IStorageSystem
{
	/// <summary>
	/// Empty unless given by the constructor. PrefsReserveSystem passes a backup date here to keep
	/// backups apart from live data.
	/// </summary>
	private string m_prefix = string.Empty;

	public string prefix { get { return m_prefix; } }

	public PCPrefsStorageSystem(string prefix)
	{
		m_prefix = prefix;
	}

	public PCPrefsStorageSystem()
	{
		GameLog.Print(AlertLevel.Notify, "Save", "Inited " + typeof(PCPrefsStorageSystem).Name);
	}

	/// <summary>
	/// With prefix "d" and name "m" the key is "Prefs_d_m"; with no prefix it is "Prefs_m".
	/// </summary>
	public string EncodeName(string name)
	{
		if (m_prefix != string.Empty)
			return "Prefs_" + m_prefix + "_" + name;
		return "Prefs_" + name;
	}

	public void Read(BasePrefsModel model)
	{
		try
		{
			byte[] data;
			ReadFromPlayerPrefs(EncodeName(model.modelName), out data);
			// A missing key leaves the model unchanged, keeping its current values.
			if (data == null)
				return;

			string deflatedCached = SyncMultiplayer.CustomTypes.Unzip(data);
			SimpleJSON.JSON.Parse(deflatedCached, model);
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "System", "Data loss from prefs: cant load " + model.GetType().Name + " E:" + e.Message);
			model.ResetByLoadError();
		}
	}

	private void ReadFromPlayerPrefs(string modelName, out byte[] data)
	{
		data = null;
		if (PlayerPrefs.HasKey(modelName))
		{
			string base64String = PlayerPrefs.GetString(modelName, string.Empty);
			data = System.Convert.FromBase64String(base64String);
		}
	}

	public void Save(string modelName, string data)
	{
		byte[] bytes = null;
		try
		{
			bytes = SyncMultiplayer.CustomTypes.Zip(data);
		}
		catch (System.Exception e)
		{
			GameLog.Print(AlertLevel.Error, "Save", string.Format("{0}", e));
			return;
		}
		SaveToPlayerPrefs(EncodeName(modelName), bytes);
	}

	/// <summary>
	/// Static, so the flag is shared by every instance. A FlushSave on any instance commits and
	/// clears writes made through the others.
	/// </summary>
	static bool m_needSavePlayerPrefs;

	bool SaveToPlayerPrefs(string modelName, byte[] data)
	{
		if (data != null)
		{
			var result = System.Convert.ToBase64String(data);
			PlayerPrefs.SetString(modelName, result);
			m_needSavePlayerPrefs = true;
			return true;
		}
		return false;
	}

	public void FlushSave()
	{
		if (m_needSavePlayerPrefs)
		{
			m_needSavePlayerPrefs = false;
			PlayerPrefs.Save();
		}
	}

	public bool IsRemoteSupported()
	{
		return false;
	}

	/// <summary>
	/// True, which keeps GamePrefs from calling ClearGamePrefs after a failed load.
	/// </summary>
	public bool SkipClearProfileOnReadError()
	{
		return true;
	}

	public void WriteToRemoteStorage(string modelName, byte[] data)
	{
		throw new NotSupportedException();
	}

	public void ReadFromRemoteStorage(string modelName, out byte[] data)
	{
		throw new NotSupportedException();
	}

	public bool NeedUpdateRemote(BasePrefsModel model, string remoteName)
	{
		throw new NotSupportedException();
	}
}
