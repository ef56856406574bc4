/*
 * Drives the main menu screen. It builds the top tab bar and the bottom hint bar, and switches
 * between the singleplayer, multiplayer, settings and patch-notes tabs. Its buttons lead to the
 * garage, the track selector, the multiplayer lobby or exit. OnActivate prepares the garage car,
 * day/night mode and panels, then restores the last tab and chosen element from GameConsole
 * values; OnDeactivate and Exit write them back. A tab change sets indexCategory, whose handler
 * clears initializedSelection, so the next Update reselects the remembered element for that tab.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using DI;
using Rewired;
using UI.Utils;
using CarXDS.Engine;
using DB;
using DB.Meta;
using FMODUnity;
using InputConfigurator;
using Sfs2X.Entities.Data;
using SyncMultiplayer;
using Gameplay;
using System;
using System.Collections.Generic;

[AudioFXBlocker]
public class UIMainMenuContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// GameConsole keys under which the open tab and the last chosen singleplayer and multiplayer
    /// element indexes persist between sessions.
    /// </summary>
    private const string CATEGORY_PARAM = "#mainmenu_category";
    private const string TICKET_SINGLEPLAYER_PARAM = "#mainmenu_singleplayer_ticket";
    private const string TICKET_MULTIPLAYER_PARAM = "#mainmenu_multiplayer_ticket";
    /// <summary>
    /// Tab indexes follow the order of the header actions built in UpdateTopAndBottomPanels: 0
    /// singleplayer, 1 multiplayer, 2 settings, 3 patch notes.
    /// </summary>
    private const int SETTINGS_INDEX = 2;
    private const int PATCHNOTE_INDEX = 3;

    /// <summary>
    /// Upper bound used when clamping restored ticket indexes; RestoreTickets still checks against
    /// the real array length before selecting.
    /// </summary>
    private const int MENU_ITEMS_COUNT = 3;
    /// <summary>
    /// Cleared by OnChangeCategory and set again by Update after RestoreTickets runs, so a tab
    /// change reselects its element one frame later.
    /// </summary>
    private bool initializedSelection = false;

    [SerializeField] private Transform m_singleplayerContainer;
    [SerializeField] protected Transform m_multiplayerStandaloneContainer;
    [SerializeField] protected Transform m_multiplayerConsoleContainer;
    [SerializeField] protected Transform m_settingsStandaloneContainer;
    [SerializeField] private Transform m_settingsConsoleContainer;

    [DI.Dependency] private GamePrefs m_prefs;
    [DI.Dependency] private DB.BaseModel m_baseModel;
    [DI.Dependency] private PlayerCarFactory m_playerCarFactory;

    [ContextDependency]
    private GarageCar3dViewContext m_garageContext;

    /// <summary>
    /// Navigate elements found under each tab container in Awake; a ticket is an index into one of
    /// these arrays.
    /// </summary>
    private ElementNavigate[] m_singleplayerNavigates;
    private ElementNavigate[] m_multiplayerNavigates;
    private ElementNavigate[] m_settingsNavigates;

    private int m_lastSingleplayerTicket;
    private int m_lastMultiplayerTicket;
    private bool m_nightModeActive;
    [SerializeField] private int m_modsInfoShowTimes = 0;
    /// <summary>
    /// Static, so it survives across instances; only the first activation in the process resets the
    /// mods notification counter.
    /// </summary>
    static bool m_menuShown = false;

    [NonSerialized]
    public UISettingsButtonsPanelContext settingsBtnsPanel = null;
    
    /// <summary>
    /// False when no DayNightController instance exists, which also makes ToggleDayNightMode do
    /// nothing.
    /// </summary>
    public bool isDayNightTimeoutOver
    {
        get { return m_dayNightController != null && m_dayNightController.isTimeoutToChangeModeOver; }
    }

    private DayNightController m_dayNightController
    {
        get { return DayNightController.instance; }
    }

    /// <summary>
    /// Collects the navigate arrays once; a missing container leaves its array null.
    /// </summary>
    private void Awake()
    {
        if (m_singleplayerContainer != null)
        {
            m_singleplayerNavigates = m_singleplayerContainer.GetComponentsInChildren<ElementNavigate>();
        }

        // A stored category above 1 (settings or patch notes) is reset to 0 here, so a new
        // instance reopens on singleplayer or multiplayer instead.
        if (GameConsole.Int[CATEGORY_PARAM] > 1)
        {
            GameConsole.Int[CATEGORY_PARAM] = 0;
        }

        Transform multiplayerContainer = null;
        Transform settingsContainer = null;

        // The multiplayer list always comes from the console container and the settings list from
        // the standalone container, with standaloneBuild bound to false.
        standaloneBuild.value = false;
        multiplayerContainer = this.m_multiplayerConsoleContainer;
        settingsContainer = this.m_settingsStandaloneContainer;

        if (multiplayerContainer != null)
        {
            m_multiplayerNavigates = multiplayerContainer.GetComponentsInChildren<ElementNavigate>();
        }

        if (settingsContainer != null)
        {
            m_settingsNavigates = settingsContainer.GetComponentsInChildren<ElementNavigate>();
        }

    }

    /// <summary>
    /// Current tab index; its change event drives reselection through OnChangeCategory.
    /// </summary>
    public readonly Property<int> indexCategory = new IntProperty(0);
    public readonly BoolProperty standaloneBuild = new BoolProperty();
    public readonly Property<string> gameVersion = new StringProperty();
    public readonly Property<string> eventsTimer = new StringProperty();
    public readonly Property<bool> eventsLocked = new BoolProperty();

    public SoundSample soundSwitchPages = SoundSample.SwitchPages;

    /// <summary>
    /// Order matters: UpdateValues resets the tab to 0 and fills dependencies before the garage and
    /// panels use them, and RestoreSelection runs after the top panel is built so the saved tab
    /// selection takes effect.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        if (m_menuCamera == null)
        {
            m_menuCamera = FindObjectOfType<MainMenuCamera>();
        }

        UpdateValues();

        int lastCar = m_prefs.globals.lastCarId;
        var visuals = m_prefs.carSettings.GetVisualForCar(lastCar);
        // Winter tires are turned off for the last car and written back before the garage selects
        // that car.
        if (visuals != null && visuals.winterTires)
        {
            visuals.winterTires = false;
            m_prefs.carSettings.SetVisualForCar(lastCar, visuals);
        }
        m_garageContext.Set3DModelVisible(true);
        m_garageContext.SelectCarById(m_prefs.globals.lastCarId);
        m_garageContext.CreateDlcCarsIfNeeded();

        // Removing before adding avoids a duplicate subscription when the context is activated
        // repeatedly.
        indexCategory.OnValueChanged -= OnChangeCategory;
        indexCategory.OnValueChanged += OnChangeCategory;

        // Night mode
        if (owner.IsActive<UIBackgroundContext>())
        {
            owner.Hide<UIBackgroundContext>();
        }

        // SetDayNightMode takes isDay, so the stored night flag is inverted.
        m_nightModeActive = m_prefs.globals.nightModeActive;
        SetDayNightMode(!m_nightModeActive);
        UpdateTopAndBottomPanels();

        if (m_menuCamera != null)
            m_menuCamera.StartCamera();

        RestoreSelection();

        owner.onTopContextChanged -= CheckTopContext;
        owner.onTopContextChanged += CheckTopContext;

        // Saves are unlocked while the menu is active and locked again in OnDeactivate and on
        // exit.
        PrefsModels.BasePrefsModel.LockSaves(false);

        // Проверка необходимости просмотра патч-нота
        if (!UIPatchNotesContext.enteredInGame)
        {
            UIPatchNotesContext.enteredInGame = true;

            // Index 3 is the patch-notes header entry, which exists only when
            // CheckPatchNoteLocalization passed in UpdateTopAndBottomPanels.
            if (UIPatchNotesContext.CheckVersionAndShowPatchNote())
            {
                m_topPanelContext.switcherActions.SelectionAction(3);
            }
        }

        if (!m_menuShown)
        {
            m_menuShown = true;
            m_prefs.globals.modsNotificationShown = 0;
        }
    }
    
    /// <summary>
    /// Locks saves and persists the tab and tickets before the base deactivation, and hides an open
    /// patch-notes popup so it does not outlive the menu.
    /// </summary>
    protected override void OnDeactivate()
    {
        PrefsModels.BasePrefsModel.LockSaves(true);

        SaveSelection();

        if (m_menuCamera != null)
            m_menuCamera.StopCamera();

        // Проверка, не активированы ли попапы при выходе из этого контекста.
        var patchNotesContext = owner.Get<UIPatchNotesContext>();
        if (patchNotesContext && patchNotesContext.isActive)
        {
            patchNotesContext.Hide();
        }

        base.OnDeactivate();
    }

    private MainMenuCamera m_menuCamera;
    private bool initializedMainCamera = false;
    
    /// <summary>
    /// Resolves the menu camera once if OnActivate found none; the flag stops repeated resolves
    /// when none exists.
    /// </summary>
    private void Update()
    {
        if (m_menuCamera == null && !initializedMainCamera)
        {
            m_menuCamera = DI.DependencyInjector.Resolve<MainMenuCamera>();
            initializedMainCamera = true;
            if (m_menuCamera != null)
            {
                m_menuCamera.enabled = true;
            }
        }

        // Runs one frame after a tab change (see OnChangeCategory) to select the remembered
        // element of the new tab.
        if(!initializedSelection)
        {
            RestoreTickets();
            initializedSelection = true;
        }

        // Polled every frame so the event timer text and lock flag stay current.
        UpdateEventsTimer();
    }
    
    /// <summary>
    /// Close action of the patch-notes hint bar: restores the normal hints and switches to tab 0.
    /// </summary>
    private void BackToSingleMenu()
    {
        UpdateBottomPanel();
        m_topPanelContext.switcherActions.SelectionAction(0);
    }

    /// <summary>
    /// Patch-notes variant of the hint bar, with only close and the day/night toggle.
    /// </summary>
    private void UpdateBottomPanelForPatchNote()
    {
        List<ActionHintData> actions = new List<ActionHintData>();

        actions.Add(new ActionHintData()
        {
            hint = LocalizationKeys.Close.Localized(),
            type = GameInput.ActionType.NavCancelBtnB,
            action = BackToSingleMenu,
        });

        actions.Add(new ActionHintData()
        {
            hint = m_nightModeActive ? LocalizationKeys.nav_hint_day.Localized() : LocalizationKeys.nav_hint_night.Localized(),
            type = GameInput.ActionType.NavAdditionalPrevBtnL2,
            action = this.ToggleDayNightMode,
        });

        ShowBottomPanel(actions.ToArray(), null);
    }

    /// <summary>
    /// Header entries are added in tab index order, so their positions must stay in step with
    /// SETTINGS_INDEX and PATCHNOTE_INDEX.
    /// </summary>
    private void UpdateTopAndBottomPanels()
    {
        List<HeaderActionData> topActions = new List<HeaderActionData>();
        topActions.Add(new HeaderActionData
        {
            text = LocalizationKeys.screen_title_singleplayer.Localized().ToUpper(),
            action = OnSwitchToSingleplayer
        });

        topActions.Add(new HeaderActionData
        {
            text = LocalizationKeys.screen_title_multiplayer.Localized().ToUpper(),
            action = OnSwitchToMultiplayer
        });

        topActions.Add(new HeaderActionData
        {
            text = LocalizationKeys.screen_title_settings.Localized().ToUpper(),
            action = OnSwitchToSettings
        });


        if (UIPatchNotesContext.CheckPatchNoteLocalization())
        {
            topActions.Add(new HeaderActionData() {
                text = LocalizationKeys.whats_new.Localized().ToUpper(),
                action = OnSwitchToPatchNotes,
            });
        }

        ShowTopPanel(ETopPanelState.Actions, null, topActions.ToArray());
        // Selects header entry 2 (settings); in OnActivate this is followed by RestoreSelection,
        // which selects the saved tab.
        m_topPanelContext.switcherActions.SelectionAction(2);

        // Bottom panel
        UpdateBottomPanel();
    }

    /// <summary>
    /// Rebuilds the hints: exit when allowed, select, change server only after a failed reconnect,
    /// and a day/night toggle whose label names the mode it switches to.
    /// </summary>
    public void UpdateBottomPanel()
    {
        List<ActionHintData> actions = new List<ActionHintData>();

        if (!IsExitDisabled())
        {
            actions.Add(new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_exit.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = Exit,
            });
        }

        actions.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = GameInput.ActionType.NavSelectBtnA,
            action = SubmitInput,
        });

        if (NetworkController.ReconnectFailed)
        {
            actions.Add(new ActionHintData()
            {
                hint = LocalizationKeys.change_server.Localized(),
                type = GameInput.ActionType.NavBtnExpandRight,
                action = NavigationChangeServerRegion,
            });
        }

        // While night is active the hint offers day, and the reverse.
        actions.Add(new ActionHintData()
        {
            hint = m_nightModeActive ? LocalizationKeys.nav_hint_day.Localized() : LocalizationKeys.nav_hint_night.Localized(),
            type = GameInput.ActionType.NavAdditionalPrevBtnL2,
            action = this.ToggleDayNightMode,
        });
        ShowBottomPanel(actions.ToArray(), null);
    }

    /// <summary>
    /// Ignored until the controller's timeout allows a change; the new state is stored in prefs and
    /// the hint bar for the current tab is rebuilt so the label flips.
    /// </summary>
    private void ToggleDayNightMode()
    {
        if (!isDayNightTimeoutOver)
            return;

        this.m_nightModeActive = !this.m_nightModeActive;
        SetDayNightMode(!this.m_nightModeActive);
        m_prefs.globals.nightModeActive = this.m_nightModeActive;
        if (indexCategory.value == PATCHNOTE_INDEX)
        {
            UpdateBottomPanelForPatchNote();
        }
        else
        {
            UpdateBottomPanel();
        }
    }

    private void SetDayNightMode(bool isDay)
    {
        if (m_dayNightController == null)
            return;

        m_dayNightController.SetDayNightMode(isDay);
        // Headlights follow night mode: on at night, off by day.
        UpdateHeadlights(!isDay);
    }

    /// <summary>
    /// Leaves the car unchanged if none is shown, it already has the wanted state, or its ignition
    /// is off.
    /// </summary>
    private void UpdateHeadlights(bool lightsEnabled)
    {
        RaceCar playerCar = m_garageContext.currentCar;
        if (playerCar == null || playerCar.headlightsEnabled == lightsEnabled)
            return;

        if (false == playerCar.engineController.isIgnitionOn)
            return;

        playerCar.SetHeadlightsEnabled(lightsEnabled);
    }

    /// <summary>
    /// When this menu returns to the top on the settings tab, the settings panel is registered
    /// again and the panels are rebuilt.
    /// </summary>
    private void CheckTopContext(BaseContext prevContext)
    {
        if (owner.topContext == this && indexCategory.value == SETTINGS_INDEX && settingsBtnsPanel != null)
        {
            settingsBtnsPanel.RegisterPanel();
            this.UpdateTopAndBottomPanels();
        }
    }

    public static bool IsExitDisabled()
    {
        // As shown it returns false, so the exit hint is always added and Exit always asks.
        return false;
    }

    /// <summary>
    /// Resolves dependencies not yet injected and resets the tab to 0 before RestoreSelection picks
    /// the saved one.
    /// </summary>
    private void UpdateValues()
    {
        if (m_prefs == null)
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();

        indexCategory.value = (int) 0;
        if(m_garageContext == null)
            m_garageContext = DI.DependencyInjector.Resolve<GarageCar3dViewContext>();

        if (m_playerCarFactory == null)
            m_playerCarFactory = DI.DependencyInjector.Resolve<PlayerCarFactory>();

        gameVersion.value = GameVersion.versionAsString;
        gameVersion.value += " moddable";
    }

    private void SaveSelection()
    {
        // Only indexes 0 to 3 are stored; GameConsole.Save then writes all three values.
        if (indexCategory.value <= PATCHNOTE_INDEX)
        {
            GameConsole.Int[CATEGORY_PARAM] = indexCategory.value;
        }

        GameConsole.Int[TICKET_SINGLEPLAYER_PARAM] = m_lastSingleplayerTicket;
        GameConsole.Int[TICKET_MULTIPLAYER_PARAM] = m_lastMultiplayerTicket;

        GameConsole.Save();
    }

    private void RestoreSelection()
    {
        int idx = GameConsole.Int[CATEGORY_PARAM];
        // Clamping keeps the tab within 0 to 3; for example a stored 7 opens patch notes (3) and
        // -1 opens singleplayer (0).
        idx = Mathf.Clamp(idx, 0, PATCHNOTE_INDEX);

        // restore last open tab
        m_topPanelContext.switcherActions.SelectionAction(idx);

        //restore ticket
        m_lastSingleplayerTicket = GameConsole.Int[TICKET_SINGLEPLAYER_PARAM];
        // A ticket of -1, stored after an unmatched selection, comes back as 0.
        m_lastSingleplayerTicket = Mathf.Clamp(m_lastSingleplayerTicket, 0, MENU_ITEMS_COUNT);

        m_lastMultiplayerTicket = GameConsole.Int[TICKET_MULTIPLAYER_PARAM];
        m_lastMultiplayerTicket = Mathf.Clamp(m_lastMultiplayerTicket, 0, MENU_ITEMS_COUNT);

        RestoreTickets();
    }

    /// <summary>
    /// Acts on the current tab. List tabs deselect the current element and select the remembered
    /// one. Settings selects its first element. Patch notes opens its context if not already
    /// active.
    /// </summary>
    private void RestoreTickets()
    {
        switch (indexCategory.value)
        {
            case 0: //single
                if (m_singleplayerNavigates.Length > 0)
                {
                    //Discard and select the target
                    if (selectedItem != null)
                    {
                        selectedNavigate.Deselect(true);
                    }
                    // An out-of-range ticket selects nothing, leaving the old element deselected.
                    if (m_lastSingleplayerTicket >= 0 && m_lastSingleplayerTicket < m_singleplayerNavigates.Length)
                    m_singleplayerNavigates[m_lastSingleplayerTicket].Select(true);
                }
                else
                {
                    GameLog.Print(AlertLevel.Error, "MainMenu", "Array of singleplayer navigate elements is empty");
                }
                break;
            case 1: //multi
                if (m_multiplayerNavigates.Length > 0)
                {
                    //Discard and select the target
                    if (selectedItem != null)
                    {
                        selectedNavigate.Deselect(true);
                    }
                    if (m_lastMultiplayerTicket >= 0 && m_lastMultiplayerTicket < m_multiplayerNavigates.Length)
                    m_multiplayerNavigates[m_lastMultiplayerTicket].Select(true);
                }
                else
                {
                    GameLog.Print(AlertLevel.Error, "MainMenu", "Array of multiplayer navigate elements is empty");
                }
                break;
            case 2: //settings
                // The settings panel is found lazily the first time the settings tab is restored,
                // and it is given this context as owner.
                if(settingsBtnsPanel == null)
                {
                    settingsBtnsPanel = GetComponentInChildren<UISettingsButtonsPanelContext>();
                    if(settingsBtnsPanel != null)
                    {
                        settingsBtnsPanel.SetOwner(this);
                    }
                }
                if(m_settingsNavigates.Length > 0)
                {
                    if (selectedItem != null)
                    {
                        selectedNavigate.Deselect(true);
                    }
                    m_settingsNavigates[0].Select(true);
                }
                break;
            case 3: //patch notes

                //show patch-note
                var patchNotesContext = owner.Get<UIPatchNotesContext>();
                if (!patchNotesContext || !patchNotesContext.isActive)
                {
                    owner.Add<UIPatchNotesContext>();
                }

                break;
        }
    }

    /// <summary>
    /// Linear search returning the position of selection in navigates, or -1 if the array is null,
    /// empty or lacks it; for example the third element gives 2.
    /// </summary>
    private int CheckElementSelection(ref ElementNavigate[] navigates, ElementNavigate selection)
    {
        if (navigates != null && navigates.Length > 0)
        {
            for (int i = 0; i < navigates.Length; i++)
            {
                if (navigates[i] == selection)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    private void OnChangeCategory()
    {
        initializedSelection = false;
    }

    /// <summary>
    /// Leaving patch notes hides its context and restores the normal hints. Moving onto or off the
    /// settings tab registers or unregisters its panel. Chat shows only on tabs 0 and 1. Setting
    /// indexCategory last fires OnChangeCategory after these steps.
    /// </summary>
    private void SwitchPageTo(int index)
    {
        if (indexCategory.value == PATCHNOTE_INDEX && index != PATCHNOTE_INDEX)
        {
            var patchNotesContext = owner.Get<UIPatchNotesContext>();
            if (patchNotesContext && patchNotesContext.isActive)
            {
                patchNotesContext.Hide();
                UpdateBottomPanel();
            }
        }

        if (settingsBtnsPanel != null)
        {
            if (indexCategory.value != SETTINGS_INDEX && index == SETTINGS_INDEX)
            {
                settingsBtnsPanel.RegisterPanel();
            }
            else if (indexCategory.value == SETTINGS_INDEX && index != SETTINGS_INDEX)
            {
                settingsBtnsPanel.UnregisterPanel();
            }
        }

        ChatManager.SetVisible(index < 2);
        indexCategory.value = index;
        SoundController.Play2DSound(soundSwitchPages, 1, 1, false);
    }

    public void OnSwitchToSingleplayer()
    {
        SwitchPageTo(0);
    }

    public void OnSwitchToMultiplayer()
    {
        SwitchPageTo(1);
    }

    public void OnSwitchToSettings()
    {
        SwitchPageTo(2);
    }

    public void OnSwitchToPatchNotes()
    {
        SwitchPageTo(3);
        // Replaces the hint bar with the patch-notes variant after the switch.
        UpdateBottomPanelForPatchNote();
    }

    /// <summary>
    /// When navigation cannot move left or right within the page, the move becomes a tab change in
    /// the top panel.
    /// </summary>
    protected override void OnFailedMoveSelection(NavigateDirection direction)
    {
        if(m_topPanelContext != null && m_topPanelContext.isActiveAndEnabled)
        {
            if(direction == NavigateDirection.Right)
            {
                m_topPanelContext.OnSwitchNextPage();
            }
            if(direction == NavigateDirection.Left)
            {
                m_topPanelContext.OnSwitchPrevPage();
            }
        }
    }

    public void OnFailedMoveByNavigation(NavigateDirection direction)
    {
        OnFailedMoveSelection(direction);
    }

    /// <summary>
    /// Navigation into car-dependent screens waits until every garage car has loaded.
    /// </summary>
    private bool GarageCarsLoaded()
    {
        return m_garageContext != null && m_garageContext.allCarLoaded;
    }

    /// <summary>
    /// Records which element was used, in the multiplayer or singleplayer list, so returning
    /// restores it, then hides both panels and pushes the garage.
    /// </summary>
    public void GoToGarage(bool multiplayer)
    {
        if (!GarageCarsLoaded())
        {
            return;
        }

        HideTopPanel();
        HideBottomPanel();

        if (multiplayer)
        {
            m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);
        }
        else
        {
            m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        }

        Hide();
        owner.Push<UIGarageContext>();
    }

    public void GoToDriftRaces()
    {
        // Races stay blocked until Time.unscaledTime passes raceDisabledByPhysExplo_Time.
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        if (!GarageCarsLoaded())
        {
            return;
        }
        // Each singleplayer mode stores the chosen element, replaces the context stack with the
        // track selector and sets its race mode.
        m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.Drift);
    }

    public void GoToTimeAttack()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        if (!GarageCarsLoaded())
        {
            return;
        }
        m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.TimeAttack);
    }

    public void GoToTraining()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        if (!GarageCarsLoaded())
        {
            return;
        }
        m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.Freeride);
    }

    /// <summary>
    /// Skips the garage-loaded check and is refused while eventsLocked is set by UpdateEventsTimer.
    /// </summary>
    public void GoToHalloweenEvent()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }

        if (this.eventsLocked.value)
            return;

        m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.HalloweenEvent);
    }

    public void GoToXDS()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        if (!GarageCarsLoaded())
        {
            return;
        }
        m_lastSingleplayerTicket = CheckElementSelection(ref m_singleplayerNavigates, selectedNavigate);
        owner.HideStackAndPush<UISelectorTrackContext>().SetRaceMode(RaceMode.XDS);
    }

    /// <summary>
    /// The cooldown check happens in ApprovedGoToRoomsList, after the garage check.
    /// </summary>
    public void GoToRoomsList()
    {
        if (!GarageCarsLoaded())
        {
            return;
        }
        ApprovedGoToRoomsList();
    }

    public void GoToChampionship()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        if (!GarageCarsLoaded())
        {
            return;
        }
        m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);
        // Instead of navigating, shows a localized notice; the ticket is still recorded.
        GUICommonGodVoice.ShowText(LocalizationKeys.top32_disabled_on_mono.Localized(), 5);
    }

    private void ApprovedGoToRoomsList()
    {
        if (GameManager.raceDisabledByPhysExplo_Time > Time.unscaledTime)
        {
            return;
        }
        m_lastMultiplayerTicket = CheckElementSelection(ref m_multiplayerNavigates, selectedNavigate);
        // The background context is hidden before the multiplayer entry starts.
        owner.Hide<UIBackgroundContext>();

        NetworkController.TryEnterToMultiplayer(owner, true);
    }

    public void GoToDiscord()
    {
        // The empty callback goes with the cancel label and the link-opening callback with the yes
        // label.
        UIMessageBox.ShowQuestion(LocalizationKeys.prevention_discord_message.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () =>
                {
                    Application.OpenURL("https://community.example/discord");
                }, LocalizationKeys.Yes.Localized());
    }

    public void SubmitInput()
    {
        NavigationInputModule.instance.Submit();
    }

    public void NavigationChangeServerRegion()
    {
        OnChangeServerRegionPress();
    }

    public void OnChangeServerRegionPress()
    {
        UIChangeServerRegionContext.Show(owner, false);
    }

    /// <summary>
    /// Cancelling re-registers the settings panel when on the settings tab. Confirming locks saves,
    /// persists the selection, stops the camera and quits, mirroring OnDeactivate.
    /// </summary>
    public void Exit()
    {
        if (IsExitDisabled())
        {
            return;
        }
        UIMessageBox.ShowQuestion(LocalizationKeys.exit_question.Localized(), () =>
        {
            //get settings
            if (indexCategory.value == SETTINGS_INDEX && settingsBtnsPanel != null)
            {
                settingsBtnsPanel.RegisterPanel();
            }
        }, LocalizationKeys.Cancel.Localized(), () =>
        {
            PrefsModels.BasePrefsModel.LockSaves(true);
            SaveSelection();
            if (m_menuCamera != null)
                m_menuCamera.StopCamera();
              KeepAliveManager.Quit();
        }, LocalizationKeys.Exit.Localized());
    }

    /// <summary>
    /// Looks up the profile chosen for carId in prefs, then returns the cached proxy with the same
    /// id, or null if the profile is missing or absent from the cached list.
    /// </summary>
    private LocalCaching.Model.CarProfileProxy GetCarProfile(int carId, PlayerCarFactory carFactory)
    {
        if (m_baseModel == null)
        {
            m_baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
        }
        int profileIdForCar = m_prefs.carSettings.GetProfileIdForCar(carId);
        var carProfile = m_baseModel.GetById<PlayerCarProfile>(profileIdForCar);
        if (carProfile != null)
        {
            var carProfileProxys = LocalCaching.Manager.CarProfileCacheManager.GetProfileList(m_baseModel, carFactory, carId);
            foreach (var carProfileProxy in carProfileProxys)
            {
                if (carProfileProxy.id == carProfile.id)
                {
                    return carProfileProxy;
                }
            }
        }
        return null;
    }
    
    private void UpdateEventsTimer()
    {
        if(Singleton<GameplayEvents>.instance != null)
        {
            TimeSpan eventRemainedTime;
            string strRemainedTime;
            bool isEventLocked= false;
            // The timer text changes only when the call succeeds, while the lock flag is set from
            // the out value on every poll.
            if (Singleton<GameplayEvents>.instance.GetTimeForEndEvent(GameEventCode.Halloween, out eventRemainedTime, out strRemainedTime, out isEventLocked))
                eventsTimer.value = strRemainedTime;

            eventsLocked.value = isEventLocked;
        }
    }
}
