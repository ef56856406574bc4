/*
 * Runs the dyno-stand tuning screen, where the player edits a car profile's controllers by
 * category and sees the result on a live car. OnActivate loads the player's profile record and
 * saved settings, gets a car, and builds the category header; the chosen category's controllers
 * become view models in two parameter lists, top and bottom. An edit calls DirtyChanges, and
 * FixedUpdate later pushes the working preview profile onto the car through ApplyChanges. On exit,
 * HandleExit compares the preview and three toggle settings with what was stored, then saves,
 * discards or leaves directly. The static cached swap and track-selection flag carry state across
 * the test-drive round trip, where this context is deactivated and later activated again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Binding;
using Binding.Base;
using PelvaLix;
using DB;
using DB.Meta;
using DI;
using LocalCaching.Manager;
using PrefsModels;
using TMPro;
using UnityEngine;
using DB.Meta.CarProfile;
using static CarProfile.CarAdvancedProfilesExtensions;
using CarProfile;

/// <summary>
/// Binding target whose readonly Property fields are the values the dyno UI binds to; every other
/// member is internal state or a handler for the hint bar, the hotkeys or the list items.
/// </summary>
public class UIDynostandContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Selects which of the two parameter strips gamepad navigation works on: TopLine holds
	/// controllers flagged separated, BottomLine holds the rest plus the custom toggle items.
	/// </summary>
	public enum ENavLayer
	{
		TopLine,
		BottomLine
	}
	/// <summary>
	/// Chooses which context ExitDyno pushes when the screen was not running under DynoMenuState.
	/// </summary>
	public enum OpenedFrom
	{
		Garage,
		Setups,
		Swaps
	}

	/// <summary>
	/// These strings are compared with controller.name in ReloadItems and
	/// AddOrRemoveDiffControllers to find the differential controllers, so that only the ones that
	/// fit the current diff type stay in the bottom list.
	/// </summary>
	public const string KEY_DIFF_TYPE = "diff_type";
	public const string KEY_DIFF_LOCK_COEF = "diff_lock_coef";
	public const string KEY_DIFF_PRELOAD = "diff_preload";
	public const string KEY_DIFF_LOCK_POWER = "diff_lock_power";
	public const string KEY_DIFF_LOCK_COAST = "diff_lock_coast";

	[Dependency] private GamePrefs m_prefs;
	[Dependency] private DB.BaseModel m_model;
	[Dependency] private PlayerCarFactory m_carFactory;

	/// <summary>
	/// Saved profile from prefs, loaded in SpawnCar; it is the baseline that GetChangedVarsId
	/// compares the preview against.
	/// </summary>
	public ProfilesInfo.Profile profileInfo { get; private set; }
	/// <summary>
	/// Working copy that edits change; it is passed to the car on every ApplyChanges and written to
	/// prefs only when the player confirms the save on exit.
	/// </summary>
	public ProfilesInfo.Profile profileInfoPreview { get; private set; }
	public int profileId { get; private set; }
	public int carId { get; private set; }
	public RaceCar userCar { get; private set; }
	public PlayerCarFactory carFactory => m_carFactory;
	public BaseModel model => m_model;
	public List<BaseDynoParamsItemViewModel> items => m_items;

	[ContextDependency]
	GarageCar3dViewContext m_car3dView;

	/// <summary>
	/// Snapshots taken in OnActivate; HandleExit compares them with the current prefs to detect
	/// toggle changes, and the "No" answer writes them back.
	/// </summary>
	bool storedTCforXDS;
	bool storedSeqTansmison;
	bool storedWastegate;
	/// <summary>
	/// Steering animation state: Update damps m_currentSteer toward m_targetSteer over about 0.2 s,
	/// with m_smoothVelo as the SmoothDamp velocity carried from frame to frame.
	/// </summary>
	float m_smoothVelo;
	float m_targetSteer;
	float m_currentSteer;

	/// <summary>
	/// m_playerCarProfile supplies the controllers shown and gets its engine changer ranges
	/// rewritten by SetupEngineController; m_defaultCarProfile is a second copy taken right after
	/// loading, used as the stock reference for those ranges.
	/// </summary>
	PlayerCarProfile m_playerCarProfile;
	PlayerCarProfile m_defaultCarProfile;
	DynoMenuState m_dynoState;
	BaseSharingConsole m_setupSharingManager;

	/// <summary>
	/// Every view model built for the current category, including the custom toggles and any
	/// differential items that AddOrRemoveDiffControllers took out of the bottom list;
	/// ResetCategory reverts all of them.
	/// </summary>
	private List<BaseDynoParamsItemViewModel> m_items = new List<BaseDynoParamsItemViewModel>();

	[SerializeField] private TextMeshProUGUI m_description;

	public readonly Property<string> categoryFilterTitle = new StringProperty();
	public readonly Property<bool> suspensionHintsVisible = new BoolProperty(false);
	public readonly Property<bool> showInfo = new BoolProperty(false);
	public readonly Property<bool> topListVisible = new BoolProperty(false);
	public readonly Property<bool> bottomListVisible = new BoolProperty(false);
	public readonly Property<string> titleParameter = new StringProperty();
	public readonly Property<string> descriptionParameter = new StringProperty();
	public readonly Property<bool> showEngineInfo = new BoolProperty(false);
	public readonly Property<string> engineHp = new StringProperty();
	public readonly Property<string> engineTorque = new StringProperty();
	public readonly Property<string> engineSpeed = new StringProperty();
	public readonly Property<string> engineAccel = new StringProperty();
	public readonly Property<string> engineAccelerationTo = new StringProperty();
	public readonly Property<string> engineGraphMark1 = new StringProperty();
	public readonly Property<string> engineGraphMark2 = new StringProperty();
	public readonly Property<string> engineGraphMark3 = new StringProperty();
	public readonly Property<string> frontCamberHint = new StringProperty();
	public readonly Property<string> rearCamberHint = new StringProperty();
	public readonly Property<string> frontToeHint = new StringProperty();
	public readonly Property<string> rearToeHint = new StringProperty();

	private const int MaxPlatesCount = 8;
	/// <summary>
	/// Indexed by category enum value minus one, because InitializeCategories starts at value 1;
	/// the order must match CarProfileControllerType values 1 to 5.
	/// </summary>
	string[] m_headers = new string[]
	{
		"car_profile_category_caption_suspension",
		"car_profile_category_caption_wheels",
		"car_profile_category_caption_engine",
		"car_profile_category_caption_transmission",
		"car_profile_category_caption_brakes"
	};

	private const float MinCameraHeight = 0.05f;
	private const float MaxCameraHeight = 0.4f;

	private float m_entryTime;
	private ENavLayer m_navLayer;
	[SerializeField] private DynoParamsList m_topListParams = null;
	[SerializeField] private DynoParamsList m_bottomListParams = null;

	/// <summary>
	/// While true, ApplyChanges returns at once, so value events raised during a rebuild do not
	/// reapply the profile mid-build.
	/// </summary>
	private bool m_rebuildingElements;
	private bool m_isDynoStateCurrent;
	/// <summary>
	/// Set by SetHidden(true) so that the next RebuildParameters rebuilds even though the category
	/// has not changed.
	/// </summary>
	private bool m_contextWasHidden;
	/// <summary>
	/// m_trackSelection marks a trip to track selection; OnDeactivate stores the preview in
	/// m_cachedPreviewProfile, and OnActivate restores it and clears the flag.
	/// </summary>
	private bool m_trackSelection;
	private ProfilesInfo.Profile m_cachedPreviewProfile;

	UIInGameMenuContext m_exitDialogOwner;

	/// <summary>
	/// References kept to the differential items so that AddOrRemoveDiffControllers can put them
	/// back into the bottom list after it removed them; ReloadItems resets them to null on each
	/// rebuild.
	/// </summary>
	private BaseDynoParamsItemViewModel m_diffLockCoefParam;
	private BaseDynoParamsItemViewModel m_diffPreloadParam;
	private BaseDynoParamsItemViewModel m_diffLockPowerParam;
	private BaseDynoParamsItemViewModel m_diffLockCoastParam;

	protected override void OnActivate()
	{
		base.OnActivate();
		// Cleared so that ApplySavedSwap runs once per activation.
		m_swapApplied = false;
		m_swapsAsset = SwapsAsset.LoadAndInitDB();
		m_dynoState = States.State<DynoMenuState>();
		// Decides whether the car comes from the factory or from the garage 3D view, and where
		// ExitDyno goes afterwards.
		m_isDynoStateCurrent = States.current is DynoMenuState;

		// The cached swap survives only when coming back from DynoMenuState or from the
		// track-selection trip; any other entry starts without it.
		if (!m_isDynoStateCurrent && !m_trackSelectionActive)
		{
			ResetCachedSwap();
		}

		m_trackSelectionActive = false;

		// Zoom is remembered here because SetActiveCameraRotation(true) restores it on exit.
		var cameraRotation = CameraRotation.instance;
		if (cameraRotation != null)
		{
			m_cameraLastZoom = cameraRotation.distanceFromCenter;
		}
		SetActiveCameraRotation(false);

		carId = m_prefs.globals.lastCarId;
		CarSwap.SaveStockEngineIfNeeded(carId, m_prefs.carSettings);
		profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
		// Takes the player's profile record for this car whose id matches the profile chosen in
		// car settings; m_defaultCarProfile is taken before any engine reshaping touches the
		// controllers.
		m_playerCarProfile = m_model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId).Find(x => x.id == profileId).Copy();
		m_defaultCarProfile = m_playerCarProfile.Copy();

		// Must run before the preview handling below, because it sets userCar and profileInfo.
		SpawnCar();

		// Coming back from track selection: the preview saved in OnDeactivate replaces the one
		// SpawnCar built and is applied with the cached swap.
		if (m_trackSelection)
		{
			m_trackSelection = false;
			if (m_cachedPreviewProfile != null)
			{
				profileInfoPreview = m_cachedPreviewProfile;
				if (userCar != null && m_model != null)
				{
					userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings, false, false, m_cachedSwap);
				}
			}
		}
		else if (States.current is GarageGUIState)
		{
			ResetPreview();
		}

		// InitializeCategories invokes the first enabled category's action, which calls
		// RebuildParameters; the ReloadItems that follows reloads whatever category is current.
		InitializeCategories();
		ReloadItems(currentCategory);

		UpdateToeCamberTopAndBottomLists();

		storedTCforXDS = m_prefs.carSettings.GetTCForXDS(m_prefs.globals.lastCarId);
		storedSeqTansmison = m_prefs.carSettings.GetSeqTransmision(m_prefs.globals.lastCarId, m_playerCarProfile.name);
		storedWastegate = m_prefs.carSettings.GetWastegate(m_prefs.globals.lastCarId, m_playerCarProfile.name);

		CreateBottomPanel();

		BasePrefsModel.LockSaves(true);

		if (m_setupSharingManager == null)
		{
			// The sharing console is created once per instance; its commands are registered on
			// every activation and unregistered in OnDeactivate.
			m_setupSharingManager = BaseSharingConsole.Create<SetupSharingManager>() as SetupSharingManager;
		}

		m_setupSharingManager?.RegisterConsoleCommands();
	}

	/// <summary>
	/// Static, so it outlives this instance between activations; NavigationGoToTestDrive fills it
	/// from ConstructEngineSwapData, and it is passed to every ApplyAdvancedProfile call.
	/// </summary>
	private static PrefsModels.EngineSwapData m_cachedSwap;

	/// <summary>
	/// Static flag set when leaving for track selection; OnActivate reads it to keep m_cachedSwap,
	/// then clears it.
	/// </summary>
	private static bool m_trackSelectionActive = false;

	public static void ResetCachedSwap() => m_cachedSwap = null;

	/// <summary>
	/// Builds the hint bar that maps gamepad buttons to back, reset, reset all, test drive and
	/// value minus/plus; it is rebuilt on activation and when SetHidden(false) shows the context
	/// again.
	/// </summary>
	private void CreateBottomPanel()
	{
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = NavigationCancel },
			new ActionHintData { hint = LocalizationKeys.nav_hint_reset.Localized(), type = GameInput.ActionType.NavAdditional0BtnX, action = NavigationReset },
			new ActionHintData { hint = LocalizationKeys.nav_hint_reset_all.Localized(), type = GameInput.ActionType.NavBtnExpand, action = NavigationResetAll },
			new ActionHintData { hint = LocalizationKeys.nav_hint_goto_testdrive.Localized(), type = GameInput.ActionType.NavAdditional1BtnY, action = NavigationGoToTestDrive },
			new ActionHintData { hint = "-", type = GameInput.ActionType.NavAdditionalPrevBtnL2, action = NavDecValue },
			new ActionHintData { hint = "+", type = GameInput.ActionType.NavAdditionalNextBtnR2, action = NavIncValue }
		}, null);
	}

	/// <summary>
	/// The preview is stored only when leaving for track selection, so that OnActivate can restore
	/// that exact state afterwards.
	/// </summary>
	protected override void OnDeactivate()
	{
		if (m_trackSelection)
		{
			m_cachedPreviewProfile = profileInfoPreview;
		}

		m_setupSharingManager?.UnregisterConsoleCommands();

		HideTopPanel();

		base.OnDeactivate();
	}

	private OpenedFrom m_openedFrom;

	public void SetOpenedFrom(OpenedFrom openedFrom)
	{
		m_openedFrom = openedFrom;
	}

	/// <summary>
	/// Gives the preview the saved profile's id and a new dictionary with the same controller
	/// values, so edits to the preview leave profileInfo's dictionary unchanged; the preview is
	/// then applied to the car when one exists.
	/// </summary>
	void ResetPreview()
	{
		profileInfoPreview = new ProfilesInfo.Profile(profileInfo.id)
		{
			controllers = new Dictionary<string, float>(profileInfo.controllers)
		};
		if (userCar != null)
		{
			userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings, false, false, m_cachedSwap);
		}
	}

	/// <summary>
	/// Outside DynoMenuState the garage's 3D car is made visible and reused; inside it, the factory
	/// creates a race car. A preview left on DynoRaceModeState by a test drive is adopted once and
	/// then cleared; otherwise the preview is rebuilt from the saved profile.
	/// </summary>
	void SpawnCar()
	{
		if (!m_isDynoStateCurrent)
		{
			m_car3dView.Set3DModelVisible(true);
			m_car3dView.SetGarageCarStatePhysAndHoldPosition(false, false);
		}

		if (userCar == null)
		{
			userCar = m_isDynoStateCurrent ?
				m_carFactory.CreateRaceCar(carId, profileId) :
				m_car3dView.GetRaceCar();
		}

		if (userCar == null)
		{
			return;
		}

		profileInfo = m_prefs.carSettings.GetProfileInfo(profileId);
		// Merges the saved engine-swap controllers into the saved profile before the preview is
		// derived from it.
		ApplySavedSwap(profileInfo);
		var dynoRaceModeState = States.State<DynoRaceModeState>();
		if (dynoRaceModeState.profileInfoPreview == null)
		{
			ResetPreview();
			return;
		}

		profileInfoPreview = dynoRaceModeState.profileInfoPreview;
		dynoRaceModeState.SetPreviewProfile(null, null);
		userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings, false, false, m_cachedSwap);
		GetChangedVarsId();
	}

	protected override bool OnEscape()
	{
		return States.current is DynoMenuState
			|| States.current is GarageGUIState;
	}

	/// <summary>
	/// Debounces edits. Each call sets m_needWaitFrame, and the first call starts a 0.03 s
	/// deadline. For example, a first call at Time.time 10.00 sets the deadline to 10.03;
	/// FixedUpdate applies once a step passes with no new call, or once 10.03 has passed even if
	/// calls keep coming.
	/// </summary>
	public void DirtyChanges()
	{
		m_needWaitFrame = true;

		if (!m_updateVisualTimer.HasValue)
		{
			m_updateVisualTimer = Time.time + UPDATE_VISUAL_TIMER_LIMIT;
		}
	}

	/// <summary>
	/// m_needWaitFrame is cleared at the end of every step, so a single edit is applied on the step
	/// after the one that saw it.
	/// </summary>
	private void FixedUpdate()
	{
		if (m_updateVisualTimer.HasValue &&
			(!m_needWaitFrame || m_updateVisualTimer < Time.time))
		{
			ApplyChanges();
			m_updateVisualTimer = null;
		}

		m_needWaitFrame = false;
	}

	/// <summary>
	/// userCar is used without a null check, so this needs a car to exist; the suspension hints are
	/// refreshed every frame only while that category is shown.
	/// </summary>
	private void Update()
	{
		m_currentSteer = Mathf.SmoothDamp(userCar.pelvaLix.GetSteer(), m_targetSteer, ref m_smoothVelo, 0.2f);
		userCar.pelvaLix.SetSteer(m_currentSteer, false, Time.deltaTime);
		if(m_currentCategory == CarProfileControllerType.Suspension)
		{
			UpdateSuspensionHints();
		}
	}

	private void UpdateSuspensionHints()
	{
		// The hints read wheels 0 and 2, so a car with fewer than three wheels is skipped.
		if(userCar == null || userCar.carModel.carWheels.Length < 3)
		{
			return;
		}

		// Hints refresh only while the wheels are straight, because the hub rotation read for toe
		// also holds the steering angle.
		if(Mathf.Abs(userCar.pelvaLix.GetSteer()) > 0.001f)
		{
			return;
		}

		UpdateToeCamberTopAndBottomLists();
	}

	void UpdateToeCamberTopAndBottomLists()
	{
		UpdateToeCamberViewList(m_topListParams, ENavLayer.TopLine);
		UpdateToeCamberViewList(m_bottomListParams, ENavLayer.BottomLine);
	}

	/// <summary>
	/// Reads the local rotation of the parent of the hubs of wheel 0 (front) and wheel 2 (rear):
	/// yaw gives toe and roll gives camber. DeltaAngle maps 0 to 360 Euler angles to -180 to 180,
	/// so 359.5 becomes "-0.50" with N2 formatting. Only the four named toe and camber controllers
	/// get text; any other toe or camber item gets an empty string.
	/// </summary>
	private void UpdateToeCamberViews(DynoParamsItemViewModel item, DynoParamsItemView viewItem)
	{
		if(item == null || viewItem == null)
		{
			return;
		}

		if(!item.IsToeCamberItem())
		{
			return;
		}

		frontToeHint.value = Mathf.DeltaAngle(0f, userCar.carModel.carWheels[0].hub.parent.localRotation.eulerAngles.y).ToString("N2");
		rearToeHint.value = Mathf.DeltaAngle(0f, userCar.carModel.carWheels[2].hub.parent.localRotation.eulerAngles.y).ToString("N2");
		frontCamberHint.value = Mathf.DeltaAngle(0f, userCar.carModel.carWheels[0].hub.parent.localRotation.eulerAngles.z).ToString("N2");
		rearCamberHint.value = Mathf.DeltaAngle(0f, userCar.carModel.carWheels[2].hub.parent.localRotation.eulerAngles.z).ToString("N2");
		string text = string.Empty;
		switch(item.controller.name)
		{
		case "front_toe":
			text = frontToeHint.value;
			break;
		case "rear_toe":
			text = rearToeHint.value;
			break;
		case "front_camber":
			text = frontCamberHint.value;
			break;
		case "rear_camber":
			text = rearCamberHint.value;
			break;
		}
		viewItem.outputValue.value = text;
	}

	/// <summary>
	/// Pairs the view model at index i with the view at the same index in that layer.
	/// </summary>
	private void UpdateToeCamberViewList(DynoParamsList dynoParamsList, ENavLayer navLayer)
	{
		for(int i = 0; i < dynoParamsList.items.Count; i++)
		{
			DynoParamsItemViewModel item = dynoParamsList.GetItem(i) as DynoParamsItemViewModel;
			DynoParamsItemView itemView = GetItemView(navLayer, i);
			UpdateToeCamberViews(item, itemView);
		}
	}

	/// <summary>
	/// false stops idle rotation, turns zoom on and stops the camera for the dyno; true restores
	/// the zoom saved in OnActivate and resumes idle.
	/// </summary>
	private void SetActiveCameraRotation(bool active)
	{
		var cameraRotation = CameraRotation.instance;
		if (cameraRotation == null)
		{
			return;
		}
		cameraRotation.canIdle = active;
		cameraRotation.useZoom = !active;
		if (active)
		{
			cameraRotation.SetDistanceFromCenter(m_cameraLastZoom);
			cameraRotation.SetIdle();
		}
		else
		{
			cameraRotation.Stop();
		}
	}

	/// <summary>
	/// Value 0 of the enum is skipped. indexType is copied on each pass so that each lambda selects
	/// its own category. For example, if Suspension (1) has no enabled controller but Wheels (2)
	/// does, Wheels becomes the first action and is selected at once.
	/// </summary>
	private void InitializeCategories()
	{
		var actions = new List<HeaderActionData>();
		var categories = Enum.GetValues(typeof(CarProfileControllerType));
		for(int i = 1; i < categories.Length; i++)
		{
			if(IsCategoryEnabled(m_playerCarProfile.dynoInfo, (CarProfileControllerType)i))
			{
				var indexType = i;
				actions.Add(new HeaderActionData
				{
					text = LocalizationService.Localize(m_headers[i - 1]),
					action = () => SelectCategory((CarProfileControllerType)indexType),
				});
			}
		}
		ShowTopPanel(ETopPanelState.Actions, null, actions.ToArray());
		if(actions.Count > 0)
		{
			actions[0].action.SafeCall();
		}
	}

	/// <summary>
	/// Returns early for the current category unless the context was hidden, so clicking the active
	/// header does nothing. m_rebuildingElements keeps ApplyChanges idle until the lists are
	/// filled.
	/// </summary>
	void RebuildParameters(CarProfileControllerType controllerType)
	{
		if(m_currentCategory == controllerType && !m_contextWasHidden)
		{
			return;
		}

		m_rebuildingElements = true;
		m_items.Clear();
		m_topListParams.Clear();
		m_bottomListParams.Clear();
		m_currentCategory = controllerType;
		// The lower-cased enum name fills the caption key, for example "engine" for Engine.
		categoryFilterTitle.value = LocalizationKeys.car_profile_category_caption_.FormatLocalized(m_currentCategory.ToString().ToLower(CultureInfo.InvariantCulture));
		suspensionHintsVisible.value = false;

		ReloadItems(controllerType);

		if(controllerType == CarProfileControllerType.Engine)
		{
			showEngineInfo.value = true;
			if(m_engineGraph != null)
			{
				RebuildEngineGraph();
			}
		}
		else
		{
			showEngineInfo.value = false;
		}

		showInfo.value = false;
		topListVisible.value = m_topListParams.GetCount() > 0;
		bottomListVisible.value = m_bottomListParams.GetCount() > 0;
		m_rebuildingElements = false;
		m_contextWasHidden = false;
	}

	/// <summary>
	/// Rebuilds both lists for one category: custom toggles, one view model per matching
	/// controller, then differential filtering, padding, sorting and the initial selection.
	/// Placement also checks m_currentCategory, so a category other than the current one only fills
	/// m_items.
	/// </summary>
	void ReloadItems(CarProfileControllerType controllerType)
	{
		m_items.Clear();
		m_topListParams.Clear();
		m_bottomListParams.Clear();
		if(m_topListParams == null || m_bottomListParams == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", "Not found lists for Dynostand parameters", null);
			return;
		}

		// The sequential-transmission toggle appears only for profiles named "Ultimate" or
		// "Racing", and it reads and writes car settings directly, saving at once.
		if(controllerType == CarProfileControllerType.Transmission)
		{
			if(m_playerCarProfile.name.Equals("Ultimate") || m_playerCarProfile.name.Equals("Racing"))
			{
				var seqTransmissionItem = new CustomToggleDynoParamsItemViewModel(this, "", "seq_transmision_sound",
					() => m_prefs.carSettings.GetSeqTransmision(carId, m_playerCarProfile.name),
					value =>
					{
						m_prefs.carSettings.SetSeqTransmision(carId, value, m_playerCarProfile.name);
						m_prefs.carSettings.Save();
					},
					LocalizationKeys.car_profile_seq_transmission.Localized(), LocalizationKeys.car_profile_standart_transmission.Localized(), true);
				m_items.Add(seqTransmissionItem);
				m_bottomListParams.AddItem(seqTransmissionItem, false);
			}
		}

		// Turbo settings apply to the stock engine, or to a swapped engine whose turbo-charged
		// meta value is about 1.
		bool turboAvailable = userCar.swap.isStockEngine || Mathf.Approximately(userCar.swap.meta.turboCharged.value, 1f);
		if(controllerType == CarProfileControllerType.Engine && turboAvailable)
		{
			if(m_playerCarProfile.name.Equals("Ultimate") || m_playerCarProfile.name.Equals("Racing"))
			{
				var wastegateItem = new CustomToggleDynoParamsItemViewModel(this, "", "wastegate_sound",
					() => m_prefs.carSettings.GetWastegate(carId, m_playerCarProfile.name),
					value =>
					{
						m_prefs.carSettings.SetWastegate(carId, value, m_playerCarProfile.name);
						m_prefs.carSettings.Save();
					},
					LocalizationKeys.Yes.Localized(), LocalizationKeys.No.Localized(), true);
				m_items.Add(wastegateItem);
				m_bottomListParams.AddItem(wastegateItem, false);
			}
		}

		// The diff type is read before the loop, and the stored references are cleared so that
		// items from an earlier build are not reused.
		PelvaLix.DiffType diffType = GetCurrentDiffType();
		m_diffLockCoefParam = null;
		m_diffPreloadParam = null;
		m_diffLockPowerParam = null;
		m_diffLockCoastParam = null;

		for(int i = 0; i < m_playerCarProfile.dynoInfo.controllers.Count; i++)
		{
			CarProfileController controller = m_playerCarProfile.dynoInfo.controllers[i];
			if(controller == null || controller.type != controllerType)
			{
				continue;
			}

			// For engine controllers, SetupEngineController reshapes the changer range first; a
			// false result (turbo controls on an engine without a turbo) leaves the controller
			// out.
			if(controllerType == CarProfileControllerType.Engine && !SetupEngineController(controller))
			{
				continue;
			}

			var item = new DynoParamsItemViewModel(this, controller, i, controller.sort);
			m_items.Add(item);
			if(controller.separated && controller.type == m_currentCategory)
			{
				m_topListParams.AddItem(item, false);
			}
			else if(!controller.separated && controller.type == m_currentCategory)
			{
				m_bottomListParams.AddItem(item, false);
			}

			// Unsubscribing first keeps repeated reloads from attaching the handler twice.
			switch(controller.name)
			{
			case KEY_DIFF_TYPE:
				item.onValueChanged -= OnDiffTypeChanged;
				item.onValueChanged += OnDiffTypeChanged;
				break;
			case KEY_DIFF_LOCK_COEF:
				m_diffLockCoefParam = item;
				break;
			case KEY_DIFF_PRELOAD:
				m_diffPreloadParam = item;
				break;
			case KEY_DIFF_LOCK_POWER:
				m_diffLockPowerParam = item;
				break;
			case KEY_DIFF_LOCK_COAST:
				m_diffLockCoastParam = item;
				break;
			}
		}

		// Takes out differential controllers that do not fit the diff type found above.
		AddOrRemoveDiffControllers(diffType, controllerType);

		// The traction-control toggle sits in the bottom list of the Brakes category and is saved
		// to car settings on each change.
		if(controllerType == CarProfileControllerType.Brakes)
		{
			var tractionControlItem = new CustomToggleDynoParamsItemViewModel(this, "", "traction_control",
				() => m_prefs.carSettings.GetTCForXDS(carId),
				value =>
				{
					m_prefs.carSettings.SetTCForXDS(carId, value);
					m_prefs.carSettings.Save();
				},
				"", "", false);
			m_items.Add(tractionControlItem);
			m_bottomListParams.AddItem(tractionControlItem, false);
		}

		// Pads the shorter list with placeholder items that have a null controller, an index past
		// the real controllers and sort int.MaxValue, so both strips line up and the placeholders
		// sort last. For example, top 2 and bottom 5 add three placeholders to the top, with
		// indices count, count+1 and count+2.
		if(m_topListParams.GetCount() > 0)
		{
			int maxCount = Mathf.Max(m_topListParams.GetCount(), m_bottomListParams.GetCount());
			int controllersCount = m_playerCarProfile.dynoInfo.controllers.Count;
			int topCount = m_topListParams.GetCount();
			for(int i = 0; i < Mathf.Max(0, maxCount - topCount); i++)
			{
				m_topListParams.AddItem(new DynoParamsItemViewModel(this, null, controllersCount + i, int.MaxValue), false);
			}
		}

		if(m_bottomListParams.GetCount() > 0)
		{
			int maxCount = Mathf.Max(m_topListParams.GetCount(), m_bottomListParams.GetCount());
			int controllersCount = m_playerCarProfile.dynoInfo.controllers.Count;
			int bottomCount = m_bottomListParams.GetCount();
			for(int i = 0; i < Mathf.Max(0, maxCount - bottomCount); i++)
			{
				m_bottomListParams.AddItem(new DynoParamsItemViewModel(this, null, controllersCount + i, int.MaxValue), false);
			}
		}

		// Scroll and selection are reset before sorting, so SetSelectedId then selects index 0 of
		// the sorted list on the current layer.
		m_topListParams.scrollRect.horizontalNormalizedPosition = 0f;
		m_bottomListParams.scrollRect.horizontalNormalizedPosition = 0f;
		m_topListParams.ClearSelection();
		m_bottomListParams.ClearSelection();
		m_topListParams.Sort((item1, item2) => item1.CompareTo(item2));
		m_topListParams.RecalcList();
		m_bottomListParams.Sort((item1, item2) => item1.CompareTo(item2));
		m_bottomListParams.RecalcList();
		SetSelectedId(m_navLayer, 0);

		// With a swapped engine, the saved swap is merged into the preview and the car is updated;
		// ApplySavedSwap does nothing if it already ran in this activation.
		if(userCar != null && m_model != null && !userCar.swap.isStockEngine)
		{
			ApplySavedSwap(profileInfoPreview);
			userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings, false, false, m_cachedSwap);
		}
	}

	/// <summary>
	/// With the stock engine, the first changer's values, multiplier, shift and default are copied
	/// back from the controller of the same name in m_defaultCarProfile, undoing any earlier swap
	/// ranges. With a swapped engine, ranges come from the swap meta, and turbo controls are
	/// rejected when the engine has no turbo. Names not listed are kept unchanged.
	/// </summary>
	bool SetupEngineController(CarProfileController controller)
	{
		if(controller == null)
		{
			return true;
		}

		if(userCar.swap.isStockEngine)
		{
			foreach(var defaultController in m_defaultCarProfile.dynoInfo.controllers)
			{
				if(defaultController.name == controller.name)
				{
					var changer = controller.changers[0];
					var defaultChanger = defaultController.changers[0];
					changer.values.Clear();
					changer.values.AddRange(defaultChanger.values);
					changer.multiplier = defaultChanger.multiplier;
					changer.shift = defaultChanger.shift;
					changer.defaultValue = defaultChanger.defaultValue;
					break;
				}
			}
			return true;
		}

		EngineInfo engineInfo = userCar.swap.meta;
		// Any non-zero turbo value counts as turbo-charged here, while ReloadItems requires a
		// value of about 1.
		bool turboCharged = !Mathf.Approximately(engineInfo.turboCharged.value, 0f);
		string name = controller.name;
		if(name == engineInfo.turboCharged.name)
		{
			if(!turboCharged)
			{
				return false;
			}
			SetupController(controller, engineInfo.turboCharged);
		}
		else if(name == engineInfo.turboPressure.name)
		{
			if(!turboCharged)
			{
				return false;
			}
			SetupController(controller, engineInfo.turboPressure);
		}
		else if(name == engineInfo.revLimiter.name)
		{
			SetupController(controller, engineInfo.revLimiter);
		}
		else if(name == engineInfo.maxTorque.name)
		{
			SetupController(controller, engineInfo.maxTorque, true);
		}
		else if(name == engineInfo.maxTorqueRpm.name)
		{
			SetupController(controller, engineInfo.maxTorqueRpm);
		}
		return true;
	}

	/// <summary>
	/// Replaces the first changer's values with the two-entry range [min, max] and sets the default
	/// to the parameter's value; multiplier and shift are copied only when shiftMode is set and the
	/// parameter carries them, which is the max torque case.
	/// </summary>
	static void SetupController(CarProfileController controller, EngineParamInfo param, bool shiftMode = false)
	{
		if(controller == null || controller.changers == null || controller.changers.Count == 0)
		{
			return;
		}

		var changer = controller.changers[0];
		changer.values = new List<float> { param.min, param.max };
		changer.defaultValue = param.value;
		if(shiftMode && param is EngineParamShiftInfo shiftInfo)
		{
			changer.multiplier = shiftInfo.multiplier;
			changer.shift = shiftInfo.shift;
		}
	}

	/// <summary>
	/// The diff_type controller's phase value comes from the preview, or from the default of its
	/// only changer if the preview lacks it. The first changer whose parameter meta is DiffType
	/// maps it back to an original value, which is rounded to the enum; for example 2.4 becomes 2.
	/// Viscous is returned when nothing matches.
	/// </summary>
	PelvaLix.DiffType GetCurrentDiffType()
	{
		foreach(var controller in m_playerCarProfile.dynoInfo.controllers)
		{
			if(controller.name != KEY_DIFF_TYPE)
			{
				continue;
			}

			if(!profileInfoPreview.controllers.TryGetValue(controller.name, out float value))
			{
				if(controller.changers.Count != 1)
				{
					continue;
				}
				var defaultChanger = controller.changers[0];
				value = defaultChanger.EvaluatePhase(defaultChanger.defaultValue);
			}

			foreach(var changer in controller.changers)
			{
				if(changer == null)
				{
					continue;
				}
				var parameter = model.GetById<CarProfileParameterMeta>(changer.parameterId);
				if(parameter != null && parameter.type == CarProfileParameterType.DiffType)
				{
					return (PelvaLix.DiffType)Mathf.RoundToInt(changer.EvaluateOriginalValue(value));
				}
			}
		}
		return PelvaLix.DiffType.Viscous;
	}

	/// <summary>
	/// Ignores items outside Transmission and re-filters the differential items for the newly
	/// selected type.
	/// </summary>
	void OnDiffTypeChanged(DynoParamsItemViewModel item)
	{
		if(item?.controller == null || item.controller.type != CarProfileControllerType.Transmission)
		{
			return;
		}
		AddOrRemoveDiffControllers(GetCurrentDiffType(), CarProfileControllerType.Transmission);
	}

	/// <summary>
	/// Viscous keeps only lock coef, Salisbury keeps preload, lock power and lock coast, Locked or
	/// Open keep none, and any other type drops all four. Removal scans the bottom list for every
	/// category; reinsertion happens only for Transmission and only for items that are missing.
	/// </summary>
	void AddOrRemoveDiffControllers(PelvaLix.DiffType diffType, CarProfileControllerType controllerType)
	{
		bool withoutParams = diffType == PelvaLix.DiffType.Locked || diffType == PelvaLix.DiffType.Open;
		bool salisbury = diffType == PelvaLix.DiffType.Salisbury;
		bool viscous = diffType == PelvaLix.DiffType.Viscous;
		var itemsToRemove = new List<BaseDynoParamsItemViewModel>(8);
		bool hasLockCoef = false;
		bool hasPreload = false;
		bool hasLockPower = false;
		bool hasLockCoast = false;
		BaseDynoParamsItemViewModel diffTypeItem = null;

		foreach(var item in m_bottomListParams.items)
		{
			if(item?.controller == null || item.controller.type != CarProfileControllerType.Transmission)
			{
				continue;
			}

			if(item.controller.name == KEY_DIFF_TYPE)
			{
				diffTypeItem = item;
				continue;
			}

			bool remove = false;
			switch(item.controller.name)
			{
			case KEY_DIFF_LOCK_COEF:
				hasLockCoef = true;
				remove = !viscous || withoutParams;
				break;
			case KEY_DIFF_PRELOAD:
				hasPreload = true;
				remove = !salisbury || withoutParams;
				break;
			case KEY_DIFF_LOCK_POWER:
				hasLockPower = true;
				remove = !salisbury || withoutParams;
				break;
			case KEY_DIFF_LOCK_COAST:
				hasLockCoast = true;
				remove = !salisbury || withoutParams;
				break;
			}

			if(remove)
			{
				itemsToRemove.Add(item);
			}
		}

		// Indices are looked up one item at a time because each removal shifts the later items;
		// the change list is applied once after all removals.
		if(itemsToRemove.Count > 0)
		{
			foreach(var item in itemsToRemove)
			{
				int index = m_bottomListParams.IndexOf(item);
				m_bottomListParams.RemoveItem(index, true);
			}
			m_bottomListParams.ApplyChangeList();
		}

		if(withoutParams || controllerType != CarProfileControllerType.Transmission)
		{
			return;
		}

		if(diffTypeItem == null)
		{
			GameLog.Print(AlertLevel.Error, "UI", "Diff. type controller is not found", null);
			return;
		}

		// Missing items go right after the diff type item in fixed order. For example, with diff
		// type at index 3, preload goes to 4, lock power to 5 and lock coast to 6.
		int insertIndex = m_bottomListParams.IndexOf(diffTypeItem) + 1;
		if(viscous && !hasLockCoef)
		{
			m_bottomListParams.InsertItem(insertIndex, m_diffLockCoefParam);
			m_bottomListParams.ApplyChangeList();
			return;
		}

		if(salisbury)
		{
			if(!hasPreload)
			{
				m_bottomListParams.InsertItem(insertIndex++, m_diffPreloadParam);
				m_bottomListParams.ApplyChangeList();
			}
			if(!hasLockPower)
			{
				m_bottomListParams.InsertItem(insertIndex++, m_diffLockPowerParam);
				m_bottomListParams.ApplyChangeList();
			}
			if(!hasLockCoast)
			{
				m_bottomListParams.InsertItem(insertIndex, m_diffLockCoastParam);
				m_bottomListParams.ApplyChangeList();
			}
		}
	}

	/// <summary>
	/// This accessor and the four after it route to the bottom list for BottomLine and to the top
	/// list for any other layer.
	/// </summary>
	int GetSelectedId(ENavLayer layerNav)
	{
		if(layerNav == ENavLayer.BottomLine)
		{
			return m_bottomListParams.selectedIndex;
		}
		return m_topListParams.selectedIndex;
	}

	BaseDynoParamsItemViewModel GetSelectedItem(ENavLayer layerNav)
	{
		if(layerNav == ENavLayer.BottomLine)
		{
			return m_bottomListParams.GetSelectedItem();
		}
		return m_topListParams.GetSelectedItem();
	}

	DynoParamsItemView GetSelectedItemView(ENavLayer layerNav)
	{
		if(layerNav == ENavLayer.BottomLine)
		{
			return m_bottomListParams.GetSelectedController();
		}
		return m_topListParams.GetSelectedController();
	}

	DynoParamsItemView GetItemView(ENavLayer layerNav, int index)
	{
		if(layerNav == ENavLayer.BottomLine)
		{
			return m_bottomListParams.GetController(index);
		}
		return m_topListParams.GetController(index);
	}

	int GetItemsCount(ENavLayer layerNav)
	{
		if(layerNav == ENavLayer.BottomLine)
		{
			return m_bottomListParams.GetCount();
		}
		return m_topListParams.GetCount();
	}

	/// <summary>
	/// The other list ends with selectedIndex -1, so only one strip keeps a selection; the index is
	/// carried across, which lets NavigationUp and NavigationDown keep the same column.
	/// </summary>
	void SetSelectedId(ENavLayer layerNav, int newIndex)
	{
		if(layerNav == ENavLayer.TopLine)
		{
			m_bottomListParams.selectedIndex = newIndex;
			m_bottomListParams.selectedIndex = -1;
			m_topListParams.selectedIndex = newIndex;
		}
		else
		{
			m_topListParams.selectedIndex = newIndex;
			m_topListParams.selectedIndex = -1;
			m_bottomListParams.selectedIndex = newIndex;
		}
		Reselect(layerNav);
	}

	/// <summary>
	/// An empty strip hands over to the other strip, and two empty strips clear the title and
	/// description. A missing selection falls back to index 0. The description box keeps a width of
	/// 362.5 and takes its height from the text's preferred size.
	/// </summary>
	void Reselect(ENavLayer layerNav)
	{
		m_navLayer = layerNav;
		BaseDynoParamsItemViewModel item = null;
		switch(layerNav)
		{
		case ENavLayer.TopLine:
			if(m_topListParams.GetCount() == 0 && m_bottomListParams.GetCount() > 0)
			{
				Reselect(ENavLayer.BottomLine);
				return;
			}
			if(m_topListParams.GetCount() == 0)
			{
				titleParameter.value = "";
				descriptionParameter.value = "";
				return;
			}

			item = m_topListParams.GetSelectedItem();
			if(item == null)
			{
				m_topListParams.selectedIndex = 0;
				item = m_topListParams.GetSelectedItem();
			}
			break;
		case ENavLayer.BottomLine:
			if(m_bottomListParams.GetCount() == 0 && m_topListParams.GetCount() > 0)
			{
				Reselect(ENavLayer.TopLine);
				return;
			}
			if(m_bottomListParams.GetCount() == 0)
			{
				titleParameter.value = "";
				descriptionParameter.value = "";
				return;
			}

			item = m_bottomListParams.GetSelectedItem();
			if(item == null)
			{
				m_bottomListParams.selectedIndex = 0;
				item = m_bottomListParams.GetSelectedItem();
			}
			break;
		}

		titleParameter.value = item.title;
		descriptionParameter.value = item.description;
		Vector2 preferredValues = m_description.GetPreferredValues(descriptionParameter.value, 362.5f, 0);
		preferredValues.x = 362.5f;
		m_description.rectTransform.sizeDelta = preferredValues;

		// For caster, Ackermann, lock and kingpin, the wheels turn to full lock toward the
		// camera's side. With the camera at local x = -2, Sign(2) gives 1, so the target steer is
		// 1; all other items straighten the wheels.
		if(item.controller != null)
		{
			if(item.controller.name.Equals("front_caster")
				|| item.controller.name.Equals("front_ackerman")
				|| item.controller.name.Equals("front_lock")
				|| item.controller.name.Equals("front_kingpin"))
			{
				Vector3 position = userCar.transform.InverseTransformPoint(Camera.main.transform.position);
				float side = Mathf.Sign(-position.x) * 1.0f;
				m_targetSteer = side;
				return;
			}
		}
		m_targetSteer = 0.0f;
	}

	[SerializeField]
	private EngineGraph m_engineGraph;

	/// <summary>
	/// Fills the engine info fields from the car's own power, torque, top-speed and acceleration
	/// calculations, then feeds the torque graph. Torque is shown in lb-ft with N·m in brackets.
	/// </summary>
	public void RebuildEngineGraph()
	{
		if (m_engineGraph == null)
		{
			return;
		}

		PelvaLix.Car car = userCar.pelvaLix;
		car.CalcMaxPowerMaxTorque(out float maxPower, out float maxPowerTorque, out float maxTorque, out float maxTorqueRpm);

		engineHp.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(maxPower)) + " " + LocalizationKeys.car_profile_prm_units_hp.Localized();
		engineTorque.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(PelvaLix.Car.ConvertNMtoLbFt(maxTorque))) + " " + LocalizationKeys.car_profile_prm_units_lbft.Localized() + " (" + UIUtils.DigitsWithSeparate(Mathf.RoundToInt(maxTorque)) + " " + LocalizationKeys.car_profile_prm_units_.FormatLocalized("n_m") + ")";
		string speedUnit;
		float speedTarget;
		float speedMultiplier;
		// CalcTopSpeed is scaled as metres per second: ×3.6 for km/h, or ×2.23693629 for mph. The
		// acceleration target is converted back, so 100 km/h becomes 27.78 m/s and 60 mph becomes
		// 26.82 m/s.
		if (m_prefs.globals.speedKmh)
		{
			speedUnit = LocalizationKeys.settings_game_speed_unit_kmh.Localized().ToLower();
			speedTarget = 100.0f;
			speedMultiplier = 3.6f;
		}
		else
		{
			speedUnit = LocalizationKeys.settings_game_speed_unit_mph.Localized().ToLower();
			speedTarget = 60.0f;
			speedMultiplier = 2.23693629f;
		}
		string accelTimeType = $"(0-{speedTarget} {speedUnit})";
		engineSpeed.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(car.CalcTopSpeed() * speedMultiplier)) + " " + speedUnit;
		engineAccelerationTo.value = LocalizationKeys.car_profile_engine_accel.Localized() + " " + accelTimeType;
		engineAccel.value = string.Format("{0:F2} {1}", car.CalcAccelTime(0, speedTarget / speedMultiplier), LocalizationKeys.car_profile_prm_units_sec.Localized());

		m_engineGraph.SetCar(car, out float maxTorqueInTheGraph);
		// Axis labels at 0, half and full graph torque; for example 450 gives "0", "225" and
		// "450".
		engineGraphMark1.value = UIUtils.DigitsWithSeparate((int)(maxTorqueInTheGraph * 0.0f / 10.0f));
		engineGraphMark2.value = UIUtils.DigitsWithSeparate((int)(maxTorqueInTheGraph * 5.0f / 10.0f));
		engineGraphMark3.value = UIUtils.DigitsWithSeparate((int)maxTorqueInTheGraph);
	}

	private float m_cameraLastZoom;

	/// <summary>
	/// A category without an enabled controller shows a message box instead of rebuilding.
	/// </summary>
	void SelectCategory(CarProfileControllerType controllerType)
	{
		if(IsCategoryEnabled(m_playerCarProfile.dynoInfo, controllerType))
		{
			RebuildParameters(controllerType);
		}
		else
		{
			UIMessageBox.ShowMode0(
				LocalizationKeys.car_profile_window_category_disabled_text.Localized(),
				LocalizationKeys.car_profile_window_category_disabled_caption.Localized(),
				true, LocalizationKeys.Close.Localized(), null);
		}
	}

	/// <summary>
	/// A profile named "Stock" is never adjustable; any other profile is adjustable if at least one
	/// category from enum value 1 up has an enabled controller.
	/// </summary>
	public static bool IsCanDynoAdjust(string profileName, PlayerCarProfile.DynoInfo dynoInfo)
	{
		if (profileName.Equals("Stock"))
		{
			return false;
		}

		var categories = Enum.GetValues(typeof(CarProfileControllerType));
		for (int i = 1; i < categories.Length; i++)
		{
			if (IsCategoryEnabled(dynoInfo, (CarProfileControllerType)i))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True when at least one controller of that type is enabled.
	/// </summary>
	static bool IsCategoryEnabled(PlayerCarProfile.DynoInfo dynoInfo, CarProfileControllerType controllerType)
	{
		return dynoInfo.controllers.Exists(x => x.type == controllerType && x.enabled);
	}

	/// <summary>
	/// Collects keys whose values differ, plus keys present on only one side. For example, a saved
	/// {a:1, b:2} and a preview {a:1, b:3, c:0} give {b, c}.
	/// </summary>
	private HashSet<string> GetChangedVarsId()
	{
		var changedVars = new HashSet<string>();
		var currentVars = profileInfoPreview.controllers;
		var profileVars = profileInfo.controllers;
		foreach (var kv in currentVars)
		{
			if (profileVars.TryGetValue(kv.Key, out var value))
			{
				if (kv.Value != value)
				{
					changedVars.Add(kv.Key);
				}
			}
			else
			{
				changedVars.Add(kv.Key);
			}
		}
		foreach (var kv in profileVars)
		{
			if (!currentVars.ContainsKey(kv.Key))
			{
				changedVars.Add(kv.Key);
			}
		}

		return changedVars;
	}

	/// <summary>
	/// RaceCar uses Unity's object truth test, so a destroyed or null override keeps the current
	/// car.
	/// </summary>
	internal void ShowExitDialog(RaceCar carOverride)
	{
		if (carOverride)
		{
			userCar = carOverride;
		}

		HandleExit();
	}

	private void HandleExit()
	{
		// Preview keys missing from the saved profile are dropped when they equal the controller's
		// default phase within 0.00001, so a value touched and left at its default does not count
		// as a change.
		foreach (var c in m_playerCarProfile.dynoInfo.controllers)
		{
			if (c.changers.Count == 0)
			{
				continue;
			}

			var name = c.name;
			if (!profileInfo.controllers.ContainsKey(name) && profileInfoPreview.controllers.TryGetValue(name, out var def) && Mathf.Abs(c.changers[0].EvaluatePhase(c.changers[0].defaultValue) - def) < 0.00001f)
			{
				profileInfoPreview.controllers.Remove(name);
			}
		}
		var changedVars = GetChangedVarsId();
		// With no controller changes and all three toggles matching their snapshots, the screen
		// exits without asking.
		if (changedVars.Count == 0 &&
			storedTCforXDS == m_prefs.carSettings.GetTCForXDS(carId) &&
			storedSeqTansmison == m_prefs.carSettings.GetSeqTransmision(carId, m_playerCarProfile.name) &&
			storedWastegate == m_prefs.carSettings.GetWastegate(carId, m_playerCarProfile.name))
		{
			ExitDyno();
			return;
		}

		// Yes clears the profile cache, stores a copy of the preview as the saved profile, reports
		// the changed names, exits and saves all queries. No restores the three toggles, resets
		// the preview to the saved profile and exits. Cancel has no action, so the player stays.
		UIMessageBox.ShowComplexDialog(LocalizationKeys.car_profile_window_save_changes_text.Localized(),
			null, LocalizationKeys.Cancel.Localized(), () =>
			{
				CarProfileCacheManager.ClearCarProfile(profileId);
				m_prefs.carSettings.SetProfileInfo(profileId, profileInfoPreview.Copy());
					SendAnalytics(changedVars);
					ExitDyno();
				SoundController.Play2DUISound(SoundSample.ProSetup, 0.1f);
				BasePrefsModel.SaveAllQueries(inOneFrame: false);

				if(m_exitDialogOwner != null)
				{
					States.State<DynoRaceModeState>().SetPreviewProfile(null, null);
				}
			}, LocalizationKeys.Yes.Localized(), () =>
			{
				m_prefs.carSettings.SetTCForXDS(carId, storedTCforXDS);
				m_prefs.carSettings.SetSeqTransmision(carId, storedSeqTansmison, m_playerCarProfile.name);
				m_prefs.carSettings.SetWastegate(carId, storedWastegate, m_playerCarProfile.name);
				m_prefs.carSettings.Save();
				ResetPreview();
				ExitDyno();

				if(m_exitDialogOwner != null)
				{
					States.State<DynoRaceModeState>().SetPreviewProfile(null, null);
				}
			},
			LocalizationKeys.No.Localized());
	}

	/// <summary>
	/// Saves the engine swap for "Ultimate" profiles, reports the dyno time and restores the
	/// camera. Under DynoMenuState it opens the garage at the stored start context and clears that
	/// context; otherwise it hides itself and pushes the context chosen by m_openedFrom.
	/// </summary>
	void ExitDyno()
	{
		SaveSwapIfNeeded();
		AnalyticsService.DynoTime(Time.time - m_entryTime);
		SetActiveCameraRotation(true);

		if (m_isDynoStateCurrent)
		{
			States.State<GarageGUIState>().GotoContext(m_dynoState.startContextOnExitToGarage);
			m_dynoState.startContextOnExitToGarage = null;
		}
		else
		{
			Hide();
			switch (m_openedFrom)
			{
				case OpenedFrom.Garage:
					owner.Push<UIGarageContext>();
					break;
				case OpenedFrom.Swaps:
					owner.Push<UISetupsContext>().SelectSwapsMode();
					break;
				case OpenedFrom.Setups:
					owner.Push<UISetupsContext>();
					break;
			}
		}
	}

	/// <summary>
	/// One-shot guard for ApplySavedSwap, reset in OnActivate.
	/// </summary>
	bool m_swapApplied = false;
	SwapsAsset m_swapsAsset;

	/// <summary>
	/// Runs only for "Ultimate" and only once per activation. With no saved swap data (id 0 and no
	/// controllers), it builds data for the stock engine id; if that engine is not in the asset (id
	/// 0), ranges come from the default profile, with the first swap used as the source of
	/// parameter names. The swap's controllers are then added to the profile or overwrite its
	/// values.
	/// </summary>
	void ApplySavedSwap(ProfilesInfo.Profile profile)
	{
		if (m_swapApplied || m_playerCarProfile.name != "Ultimate")
		{
			return;
		}

		m_swapApplied = true;
		if (!m_prefs.carSettings.SwapAvailableForCar(carId))
		{
			return;
		}
		var swap = m_prefs.carSettings.GetEngineSwapDataForCar(carId);
		if (swap.id == 0 && swap.controllers.Count == 0)
		{
			var engineStockId = m_prefs.carSettings.GetEngineIdForCar(carId);
			var engineInfo = m_swapsAsset.Find(engineStockId);
			if (engineInfo.id == 0)
			{
				var firstEngine = m_swapsAsset.Swaps.First();
				if (firstEngine == null)
				{
					return;
				}
				FillDefaultEngineParams(engineInfo, firstEngine);
			}
			swap = new EngineSwapData { id = engineStockId };
			FillSwapControllers(engineInfo, swap);
		}
		if (swap.controllers == null)
		{
			return;
		}

		foreach (var pair in swap.controllers)
		{
			if (!profile.controllers.ContainsKey(pair.key))
			{
				profile.controllers.Add(pair.key, pair.value);
			}
			else
			{
				profile.controllers[pair.key] = pair.value;
			}
		}

	}

	void FillDefaultEngineParams(EngineInfo info, EngineInfo referenceInfo)
	{
		// Sets all params in EngineInfo to default or min values.
		// Used to fill default data if there's no save data for current car's engine.

		EngineParamInfo CreateStockParam(EngineParamInfo reference)
		{
			EngineParamInfo result = null;
			if (m_defaultCarProfile == null || m_defaultCarProfile.dynoInfo == null)
			{
				return null;
			}
			foreach (var defaultController in m_defaultCarProfile.dynoInfo.controllers)
			{
				if (defaultController.name == reference.name)
				{
					var changer = defaultController.changers[0];
					if (changer == null || changer.values.Count < 2)
					{
						result = reference.Copy();
						break;
					}
					result = reference is EngineParamShiftInfo ? new EngineParamShiftInfo() : new EngineParamInfo();
					result.name = defaultController.name;
					result.value = changer.defaultValue;
					result.min = changer.values[0];
					result.max = changer.values[1];
					if (result is EngineParamShiftInfo shiftInfo)
					{
						shiftInfo.multiplier = changer.multiplier;
						shiftInfo.shift = changer.shift;
					}
					break;
				}
			}

			return result;
		}

		info.turboCharged = CreateStockParam(referenceInfo.turboCharged);
		info.turboPressure = CreateStockParam(referenceInfo.turboPressure);
		info.revLimiter = CreateStockParam(referenceInfo.revLimiter);
		info.maxTorque = (EngineParamShiftInfo)CreateStockParam(referenceInfo.maxTorque);
		info.maxTorqueRpm = CreateStockParam(referenceInfo.maxTorqueRpm);
	}

	void FillSwapControllers(EngineInfo info, EngineSwapData swap)
	{
		// Fills swap's controllers (engine part of car profile) with data from EngineInfo.

		void AddControllerIfNeeded(EngineParamInfo param)
		{
			if (param == null)
			{
				return;
			}
			if (swap.controllers.FindIndex(sc => sc.key == param.name) == -1)
			{
				swap.controllers.Add(CarSwapData.GetController(param));
			}
		}
		swap.controllers ??= new List<EngineSwapData.SwapController>();
		AddControllerIfNeeded(info.turboCharged);
		AddControllerIfNeeded(info.turboPressure);
		AddControllerIfNeeded(info.revLimiter);
		AddControllerIfNeeded(info.maxTorque);
		AddControllerIfNeeded(info.maxTorqueRpm);
	}

	/// <summary>
	/// Collects the preview values of engine-related controllers (any name starting with "gearbox",
	/// the turbo, rev limiter and torque settings, and final drive) under the car's current engine
	/// id. The controllers list stays null when none are in the preview.
	/// </summary>
	EngineSwapData ConstructEngineSwapData()
	{
		var engineId = m_prefs.carSettings.GetEngineIdForCar(carId);
		EngineSwapData engineSwapData = new EngineSwapData { id = engineId };
		foreach (var c in m_playerCarProfile.dynoInfo.controllers)
		{
			if (c == null || c.changers.Count < 1)
			{
				continue;
			}
			if (profileInfoPreview.controllers.TryGetValue(c.name, out var value))
			{
				string name = c.name;
				if (name.StartsWith("gearbox") ||
					name == "turbo_charged" ||
					name == "turbo_pressure" ||
					name == "rev_limiter" ||
					name == "max_torque" ||
					name == "max_torque_rpm" ||
					name == "final_drive")
				{
					engineSwapData.controllers ??= new List<EngineSwapData.SwapController>();
					engineSwapData.controllers.Add(new EngineSwapData.SwapController { key = name, value = value });
				}
			}
		}

		return engineSwapData;
	}

	/// <summary>
	/// Only "Ultimate" profiles store swap data.
	/// </summary>
	void SaveSwapIfNeeded()
	{
		if (!m_playerCarProfile.name.Equals("Ultimate"))
		{
			return;
		}
		var engineSwapData = ConstructEngineSwapData();
		if (engineSwapData == null)
		{
			return;
		}

		m_prefs.carSettings.SetEngineSwapDataForCar(carId, engineSwapData);
	}

	/// <summary>
	/// Reports all changed names. When front_lock changed, it also reports the wheel angle read
	/// from the car's fresh database record: the preview value through EvaluateValue times the
	/// multiplier, or the changer's default value if the preview lacks the key.
	/// </summary>
	void SendAnalytics(ICollection<string> changedVars)
	{
		AnalyticsService.DynoChangedParams(changedVars);
		var paramName = "front_lock";
		if (changedVars.Contains(paramName))
		{
			var carId = m_prefs.globals.lastCarId;
			var profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
			var controller = m_model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId)
				.Find(x => x.id == profileId).dynoInfo.controllers.Find(x => x.name == paramName).changers[0];

			float value;
			if (profileInfoPreview.controllers.TryGetValue(paramName, out value))
			{
				value = controller.EvaluateValue(value) * controller.multiplier;
			}
			else
			{
				value = controller.defaultValue;
			}
			AnalyticsService.DynoWheelAngle(m_model.GetNameById<PlayerCar>(carId), value);

		}
	}

	private const float UPDATE_VISUAL_TIMER_LIMIT = 0.03f;

	private float? m_updateVisualTimer;
	private bool m_needWaitFrame = false;

	/// <summary>
	/// Skipped during a rebuild. A car with broken physics is reset before the preview is applied,
	/// and the transmission is reset afterwards. A suspension selection reapplies the current
	/// steer, and a tire-type selection refreshes the tire visuals; the lists are refreshed last.
	/// </summary>
	public void ApplyChanges()
	{
		if (m_rebuildingElements)
		{
			return;
		}
		if (userCar.IsPhysicsBroken())
		{
			userCar.ResetBrokenPhysicsInGarage();
		}
		userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings, false, true, m_cachedSwap);
		userCar.pelvaLix.ResetTransmission();
		if(currentCategory == CarProfileControllerType.Engine)
		{
			RebuildEngineGraph();
		}
		BaseDynoParamsItemViewModel selectedItem = GetSelectedItem(m_navLayer);
		if(selectedItem?.controller != null)
		{
			switch(selectedItem.controller.type)
			{
			case CarProfileControllerType.Suspension:
				userCar.pelvaLix.SetSteer(m_currentSteer, false, Time.deltaTime);
				break;
			case CarProfileControllerType.Wheels:
				if(selectedItem.controller.changers[0].parameter.type == CarProfileParameterType.FrontTireType ||
					selectedItem.controller.changers[0].parameter.type == CarProfileParameterType.RearTireType)
				{
					carFactory?.visualManager?.ApplyAllTires(userCar, null);
				}
				break;
			}
		}

		UpdateLists();
	}

	/// <summary>
	/// Reverts every view model of the category, including differential items not currently shown,
	/// then queues one apply.
	/// </summary>
	void ResetCategory()
	{
		foreach(var item in m_items)
		{
			item.RevertToDefualt();
		}
		DirtyChanges();
	}

	/// <summary>
	/// The apply is queued even when nothing is selected.
	/// </summary>
	void ResetParameter()
	{
		BaseDynoParamsItemViewModel selectedItem = GetSelectedItem(m_navLayer);
		if(selectedItem != null)
		{
			selectedItem.RevertToDefualt();
		}
		DirtyChanges();
	}

	/// <summary>
	/// The default is given in phase space, the same form the preview dictionary stores, as also
	/// checked in HandleExit.
	/// </summary>
	float GetControllerDefValue(CarProfileController profileController)
	{
		return profileController.changers[0].EvaluatePhase(profileController.changers[0].defaultValue);
	}

	/// <summary>
	/// The item is looked up in both strips; if it were in both, the bottom selection is applied
	/// last and wins.
	/// </summary>
	public void OnClick(BaseDynoParamsItemViewModel item)
	{
		int indexLeft = m_topListParams.IndexOf(item);
		if(indexLeft >= 0)
		{
			SetSelectedId(ENavLayer.TopLine, indexLeft);
		}
		int indexRight = m_bottomListParams.IndexOf(item);
		if(indexRight >= 0)
		{
			SetSelectedId(ENavLayer.BottomLine, indexRight);
		}
	}

	public void OnDoubleClick(DynoParamsItemViewModel item)
	{

	}

	public void UpdateLists()
	{
		m_topListParams.UpdateList();
		m_bottomListParams.UpdateList();
	}

	/// <summary>
	/// Hiding sets m_contextWasHidden, so that showing again makes SelectCategory rebuild the
	/// current category instead of returning early.
	/// </summary>
	public void SetHidden(bool hidden)
	{
		if(hidden)
		{
			HideBottomPanel();
			m_topPanelContext.gameObject.SetActive(false);
			gameObject.SetActive(false);
			m_contextWasHidden = true;
			return;
		}

		gameObject.SetActive(true);
		m_topPanelContext.gameObject.SetActive(true);
		CreateBottomPanel();
		SelectCategory(currentCategory);
	}

	/// <summary>
	/// Moves from the bottom strip to the same index in the top strip, only when the top strip has
	/// items; on the top strip it does nothing.
	/// </summary>
	[GameHotkey(GameInput.ActionType.NavUp)]
	public void NavigationUp()
	{
		switch(m_navLayer)
		{
		case ENavLayer.BottomLine:
			if(m_topListParams.GetCount() > 0)
			{
				SetSelectedId(ENavLayer.TopLine, m_bottomListParams.selectedIndex);
			}
			break;
		}
	}

	/// <summary>
	/// Mirror of NavigationUp: moves from the top strip to the bottom strip at the same index, only
	/// when the bottom strip has items.
	/// </summary>
	[GameHotkey(GameInput.ActionType.NavDown)]
	public void NavigationDown()
	{
		switch(m_navLayer)
		{
		case ENavLayer.TopLine:
			if(m_bottomListParams.GetCount() > 0)
			{
				SetSelectedId(ENavLayer.BottomLine, m_topListParams.selectedIndex);
			}
			break;
		}
	}

	/// <summary>
	/// Stops at the last item without wrapping; placeholders count as items.
	/// </summary>
	[GameHotkey(GameInput.ActionType.NavRight, false, true)]
	public void NavigationRight()
	{
		int newIndex = GetSelectedId(m_navLayer) + 1;
		int count = GetItemsCount(m_navLayer);
		if(newIndex >= count)
		{
			return;
		}
		SetSelectedId(m_navLayer, newIndex);
	}

	/// <summary>
	/// Stops at index 0 without wrapping.
	/// </summary>
	[GameHotkey(GameInput.ActionType.NavLeft, false, true)]
	public void NavigationLeft()
	{
		int newIndex = GetSelectedId(m_navLayer) - 1;
		if(newIndex < 0)
		{
			return;
		}
		SetSelectedId(m_navLayer, newIndex);
	}

	/// <summary>
	/// Under DynoMenuState it hides the dyno context and opens the in-game menu; anywhere else it
	/// runs the exit flow.
	/// </summary>
	public void NavigationCancel()
	{
		if(States.current is DynoMenuState dynoMenuState)
		{
			dynoMenuState.context.SetHidden(true);
			InGameMenuState.Show();
		}
		else
		{
			HandleExit();
		}
	}

	/// <summary>
	/// Does nothing when no item is selected or the item has no title; otherwise it asks before
	/// reverting the item.
	/// </summary>
	public void NavigationReset()
	{
		BaseDynoParamsItemViewModel item = GetSelectedItem(m_navLayer);
		if(item == null || item.title == null)
		{
			return;
		}
		UIMessageBox.ShowQuestion(LocalizationKeys.dyno_ask_reset_single_to_default.Localized(),
			null, LocalizationKeys.Cancel.Localized(), () =>
		{
			ResetParameter();
		}, LocalizationKeys.Ok.Localized());
	}

	public void NavigationResetAll()
	{
		UIMessageBox.ShowQuestion(LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(),
			null, LocalizationKeys.Cancel.Localized(), () =>
		{
			ResetCategory();
		}, LocalizationKeys.Ok.Localized());
	}

	/// <summary>
	/// Hands the preview and this context to DynoRaceModeState and caches the engine data. Under
	/// DynoMenuState it locks saves and switches state. From the garage it is blocked while
	/// raceDisabledByPhysExplo_Time is ahead of the unscaled time; otherwise it sets the
	/// track-selection flags that OnDeactivate and OnActivate use to keep the preview and swap, and
	/// opens track selection in Dyno mode.
	/// </summary>
	public void NavigationGoToTestDrive()
	{
		States.State<DynoRaceModeState>().SetPreviewProfile(profileInfoPreview, this);
		m_cachedSwap = ConstructEngineSwapData();
		if (m_isDynoStateCurrent)
		{
			BasePrefsModel.LockSaves(true);
			States.Change<DynoRaceModeState>();
		}
		else
		{
			if(GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
			{
				return;
			}
			m_trackSelection = true;
			owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.Dyno);
			m_isDynoStateCurrent = true;
			m_trackSelectionActive = true;
		}
	}

	/// <summary>
	/// Passes the gamepad button to the selected view in the active strip; NavDecValue below does
	/// the same for decreasing.
	/// </summary>
	public void NavIncValue()
	{
		var gamepadController = GetSelectedItemView(m_navLayer);
		if(gamepadController != null)
		{
			gamepadController.IncValue();
		}
	}

	public void NavDecValue()
	{
		var gamepadController = GetSelectedItemView(m_navLayer);
		if(gamepadController != null)
		{
			gamepadController.DecValue();
		}
	}

	/// <summary>
	/// Holds enum value 0 until RebuildParameters sets a category; ReloadItems places items in the
	/// lists only when their type matches this value.
	/// </summary>
	private CarProfileControllerType m_currentCategory;

	public CarProfileControllerType currentCategory { get => m_currentCategory; }
}
