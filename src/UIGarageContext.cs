/*
 * Runs the garage screen. On activation it wires up the 3D car view, camera rotation, cars catalog
 * and overlay events, then keeps the bound UI properties (name, class, profile, unlock and
 * level-lock state) in step with the selected car through OnCarChangedHandler. SwitchTo moves
 * between garage mode (index 0) and catalog mode (index 1), and each mode sets its own panels,
 * camera and back/select hints. A car picked in the catalog passes through ordered checks for
 * event, DLC, level, lock and coins before it is selected or a buy dialog is shown. OnDeactivate
 * removes the subscriptions that OnActivate added and hides the panels and the catalog.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Customization;
using DB;
using DB.Meta;
using Binding;
using Binding.Base;
using DI;
using GameOverlay;
using TrackLayout.Data;
using UnityEngine;

[AudioFXBlocker(false)]
public class UIGarageContext : BaseBindingBehaviourTarget {
    /// <summary>
    /// Source of the selected car, its data, lock info and loaded RaceCar. Nearly every method here
    /// reads from it.
    /// </summary>
    [ContextDependency] private GarageCar3dViewContext m_car3dView;
    public GarageCar3dViewContext car3dView => m_car3dView;

    [Dependency] private GamePrefs m_prefs;
    public GamePrefs prefs => m_prefs;

    [Dependency] private BaseModel m_baseModel;
    public BaseModel baseModel => m_baseModel;

    [Dependency] private PlayerCarFactory m_carFactory;
    public PlayerCarFactory carFactory => m_carFactory;

    /// <summary>
    /// Cached in OnActivate. Zoom is turned on while this screen is active and off in OnDeactivate,
    /// and SwitchTo enables the component in garage mode and disables it in catalog mode.
    /// </summary>
    private CameraRotation m_cameraRotation;
    /// <summary>
    /// Fetched in OnActivate and reassigned whenever SwitchTo(1) adds the catalog context. Its
    /// onSelectionCarAction is routed to SelectedCarCatalog.
    /// </summary>
    private UICarsCatalogContext m_carsCatalog = null;
    /// <summary>
    /// Loaded lazily on the first UpdateEventInfo call.
    /// </summary>
    private EventSettings m_eventSettings = null;
    /// <summary>
    /// Created only on the first activation and kept afterwards. Only its console commands are
    /// registered and unregistered on each activate and deactivate.
    /// </summary>
    private BaseSharingConsole m_vinylSharingManager;

    /// <summary>
    /// If nothing is selected on activation, the first entry gets focus.
    /// </summary>
    public ElementNavigate[] buttonsNavigate;
    /// <summary>
    /// Indexed by car class minus one, so class 1 uses element 0. classColors follows the same
    /// rule.
    /// </summary>
    public Sprite[] classGradients;
    public Color[] classColors;

    public SwitcherActions      switcherActions = new SwitcherActions();
    /// <summary>
    /// 0 means garage mode and 1 means catalog mode. The initial 1 is overwritten when OnActivate
    /// calls SwitchToGarage.
    /// </summary>
    public readonly Property<int>   indexCategory = new IntProperty(1);
    public readonly Property<string>  carName = new StringProperty();
    public readonly Property<string>  carClass = new StringProperty();
    public readonly Property<Sprite>  spriteClassGradient = new SpriteProperty();
    public readonly Property<string>  profileName = new StringProperty();
    public readonly Property<string>  coinFactor = new StringProperty();
    public readonly Property<bool>    isShowUnlock = new BoolProperty();
    public readonly Property<bool>    isShowUnlockDLC = new BoolProperty();
    public readonly Property<bool>    isLockedByLevel = new BoolProperty();
    public readonly Property<int> requiredLevel = new IntProperty();
    public readonly Property<int>     moneyType = new IntProperty();
    public readonly Property<string>  cost = new StringProperty();
    public readonly Property<string> dlcName = new StringProperty();
    public readonly Property<string>  setupIcon = new StringProperty(null);
    public readonly Property<string>  setupsCaption = new StringProperty();

    /// <summary>
    /// Number of Default-configuration, enabled, non-hidden tracks that have a HalloweenEvent
    /// config. Zero is the "not counted yet" marker, so a real count of zero is recounted on every
    /// call.
    /// </summary>
    int m_eventsTracksCount = 0;

    protected override void OnActivate()
    {
        base.OnActivate();
        owner.Hide<UIBackgroundContext>();

        // DLC money is applied before the balance check. A negative coin balance is then reset to
        // ten times the configured start coins, so startCoins 500 becomes 5000.
        m_prefs.money.ApplyDLCMoney();
        if (m_prefs.money.coins < 0)
        {
            var settings = DependencyInjector.Resolve<BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>();
            m_prefs.money.coins = settings.startCoins * 10;
        }

        // The camera rotation context is added only when one exists but its game object is
        // inactive. If Get returns null, nothing is added.
        var cameraRotation = owner.Get<UI.UICameraRotationContext>();
        if (cameraRotation != null && !cameraRotation.gameObject.activeSelf)
        {
            owner.Add<UI.UICameraRotationContext>();
        }

        m_cameraRotation = CameraRotation.instance;
        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = true;
        }

        setupsCaption.value = LocalizationKeys.setups_window_title.Localized() + " / " + LocalizationKeys.swaps_mode_swaps.Localized();

        // Garage mode is set up before subscribing. The handler is then called once directly so
        // the properties show the current car without waiting for a change event.
        m_car3dView.Set3DModelVisible(true);
        SwitchToGarage();
        m_car3dView.SelectedCarChangedEvent += OnCarChangedHandler;
        OnCarChangedHandler();

        GameEvents.OnOverlayStateChanged += OnOverlayStateChangedHander;

        m_carsCatalog = owner.Get<UICarsCatalogContext>();
        // Removing the handler before adding it keeps a single subscription when OnActivate runs
        // again on the same catalog object.
        m_carsCatalog.onSelectionCarAction -= SelectedCarCatalog;
        m_carsCatalog.onSelectionCarAction += SelectedCarCatalog;

        if (buttonsNavigate.Length > 0 && selectedItem == null)
        {
            buttonsNavigate[0].Select(true);
        }

        BringForwardByDepth();
        // Runs after SwitchToGarage has set index 0. When the focused car is locked, its GoToBack
        // call therefore leaves for the main menu.
        ChangeNotPurchasedCar();

        m_car3dView.SetGarageCarStatePhysAndHoldPosition(true);

        if (m_vinylSharingManager == null)
        {
            m_vinylSharingManager = BaseSharingConsole.Create<VinylSharingManager>();
        }

        m_vinylSharingManager?.RegisterConsoleCommands();
        m_car3dView.CreateDlcCarsIfNeeded();
    }

    /// <summary>
    /// Marks the Halloween event complete when the pumpkin count has reached the configured maximum
    /// and the locked-tracks list has exactly as many entries as there are event tracks. Each call
    /// that meets both conditions increments the HalloweenWin stat again.
    /// </summary>
    void UpdateEventInfo()
    {
        if (m_eventSettings == null)
        {
            m_eventSettings = ResourcesWrapper.Load<EventSettings>("HalloweenEventSettings");
        }

        if (m_eventsTracksCount == 0)
        {
            var tracks = m_baseModel.QueryAll<Track>();
            foreach (var track in tracks)
            {
                if (track.configuration == "Default" && track.enabled && !track.hidden)
                {
                    if (TrackMetaDB.HaveConfig(track.scene, RaceMode.HalloweenEvent))
                    {
                        m_eventsTracksCount++;
                    }
                }
            }
        }

        if (m_prefs.eventsData.pumpkinsCount >= m_eventSettings.maxCountPumpkins                 &&
            m_prefs.eventsData.halloweenLocksTracks.Count == m_eventsTracksCount)
        {
            m_prefs.eventsData.halloweenComplete = true;
            StatsManager.IncStat(StatsManager.EStats.HalloweenWin);
        }
    }

    /// <summary>
    /// Reverses OnActivate. Console commands, zoom, the catalog callback and the overlay
    /// subscription are removed, then the camera context, both panels and the catalog are hidden.
    /// </summary>
    protected override void OnDeactivate()
    {
        m_vinylSharingManager?.UnregisterConsoleCommands();

        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = false;
        }

        if (m_carsCatalog != null)
        {
            m_carsCatalog.onSelectionCarAction -= SelectedCarCatalog;
        }

        GameEvents.OnOverlayStateChanged -= OnOverlayStateChangedHander;

        owner.Hide<UI.UICameraRotationContext>();
        HideTopPanel();
        HideBottomPanel();

        m_carsCatalog?.Hide();

        // The car-change subscription is removed last, just before the base deactivation.
        m_car3dView.SelectedCarChangedEvent -= OnCarChangedHandler;
        base.OnDeactivate();
    }

    /// <summary>
    /// Steering smoothing state. m_smoothVelo carries the SmoothDamp velocity from frame to frame,
    /// and m_currentSteer holds the last value applied.
    /// </summary>
    private float m_smoothVelo;
    private float m_targetSteer;
    private float m_currentSteer;

    /// <summary>
    /// Each frame, eases the loaded car's steer from its current value toward m_targetSteer with a
    /// 0.2 s smoothing time. Nothing happens while no RaceCar is loaded.
    /// </summary>
    void Update()
    {
        if (m_car3dView != null)
        {
            RaceCar playerRaceCar = m_car3dView.GetRaceCar();
            if (playerRaceCar != null)
            {
                m_currentSteer = Mathf.SmoothDamp(playerRaceCar.pelvaLix.GetSteer(), m_targetSteer, ref m_smoothVelo, 0.2f);
                playerRaceCar.pelvaLix.SetSteer(m_currentSteer, false, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Cast to int and stored in state by UpdateLockedInfo and its callers.
    /// </summary>
    private enum EStateType
    {
        Default,
        CarLocked
    }

    /// <summary>
    /// Looks up the profile assigned to the selected car. Returns an empty string when there is no
    /// car id or no matching profile.
    /// </summary>
    string GetProfileName()
    {
        var carId = m_car3dView.GetCarId();
        if (carId != null)
        {
            int profileId = m_prefs.carSettings.GetProfileIdForCar((int)carId);
            PlayerCarProfile profile = m_baseModel.GetById<PlayerCarProfile>(profileId);

            if (profile != null)
            {
                return profile.name;
            }
        }

        return "";
    }

    /// <summary>
    /// coinsFactor serves as the car class here: it feeds the class caption, the coin factor text
    /// and the gradient lookup.
    /// </summary>
    void UpdateInfo()
    {
        PlayerCar data = m_car3dView.selectedCarData;

        carName.value = data.name;
        carClass.value = FormatClassCar(data);

        profileName.value = GetProfileName();

        coinFactor.value = data.coinsFactor.ToString(CultureInfo.InvariantCulture);

        // Guards the upper bound of the gradient index. With 3 gradients, class 3 uses index 2 and
        // class 4 leaves the previous sprite in place.
        if (data.coinsFactor <= classGradients.Length)
        {
            spriteClassGradient.value = GetClassGradient(data);
        }

        // Icon name is "ico_" plus the lowercased profile name, so a profile named "Drift" gives
        // "ico_drift".
        setupIcon.value = "ico_" + GetProfileName().ToLower();
    }

    /// <summary>
    /// The class is formatted with zero decimals, so 2.6 becomes "3", and then inserted into the
    /// localized catalog_group_title format.
    /// </summary>
    public static string FormatClassCar(float classCar) => LocalizationService.LocalizeFormat("catalog_group_title", string.Format("{0:F0}", classCar));
    
    public string FormatClassCar(PlayerCar car)
    {
        return FormatClassCar(car.coinsFactor);
    }

    /// <summary>
    /// The int cast truncates, so class 2.6 maps to index 1. The caption above rounds the same
    /// value to 3.
    /// </summary>
    public Sprite GetClassGradient(float classCar) => classGradients[(int)classCar - 1];

    public Sprite GetClassGradient(PlayerCar car)
    {
        return GetClassGradient(car.coinsFactor);
    }

    /// <summary>
    /// Same index rule as GetClassGradient, applied to classColors.
    /// </summary>
    public Color GetClassColor(float classCar) => classColors[(int)classCar - 1];

    public Color GetClassColor(PlayerCar car)
    {
        return GetClassColor(car.coinsFactor);
    }

    /// <summary>
    /// Both unlock flags are reset before every lock evaluation, so stale buttons from the previous
    /// car never remain.
    /// </summary>
    void ClearUnlcokItems()
    {
        isShowUnlock.value = false;
        isShowUnlockDLC.value = false;
    }

    /// <summary>
    /// For non-DLC cars, shows the regular unlock button when the car is locked, with its currency
    /// and digit-separated cost. For DLC cars, shows only the DLC button, and only while that DLC
    /// is not installed.
    /// </summary>
    void SetupUnlockButtons(GarageCar3dViewContext.CarLockedInfo info)
    {
        if (info.dlcCode == DLCCode.None)
        {
            isShowUnlock.value = info.locked;
            isShowUnlockDLC.value = false;

            moneyType.value = (int) info.currencyType;
            cost.value = info.cost.DigitsWithSeparate();
        }
        else
        {
            isShowUnlock.value = false;
            isShowUnlockDLC.value = !Overlay.instance.IsDLCInstalled(info.dlcCode);
        }
    }

    /// <summary>
    /// The level lock takes precedence. It applies only to non-DLC cars that are not unlocked by
    /// DLC and whose required level is above the player's. Otherwise the purchase lock decides, and
    /// the unlock buttons are set only in that branch. With no car selected, state falls back to
    /// Default.
    /// </summary>
    void UpdateLockedInfo()
    {
        ClearUnlcokItems();

        if (m_car3dView.IsSelected())
        {
            var carLockedInfo = m_car3dView.GetCarLockedInfo();
            var dlcCode = m_car3dView.GetDLCCode();

            requiredLevel.value = m_prefs.globals.GetLockLevelForFeature(m_car3dView.AsGameFeature());
            isLockedByLevel.value = dlcCode == DLCCode.None && !CarPartDatabase.IsCarUnlockedByDLC(m_car3dView.GetCarId().Value) && m_prefs.playerProfile.level < requiredLevel.value;

            if (isLockedByLevel.value)
            {
                state = (int) EStateType.CarLocked;
                dlcName.value = "";
            }
            else
            {
                if (carLockedInfo.locked)
                {
                    SetupUnlockButtons(carLockedInfo);
                    state = (int) EStateType.CarLocked;
                }
                else
                {
                    state = (int) EStateType.Default;
                }

                // The DLC name is shown only for DLC cars that are not level-locked.
                dlcName.value = dlcCode == DLCCode.None ? "" : Overlay.instance.GetDLCName(dlcCode);
            }
        }
        else
        {
            state = (int) EStateType.Default;
        }
    }

    /// <summary>
    /// Returns the id of the first track in query order that is not defaultLocked, or -1 when every
    /// track is locked.
    /// </summary>
    public int FindDefaultUnlockedTrackId()
    {
        List<Track> tracks = m_baseModel.QueryAll<Track>();
        foreach (var t in tracks)
        {
            if (t.defaultLocked)
            {
                continue;
            }

            return t.id;
        }

        return -1;
    }

    /// <summary>
    /// Called on car change, on activation and on overlay changes, so text, icons and lock state
    /// are always recomputed together.
    /// </summary>
    void OnCarChangedHandler()
    {
        UpdateInfo();
        UpdateLockedInfo();
    }

    /// <summary>
    /// The overlay info itself is ignored, and the whole car display is refreshed, for example to
    /// pick up a DLC install state.
    /// </summary>
    void OnOverlayStateChangedHander(GameEvents.OverlayStateInfo info) => OnCarChangedHandler();

    /// <summary>
    /// The garage hides itself before pushing the next screen, as every GoTo method here does.
    /// </summary>
    public void GoToCustomize()
    {
        Hide();
        owner.Push<UIBodyCustomizationContext>();
    }

    public void GoToPaint()
    {
        Hide();
        owner.Push<UIPaintCustomizationContext>();
    }

    public void GoToDesign()
    {
        Hide();
        owner.Push<UIDesignMenuContext>();
    }

    /// <summary>
    /// Setups need the loaded RaceCar. While it is still loading, a two-second loading hint is
    /// shown instead.
    /// </summary>
    public void GoToSetup()
    {
        if (m_car3dView.GetRaceCar() == null)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.loading_car.Localized(), 2.0f);
            return;
        }

        Hide();
        owner.Push<UISetupsContext>();
    }

    /// <summary>
    /// Unlike GoToDyno, this path has no car or profile check. A lastTrackId of -1 is replaced by
    /// the first unlocked track, which can itself be -1.
    /// </summary>
    public void GoToOldDyno()
    {
        Hide();
        if (m_prefs.globals.lastTrackId == -1)
        {
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();
        }

        UIDynostandContext.ResetCachedSwap();
        owner.Push<UIDynostandContext>();
    }

    /// <summary>
    /// Dyno entry depends on the selected car's profile name and dyno info. It is false when there
    /// is no car id or no profile.
    /// </summary>
    bool IsCanEnterToDyno()
    {
        var carId = m_car3dView.GetCarId();
        if (carId != null)
        {
            int profileId = m_prefs.carSettings.GetProfileIdForCar((int) carId);
            PlayerCarProfile profile = m_baseModel.GetById<PlayerCarProfile>(profileId);

            if (profile != null)
            {
                return UIDynostandContext.IsCanDynoAdjust(profile.name, profile.dynoInfo);
            }
        }
        
        return false;
    }

    /// <summary>
    /// Checks run in order: loaded car, then profile eligibility (a 10-second hint on failure).
    /// Only after both pass does the screen hide and push the dynostand.
    /// </summary>
    public void GoToDyno()
    {
        if (m_car3dView.GetRaceCar() == null)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.loading_car.Localized(), 2.0f);
            return;
        }

        if (!IsCanEnterToDyno())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.garage_hint_profile_dyno_stock.Localized(), 10);
            return;
        }

        Hide();
        if (m_prefs.globals.lastTrackId == -1)
        {
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();
        }

        UIDynostandContext.ResetCachedSwap();
        owner.Push<UIDynostandContext>();

        // The opened-from marker is set after the push, so it is set only when the pushed context
        // can be retrieved.
        var dynostandContext = owner.Get<UIDynostandContext>();
        if (dynostandContext != null)
        {
            dynostandContext.SetOpenedFrom(UIDynostandContext.OpenedFrom.Garage);
        }
    }

    /// <summary>
    /// In garage mode the focused UI element is submitted. In catalog mode the catalog selects its
    /// focused car.
    /// </summary>
    public void Selection()
    {
        if (indexCategory.value == 0)
            SubmitCurrentSelected();
        else
            m_carsCatalog?.SelectFocusedCar();
    }

    /// <summary>
    /// Back from garage mode leaves for the main menu. Back from catalog mode returns to garage
    /// mode. Other indexes do nothing.
    /// </summary>
    public void GoToBack()
    {
        switch (indexCategory.value)
        {
            case 0:
                Hide();
                owner.Push<UIMainMenuContext>();
                break;
            case 1:
                SwitchToGarage();
                BringForwardByDepth();
                break;
        }
    }

    /// <summary>
    /// Ignored while the main menu is active and until the current car's visual and engine models
    /// have both loaded. The switcher then eases right, while SelectPrevCar eases left.
    /// </summary>
    public void SelectNextCar()
    {
        if (!owner.IsActive<UIMainMenuContext>())
        {
            var carModel = m_car3dView.GetRaceCar();
            //2020.02.18 чтобы Car3dView не пытался из-за ограничений параллельности распандить модельку.
            if (carModel && carModel.IsVisualLoaded && carModel.EngineModelLoaded)
            {
                m_car3dView.SelectNextCar();
                switcherActions.Select((int) SwitcherActions.EaseType.Right);
            }
        }
    }

    public void SelectPrevCar()
    {
        if (!owner.IsActive<UIMainMenuContext>())
        {
            var carModel = m_car3dView.GetRaceCar();
            //2020.02.18 чтобы Car3dView не пытался из-за ограничений параллельности распандить модельку.
            if (carModel && carModel.IsVisualLoaded && carModel.EngineModelLoaded)
            {
                m_car3dView.SelectPrevCar();
                switcherActions.Select((int)SwitcherActions.EaseType.Left);
            }
        }
    }

    /// <summary>
    /// UpdateInfo runs after the mode change so the captions match the selected car.
    /// </summary>
    public void SwitchToCatalog()
    {
        SwitchTo(1);
        UpdateInfo();
    }

    /// <summary>
    /// The prev/next switcher actions are added only the first time, when the list is empty, so
    /// repeated calls do not duplicate them.
    /// </summary>
    public void SwitchToGarage()
    {
        SwitchTo(0);
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.garage_window_title.Localized());
        if (switcherActions.listActions.Count == 0)
        {
            switcherActions.AddActions(
                new HeaderActionData() { text = LocalizationKeys.garage_switch_prev_car.Localized(), action = SelectPrevCar },
                new HeaderActionData() { text = LocalizationKeys.garage_switch_next_car.Localized(), action = SelectNextCar });
        }

        switcherActions.Select((int) SwitcherActions.EaseType.Left);

        BringForwardByDepth();
    }

    /// <summary>
    /// Indexes other than 0 and 1 are stored but change nothing else.
    /// </summary>
    public void SwitchTo(int index)
    {
        indexCategory.value = index;

        switch (indexCategory.value)
        {
            case 0:
                owner.Hide<UICarsCatalogContext>();

                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.garage_window_title.Localized());

                m_car3dView.Set3DModelVisible(true);
                if (m_cameraRotation)
                {
                    m_cameraRotation.enabled = true;
                }

                ShowBottomPanel(new[]
                {
                    new ActionHintData()
                    {
                        hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                        type = GameInput.ActionType.NavCancelBtnB,
                        action = GoToBack,
                    },
                    new ActionHintData()
                    {
                        hint = LocalizationKeys.nav_hint_select.Localized(),
                        type = GameInput.ActionType.NavSelectBtnA,
                        action = Selection,
                    }
                });
                break;
            case 1:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.catalog_title.Localized());

                // The catalog context is added again and stored on each entry to catalog mode,
                // then brought to the front.
                m_carsCatalog = owner.Add<UICarsCatalogContext>();
                m_carsCatalog?.BringForwardByDepth();

                if (m_cameraRotation)
                {
                    m_cameraRotation.enabled = false;
                }
                
                ShowBottomPanel(new[]
                {
                    new ActionHintData()
                    {
                        hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                        type = GameInput.ActionType.NavCancelBtnB,
                        action = GoToBack,
                    },
                    new ActionHintData()
                    {
                        hint = LocalizationKeys.nav_hint_select.Localized(),
                        type = GameInput.ActionType.NavSelectBtnA,
                        action = Selection,
                    }
                });
                break;
        }
    }

    /// <summary>
    /// Selecting a car always returns to garage mode, which hides the catalog.
    /// </summary>
    void SelectCar(PlayerCar car)
    {
        car3dView.SelectCarById(car.id);
        SwitchToGarage();
    }

    /// <summary>
    /// On activation, a locked focused car is replaced by the configured start car before the
    /// screen leaves through GoToBack.
    /// </summary>
    void ChangeNotPurchasedCar()
    {
        if (car3dView.GetCarLockedInfo().locked)
        {
            var settings = DependencyInjector.Resolve<BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>();
            car3dView.SelectCarById(settings.startFocusedCar);
            GoToBack();
        }
    }

    /// <summary>
    /// Checks are ordered. Content that is available and unlocked by DLC is selected at once. Event
    /// cars open the event dialog while unavailable. DLC cars open the DLC dialog until installed.
    /// Next comes the level check, then free cars, then the coin check, and finally a buy dialog.
    /// </summary>
    void SelectedCarCatalog(CatalogCarUIItem item)
    {
        PlayerCar car = item.carData.playerCar;
        var lockLevel = prefs.globals.GetLockLevelForFeature(car.AsGameFeature());

        if (Singleton<GameplayEvents>.instance.IsContentAvailable(car.eventCode) &&
            CarPartDatabase.IsCarUnlockedByDLC(car.id))
        {
            SelectCar(car);
            return;
        }
        
        if (car.eventCode != GameEventCode.None)
        {
            if (!Singleton<GameplayEvents>.instance.IsContentAvailable(car.eventCode))
            {
                Singleton<GameplayEvents>.instance.ShowEventDialog(owner);
                return;
            }

            SelectCar(car);
            return;
        }

        if (car.dlcCode != DLCCode.None)
        {
            if (!Overlay.instance.IsDLCInstalled(car.dlcCode))
            {
                UIMessageBox.ShowDLCDialog(LocalizationKeys.no_dlc_car.Localized(), car.dlcCode);
            }
            else
            {
                SelectCar(car);
            }

            return;
        }

        // The level requirement applies only to cars that are neither event cars nor DLC cars.
        if (m_prefs.playerProfile.level < lockLevel)
        {
            UIMessageBox.ShowHint(LocalizationKeys.locked_level_message_track.LocalizedFormat(lockLevel), "", null, owner);
            return;
        }

        // A false lock state means the car is already owned, so it is selected without a purchase.
        if (!m_prefs.locks.GetCarLockState(car.id))
        {
            SelectCar(car);
            return;
        }

        // Compares coins against car.cost, while the dialog text shows item.cost.value.
        if (m_prefs.money.coins < car.cost)
        {
            UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), "", null, owner);
            return;
        }

        List<DialogButtonData> dbuttons = new List<DialogButtonData>();
        dbuttons.Add(new DialogButtonData()
        {
            action = () =>
            {
                // The unlock is paid in coins. Analytics is logged only on a successful
                // transaction outside the editor, while SelectCar and the activity story run after
                // the transaction call in either case.
                var currencyType = ECurrencyType.Coins;
                var transactionManager = DependencyInjector.Resolve<TransactionManager>();
                if (transactionManager.TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car, car.id, car.cost, currencyType))
                {
                    if (!Application.isEditor)
                    {
                        AnalyticsService.LogUnlockCar(car.name);
                    }
                }

                SelectCar(car);
                ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.BuyCar, car.name);
            },
            text = LocalizationKeys.ShopBuy.Localized(),
        });

        dbuttons.Add(new DialogButtonData()
        {
            action = () => { },
            text = LocalizationKeys.Cancel.Localized(),
        });

        // The message is formatted with the car name and the catalog item's cost. The Cancel
        // button's action is passed both as the separate action argument and in the button array.
        UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(car.name, item.cost.value), dbuttons.Last()?.action, dbuttons.ToArray());
    }
}
