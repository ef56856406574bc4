/*
 * Loads, holds and saves the game's preference models, with one instance for each concrete type
 * whose direct base is BasePrefsModel. InitCoroutine finds these types by reflection and creates
 * and loads each one. It then runs PostLoad and Start over all of them in separate passes,
 * yielding a frame per model. If any load fails, it clears the sync key and asks for a resync. The
 * typed properties fetch models lazily through Get, which runs the whole initialisation
 * synchronously if nothing has started it yet. Save, backup and restore calls are passed on to
 * every registered model.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PrefsModels;
using InAppPurchaseWrapperBase;
using DG.Tweening;
using GameOverlay;
using PelvaLixPhysics;
using DB;
using Garage;
using DB.Meta;
using Inventory;
using Custom.Coroutines;
using Event;
using XDSRace;
using XDSRace.Data.Classes;
using Utils = ArrayExtension.ImmutableExtensions;

[AddComponentMenu("Scripts/Custom/Misc/GamePrefs")]
public class GamePrefs : MonoBehaviour
{
	[SerializeField]
	private string m_encryptionKey = "AbCdEfGhIj";
	/// <summary>
	/// Set as soon as initialisation begins, whereas m_ready is set only when it ends, so ready
	/// stays false while the coroutine is still stepping.
	/// </summary>
	private bool m_inited = false;
	private bool m_ready = false;
	/// <summary>
	/// Keyed by the model's exact runtime type. It is cleared at the start of initialisation and
	/// filled only by RegisterState.
	/// </summary>
	private Dictionary<Type, BasePrefsModel> m_states = new Dictionary<Type, BasePrefsModel>();
	private PrefsModels.PrefsModelWorkshop m_workshopInfo;
	private PrefsModels.PrefsEventsData m_eventsData;
	private PrefsModels.CarSettingsModel m_carSettings;
	private PrefsModels.GlobalModel m_globals;
	private PrefsModels.PrefsModelCustomCameras m_customCameras;
	private PrefsModels.GraphicSettings m_graphics;
	private PrefsModels.LocksModel m_locks;
	private PrefsModels.MoneyModel m_money;
	private Inventory.InventoryModel m_inventory;
	private PrefsModels.PlayerProfileModel m_playerProfile;
	private PrefsModels.PopupLastShownModel m_popupLastShown;
	private PrefsModels.StatsModel m_stats;


	private PrefsModels.UIMultiplayerModel m_UIMultiplayer;
	private GlobalGameSettings m_gameSettings = null;

	public bool ready { get { return m_ready; } }

	/// <summary>
	/// Each accessor caches its model on first use. If Get returns null, the field stays null and
	/// the lookup is repeated on the next access.
	/// </summary>
	public PrefsModels.PrefsModelWorkshop workshopInfo { get { return m_workshopInfo = m_workshopInfo ?? Get<PrefsModels.PrefsModelWorkshop>(); } }
	public PrefsModels.PrefsEventsData eventsData { get { return m_eventsData = m_eventsData ?? Get<PrefsModels.PrefsEventsData>(); } }
	public PrefsModels.CarSettingsModel carSettings { get { return m_carSettings = m_carSettings ?? Get<PrefsModels.CarSettingsModel>(); } }
	public PrefsModels.GlobalModel globals { get { return m_globals = m_globals ?? Get<PrefsModels.GlobalModel>(); } }
	public PrefsModels.PrefsModelCustomCameras customCameras { get { return m_customCameras = m_customCameras ?? Get<PrefsModels.PrefsModelCustomCameras>(); } }
	public PrefsModels.GraphicSettings graphics { get { return m_graphics = m_graphics ?? Get<PrefsModels.GraphicSettings>(); } }
	public PrefsModels.LocksModel locks { get { return m_locks = m_locks ?? Get<PrefsModels.LocksModel>(); } }
	public PrefsModels.MoneyModel money {get { return m_money = m_money ?? Get<PrefsModels.MoneyModel>(); }}
	public Inventory.InventoryModel inventory {get { return m_inventory = m_inventory ?? Get<Inventory.InventoryModel>(); }}
	public PrefsModels.PlayerProfileModel playerProfile { get { return m_playerProfile = m_playerProfile ?? Get<PrefsModels.PlayerProfileModel>(); } }
	public PrefsModels.PopupLastShownModel popupLastShown { get { return m_popupLastShown = m_popupLastShown ?? Get<PrefsModels.PopupLastShownModel>(); } }
	public PrefsModels.StatsModel stats { get { return m_stats = m_stats ?? Get<PrefsModels.StatsModel>(); } }
	
	public PrefsModels.UIMultiplayerModel UIMultiplayer { get { return m_UIMultiplayer = m_UIMultiplayer ?? Get<PrefsModels.UIMultiplayerModel>(); } }
	/// <summary>
	/// Resolved once through the dependency injector and cached.
	/// </summary>
	public GlobalGameSettings gameSettings { get { return m_gameSettings = m_gameSettings ?? DI.DependencyInjector.Resolve<BaseModel>().GetSingle<GlobalGameSettings>(); } }
	
	/// <summary>
	/// Coin reward multiplier: the configured gold factor when the Gold DLC is installed, otherwise
	/// 1.
	/// </summary>
	public float coinsFactor { get { return (Overlay.instance.IsDLCInstalled(DLCCode.Gold)) ? gameSettings.goldMFactor : 1f; } }
	/// <summary>
	/// Experience multiplier, chosen the same way as coinsFactor.
	/// </summary>
	public float expFactor { get { return (Overlay.instance.IsDLCInstalled(DLCCode.Gold)) ? gameSettings.goldEFactor : 1f; } }

	#region Common data access

	public const string InAppProductsCacheKey = "InAppProducts";
	public const string PurchaseServiceVerifyCashName = "verifyPurchaseTransactionData";
	
	public const string CarsRemoteCacheKey = "CarsRemoteCashKey";
	public const string CarsProfileRentCacheKey = "CarsProfileRentCacheKey";

	public const string TutorialServiceDataKey = "TutorialServiceDataKey";

	public const string DefeatedOpponentsCacheKey = "MultiplayerDefeatedOpponentsCache";

	
	public const string StatisticsServiceDataKey = "StatisticsServiceData";
	public const string LocalizationServiceDataKey = "LocalizationServiceData";
	public const string LocalizationServiceIsAutoKey = "LocalizationServiceIsAuto";
	public const string WebConfigKey = "WebConfig";

	public const string ScenariosKey = "Scenarios";
	
	#endregion

	/// <summary>
	/// Disable save files on disk until the next call for EnableSaveForAll function
	/// </summary>
	public void DisableSaveForAll()
	{
		// Only models already in m_states are affected, so calling this before initialisation
		// changes nothing.
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.isSaveAllowed = false;
		}
	}

	/// <summary>
	/// Enable save on disk
	/// </summary>
	public void EnableSaveForAll()
	{
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.isSaveAllowed = true;
		}
	}

	/// <summary>
	/// Save all file to disk
	/// </summary>
	public void SaveAll()
	{
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.Save();
		}
	}

	public void MakeBackup()
	{
		// ToShortDateString follows the current culture, so the backup name is a culture-formatted
		// day and every backup made on the same day uses the same name.
		string date = DateTime.Now.ToShortDateString();
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.MakeBackup(date);
		}
	}

	public void MakeBackup(string date)
	{
		// Null or empty names are ignored here, while RestoreBackup passes its date on without a
		// check.
		if (string.IsNullOrEmpty(date))
			return;
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.MakeBackup(date);
		}
	}

	public void RestoreBackup(string date)
	{
		foreach (BasePrefsModel state in m_states.Values)
		{
			state.Restore(date);
		}
	}

	public string[] GetBackupsArr()
	{
		return BasePrefsModel.reserveSystem.GetListHistory();
	}

	/// <summary>
	/// Creates the model through its parameterless constructor and registers it before loading. A
	/// model whose Load throws therefore stays in m_states and still takes part in the PostLoad and
	/// Start passes. Dictionary.Add throws if the type is already present.
	/// </summary>
	BasePrefsModel RegisterState(Type state)
	{
		BasePrefsModel newModel = Activator.CreateInstance(state) as BasePrefsModel;
		m_states.Add(state, newModel);
		newModel.Load();
		return newModel;
	}

	T Get<T>() where T : BasePrefsModel
	{
		// Every model lookup can trigger the full synchronous initialisation on first use.
		InitIfNeeded();
		BasePrefsModel model;
		if (m_states.TryGetValue(typeof(T), out model))
		{
			return model as T;
		}
		// Types that were never registered, such as abstract or indirect subclasses of
		// BasePrefsModel, are logged as an error and give null.
		GameLog.Print(AlertLevel.Error, "Prefs", string.Format("GamePrefs.Get() m_states not contains {0}", typeof(T)));
		return null;
	}

	/// <summary>
	/// Performs the real work only once; later runs just set ready to false and back to true. If
	/// the Overlay is not ready, it throws before marking itself initialised, so a later attempt
	/// can run again.
	/// </summary>
	public IEnumerator InitCoroutine()
	{
		m_ready = false;
		if (!m_inited)	
		{			
			if (!Overlay.IsReady())
				throw new Exception("Overlay not ready");
			// Marked before loading, so properties used inside this coroutine, such as globals, go
			// through Get without re-entering initialisation.
			m_inited = true;
			yield return null;
			// The device lock level and crypto key are configured before the first model is
			// created and loaded.
			TryCatchObscuredPrefs.lockToDevice = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeviceLockLevel.Strict;
			TryCatchObscuredPrefs.SetNewCryptoKey(m_encryptionKey);
			m_states.Clear();
			bool loadFailed = false;
			// Only types whose direct base is BasePrefsModel are picked up; a class derived from
			// another model subclass is skipped.
			foreach (Type baseModelType in Assembly.GetAssembly(this.GetType()).GetTypes().Where(t => t.BaseType == typeof(BasePrefsModel)))
			{
				if (baseModelType.IsAbstract)
					continue;
				// A failure in one model is logged and remembered, and the loop carries on with
				// the rest.
				try
				{
					var model = RegisterState(baseModelType);
					if (model.isLastLoadFailed)
					{
						UnityEngine.Debug.LogError(string.Format("GamePrefs>RegisterState({0}).isLastLoadFailed == true", baseModelType));
						loadFailed = true;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					loadFailed = true;
				}
				yield return null;
			}

			// Cleared before PostLoad runs, so the models see the emptied key during post-load.
			if (loadFailed)
				globals.syncKey = string.Empty;

			// PostLoad runs for all models before any Start, and saving is enabled only here,
			// after every load has finished.
			foreach (BasePrefsModel state in m_states.Values)
			{				state.PostLoad();
				state.isSaveAllowed = true;
				yield return null;
			}

			foreach (BasePrefsModel state in m_states.Values)
			{
				state.Start();
				yield return null;
			}

			// After Start, the key is cleared again and SyncPlayerProfileModel.ClearGamePrefs is
			// called unless the storage system opts out. PCPrefsStorageSystem opts out;
			// PCStorageSystem does not. A sync is then requested.
			if (loadFailed)
			{
				globals.syncKey = string.Empty;
				if (!BasePrefsModel.storageSystem.SkipClearProfileOnReadError())
					SyncPlayerProfileModel.ClearGamePrefs();
				GameLog.Print(AlertLevel.Error, "System", "GamePrefs load failed");
				GameSync.SetNeedSync();
			}
		}
		m_ready = true;
	}

	private void InitIfNeeded()
	{
		if (!m_inited)
		{
			// Drains the coroutine on the calling thread, so each yield is skipped and the whole
			// load happens within this one call.
			var enumerator = InitCoroutine();
			while (enumerator.MoveNext());
		}
	}
}
