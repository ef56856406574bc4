/*
 * Keeps dated backups of preference models in PlayerPrefs through a PCPrefsStorageSystem whose
 * prefix is the date. A restore loads a fresh copy of the model and parses its JSON into the live
 * model. The list of backup dates is stored separately under the Backups key. The constructor
 * registers console commands that list backups and pass make or restore requests on to the
 * GamePrefs instance.
 */
using System;
using ArrayExtension;
using PrefsModels;
using UnityEngine;
using Utils = ArrayExtension.ImmutableExtensions;

public class PrefsReserveSystem
{
	/// <summary>
	/// Static and shared by all instances; it is replaced whenever a call uses a date that differs
	/// from its prefix.
	/// </summary>
	protected static PCPrefsStorageSystem m_reserveSystem = null;
	public static PCPrefsStorageSystem reserveSystem { get { return m_reserveSystem; } }

	static readonly string backups_key = "Backups";

	[SimpleJSON.JsonIgnore]
	public bool isCompareFailed { get; private set; }
	[SimpleJSON.JsonIgnore]
	public BasePrefsModel reserveModel { get; private set; }

	public PrefsReserveSystem()
	{
		// Each construction registers the commands again. The RestoreBackup and MakeBackup console
		// variables hold the date typed in the console.
		GameConsole.SetCmd("GetBackups", () =>
		{
			string[] dates = GetListHistory();
			foreach (string date in dates)
			{
				GameConsole.Print(date);
			}
		});

		GameConsole.SetVar("RestoreBackup", string.Empty);
		GameConsole.SetCmd("RestoreBackup", () =>
		{
			GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
			prefs.RestoreBackup(GameConsole.String["RestoreBackup"]);
		});

		GameConsole.SetVar("MakeBackup", string.Empty);
		GameConsole.SetCmd("MakeBackup", () =>
		{
			GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
			prefs.MakeBackup(GameConsole.String["MakeBackup"]);
		});

	}

	public string[] GetListHistory()
	{
		return PlayerPrefsX.GetStringArray(backups_key);
	}

	public void Restore(DateTime date, BasePrefsModel model)
	{
		Restore(date.ToShortDateString(), model);
	}

	public void Restore(string date, BasePrefsModel model)
	{
		if (m_reserveSystem == null || m_reserveSystem.prefix != date)
		{
			m_reserveSystem = new PCPrefsStorageSystem(date);
		}

		BasePrefsModel reserveModel = null;
		try
		{
			// A fresh instance of the same type is read from the backup keys. Read catches its own
			// errors and resets the copy, and a missing backup leaves it at defaults, so
			// reserveModel is null only when creation throws.
			reserveModel = Activator.CreateInstance(model.GetType()) as BasePrefsModel;
			m_reserveSystem.Read(reserveModel);
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "Save", "Fail loading reverse prefs " + model.modelName + ": " + e.Message);
			reserveModel = null;
		}

		if (reserveModel == null)
		{
			GameLog.Print(AlertLevel.Warning, "GamePrefs", "Restore data for " + model.GetType().Name + " is empty");
			return;
		}

		GameLog.Print(AlertLevel.Notify, "GamePrefs", "Restore for " + model.GetType().Name);
		try
		{
			// Copies the backup into the live model by serialising and parsing, so the live
			// instance stays the same object. PostLoad and Start run afterwards even if parsing
			// failed.
			SimpleJSON.JSON.Parse(SimpleJSON.JSON.Serialize(reserveModel), model);
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Error restore {0}: E: {1}", this.GetType(), e.Message));
		}
		model.PostLoad();
		model.Start();
	}

	public void Save(DateTime date, BasePrefsModel model)
	{
		Save(date.ToShortDateString(), model);
	}

	public void Save(string date, BasePrefsModel model)
	{
		var curHistory = GetListHistory();
		// Each date is recorded only once; saving again for the same date overwrites the model's
		// entry under Prefs_<date>_<modelName>.
		if (!curHistory.Contains(date))
		{
			PlayerPrefsX.SetStringArray(backups_key, curHistory.Add(date));
		}

		if (m_reserveSystem == null || m_reserveSystem.prefix != date)
		{
			m_reserveSystem = new PCPrefsStorageSystem(date);
		}
		string serializedData = SimpleJSON.JSON.Serialize(model);
		m_reserveSystem.Save(model.modelName, serializedData);
	}

	public void OptimizeBackups()
	{
	}
}
