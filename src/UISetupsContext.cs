/*
 * A garage screen where the player picks one of several tuning profiles for the current car and,
 * on the profile named "Ultimate" for cars that allow it, swaps engines. On activation it reads
 * the last car id from prefs and binds each child UISetupsItem to a cached profile by matching
 * enum names. It then selects the current profile and records the hood state. Selecting a profile
 * starts a coroutine that applies it to the 3D car, waits one fixed update, then refreshes the
 * specs table and the bottom action hints. Swaps mode builds engine items, runs the engine, hides
 * the hood and feeds rev input each frame. Purchases, profile saves and engine installs are
 * written through GamePrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Binding;
using Binding.Base;
using GameInput;
using GameOverlay;
using Quests;
using Customization;
using System.Linq;
using LocalCaching.Manager;
using LocalCaching.Model;
using DB;

[AudioFXBlocker(false)]
public class UISetupsContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Index into m_items of the highlighted profile; -1 means nothing is highlighted, and
    /// SelectItem ignores a request for the index already held here.
    /// </summary>
    public readonly IntProperty selectedIndex = new IntProperty();
    /// <summary>
    /// Filled once in Awake in hierarchy order; InitItems relies on that order because item i is
    /// matched to the profile named after CarSpecsTableContext.ProfileName value i.
    /// </summary>
    private List<UISetupsItem> m_items = new List<UISetupsItem>();

    /// <summary>
    /// Only the profile with this name may use an engine swap; everywhere else the engine id is
    /// forced to 0.
    /// </summary>
    private const string ULTIMATE_PROFILE_NAME = "Ultimate";
    
    [DI.Dependency] private GamePrefs m_prefs;
    [DI.Dependency] private DB.BaseModel m_db;
    [DI.Dependency] private PlayerCarFactory m_carFactory;

    public GamePrefs prefs => m_prefs;

    [ContextDependencyAttribute] private GarageCar3dViewContext m_car3dView;

    [SerializeField] private CarSpecsTableContext m_carSpecsTable;

    private Coroutine m_refreshItemCoroutine;
    /// <summary>
    /// Forces UpdateCarByProfile to apply the profile on the first selection after activation, even
    /// when the car already reports the same profile id.
    /// </summary>
    private bool m_firstEnter;

    /// <summary>
    /// Scheme and settings built from the car's saved visuals; hood toggling edits
    /// m_previewSettings, a Copy() of the prefs settings, and reapplies it to the 3D view.
    /// </summary>
    private Customization.CarPartDatabase.SlotScheme m_slotScheme;
    private CarVisualManager.VisualSettings m_previewSettings;

    private Mode m_mode;

    public int carId => m_carId;

    private int m_carId = -1;
    /// <summary>
    /// Car id seen at the previous activation; FillEngineList compares it with m_carId to decide
    /// whether existing engine items can be reused.
    /// </summary>
    private int m_prevCarId = -1;
    private CameraRotation m_cameraRotation;
    /// <summary>
    /// Part ids equipped when SetupEmptyHood ran; showing the hood again restores exactly this set.
    /// </summary>
    readonly HashSet<int> m_prevParts = new HashSet<int>();

    /// <summary>
    /// Part id of the bonnet used when the hood is hidden, or -1 when the car has none.
    /// </summary>
    private int m_emptyHoodId = -1;
    private int m_currentHoodId = -1;
    /// <summary>
    /// Last hood state applied, so SetHoodVisible can skip redundant reapplication.
    /// </summary>
    private bool m_prevHoodVisible = true;

    [SerializeField]
    private GameObject m_engineItemPrefab;

    [SerializeField] 
    private RectTransform m_enginesContainer;

    public List<UIEngineItem> engines { get; } = new List<UIEngineItem>();
    
    /// <summary>
    /// Exposed swap state: whether swaps can be offered for the highlighted profile, and whether
    /// swaps mode is active.
    /// </summary>
    private readonly BoolProperty m_swapsAvailable = new BoolProperty(false);
    private readonly BoolProperty m_swapsMode = new BoolProperty(false);
    private SwapsAsset m_swapsAsset;
    private Quests.QuestsAsset m_questsAsset;
    private FMODCarTurbo m_turboComponent;
    /// <summary>
    /// Held to rev the engine in swaps mode; Update reads its value every frame and the bottom
    /// panel shows it as a hint without an action.
    /// </summary>
    private GameInput.ActionType m_revEngineAction = GameInput.ActionType.NavAdditional0BtnX;

    /// <summary>
    /// Engine id saved for the car; 0 is the stock engine, which needs no inventory parts when
    /// installed.
    /// </summary>
    private int m_engineId;

    private void Awake()
    {
        // Swap and quest databases are loaded once per object and used to build engine items and
        // the unlock hints.
        m_swapsAsset = SwapsAsset.LoadAndInitDB();
        m_questsAsset = Quests.QuestsAsset.LoadDB();

        // The true argument includes inactive children, so hidden profile items are still bound.
        GetComponentsInChildren(true, m_items);
    }
    
    protected override void OnActivate()
    {
        base.OnActivate();

        Singleton<CustomCameraPresets>.instance.CameraTo(CustomizationCameraPreset.Garage);

        m_cameraRotation = CameraRotation.instance;

        if (owner.IsActive<UIBackgroundContext>())
            owner.Hide<UIBackgroundContext>();
        
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.setups_window_title.Localized() + " / " + LocalizationKeys.swaps_mode_swaps.Localized());
        m_firstEnter = true;

        m_car3dView.Set3DModelVisible(true);
        m_car3dView.SetGarageCarStatePhysAndHoldPosition(false);

        // Keeping the previous car id before reading the new one lets FillEngineList rebuild
        // engine items when the player changed cars between visits.
        m_prevCarId = m_carId;
        m_carId = m_prefs.globals.lastCarId;

        // Runs before the engine id is read below, so the id returned reflects any stock engine
        // record this call stores.
        CarSwap.SaveStockEngineIfNeeded(carId, prefs.carSettings);
        m_carSpecsTable.InitCarInfo(m_db.GetById<DB.Meta.PlayerCar>(m_carId));

        m_mode = Mode.Setups;

        m_engineId = m_prefs.carSettings.GetEngineIdForCar(m_carId);

        m_turboComponent = m_car3dView.currentCar.GetComponentInChildren<FMODCarTurbo>();

        // Reset to -1 so the SelectItem call inside RefreshItems is not rejected by its same-index
        // guard when the current profile keeps its old index.
        selectedIndex.value = -1;
        
        // InitItems must bind profiles before RefreshItems reads isCurrent; SetupEmptyHood runs
        // last and snapshots the saved parts.
        InitItems();
        RefreshItems();

        SetupEmptyHood();
    }

    protected override void OnDeactivate()
    {
        Singleton<CustomCameraPresets>.instance.CameraTo(CustomizationCameraPreset.Garage);

        m_car3dView.SetGarageCarStatePhysAndHoldPosition(true);

        HideTopPanel();
        HideBottomPanel();

        // Reapplies the saved profile, since the highlighted profile may only have been previewed
        // and never saved.
        var currentItem = GetItemById(GetCurrentProfileId());
        if (currentItem != null)
            UpdateCarByProfile(currentItem.profile);

        m_car3dView.ApplyDefaultProfile();

        if (m_turboComponent != null)
            m_turboComponent.enabled = false;
        
        // Restores the snapshot parts so the garage does not keep the empty bonnet.
        SetHoodVisible(true);

        base.OnDeactivate();
    }
    
    private void Update()
    {
        var cameraPresets = Singleton<CustomCameraPresets>.instance;

        // Once the camera has left the garage preset (for example onto the bonnet), a non-zero
        // stick input or a touch or left-button press outside UI returns it, unless CameraRotation
        // asks to skip mouse rotation.
        if (cameraPresets != null && cameraPresets.currentPreset.stateType != CustomizationCameraPreset.Garage && m_cameraRotation != null)
        {
            if (GameInput.InputManager.instance.IsLastActiveJoystickAxis2D(1, out var aim2D) && aim2D != Vector2.zero)
                cameraPresets.CameraTo(CustomizationCameraPreset.Garage);

            
            if (!UIUtils.IsPointerOverGameObject())
            {
                if (Input.touchCount > 0 || Input.GetMouseButton(0))
                {
                    if (!m_cameraRotation.skipToRotateByMouse)
                        cameraPresets.CameraTo(CustomizationCameraPreset.Garage);
                }
            }
        }

        var car = m_car3dView.currentCar;
        // In swaps mode the engine is kept running and the rev action's value is copied into
        // accelerate each frame, with lockState set each time.
        if (m_mode == Mode.Swaps && car != null)
        {
            if (!car.engineController.engineWorking)
                car.engineController.ForceStartEngine();

            var accelerate = GameInput.InputManager.instance.GetActionValue(m_revEngineAction);
            car.pelvaLix.accelerate = accelerate;
            car.lockState = true;
        }
    }

    /// <summary>
    /// Works out which bonnet part is equipped and which one stands for an empty hood, so
    /// SetHoodVisible can swap between them.
    /// </summary>
    private void SetupEmptyHood()
    {
        var car = m_car3dView.currentCar;

        var settings = m_prefs.carSettings.GetVisualForCar(m_carId);
        m_previewSettings = settings.Copy();

        m_slotScheme = new Customization.CarPartDatabase.SlotScheme(m_carId, m_previewSettings.parts);

        m_prevParts.Clear();
        foreach (var partId in m_previewSettings.parts)
            m_prevParts.Add(partId);
        
        // A car whose empty bonnet id is -1 leaves m_currentHoodId at -1, which makes every later
        // SetHoodVisible call return at once.
        var origBonnetId = car.metaInfo.emptyBonnetId;
        m_currentHoodId = -1;

        if (origBonnetId == -1)
        {
            m_emptyHoodId = -1;
            return;
        }

        // A part whose native id equals either the original id or this id plus 20 counts as the
        // empty bonnet.
        var emptyBonnetId = 20 + car.metaInfo.emptyBonnetId;

        var parts = Customization.CarPartDatabase.GetParts(m_slotScheme, "bonnet", "", true);
        var emptyBonnetFound = false;
        var currentBonnetFound = false;

        // One pass finds the first empty-bonnet match and the first equipped bonnet for this car,
        // stopping early once both are known; an unfound equipped bonnet leaves m_currentHoodId at
        // -1.
        foreach (var part in parts)
        {
            if (part == null || part.carId != m_carId)
                continue;

            if (!emptyBonnetFound && (part.nativeid == origBonnetId || part.nativeid == emptyBonnetId))
            {
                m_emptyHoodId = part.id;
                emptyBonnetFound = true;
            }

            if (!currentBonnetFound && m_previewSettings.parts.Contains(part.id))
            {
                m_currentHoodId = part.id;
                currentBonnetFound = true;
            }

            if (emptyBonnetFound && currentBonnetFound)
                break;
        }

        // List.Find gives null when no equipped chassis is found, which ends the override loop
        // below on its first pass.
        var chassisPart = Customization.CarPartDatabase.GetParts(m_slotScheme, "chassis", "", true)
            .Find(part => m_previewSettings.parts.Contains(part.id));

        // An equipped chassis with an overrideEmptyBonnetId other than -1 replaces the empty
        // bonnet found above with the matching bonnet part.
        foreach (var part in parts)
        {
            if (chassisPart == null)
                break;

            if (chassisPart.overrideEmptyBonnetId == -1)
                break;
            
            if (part == null || part.carId != m_carId)
                continue;
            
            if (part.nativeid == chassisPart.overrideEmptyBonnetId)
            {
                m_emptyHoodId = part.id;
                break;
            }
        }
        
        // Hood counts as visible unless the equipped bonnet already is the empty one; for example
        // current 7 and empty 9 gives true.
        m_prevHoodVisible = m_currentHoodId != m_emptyHoodId;
    }
    
    private void InitItems()
    {
        // Items whose index has no profile of the matching name get no Init call here.
        var profiles = LocalCaching.Manager.CarProfileCacheManager.GetProfileList(m_db, m_carFactory, m_carId);
        for (int i = 0; i < m_items.Count; i++)
        {
            var findName = ((CarSpecsTableContext.ProfileName) i).ToString();

            foreach (var profile in profiles)
            {
                if (profile.name.Equals(findName))
                {
                    m_items[i].Init(m_prefs, m_db, profile);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes every item against the saved profile id and selects the last item reporting itself
    /// current; if none does, the selection is left unchanged.
    /// </summary>
    private void RefreshItems()
    {
        int currentIndex = -1;
        int currentProfileId = GetCurrentProfileId();
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].Refresh(currentProfileId);
            if (m_items[i].isCurrent.value)
                currentIndex = i;
        }
        
        if (currentIndex != -1)
            SelectItem(currentIndex);
    }
    
    private void GotoGarage()
    {
        // Only the Ultimate profile keeps the installed engine when returning to the garage; any
        // other profile refreshes the swap with engine 0.
        var selectedEngineId = GetSelectedItem().profile.name == ULTIMATE_PROFILE_NAME ? m_engineId : 0;

        // Showing the hood before leaving returns the car to its saved parts.
        SetHoodVisible(true);

        m_car3dView.currentCar.swap.Refresh(selectedEngineId, force : false);
        
        Hide();
        owner.Push<UIGarageContext>();
    }

    /// <summary>
    /// Confirms the highlighted profile: an unlockable item opens the buy flow, a level-locked one
    /// shows the required level, an unlocked one is saved as current; swap state is refreshed in
    /// every case.
    /// </summary>
    public void SubmitInput()
    {
        var item = GetSelectedItem();
        if (item != null)
        {
            if (item.canBeUnlocked)
            {
                TryBuySetup(item);
            }
            else if (item.lockedByLevel.value)
            {
                UIMessageBox.ShowHint(
                    LocalizationKeys.locked_level_message_track.LocalizedFormat(item.requiredLevel.value),
                    owner: owner);
            }
            else if (!item.locked.value)
            {
                SaveProfileId(item.profile.id);
                RefreshItems();
                UpdateBottomPanel();
            }
            UpdateSelectorVisibility(item);
        }
    }

    /// <summary>
    /// Opens the dyno only for an unlocked profile that is already current, telling the dyno which
    /// mode it was opened from.
    /// </summary>
    void GoToDyno()
    {
        var item = GetSelectedItem();
        if (item == null || item.locked.value || !item.isCurrent.value)
            return;

        SetHoodVisible(true);

        Hide();
        
        // With no remembered track, the first track that is not locked by default is stored; the
        // result can still be -1 if every track is locked.
        if (m_prefs.globals.lastTrackId == -1)
        {
            m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();
        }

        UIDynostandContext.ResetCachedSwap();

        owner.Push<UIDynostandContext>();

        // Push happens before Get, so the dyno instance exists when its origin is set.
        var dyno = owner.Get<UIDynostandContext>();
        if (dyno != null)
        {
            dyno.SetOpenedFrom((m_mode == Mode.Swaps) ? UIDynostandContext.OpenedFrom.Swaps : UIDynostandContext.OpenedFrom.Setups);
        }
    }

    public void SelectItem(int index)
    {
        // Out-of-range indices and reselecting the same index are ignored, which is how NextSetup
        // and PrevSetup stop at the ends.
        if (index < 0 || index >= m_items.Count || index == selectedIndex.value)
            return;

        selectedIndex.value = index;

        var item = GetSelectedItem();
        if (item)
        {
            item.PlayHover();

            // Stopping the previous coroutine ensures only the latest selection's delayed refresh
            // runs.
            if (m_refreshItemCoroutine != null)
                StopCoroutine(m_refreshItemCoroutine);

            UpdateSelectorVisibility(item);

            m_refreshItemCoroutine = StartCoroutine(RefreshItemViewCoroutine(item));
            
        }
    }

    /// <summary>
    /// Recomputes the swap flags for an item and rebuilds the engine list from scratch.
    /// </summary>
    void UpdateSelectorVisibility(UISetupsItem item)
    {
        if (item == null)
            return;
        
        // Swaps are offered only when the car enables them, the item is the saved profile and it
        // is the Ultimate profile.
        m_swapsAvailable.value = m_car3dView.currentCar.metaInfo.enableSwaps &&
                                 item.isCurrent.value &&
                                 item.profile.name == ULTIMATE_PROFILE_NAME;
        
        m_swapsMode.value = m_mode == Mode.Swaps;

        // Because the list is emptied here, the reuse branch in FillEngineList never fires from
        // this path and new items are always created.
        UIUtils.DestroyChildren(m_enginesContainer);
        engines.Clear();

        FillEngineList();
    }
    
    private enum Mode
    {
        Setups,
        Swaps
    }
    
    /// <summary>
    /// Sets Swaps so the toggle in SwitchMode lands on Setups; SelectSwapsMode likewise sets Setups
    /// and lands on Swaps.
    /// </summary>
    public void SelectSetupsMode()
    {
        m_mode = Mode.Swaps;
        SwitchMode();
    }

    public void SelectSwapsMode()
    {
        m_mode = Mode.Setups;
        SwitchMode();
    }

    /// <summary>
    /// Flips between the two modes and applies the side effects: turbo sound only in swaps, engine
    /// started or shut down, hood hidden in swaps, then camera and hints.
    /// </summary>
    public void SwitchMode()
    {
        m_mode = m_mode == Mode.Swaps ? Mode.Setups : Mode.Swaps;
        m_swapsMode.value = m_mode == Mode.Swaps;

        var carObject = m_car3dView.currentCar;

        if (m_turboComponent != null)
            m_turboComponent.enabled = m_mode == Mode.Swaps;
        
        if (m_mode == Mode.Swaps)
        {
            // Engine items are built and the saved engine is marked before the engine is started.
            FillEngineList();
            SelectAndInstallCurrentEngineUI();
            carObject.engineController.ForceStartEngine();
        }
        else
        {
            carObject.engineController.ShutdownEngine();
        }

        // Setups mode asks for the hood shown, but FocusCameraOnHood then hides it again when the
        // camera was not already on the bonnet preset.
        SetHoodVisible(m_mode != Mode.Swaps);

        FocusCameraOnHood();
        UpdateBottomPanel();
    }
    
    /// <summary>
    /// Builds the engine items: stock first, then one per swap in asset order that the car lists as
    /// available.
    /// </summary>
    void FillEngineList()
    {
        if (!m_car3dView.currentCar.metaInfo.enableSwaps)
        {
            engines.Clear();
            return;
        }
        
        // For the same car with items already built, only the part counts are refreshed.
        if (m_prevCarId == m_carId && engines.Count != 0)
        {
            foreach (var item in engines)
            {
                if (item == null)
                    continue;

                item.RefreshPartsCount();    
            }
            return;
        }

        // A car change destroys the old items; the same car with an empty list falls through and
        // builds without destroying.
        if (m_carId != m_prevCarId)
        {
            m_prevCarId = m_carId;
            UIUtils.DestroyChildren(m_enginesContainer);
            engines.Clear();
        }
        
        var stockEngineItem = Instantiate(m_engineItemPrefab, m_enginesContainer).GetComponent<UIEngineItem>();
        stockEngineItem.InitializeStock(this);
        engines.Add(stockEngineItem);
        
        foreach (var engine in m_swapsAsset.Swaps)
        {
            if (m_car3dView.currentCar.metaInfo.availableSwaps.Contains(engine.id))
            {
                var uiEngine = Instantiate(m_engineItemPrefab, m_enginesContainer).GetComponent<UIEngineItem>();
                uiEngine.Initialize(this, engine);
                engines.Add(uiEngine);
            }
        }
        
    }

    /// <summary>
    /// Marks the matching engine item as selected, previews the swap and its sound, then refreshes
    /// stats and hints; does nothing if the car already uses that engine id.
    /// </summary>
    public void SelectEngine(int engineId)
    {
        var car = m_car3dView.currentCar;
        if (car.swap.engineId == engineId)
            return;

        foreach (var item in engines)
        {
            if (item == null)
                continue;

            item.selected = item.meta.id == engineId;

            if (item.selected)
                item.PlayHover();
        }
        car.swap.Refresh(engineId, force: false);
        car.swap.RefreshSound();
        RefreshStats(null, engineId);
        UpdateBottomPanel();
    }

    /// <summary>
    /// Installs an engine if the player may, otherwise explains which quest parts unlock it and
    /// offers the DLC and season pass pages.
    /// </summary>
    public void InstallEngine(int engineId)
    {
        SelectEngine(engineId);
        var selectedEngine = GetSelectedEngine();

        // Uses the first quest rewarding the engine's part item; the one-of or all wording comes
        // from the last stage examined.
        if (!selectedEngine.ableToInstall)
        {
            selectedEngine.installed = false;

            // The text starts with a newline and each part adds a line, so two parts give
            // "\nA\nB\n" and the trim below leaves "\nA\nB".
            string partsText = "\n";
            bool oneOf = true;
            
            var findEngine = m_swapsAsset.Find(selectedEngine.meta.id);
            if (findEngine != null)
            {
                bool found = false;
                foreach (var quest in m_questsAsset.quests)
                {
                    foreach (var reward in quest.rewards)
                    {
                        if (reward.itemId == findEngine.partItem)
                        {
                            found = true;
                            foreach (var stage in quest.stages)
                            {
                                oneOf = stage.completeType == QuestsAsset.PartCompleteType.OneOf;
                                foreach (var part in stage.parts)
                                {
                                    var parsedKey = LocalizationService.Localize(part.itemId);
                                    partsText += string.Format(parsedKey, part.completeValue) + "\n";
                                }
                            }
                        }
                    }
                    if (found)
                        break;
                }

                if (partsText[partsText.Length - 1] == '\n')
                    partsText = partsText.Substring(0, partsText.Length - 1);
            }

            LocalizationKeys.Key template = oneOf ? LocalizationKeys.swaps_unlock_message_one_of_template : LocalizationKeys.swaps_unlock_message_all_template;
            
            var title = LocalizationKeys.swaps_not_enough_parts_template.LocalizedFormat(selectedEngine.partsText);
            var message = template.LocalizedFormat(partsText);

            UIMessageBox.ShowMessageWithTitle(title, message,
                null,
                LocalizationKeys.buy_dlc.Localized(), () =>
                {
                    Overlay.instance.ShowBuyDLCPage(DLCCode.Swaps);
                }, 
                LocalizationKeys.buy_season_pass.Localized(), () =>
                {
                    Overlay.instance.ShowBuyDLCPage(DLCCode.SeasonPass);
                });
        }
        else
        {
            // Only the item with this id stays marked installed.
            foreach (var item in engines)
            {
                if (item == null)
                    continue;
                
                item.installed = item.meta.id == engineId;
            }

            var engineItem = m_swapsAsset.Find(selectedEngine.meta.id);

            if (engineItem == null)
            {
                Debug.LogError($"[Swaps]: Unable to install engine with id {selectedEngine.meta.id}, swap items is not found");
                return;
            }

            m_engineId = selectedEngine.meta.id;
            m_prefs.carSettings.SetEngineForCar(m_carId, m_engineId);

            SoundController.Play2DUISound(SoundSample.ProSetup, 0.1f, 1);

            // A non-stock engine without the swaps DLC consumes parts once; the inventory item
            // keyed by car id and lower-case item id, for example "12_abc", lets later installs of
            // that swap on this car skip the cost.
            if (m_engineId != 0)
            {
                var swapId = $"{m_carId}_{engineItem.itemId.ToLower()}";
                var item = prefs.inventory.GetItem(swapId);
                var hasSwap = item != null && item.count > 0;

                if (!GameManager.SwapsDLCInstalled && !hasSwap)
                {
                    m_prefs.inventory.RemoveItem(selectedEngine.meta.partItem, selectedEngine.meta.partsToInstall);
                    prefs.inventory.AddItem(swapId, 1, save: true, notify: false);
                    var partsLeft = item?.count - selectedEngine.meta.partsToInstall ?? 0;
                    Debug.Log($"[Swaps]: Removed engine parts: {selectedEngine.meta.partItem} ({selectedEngine.meta.partsToInstall}), added engine: {swapId}, parts left: {partsLeft}");
                    RefreshEngineParts();
                }
            }
        }

        UpdateBottomPanel();
    }

    void RefreshEngineParts()
    {
        foreach (var item in engines)
        {
            if (item == null)
                continue;
            item.RefreshPartsCount();
        }
    }

    /// <summary>
    /// Recomputes the specs table for a profile; a null setup means the highlighted one, and
    /// non-Ultimate profiles always use engine 0.
    /// </summary>
    void RefreshStats(UISetupsItem setup, int engineId)
    {
        if (setup == null)
            setup = GetSelectedItem();

        if (setup.profile.name != ULTIMATE_PROFILE_NAME)
            engineId = 0;

        var car = m_car3dView.currentCar;

        // An unattached swap is initialized with -1 instead of being refreshed with the given
        // engine.
        if (!car.swap.Attached)
            car.swap.Initialize(car, -1);
        else
            car.swap.Refresh(engineId);

        m_carSpecsTable.InitProfileInfo(setup.profile, m_db, car);
    }

    void InstallSelectEngine()
    {
        var selected = GetSelectedEngine();

        if (selected != null)
        {
            InstallEngine(selected.meta.id);
        }
    }
    /// <summary>
    /// Marks the item whose id matches the saved engine as installed and selected; if none matches,
    /// the first item (stock) is selected but not marked installed.
    /// </summary>
    void SelectAndInstallCurrentEngineUI()
    {
        bool installed = false;
        foreach (var item in engines)
        {
            if (item == null)
                continue;
            
            item.installed = item.meta.id == m_engineId;
            item.selected = item.installed;
            if (item.installed)
                installed = true;
        }

        if (!installed && engines.Count > 0)
        {
            engines[0].selected = true;
        }
    }

    UIEngineItem GetSelectedEngine()
    {
        foreach (var engine in engines)
        {
            if (engine != null && engine.selected)
                return engine;
        }
        return null;
    }
    UIEngineItem GetInstalledEngine()
    {
        foreach (var engine in engines)
        {
            if (engine != null && engine.installed)
                return engine;
        }
        return null;
    }
    
    /// <summary>
    /// Hides or shows the hood by editing the preview parts; does nothing without a separate
    /// equipped bonnet or when the state is unchanged.
    /// </summary>
    void SetHoodVisible(bool hoodVisible)
    {
        if (m_currentHoodId == -1 || m_emptyHoodId == m_currentHoodId)
            return;

        var car = m_car3dView.currentCar;
        if (m_prevHoodVisible == hoodVisible)
            return;

        // While the car's visuals are still loading, the change is deferred to a handler that
        // applies it once and then unsubscribes itself; the requested state is captured when this
        // method is called.
        if (car.IsLoadingVisualInProgress)
        {
            car.OnCarVisualLoadFinishEvent += OnUserCarLoadFinished;
            
            void OnUserCarLoadFinished(RaceCar userCar)
            {
                if (userCar == null)
                    return;

                Apply();
                
                userCar.OnCarVisualLoadFinishEvent -= OnUserCarLoadFinished;
            }
            return;
        }

        Apply();
        
        void Apply()
        {
            if (!hoodVisible)
            {
                var hoodPart = CarPartDatabase.GetPartById(m_emptyHoodId);
                // The empty bonnet is equipped only when its take list is non-empty, but the state
                // is still recorded as hidden below.
                if (hoodPart.take.Count > 0)
                {
                    m_slotScheme.Equip(m_emptyHoodId);
                    m_slotScheme.ToPartList(m_previewSettings.parts);
                }
            }
            else
            {
                m_previewSettings.parts.Clear();
                foreach (var partId in m_prevParts)
                    m_previewSettings.parts.Add(partId);
            }
            
            m_car3dView.ApplyCustomization(CarVisualManager.CustomizationFlags.BodyParts, m_previewSettings);
            m_prevHoodVisible = hoodVisible;
        }
    }
    
    /// <summary>
    /// Moves the camera to the bonnet and hides the hood, only when the camera is not already on
    /// that preset.
    /// </summary>
    public void FocusCameraOnHood()
    {
        if (Singleton<CustomCameraPresets>.instance.currentPreset.stateType != CustomizationCameraPreset.Bonnet)
        {
            Singleton<CustomCameraPresets>.instance.CameraTo(CustomizationCameraPreset.Bonnet);
            SetHoodVisible(false);
        }
    }

    /// <summary>
    /// Rebuilds the hint list: Back always; in setups mode Select for an unlocked non-current
    /// profile or Buy for a locked one not gated by level; then Dyno or Install for the current
    /// profile; Rev in swaps mode.
    /// </summary>
    private void UpdateBottomPanel()
    {
        var actions = new List<ActionHintData>
        {
            new ActionHintData
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(), 
                type = ActionType.NavCancelBtnB, 
                action = GotoGarage
            }
        };

        var selectedSetup = GetSelectedItem();
        var selectedEngine = GetSelectedEngine();
        
        if (m_mode == Mode.Setups)
        {
            if (selectedSetup.locked.value == false)
            {
                if (selectedSetup.isCurrent.value == false)
                {
                    actions.Add(new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_select.Localized(),
                        type = ActionType.NavSelectBtnA,
                        action = SubmitInput
                    });
                }
            }
            else if (selectedSetup.lockedByLevel.value == false)
            {
                actions.Add(new ActionHintData
                {
                    hint = LocalizationKeys.ShopBuy.Localized(),
                    type = ActionType.NavSelectBtnA,
                    action = SubmitInput
                });
            }
        }
        
        bool ultimateProfile = selectedSetup.profile.name == ULTIMATE_PROFILE_NAME;

        if (selectedSetup.isCurrent.value)
        {
            bool dynoSetup = UIDynostandContext.IsCanDynoAdjust(selectedSetup.profile.name, selectedSetup.profile.dyno);
            // In swaps mode the dyno also needs the selected engine to be the installed one;
            // otherwise Ultimate shows Install instead.
            bool dynoSwaps = dynoSetup && selectedEngine != null && selectedEngine.installed;
            if ((m_mode == Mode.Swaps && dynoSwaps) || (m_mode == Mode.Setups && dynoSetup))
            {
                actions.Add(new ActionHintData
                {
                    hint = LocalizationKeys.nav_hint_dyno.Localized(),
                    type = ActionType.NavAdditional1BtnY,
                    action = GoToDyno
                });
            }
            else if (ultimateProfile && selectedEngine != null)
            {
                actions.Add(new ActionHintData
                {
                    hint = LocalizationKeys.swaps_install_button.Localized(),
                    type = ActionType.NavSelectBtnA,
                    action = InstallSelectEngine
                });
            }
        }

        if (m_mode == Mode.Swaps)
        {
            actions.Add(new ActionHintData
            {
                hint = LocalizationKeys.swaps_rev_engine_button.Localized(),
                type = m_revEngineAction
            });            
        }

        ShowBottomPanel(actions.ToArray());
    }

    /// <summary>
    /// Applies the profile, waits for the next fixed update, then refreshes stats and hints; clears
    /// its own handle when done so SelectItem does not stop a finished coroutine.
    /// </summary>
    private IEnumerator RefreshItemViewCoroutine(UISetupsItem item)
    {
        if (item == null)
        {
            m_refreshItemCoroutine = null;
            yield break;
        }

        UpdateCarByProfile(item.profile);
        yield return new WaitForFixedUpdate();
        RefreshStats(item, m_engineId);

        UpdateBottomPanel();

        m_refreshItemCoroutine = null;
    }

    private UISetupsItem GetSelectedItem()
    {
        return GetItemAt(selectedIndex.value);
    }
    
    private UISetupsItem GetItemAt(int index)
    {
        // Returns null for -1 or any index outside the list.
        return (index >= 0 && index < m_items.Count) ? m_items[index] : null;
    }

    private UISetupsItem GetItemById(int id)
    {
        foreach (var item in m_items)
        {
            if (item.profile.id == id)
                return item;
        }

        return null;
    }

    private int GetCurrentProfileId()
    {
        return m_prefs.carSettings.GetProfileIdForCar(m_carId);
    }

    /// <summary>
    /// Saves the profile, then rereads the engine id after the stock engine record may have been
    /// stored.
    /// </summary>
    private void SaveProfileId(int profileId)
    {
        m_prefs.carSettings.SetProfilePerCar(m_carId, profileId);
        SoundController.Play2DUISound(SoundSample.ProSetup, 0.1f, 1);
        CarSwap.SaveStockEngineIfNeeded(carId, prefs.carSettings);

        m_engineId = m_prefs.carSettings.GetEngineIdForCar(m_carId);
    }

    private void UpdateCarByProfile(CarProfileProxy info)
    {
        if (m_car3dView.currentCar != null)
        {
            // Reapplies only when the car shows a different profile id or on the first selection
            // after activation.
            if (m_car3dView.currentCar.profileMetaInfo.id != info.id || m_firstEnter)
            {
                m_car3dView.ApplyProfile(info.id);
                m_car3dView.ApplyDefaultCustomization();
                m_firstEnter = false;
            }
        }
    }

    [GameHotkey(ActionType.NavRight, false, false)]
    private void NextSetup()
    {
        if (m_mode == Mode.Swaps)
        {
            NavigateThroughEngines(true);
            return;
        }

        // The last index passes this check, but SelectItem then rejects Count; with three items,
        // index 2 asks for 3 and nothing changes.
        if (selectedIndex.value < m_items.Count)
            SelectItem(selectedIndex.value + 1);
        
    }

    [GameHotkey(ActionType.NavLeft, false, false)]
    private void PrevSetup()
    {
        if (m_mode == Mode.Swaps)
        {
            NavigateThroughEngines(false);
            return;
        }

        if (selectedIndex.value > 0)
            SelectItem(selectedIndex.value - 1);
    }

    /// <summary>
    /// Moves the engine selection one step without wrapping; with no selection it picks the first
    /// item, and at either end it does nothing.
    /// </summary>
    void NavigateThroughEngines(bool next)
    {
        var selected = GetSelectedEngine();

        if (selected == null)
        {
            SelectEngine(engines[0].meta.id);
            return;
        }
        
        for (int i = 0; i < engines.Count; i++)
        {
            if (engines[i].meta.id == selected.meta.id)
            {
                var indexNotCorrected = next ? i + 1 : i - 1;

                if (indexNotCorrected >= 0 && indexNotCorrected < engines.Count)
                {
                    SelectEngine(engines[indexNotCorrected].meta.id);
                }

                return;
            }
           
        }

    }

    /// <summary>
    /// Checks coins first, then offers a buy and cancel dialog; the unlock runs through
    /// TransactionManager and, on success, saves the profile and refreshes items, hints and swap
    /// state.
    /// </summary>
    private void TryBuySetup(UISetupsItem setupItem)
    {
        var carProfile = setupItem.profile;
        if (m_prefs.money.coins < carProfile.cost)
        {
            UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), owner: owner);
            return;
        }


        var buttons = new List<DialogButtonData>
        {
            new DialogButtonData
            {
                action = () =>
                {
                    var currency = ECurrencyType.Coins;
                    if (DI.DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(
                        TransactionManager.UnlockType.Profile,
                        carProfile.id,
                        carProfile.cost,
                        currency))
                    {
                        // Analytics are logged only outside the editor.
                        if (!Application.isEditor)
                        {
                            AnalyticsService.LogUnlockProfile(m_db.GetNameById<DB.Meta.PlayerCar>(m_carId), carProfile.name);
                        }

                        SaveProfileId(carProfile.id);

                        RefreshItems();
                        UpdateBottomPanel();

                        UpdateSelectorVisibility(setupItem);
                    }
                },
                text = LocalizationKeys.ShopBuy.Localized()
            },
            new DialogButtonData
            {
                action = () =>
                {
                    // do nothing
                },
                text = LocalizationKeys.Cancel.Localized()
            }
        };

        // The Cancel button's action is also passed as the dialog's second argument.
        UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(carProfile.name, UIUtils.DigitsWithSeparate(setupItem.priceValue)), buttons.Last()?.action, buttons.ToArray());
    }

    /// <summary>
    /// Returns the first track, in query order, that is not locked by default, or -1 when every
    /// track is.
    /// </summary>
    public int FindDefaultUnlockedTrackId()
    {
        foreach (var track in m_db.QueryAll<DB.Meta.Track>())
        {
            if (!track.defaultLocked)
            {
                return track.id;
            }
        }

        return -1;
    }
}
