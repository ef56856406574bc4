/*
 * Builds and drives a settings screen that reuses one list control, gameSettingsList, for three
 * categories: game options, graphics and sound. ShowSettings pushes the context, and
 * SetSettingsHints picks the category from an index. Each Show method clears the list, creates its
 * items once into fields, refreshes their values from the global prefs model (m_globals) or
 * GraphicsQuality, wires change handlers and adds the items again. Sound, field-of-view and smoke
 * settings are written as soon as an item changes, game options are copied back only when
 * NavCancel runs, and the per-feature graphics quality items are applied on exit behind a restart
 * prompt. OnActivate assigns m_globals, which the game and sound methods read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Binding;
using Binding.Base;
using DI;
using GameHotkeys;
using GameInput;
using GameMenu;
using UnityEngine;
using UnityEngine.Analytics;

[RaycastBlocker]
[GameHotkeyBlocker]
[AudioFXBlocker]
public class UIGeneralSettingsContext : BaseBindingBehaviourTarget {
    /// <summary>
    /// Bound flag that OnActivate sets to false while the current state is InGameMenuState, and
    /// true otherwise.
    /// </summary>
    public Property<bool> languageEnabled = new BoolProperty();
    /// <summary>
    /// Title and description text for the shown category, filled by UpdateHints(string) through
    /// localized format keys.
    /// </summary>
    public Property<string> categoryTitle = new StringProperty("");
    public Property<string> categoryDescription = new StringProperty("");
    /// <summary>
    /// True only when the shown category name is "graphics".
    /// </summary>
    public Property<bool> graphicsSettings = new BoolProperty();
    public SystemLanguage languageType { get; private set; }
    /// <summary>
    /// Language that was active when the restart question was last opened; Unknown means none was
    /// recorded, and SelectPreviousLanguage then does nothing.
    /// </summary>
    private SystemLanguage m_prevLanguage = SystemLanguage.Unknown;

    #region parameters

    /// <summary>
    /// Appended to the titles of the resolution, fullscreen, VSync, overall quality and per-feature
    /// quality items.
    /// </summary>
    private string NR_POSTFIX = " *";

    private SwitchListSettingsItem m_language;
    /// <summary>
    /// Set by the language item's change callback and checked by SaveGameSettings, which then runs
    /// OnLanguageChange.
    /// </summary>
    private bool m_languageChanged;
    
    /// <summary>
    /// Game-category items; InitGameSettings creates each one only once, refreshes its value from
    /// m_globals on every show, and SaveGameSettings copies the values back.
    /// </summary>
    private ToggleListSettingsItem m_dynamicCam;
    private SwitchListSettingsItem m_dynamicCamCockpit;
    private ToggleListSettingsItem m_highRevsShakeCamera;
    private ToggleListSettingsItem m_showGhost;
    private ToggleListSettingsItem m_showMinimap;

    private ToggleListSettingsItem m_hideDriver;

    private ToggleListSettingsItem m_hideWheel;
    private ToggleListSettingsItem m_hideWindows;

    private ToggleListSettingsItem m_rearviewMirror;

    private ToggleListSettingsItem m_chatSingleplayer;
    private SwitchListSettingsItem m_speedInKmh;
    private SwitchListSettingsItem m_inclinometerMode;
    private SwitchListSettingsItem m_rotationCamMode;
    private ToggleListSettingsItem m_crossPlatformPlay;
    private ToggleListSettingsItem m_pedalsIndicator;
    private ToggleListSettingsItem m_showDriftCounter;
    private ToggleListSettingsItem m_showKissTheWallHUD;
    private ToggleListSettingsItem m_displayBoostGauge;
    private ToggleListSettingsItem m_syncHeadlights;
    

    [Dependency]
    protected GraphicsQuality m_graphicsQuality;

    /// <summary>
    /// Per-feature quality items built by CreateItem from m_itemParamsArray in the same order, so
    /// entry i here always belongs to m_itemParamsArray[i]; ShowQuitDialog and ApplyChanges depend
    /// on that pairing.
    /// </summary>
    private List<BaseListSettingsItem> m_itemList = new List<BaseListSettingsItem>();

    /// <summary>
    /// Describes one quality item: the localization key for its title, whether an Off label comes
    /// first, how many options it has, and the getter and setter that read and write its index on
    /// GraphicsQuality.
    /// </summary>
    private struct ItemParams {
        public LocalizationKeys.Key key;
        public bool             firstIsOff;
        public int              count;
        public Func<int>        getter;
        public Action<int>      setter;

        public ItemParams(LocalizationKeys.Key key,
                          bool                 firstIsOff,
                          int                  count,
                          Func<int>            getter,
                          Action<int>          setter) {
            this.key        = key;
            this.firstIsOff = firstIsOff;
            this.count      = count;
            this.getter     = getter;
            this.setter     = setter;
        }
    }

    /// <summary>
    /// Static and built only once, so its lambdas read and write the m_graphicsQuality of the
    /// instance that first called ShowGraphicsSettings.
    /// </summary>
    private static ItemParams[] m_itemParamsArray;

    private SwitchListSettingsItem                      m_resolution;
    /// <summary>
    /// Filled once from supportedResolutionList and used only to build the resolution labels.
    /// </summary>
    private ReadOnlyCollection<PrefsModels.GraphicSettings.ResolutionInfo> m_resolutions;
    private ToggleListSettingsItem                      m_fullscreen;
    private ToggleListSettingsItem                      m_vsync;
    private TrackListSettingsItem                       m_overallLevel;
    /// <summary>
    /// Average of all quality items, each scaled to 0–1; ChangeOverallLevel compares the slider
    /// against it to ignore values that have not moved.
    /// </summary>
    private float                                       m_overallLevelValue;

    /// <summary>
    /// Set only by a graphics reset when the reset reports that it needs applying; it makes
    /// ShowQuitDialog apply even if no quality item differs.
    /// </summary>
    private bool m_forceApplyChanges;
    /// <summary>
    /// Set by any quality, resolution or fullscreen change and by a reset; ShowGraphicsSettings
    /// clears it, and ShowQuitDialog does nothing while it is false.
    /// </summary>
    private bool m_applyChanges;

    private TrackListSettingsItem m_vFov;
    private TrackListSettingsItem m_vFovCockpit;

    private ToggleListSettingsItem m_smoke;
    private TrackListSettingsItem m_opponentSmokeOpacity;
    private TrackListSettingsItem m_playerSmokeOpacity;

    private ToggleListSettingsItem m_compressVinyls;

    /// <summary>
    /// One value per sound slider other than master; OnChangeMasterSettings walks every value to
    /// recompute all effective volumes.
    /// </summary>
    private enum VolumeTargetType {
        Music,
        SoundFX,
        Ambience,
        TargetCar,
        OtherCars,
        SeqTransmission
    }

    /// <summary>
    /// Sliders run from 0 to 100 while m_globals stores 0–1, so a stored 0.75 shows as 75.
    /// </summary>
    private const float SOUND_LEVEL_COEFF = 100.0f;
    private const float SLIDER_STEP       = 5.0f;
    /// <summary>
    /// Shows slider values with no decimals.
    /// </summary>
    private const string FORMAT = "{0:F0}";

    private TrackListSettingsItem m_masterVolume;

    private TrackListSettingsItem m_musicVolume;
    private TrackListSettingsItem m_soundFXVolume;
    private TrackListSettingsItem m_targetCarVolume;
    private TrackListSettingsItem m_otherCarsVolume;
    private TrackListSettingsItem m_seqTransmissionVolume;
    private TrackListSettingsItem m_ambienceVolume;

    private ToggleListSettingsItem m_padSound;
    private ToggleListSettingsItem m_xboxVoiceChat;
    /// <summary>
    /// Non-selectable header placed between the sound FX and ambience sliders; the navigation
    /// methods step over it.
    /// </summary>
    private HeaderListSettingsItem m_additionalFXSteeings;
    
    #endregion

    #region parameter switches

    [Dependency]
    protected GamePrefs            m_prefs;
    protected PrefsModels.GlobalModel m_globals;
    
    /// <summary>
    /// Category indexes; any other value, including 0, is treated as the game category.
    /// </summary>
    private const int STEER_POS   = 1;
    private const int GRAPHIC_POS = 2;
    private const int SOUNDS_POS  = 3;

    /// <summary>
    /// Category last chosen by SetSettingsHints; it selects the save and reset path in NavCancel
    /// and NavReset and the hints in OnActivate.
    /// </summary>
    private int m_currentSettingsIndex;

    /// <summary>
    /// Single list shared by all categories; every Show method clears it before adding its own
    /// items.
    /// </summary>
    public SettingsGameList gameSettingsList;

    #endregion
    
    #region game
    /// <summary>
    /// Language selector comes first, then the game items, and the selection returns to the top.
    /// </summary>
    public void ShowGameSettings() {
        gameSettingsList.Clear();
        InitLangSettings();
        InitGameSettings();

        gameSettingsList.RecalcList();
        gameSettingsList.selectedIndex = 0;
    }

    /// <summary>
    /// m_rotationCamMode is created by InitGameSettings, so a null here means the game list was
    /// never built and its items hold nothing to save.
    /// </summary>
    private void SaveGameSettings() {
        if (m_rotationCamMode == null)
            return;

        m_globals.showGhost = m_showGhost.value;
        // Index 0 is mph and 1 is km/h; any non-zero index converts to true.
        m_globals.speedKmh = Convert.ToBoolean(m_speedInKmh.index);
        m_globals.showMinimap = m_showMinimap.value;
        m_globals.hideDriver = m_hideDriver.value;
        m_globals.syncHeadlights = m_syncHeadlights.value;
        m_globals.hideWheel = m_hideWheel.value;
        m_globals.hideWindows = m_hideWindows.value;
        m_globals.chatSingleplayer = m_chatSingleplayer.value;
        m_globals.isRearviewMirrorVisible = m_rearviewMirror.value;
        m_globals.camDynamic = m_dynamicCam.value;
        // Inverse of the mapping in InitGameSettings: index 0 (Off) becomes enum value -1, index 1
        // becomes 0 and index 2 becomes 1.
        m_globals.dynamicCamParams.cockpitCamMode = 
            (PrefsModels.GlobalModel.DynamicCockpitCamMode)(m_dynamicCamCockpit.index - 1);
        m_globals.highRevsShakeCam = m_highRevsShakeCamera.value;

        UnityEngine.Analytics.Analytics.initializeOnStartup = true;
        // Sends the current shake setting as an analytics event on every save, whether or not it
        // changed.
        UnityEngine.Analytics.Analytics.CustomEvent("highRevsShakeCam", new Dictionary<string, object>
        {
            {"enabled", m_highRevsShakeCamera.value},
        });
        
        m_globals.inclinometerMode = (PrefsModels.GlobalModel.InclinometerMode) m_inclinometerMode.index;
        // Index 0 (disable) is stored as -1, left as 0 and right as 1, undoing the +1 applied when
        // the item is shown.
        m_globals.cameraOrbitStick = m_rotationCamMode.index - 1;
        m_globals.crossPlatformPlay = m_crossPlatformPlay.value;
        m_globals.pedalsIndicator = m_pedalsIndicator.value;
        // The item shows the counter, while the model stores whether it is hidden, so the value is
        // inverted both ways.
        m_globals.hideDriftCounter = !m_showDriftCounter.value;
        m_globals.showKissTheWallHUD = m_showKissTheWallHUD.value;
        m_globals.displayBoostGauge = m_displayBoostGauge.value;
        m_prefs.globals.Save();

        // Runs after the save, because OnLanguageChange may open a restart prompt.
        if (m_languageChanged)
            OnLanguageChange();
    }

    /// <summary>
    /// Does nothing without a list; otherwise the selector is built once and then added on every
    /// game show.
    /// </summary>
    private void InitLangSettings()
    {
        if (gameSettingsList == null)
        {
            return;
        }

        if (m_language == null)
        {
            m_language = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_game_lang.Localized()
            };

            SystemLanguage currLang = LocalizationService.languageMeta.languageType;
            // Labels follow allLanguagesMeta order, so index i always names allLanguagesMeta[i];
            // if no entry matches the active language, the index keeps its default.
            for (int i = 0; i < LocalizationService.allLanguagesMeta.Count; i++)
            {
                var lang = LocalizationService.allLanguagesMeta[i];
                m_language.list.Add(lang.title);
                if (lang.languageType == currLang)
                {
                    m_language.index = i;
                }
            }

            // Only flags the change; the language is switched when the category is saved on exit.
            m_language.onChangedValue += () =>
            {
                m_languageChanged = true;
            };
            m_language.GetCurrentValueTitle();
        }
        gameSettingsList.AddItem(m_language);
    }

    /// <summary>
    /// Each item is created only once and then reused; its value is reloaded from m_globals on
    /// every call so it reflects resets and earlier saves, and the items are added in a fixed
    /// order.
    /// </summary>
    private void InitGameSettings() {
        if (m_dynamicCam == null) {
            m_dynamicCam = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_camera_dynamic.Localized()
            };
        }

        m_dynamicCam.value = m_globals.camDynamic;
        gameSettingsList.AddItem(m_dynamicCam);

        if (m_dynamicCamCockpit == null) {
            m_dynamicCamCockpit = new SwitchListSettingsItem();
            m_dynamicCamCockpit.title =
                LocalizationKeys.settings_game_camera_cockpit.Localized();
            m_dynamicCamCockpit.list.AddRange(new[] {
                LocalizationKeys.control_off.Localized(),
                LocalizationKeys.settings_game_camera_dynamic_mode_legacy.Localized(),
                LocalizationKeys.settings_game_camera_dynamic_mode_improved.Localized()
            });
        }

        // The model's -1 maps to index 0 (Off), so a mode of 1 shows as index 2.
        m_dynamicCamCockpit.index = (int)m_globals.dynamicCamParams.cockpitCamMode + 1;
        gameSettingsList.AddItem(m_dynamicCamCockpit);

        if (m_highRevsShakeCamera == null)
        {                
            m_highRevsShakeCamera = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_game_camera_highrevs_shaking.Localized()
            };
        }

        m_highRevsShakeCamera.value = m_globals.highRevsShakeCam;            
        gameSettingsList.AddItem(m_highRevsShakeCamera);

        if (m_showGhost == null) {
            m_showGhost = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_sghost.Localized()
            };
        }

        m_showGhost.value = m_globals.showGhost;
        gameSettingsList.AddItem(m_showGhost);

        if (m_showMinimap == null) {
            m_showMinimap = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_sminimap.Localized()
            };
        }

        m_showMinimap.value = m_globals.showMinimap;
        gameSettingsList.AddItem(m_showMinimap);

        if (m_hideDriver == null) {
            m_hideDriver = new ToggleListSettingsItem {
                title =
                    LocalizationKeys.input_action_
                                    .AddLocalized("hidedriver")
            };
        }

        m_hideDriver.value = m_globals.hideDriver;
        gameSettingsList.AddItem(m_hideDriver);

        if (m_hideWheel == null) {
            m_hideWheel = new ToggleListSettingsItem {
                title =
                    LocalizationKeys.input_action_
                                    .AddLocalized("hidewheel")
            };
        }

        m_hideWheel.value = m_globals.hideWheel;
        gameSettingsList.AddItem(m_hideWheel);

        if (m_hideWindows == null) {
            m_hideWindows = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_hidewindows.Localized()
            };
        }

        m_hideWindows.value = m_globals.hideWindows;
        gameSettingsList.AddItem(m_hideWindows);

        if (m_rearviewMirror == null)
            m_rearviewMirror = new ToggleListSettingsItem {
                title = LocalizationKeys.rearview_mirror_text.Localized()
            };
        m_rearviewMirror.value = m_globals.isRearviewMirrorVisible;
        gameSettingsList.AddItem(m_rearviewMirror);


        if (m_chatSingleplayer == null) {
            m_chatSingleplayer = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_chat.Localized()
            };
        }

        m_chatSingleplayer.value = m_globals.chatSingleplayer;
        gameSettingsList.AddItem(m_chatSingleplayer);

        if (m_speedInKmh == null) {
            m_speedInKmh = new SwitchListSettingsItem {
                title = LocalizationKeys.settings_game_speed_unit.Localized()
            };
            m_speedInKmh.list.AddRange(new[] {
                LocalizationKeys.settings_game_speed_unit_mph.Localized(),
                LocalizationKeys.settings_game_speed_unit_kmh.Localized()
            });
        }

        // False shows mph at index 0 and true shows km/h at index 1.
        m_speedInKmh.index = m_globals.speedKmh ? 1 : 0;
        gameSettingsList.AddItem(m_speedInKmh);

        if (m_pedalsIndicator == null) {
            m_pedalsIndicator = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_pedals_indicator.Localized()
            };
        }

        m_pedalsIndicator.value = m_globals.pedalsIndicator;
        gameSettingsList.AddItem(m_pedalsIndicator);

        if (m_showDriftCounter == null) {
            m_showDriftCounter = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_show_drift_hud.Localized()
            };
        }
        
        m_showDriftCounter.value = !m_globals.hideDriftCounter;
        gameSettingsList.AddItem(m_showDriftCounter);
        
        if (m_showKissTheWallHUD == null) {
            m_showKissTheWallHUD = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_show_kissthewall_hud.Localized()
            };
        }
        
        m_showKissTheWallHUD.value = m_globals.showKissTheWallHUD;
        gameSettingsList.AddItem(m_showKissTheWallHUD);

        if (m_displayBoostGauge == null) {
            m_displayBoostGauge = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_display_boost_gauge.Localized()
            };
        }
        m_displayBoostGauge.value = m_globals.displayBoostGauge;
        gameSettingsList.AddItem(m_displayBoostGauge);

        if (m_inclinometerMode == null) {
            m_inclinometerMode = new SwitchListSettingsItem {
                title = LocalizationKeys.settings_game_inclinometer.Localized()
            };
            m_inclinometerMode.list.AddRange(new[] {
                LocalizationKeys.settings_game_inclinometer_autohide.Localized(),
                LocalizationKeys.settings_game_inclinometer_off.Localized(),
                LocalizationKeys.settings_game_inclinometer_on.Localized()
            });
        }

        // The index is the enum's integer value, so the labels' order must follow the enum's
        // order.
        m_inclinometerMode.index = (int)m_globals.inclinometerMode;
        gameSettingsList.AddItem(m_inclinometerMode);

        if (m_rotationCamMode == null) {
            m_rotationCamMode = new SwitchListSettingsItem {
                title = LocalizationKeys.input_action_freecamview.Localized()
            };
            m_rotationCamMode.list.AddRange(new[] {
                LocalizationKeys.camera_orbit_stick_disable.Localized(),
                LocalizationKeys.camera_orbit_stick_left.Localized(),
                LocalizationKeys.camera_orbit_stick_right.Localized()
            });
        }

        // Stick -1 maps to the disable label at index 0, left to 1 and right to 2.
        m_rotationCamMode.index = m_globals.cameraOrbitStick + 1;
        gameSettingsList.AddItem(m_rotationCamMode);

        //Cross-platform

        bool AllowCrossPlatformPLay = true;

        if (m_crossPlatformPlay == null) {
            m_crossPlatformPlay = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_game_cross_platform_play.Localized()
            };
        }

        m_crossPlatformPlay.value = m_globals.crossPlatformPlay;

        // The local flag is always true here, so only the server setting decides; the value is
        // refreshed even when the item is left out.
        if (WebConfigManager.ServerAllowCrossPlatform == true &&
            AllowCrossPlatformPLay == true) {
            gameSettingsList.AddItem(m_crossPlatformPlay);
        }

        if (m_syncHeadlights == null) {
            m_syncHeadlights = new ToggleListSettingsItem {
                title = LocalizationKeys.input_action_
                                          .AddLocalized("sync_headlights")
            };
        }
        m_syncHeadlights.value = m_globals.syncHeadlights;
        gameSettingsList.AddItem(m_syncHeadlights);
    }
    #endregion

    /// <summary>
    /// Cancel does nothing; OK resets the game options in the model and rebuilds the list so the
    /// cached items pick up the defaults.
    /// </summary>
    public void ResetGameSettings() {
        UIMessageBox.ShowQuestion(
            LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(),
            () => {}, 
            LocalizationKeys.Cancel.Localized(),
            () => {
                m_globals.ResetGameSettings();
                ShowGameSettings();
            }, 
            LocalizationKeys.Ok.Localized());
    }

    /// <summary>
    /// The third argument is passed as true here and as false in OnLanguageChange.
    /// </summary>
    private void SelectPreviousLanguage()
    {
        if (m_prevLanguage != SystemLanguage.Unknown)
        {
            LocalizationService.SetLanguage(m_prevLanguage, null, true);
        }
    }

    /// <summary>
    /// Used as the Cancel action of the restart question, it moves the selector back to the
    /// language that was active when the question opened; the loop does not stop early, so the last
    /// match wins and no match leaves the index as it was.
    /// </summary>
    private void SetIndexOfPrevLanguage()
    {
        for (int i = 0; i < LocalizationService.allLanguagesMeta.Count; i++)
        {
            if (LocalizationService.allLanguagesMeta[i].languageType == m_prevLanguage)
            {
                m_language.index = i;
            }
        }
    }

    /// <summary>
    /// Acts only when the selected index is within allLanguagesMeta and differs from the active
    /// language. OK shows a wait dialog and switches language; success restarts the game, while
    /// failure shows a no-connection hint, switches back to the previous language and restarts as
    /// well.
    /// </summary>
    private void OnLanguageChange()
    {
        var currLang = LocalizationService.languageMeta.languageType;
        if (m_language.index >= 0 && m_language.index < LocalizationService.allLanguagesMeta.Count
           && currLang != LocalizationService.allLanguagesMeta[m_language.index].languageType)
        {
            var langType = LocalizationService.allLanguagesMeta[m_language.index].languageType;
            // Recorded before the question opens so that both the Cancel path and the failure path
            // know which language to return to.
            m_prevLanguage = LocalizationService.languageMeta.languageType;
            
            UIMessageBox.ShowQuestion(
                LocalizationKeys.apply_changes_and_restart.Localized(),
                SetIndexOfPrevLanguage,
                LocalizationKeys.Cancel.Localized(),
                () => {
                    UIWaitDialogContext.ShowPleaseWait(owner);
                    LocalizationService.SetLanguage(langType, (successful) => {
                        UIWaitDialogContext.Close(owner);
                        if (successful == true)
                        {
                            GameManager.GameRestart();
                        }
                        else
                        {
                            UIMessageBox.ShowHint(
                                "",
                                LocalizationKeys.no_server_connection.Localized()
                            );
                                
                            SelectPreviousLanguage();
                            GameManager.GameRestart();     
                        }
                    }, false);
                },
                LocalizationKeys.Ok.Localized());
        }
    }

    /// <summary>
    /// Restores vSync from the stored previous value and clears it, so a second call does nothing
    /// until a new previous value is stored.
    /// </summary>
    public static void ResetVSyncIfNeed() {
        var gQuality = DependencyInjector.Resolve<GraphicsQuality>();
        if (gQuality.settings.vSyncPrevVal != null) {
            gQuality.vSync = gQuality.settings.vSyncPrevVal.Value;
            gQuality.settings.vSyncPrevVal = null;
        }
    }

    #region graphic
    /// <summary>
    /// Clears m_applyChanges so a fresh visit starts with nothing to apply. Fixed items are created
    /// once and reused, but the quality items are recreated on every call from m_itemParamsArray.
    /// </summary>
    public void ShowGraphicsSettings() {
        gameSettingsList.Clear();
        m_applyChanges = false;
        if (m_itemParamsArray == null) {
            // volumetricFog (Off first, 2 options) becomes a toggle; entries with Off first and 4
            // options list Off, Low, Normal, High; the rest list Low, Normal, High, Very High.
            m_itemParamsArray = new ItemParams[] {
                new ItemParams(LocalizationKeys.settings_graphics_antialiasing,
                               false, 4,
                               () => m_graphicsQuality.antiAliasing,
                               i => m_graphicsQuality.antiAliasing = i),
                new ItemParams(LocalizationKeys.settings_graphics_texturequality,
                               false, 4,
                               () => m_graphicsQuality.textureQuality,
                               i => m_graphicsQuality.textureQuality = i),
                new ItemParams(LocalizationKeys.settings_graphics_anisolevel,
                               false, 4,
                               () => m_graphicsQuality.anisoLevel,
                               i => m_graphicsQuality.anisoLevel = i),
                new ItemParams(LocalizationKeys.settings_graphics_lod,
                               false, 4,
                               () => m_graphicsQuality.lod,
                               i => m_graphicsQuality.lod = i),
                new ItemParams(LocalizationKeys.settings_graphics_volumetricfog,
                               true, 2,
                               () => m_graphicsQuality.volumetricFog,
                               i => m_graphicsQuality.volumetricFog = i),
                new ItemParams(LocalizationKeys.settings_graphics_shadows,
                               false, 4,
                               () => m_graphicsQuality.shadows,
                               i => m_graphicsQuality.shadows = i),
                new ItemParams(LocalizationKeys.settings_graphics_ao,
                               true, 4,
                               () => m_graphicsQuality.ao,
                               i => m_graphicsQuality.ao = i),
                new ItemParams(LocalizationKeys.settings_graphics_bloom,
                               true, 4,
                               () => m_graphicsQuality.bloom,
                               i => m_graphicsQuality.bloom = i),
                new ItemParams(LocalizationKeys.settings_graphics_motionblur,
                               true, 4,
                               () => m_graphicsQuality.motionBlur,
                               i => m_graphicsQuality.motionBlur = i)
            };
        }

        // Current screen size and fullscreen state are read so the items show what is active now
        // rather than what is stored.
        int width = Screen.width, height = Screen.height;
        var fullscreen = Screen.fullScreen;

        //Resolution
        if (m_resolution == null) {
            m_resolution = new SwitchListSettingsItem {
                title = LocalizationKeys.settings_graphics_resolution
                                        .Localized() + NR_POSTFIX
            };
            m_resolutions = m_graphicsQuality.supportedResolutionList;
            foreach (var res in m_resolutions) {
                m_resolution.list.Add(res.width + "x" + res.height);
            }
        }

        var resInfo = new PrefsModels.GraphicSettings.ResolutionInfo(width, height);
        m_resolution.index = (int) m_graphicsQuality.GetResolutionIndex(resInfo);
        // Removing the handler before adding it keeps one subscription on the cached item across
        // repeated shows; the other handler pairs below do the same.
        m_resolution.onChangedValue -= OnChangeGraphicsSettings;
        m_resolution.onChangedValue += OnChangeGraphicsSettings;
        gameSettingsList.AddItem(m_resolution);

        //Fullscreen
        if (m_fullscreen == null) {
            m_fullscreen = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_graphics_fullscreen.Localized() +
                    NR_POSTFIX
            };
        }

        m_fullscreen.value = fullscreen;
        m_fullscreen.onChangedValue -= OnChangeGraphicsSettings;
        m_fullscreen.onChangedValue += OnChangeGraphicsSettings;
        gameSettingsList.AddItem(m_fullscreen);

        //vFOV

        if (m_vFov == null) {
            // Field of view slider from 20 to 120 in steps of 1.
            m_vFov = new TrackListSettingsItem(20, 120, 1, FORMAT) {
                title = LocalizationKeys.settings_graphics_vfov.Localized()
            };
        }

        // FOV values are written straight into m_prefs.globals by their handlers, outside the
        // apply-and-restart path.
        m_vFov.value = m_prefs.globals.fov;
        m_vFov.onChangedValue -= OnVFovChanged;
        m_vFov.onChangedValue += OnVFovChanged;
        gameSettingsList.AddItem(m_vFov);
        
        if (m_vFovCockpit == null) {
            m_vFovCockpit = new TrackListSettingsItem(20, 120, 1, FORMAT) {
                title = LocalizationKeys.settings_graphics_vfov_cockpit.Localized()
            };
        }

        m_vFovCockpit.value = m_prefs.globals.cockpitFov;
        m_vFovCockpit.onChangedValue -= OnVFovCockpitChanged;
        m_vFovCockpit.onChangedValue += OnVFovCockpitChanged;
        gameSettingsList.AddItem(m_vFovCockpit);

        //Smoke

        if (m_smoke == null) {
            m_smoke = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_graphics_smoke.Localized()
            };
        }

        m_smoke.value = m_graphicsQuality.smokeEnabled;
        m_smoke.onChangedValue -= OnSmokeLevelChange;
        m_smoke.onChangedValue += OnSmokeLevelChange;
        gameSettingsList.AddItem(m_smoke);
        
        //Opponent Smoke Opacity
        if (m_opponentSmokeOpacity == null) {
            // Opacity slider from 0 to 1 in steps of 0.01, shown with two decimals.
            m_opponentSmokeOpacity = new TrackListSettingsItem(0, 1, 0.01f, "{0:F2}") {
                title = LocalizationKeys.settings_graphics_opponent_smoke_opacity.Localized()
            };
        }

        m_opponentSmokeOpacity.value = m_graphicsQuality.opponentSmokeOpacity;
        m_opponentSmokeOpacity.onChangedValue -= OnOpponentSmokeOpacityChange;
        m_opponentSmokeOpacity.onChangedValue += OnOpponentSmokeOpacityChange;
        gameSettingsList.AddItem(m_opponentSmokeOpacity);
        
        //Player Smoke Opacity
        if (m_playerSmokeOpacity == null) {
            m_playerSmokeOpacity = new TrackListSettingsItem(0, 1, 0.01f, "{0:F2}") {
                title = LocalizationKeys.settings_graphics_player_smoke_opacity.Localized()
            };
        }
        
        m_playerSmokeOpacity.value = m_graphicsQuality.playerSmokeOpacity;
        m_playerSmokeOpacity.onChangedValue -= OnPlayerSmokeOpacityChange;
        m_playerSmokeOpacity.onChangedValue += OnPlayerSmokeOpacityChange;
        gameSettingsList.AddItem(m_playerSmokeOpacity);

        // Vinyl Compression
        if (m_compressVinyls == null) {
            m_compressVinyls = new ToggleListSettingsItem {
                title = LocalizationKeys.settings_graphics_enable_vinyl_compression.Localized()
            };
        }

        m_compressVinyls.value = m_graphicsQuality.compressVinyls;
        m_compressVinyls.onChangedValue -= OnVinylCompressionModeChange;
        m_compressVinyls.onChangedValue += OnVinylCompressionModeChange;
        gameSettingsList.AddItem(m_compressVinyls);

        //VSync
        if (m_vsync == null) {
            m_vsync = new ToggleListSettingsItem {
                title = "VSYNC" + NR_POSTFIX
            };
        }

        // Any vSync value above 0 shows as on.
        m_vsync.value = m_graphicsQuality.vSync > 0;
        m_vsync.onChangedValue -= OnVSyncChanged;
        m_vsync.onChangedValue += OnVSyncChanged;
        gameSettingsList.AddItem(m_vsync);

        if (m_overallLevel == null) {
            // Overall quality slider with four stops, 0 to 3; SetTrackValue receives the same 0–1
            // average that ChangeOverallLevel compares with normalizedValue.
            m_overallLevel = new TrackListSettingsItem(0, 3, 1, "") {
                title = LocalizationKeys.settings_graphics_quality.Localized()
                                        + NR_POSTFIX
            };
        }

        m_overallLevelValue = m_graphicsQuality.GetOverallLevel();
        m_overallLevel.SetTrackValue(m_overallLevelValue);
        m_overallLevel.onChangedValue -= ChangeOverallLevel;
        m_overallLevel.onChangedValue += ChangeOverallLevel;
        gameSettingsList.AddItem(m_overallLevel);

        // The old quality items were dropped by gameSettingsList.Clear, so fresh ones are built
        // here with current values.
        m_itemList.Clear();
        for (int i = 0, c = m_itemParamsArray.Length; i < c; i++) {
            var item = CreateItem(m_itemParamsArray[i]);
            m_itemList.Add(item);
        }

        gameSettingsList.AddRange(m_itemList);
        
        gameSettingsList.RecalcList();
        gameSettingsList.selectedIndex = 0;
    }

    /// <summary>
    /// Returns a toggle for an item that has Off first and two options, a labelled switch for any
    /// other item with more than one option, and null otherwise. A toggle is on when the getter
    /// returns above 0; a switch takes the getter's value directly as its index, so a shadows value
    /// of 2 selects High in the Low, Normal, High, Very High list.
    /// </summary>
    private BaseListSettingsItem CreateItem(ItemParams item) {
        if (item.firstIsOff && item.count == 2) {
            var toggle = new ToggleListSettingsItem {
                title = item.key.Localized() + NR_POSTFIX,
                value = item.getter() > 0
            };
            toggle.onChangedValue += OnChangeGraphicsSettings;
            return toggle;
        }

        if (item.count > 1) {
            var settings = new SwitchListSettingsItem {
                title = item.key.Localized() + NR_POSTFIX
            };

            if (item.firstIsOff) {
                settings.list.Add(LocalizationKeys.control_off.Localized());
                settings.list.Add(LocalizationKeys.settings_graphics_quality_low.Localized());
                if (item.count > 2)
                    settings.list.Add(LocalizationKeys
                                          .settings_graphics_quality_normal
                                          .Localized());
                if (item.count > 3)
                    settings.list.Add(LocalizationKeys.settings_graphics_quality_high
                                                      .Localized());
            } else {
                settings.list.Add(LocalizationKeys.settings_graphics_quality_low.Localized());
                settings.list.Add(LocalizationKeys
                                      .settings_graphics_quality_normal
                                      .Localized());
                if (item.count > 2)
                    settings.list.Add(LocalizationKeys.settings_graphics_quality_high
                                                      .Localized());
                if (item.count > 3)
                    settings.list.Add(LocalizationKeys.settings_graphics_quality_veryhigh
                                                      .Localized());
            }

            settings.index = item.getter();

            settings.onChangedValue += OnChangeGraphicsSettings;

            return settings;
        }

        return null;
    }

    /// <summary>
    /// ShowQuitDialog runs first because it reads the items before their handlers are removed. The
    /// handlers are then detached so cached items stay quiet while another category reuses them.
    /// </summary>
    private void SaveGraphicsSettings() {
        ShowQuitDialog();
        m_resolution.onChangedValue -= OnChangeGraphicsSettings;
        m_fullscreen.onChangedValue -= OnChangeGraphicsSettings;
        m_vsync.onChangedValue -= OnVSyncChanged;
        m_overallLevel.onChangedValue -= ChangeOverallLevel;

        for (int i = 0, c = m_itemList.Count; i < c; i++) {
            m_itemList[i].onChangedValue -= OnChangeGraphicsSettings;
        }
        
        m_vFov.onChangedValue -= OnVFovChanged;
        m_vFovCockpit.onChangedValue -= OnVFovCockpitChanged;
        m_smoke.onChangedValue -= OnSmokeLevelChange;
        m_opponentSmokeOpacity.onChangedValue -= OnOpponentSmokeOpacityChange;
        m_playerSmokeOpacity.onChangedValue -= OnPlayerSmokeOpacityChange;
        m_compressVinyls.onChangedValue -= OnVinylCompressionModeChange;
    }

    /// <summary>
    /// The order in OK matters: ShowGraphicsSettings clears m_applyChanges, so the reset's
    /// isNeedApply is stored only after the list is rebuilt.
    /// </summary>
    private void ResetGraphicsSettings() {
        UIMessageBox.ShowQuestion(
            LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(),
            () => {},
            LocalizationKeys.Cancel.Localized(),
            () => {
                m_globals.ResetGraphicsSettings();
                m_graphicsQuality.settings.ResetGraphicSettings(out var isNeedApply);

                ShowGraphicsSettings();

                m_applyChanges = isNeedApply;
                m_forceApplyChanges = isNeedApply;
            },
            LocalizationKeys.Ok.Localized());
    }

    /// <summary>
    /// Returns at once unless something changed. Resolution and fullscreen are written whenever
    /// m_applyChanges is set, but ApplyChanges and its restart prompt run only when a quality item
    /// differs from its getter or a reset forced it.
    /// </summary>
    private void ShowQuitDialog() {
        if (!m_applyChanges)
            return;
        m_graphicsQuality.fullscreen = m_fullscreen.value;
        m_graphicsQuality.resolution = GetResolution();

        bool hasChanges = false;
        for (int i = 0; i < m_itemList.Count; i++) {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem toggle) {
                // Compares the item with the live value through the paired getter, in the same
                // form CreateItem used to set it.
                if (toggle.value == m_itemParamsArray[i].getter() > 0)
                    continue;
                hasChanges = true;
                break;
            }

            if (item is SwitchListSettingsItem settings) {
                if (settings.index == m_itemParamsArray[i].getter())
                    continue;
                hasChanges = true;
                break;
            }
        }

        if (hasChanges || m_forceApplyChanges)
            ApplyChanges();
    }

    /// <summary>
    /// An index past the end is clamped to the last entry, so index 7 with five resolutions reads
    /// entry 4.
    /// </summary>
    private PrefsModels.GraphicSettings.ResolutionInfo GetResolution() {
        int ind = m_resolution.index;
        if (ind >= m_graphicsQuality.settings.supportedResolutionsList.Count)
            ind = m_graphicsQuality.settings.supportedResolutionsList.Count - 1;
        var res = m_graphicsQuality.settings.supportedResolutionsList[ind];
        return new PrefsModels.GraphicSettings.ResolutionInfo(res.width, res.height);
    }

    /// <summary>
    /// Writes each quality item back through its paired setter, with a toggle as 1 or 0, then
    /// applies the settings and asks whether to restart; Cancel does nothing further.
    /// </summary>
    private void ApplyChanges() {
        for (int i = 0, c = m_itemList.Count; i < c; i++) {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem toggle) {
                m_itemParamsArray[i].setter(toggle.value ? 1 : 0);
            } else if (item is SwitchListSettingsItem settings) {
                m_itemParamsArray[i].setter(settings.index);
            }
        }

        var qualitySettings = DependencyInjector.Resolve<GraphicsQuality>();

        qualitySettings.ApplySettings();

        UIMessageBox.ShowQuestion(LocalizationKeys.apply_changes_and_restart.Localized(),
                                  null,
                                  LocalizationKeys.Cancel.Localized(),
                                  GameManager.GameRestart, 
                                  LocalizationKeys.Ok.Localized());
    }

    /// <summary>
    /// The value is written first; when turning on, the toggle is switched back off if
    /// InputManager.CheckIsNeedDisableVSync reports that VSync must be disabled.
    /// </summary>
    private void OnVSyncChanged() {
        m_graphicsQuality.vSync = m_vsync.value ? 1 : 0;
        if (!m_vsync.value) return;
        if (InputManager.CheckIsNeedDisableVSync()) {
            m_vsync.value = false;
        }
    }

    /// <summary>
    /// Ignores slider values within 0.001 of the last computed average. Otherwise every quality
    /// item follows the slider: a normalized 0.667 gives index round(0.667 × 3) = 2 on a
    /// four-option switch and, since it rounds to 1, turns a toggle on. OnChangeGraphicsSettings
    /// then recomputes the average and marks the changes for applying.
    /// </summary>
    private void ChangeOverallLevel() {
        float lastValue = m_overallLevel.normalizedValue;
        if (Math.Abs(lastValue - m_overallLevelValue) < 0.001f) return;

        for (int i = 0, c = m_itemList.Count; i < c; i++) {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem toggle) {
                toggle.value = Mathf.RoundToInt(lastValue) > 0;
            } else if (item is SwitchListSettingsItem settings) {
                settings.index = Mathf.RoundToInt(lastValue * (settings.list.Count - 1));
            }
        }

        OnChangeGraphicsSettings();
    }

    /// <summary>
    /// Averages the items after scaling each to 0–1, a toggle as 0 or 1 and a switch as index ÷
    /// (options − 1). For example, one toggle on and eight four-option switches at index 2 give (1
    /// + 8 × 0.667) ÷ 9 ≈ 0.70. It also runs for resolution and fullscreen changes, so those set
    /// m_applyChanges too.
    /// </summary>
    private void OnChangeGraphicsSettings() {
        float value = 0;
        for (int i = 0, c = m_itemList.Count; i < c; i++) {
            var item = m_itemList[i];
            if (item is ToggleListSettingsItem toggle) {
                value += toggle.value ? 1 : 0;
            } else if (item is SwitchListSettingsItem settings) {
                value += settings.index / (float) (settings.list.Count - 1);
            }
        }

        value /= m_itemList.Count;

        m_overallLevelValue = value;
        m_overallLevel.SetTrackValue(m_overallLevelValue);
        gameSettingsList.UpdateList();

        m_applyChanges = true;
    }

    /// <summary>
    /// The slider value is rounded to a whole degree before it is stored.
    /// </summary>
    private void OnVFovChanged() {
        m_prefs.globals.fov = Mathf.RoundToInt(m_vFov.value);
    }
    
    private void OnVFovCockpitChanged() {
        m_prefs.globals.cockpitFov = Mathf.RoundToInt(m_vFovCockpit.value);
    }
    
    /// <summary>
    /// Smoke, opacity and vinyl compression are written to GraphicsQuality immediately and are not
    /// part of the apply-and-restart path.
    /// </summary>
    private void OnSmokeLevelChange() {
        m_graphicsQuality.smokeEnabled = m_smoke.value;
    }
    
    private void OnOpponentSmokeOpacityChange() {
        m_graphicsQuality.opponentSmokeOpacity = m_opponentSmokeOpacity.value;
    }

    private void OnPlayerSmokeOpacityChange() {
        m_graphicsQuality.playerSmokeOpacity = m_playerSmokeOpacity.value;
    }
    
    private void OnVinylCompressionModeChange() {
        m_graphicsQuality.compressVinyls = m_compressVinyls.value;
    }
    #endregion

    #region sounds
    /// <summary>
    /// The master slider shows masterVolume × 100. The other sliders show their stored raw slider
    /// values, not the master-scaled volumes, so they keep their position when master changes.
    /// </summary>
    public void ShowSoundsSettings() {
        gameSettingsList.Clear();

        if (m_masterVolume == null) {
            m_masterVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_master.Localized()
            };
        }

        m_masterVolume.value = m_globals.masterVolume * SOUND_LEVEL_COEFF;
        m_masterVolume.onChangedValue -= OnChangeMasterSettings;
        m_masterVolume.onChangedValue += OnChangeMasterSettings;
        gameSettingsList.AddItem(m_masterVolume);
        
        if (m_musicVolume == null) {
            m_musicVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_music.Localized()
            };
        }

        m_musicVolume.value = GetInitSliderVal(VolumeTargetType.Music);
        m_musicVolume.onChangedValue -= OnChangeSoundsSettings;
        m_musicVolume.onChangedValue += OnChangeSoundsSettings;
        gameSettingsList.AddItem(m_musicVolume);

        if (m_soundFXVolume == null) {
            m_soundFXVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP,FORMAT) {
                title = LocalizationKeys.settings_sound_sound_fx.Localized()
            };
        }

        m_soundFXVolume.value = GetInitSliderVal(VolumeTargetType.SoundFX);
        m_soundFXVolume.onChangedValue -= OnChangeSoundsSettings;
        m_soundFXVolume.onChangedValue += OnChangeSoundsSettings;
        gameSettingsList.AddItem(m_soundFXVolume);
        
        if (m_additionalFXSteeings == null) {
            m_additionalFXSteeings = new HeaderListSettingsItem {
                title = LocalizationKeys.settings_sound_additional_fx.Localized()
            };
        }
        // The header is added on every show but has no value and no handler.
        gameSettingsList.AddItem(m_additionalFXSteeings);

        if (m_ambienceVolume == null) {
            m_ambienceVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_ambience_volume.Localized()
            };
        }

        m_ambienceVolume.value = GetInitSliderVal(VolumeTargetType.Ambience);
        m_ambienceVolume.onChangedValue -= OnChangeAmbienceVolumeSettings;
        m_ambienceVolume.onChangedValue += OnChangeAmbienceVolumeSettings;
        gameSettingsList.AddItem(m_ambienceVolume);

        if (m_targetCarVolume == null) {
            m_targetCarVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_target_car_volume.Localized()
            };
        }
        
        m_targetCarVolume.value = GetInitSliderVal(VolumeTargetType.TargetCar);
        m_targetCarVolume.onChangedValue -= OnChangeTargetCarVolume;
        m_targetCarVolume.onChangedValue += OnChangeTargetCarVolume;
        gameSettingsList.AddItem(m_targetCarVolume);

        if (m_otherCarsVolume == null) {
            m_otherCarsVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_other_cars_volume.Localized()
            };
        }
        
        m_otherCarsVolume.value = GetInitSliderVal(VolumeTargetType.OtherCars);
        m_otherCarsVolume.onChangedValue -= OnChangeOtherCarsVolume;
        m_otherCarsVolume.onChangedValue += OnChangeOtherCarsVolume;
        gameSettingsList.AddItem(m_otherCarsVolume);

        if (m_seqTransmissionVolume == null) {
            m_seqTransmissionVolume = new TrackListSettingsItem(0, SOUND_LEVEL_COEFF, SLIDER_STEP, FORMAT) {
                title = LocalizationKeys.settings_sound_seq_transmission_volume.Localized()
            };
        }
        
        m_seqTransmissionVolume.value = GetInitSliderVal(VolumeTargetType.SeqTransmission);
        m_seqTransmissionVolume.onChangedValue -= OnChangeSeqTransmissionVolume;
        m_seqTransmissionVolume.onChangedValue += OnChangeSeqTransmissionVolume;
        gameSettingsList.AddItem(m_seqTransmissionVolume);

        gameSettingsList.RecalcList();
        gameSettingsList.selectedIndex = 0;
    }

    /// <summary>
    /// Effective volumes are slider × master, so a master change recomputes every target; each
    /// SetSoundLevel call saves the model.
    /// </summary>
    private void OnChangeMasterSettings() {
        m_globals.masterVolume = m_masterVolume.normalizedValue;

        foreach (VolumeTargetType type in Enum.GetValues(typeof(VolumeTargetType))) {
            SetSoundLevel(type);
        }
    }
    
    private void OnChangeTargetCarVolume() {
        SetSoundLevel(VolumeTargetType.TargetCar);
    }
    
    private void OnChangeOtherCarsVolume() {
        SetSoundLevel(VolumeTargetType.OtherCars);
    }
    
    private void OnChangeSeqTransmissionVolume() {
        SetSoundLevel(VolumeTargetType.SeqTransmission);
    }

    private void OnChangeAmbienceVolumeSettings() {
        SetSoundLevel(VolumeTargetType.Ambience);
    }

    /// <summary>
    /// Shared by the music and sound FX sliders, so it recomputes both whichever one moved; the pad
    /// and voice chat items are copied only when they exist.
    /// </summary>
    private void OnChangeSoundsSettings() {
        if (m_padSound != null)
            m_globals.padSound = m_padSound.value;

        if (m_xboxVoiceChat != null)
            m_globals.voiceChatPushToTalk = m_xboxVoiceChat.value;

        SetSoundLevel(VolumeTargetType.Music);
        SetSoundLevel(VolumeTargetType.SoundFX);
    }

    /// <summary>
    /// A music slider at 80 (0.8) with master at 50 (0.5) gives an effective volume of 0.4.
    /// </summary>
    private float GetSoundLevel(float normalizedValue) {
        return normalizedValue * m_masterVolume.normalizedValue;
    }

    /// <summary>
    /// Stores both the effective volume and the raw slider value for the target; GetInitSliderVal
    /// later restores sliders from the raw value. The model is saved after every call.
    /// </summary>
    private void SetSoundLevel(VolumeTargetType volumeType) {
        switch (volumeType) {
            case VolumeTargetType.Music: {
                float musicVol = m_musicVolume.normalizedValue;
                
                m_globals.musicVolume = GetSoundLevel(musicVol);
                m_globals.musicVolumeSliderVal = musicVol;
                break;
            }
                
            case VolumeTargetType.SoundFX: {
                float soundFXVol = m_soundFXVolume.normalizedValue;
                
                m_globals.soundFXVolume = GetSoundLevel(soundFXVol);
                m_globals.soundFXVolumeSliderVal = soundFXVol;
                break;
            }   
                
            case VolumeTargetType.Ambience: {
                float ambienceVol = m_ambienceVolume.normalizedValue;
                
                m_globals.ambienceVolume = GetSoundLevel(ambienceVol);
                m_globals.ambienceVolumeSliderVal = ambienceVol;
                break;
            }
                
            case VolumeTargetType.TargetCar: {
                float targetCarVol = m_targetCarVolume.normalizedValue;

                m_globals.targetCarVolume = GetSoundLevel(targetCarVol);
                m_globals.targetCarVolumeSliderVal = targetCarVol;
                break;
            }

            case VolumeTargetType.OtherCars: {
                float otherCarsVol = m_otherCarsVolume.normalizedValue;
                
                m_globals.otherCarsVolume = GetSoundLevel(otherCarsVol);
                m_globals.otherCarsVolumeSliderVal = otherCarsVol;
                break;
            }
                
            case VolumeTargetType.SeqTransmission: {
                float seqVol = m_seqTransmissionVolume.normalizedValue;
                
                m_globals.seqTransmisonVolume = GetSoundLevel(seqVol);
                m_globals.seqTransmisonVolumeSliderVal = seqVol;
                break;
            }
        }
        
        m_globals.Save();
    }

    /// <summary>
    /// Only the music, sound FX, pad and voice chat handlers are removed here; the other sliders
    /// keep theirs, and ShowSoundsSettings removes before it adds, so each keeps a single
    /// subscription.
    /// </summary>
    private void SaveSoundsSettings() {
        m_musicVolume.onChangedValue -= OnChangeSoundsSettings;
        m_soundFXVolume.onChangedValue -= OnChangeSoundsSettings;
        if (m_padSound != null)
            m_padSound.onChangedValue -= OnChangeSoundsSettings;
        if (m_xboxVoiceChat != null)
            m_xboxVoiceChat.onChangedValue -= OnChangeSoundsSettings;
    }

    /// <summary>
    /// OK resets the sound settings in the model and rebuilds the list so the sliders show the
    /// defaults.
    /// </summary>
    public void ResetSoundsSettings() {
        UIMessageBox.ShowQuestion(
            LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(),
            () => {},
            LocalizationKeys.Cancel.Localized(),
            () => {
                m_globals.ResetSoundsSettings();
                ShowSoundsSettings();
            },
            LocalizationKeys.Ok.Localized());
    }
    #endregion

    /// <summary>
    /// Every current enum value has a case, so the 0.5 default is not reached; a stored 0.6 returns
    /// 60 for the 0–100 slider.
    /// </summary>
    private float GetInitSliderVal(VolumeTargetType volumeType)
    {
        float sliderVal = 0.5f;
        switch (volumeType) {
            case VolumeTargetType.Music:
                sliderVal = m_globals.musicVolumeSliderVal;
                break;
            
            case VolumeTargetType.SoundFX:
                sliderVal = m_globals.soundFXVolumeSliderVal;
                break;
            
            case VolumeTargetType.Ambience:
                sliderVal = m_globals.ambienceVolumeSliderVal;
                break;
            
            case VolumeTargetType.TargetCar:
                sliderVal = m_globals.targetCarVolumeSliderVal;
                break;
            
            case VolumeTargetType.OtherCars:
                sliderVal = m_globals.otherCarsVolumeSliderVal;
                break;   
            
            case VolumeTargetType.SeqTransmission:
                sliderVal = m_globals.seqTransmisonVolumeSliderVal;
                break;
        }

        return sliderVal * SOUND_LEVEL_COEFF;
    }

    #region BaseBindingBehaviourTarget

    /// <summary>
    /// m_globals is taken from the prefs here, before the hints and list are refreshed, because the
    /// game and sound methods read it. The background context is added only if it is not already
    /// active.
    /// </summary>
    protected override void OnActivate() {
        base.OnActivate();
        m_globals = m_prefs.globals;
        if (!owner.IsActive<UIBackgroundContext>()) {
            owner.Add<UIBackgroundContext>();
        }

        BringForwardByDepth();

        UpdateHints(m_currentSettingsIndex);
        // Exit runs NavCancel, which saves the current category, and reset runs NavReset.
        ShowBottomPanel(new[] {
            new ActionHintData {
                hint = LocalizationKeys.nav_hint_exit.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = NavCancel
            },
            new ActionHintData {
                hint = LocalizationKeys.nav_hint_reset.Localized(),
                type = GameInput.ActionType.NavBtnExpand,
                action = NavReset
            }
        });

        languageEnabled.value = !(States.current is InGameMenuState);

        gameSettingsList.selectedIndex = 0;
        // The recalculation waits a frame so the list is measured after the object becomes
        // visible.
        StartCoroutine(DefferedRecalcList());
    }

    protected override void OnDeactivate() {
        // Hides the background that OnActivate added.
        owner.Hide<UIBackgroundContext>();
        base.OnDeactivate();
    }

    IEnumerator DefferedRecalcList() {
        // Need Recalc after changing visible status of gameObject
        yield return new WaitForEndOfFrame();

        // Scroll list to top
        gameSettingsList.RecalcList();
        gameSettingsList.ScrollTo(0);
        gameSettingsList.selectedIndex = 0;
    }
    #endregion

    /// <summary>
    /// The ETypeSettings value is cast to int and matched against STEER_POS, GRAPHIC_POS and
    /// SOUNDS_POS; any other value opens the game category.
    /// </summary>
    public static void ShowSettings(ContextOwner        contextOwner, 
                                    ETypeSettings typeSettings) { 
        contextOwner.HideStackAndPush<UIGeneralSettingsContext>().SetSettingsHints((int)typeSettings);
    }

    /// <summary>
    /// Both helpers insert the category name into a localized format string, for example
    /// "graphics".
    /// </summary>
    public static string GetSettingsTitle(string categoryName) {
        return LocalizationKeys.settings_category__title.FormatLocalized(categoryName);
    }

    public static string GetSettingsDescription(string categoryName) {
        return LocalizationKeys.settings_category__description.FormatLocalized(categoryName);
    }

    private void UpdateHints(string categoryName) {
        categoryTitle.value = GetSettingsTitle(categoryName);
        categoryDescription.value = GetSettingsDescription(categoryName);
        graphicsSettings.value = categoryName == "graphics";

        ShowTopPanel(ETopPanelState.Title, categoryTitle.value);
    }

    /// <summary>
    /// SetSettingsHints has no case for STEER_POS, so that index fills the game list, while
    /// UpdateHints titles it "steer" and NavCancel saves nothing for it.
    /// </summary>
    private void SetSettingsHints(int settingsIndex) {
        m_currentSettingsIndex = settingsIndex;

        gameSettingsList.Clear();

        switch (settingsIndex) {
            case GRAPHIC_POS:
                ShowGraphicsSettings();
                break;

            case SOUNDS_POS:
                ShowSoundsSettings();
                break;

            default:
                ShowGameSettings();
                break;
        }

        // onClick is cleared before the handler is added because cached items keep their delegates
        // between shows; without the reset, each show would add another click handler.
        foreach (var item in gameSettingsList.items) {
            item.onClick = null;
            item.onClick += () => {
                gameSettingsList.Reselect(item);
            };
        }

        UpdateHints(settingsIndex);
    }

    /// <summary>
    /// Maps the category index to the name used in the localized title and description; any
    /// unlisted index becomes "game".
    /// </summary>
    private void UpdateHints(int settingsIndex) {
        switch (settingsIndex)
        {
            case STEER_POS:
                UpdateHints("steer");
                break;
            case GRAPHIC_POS:
                UpdateHints("graphics");
                break;
            case SOUNDS_POS:
                UpdateHints("sounds");
                break;
            default:
                UpdateHints("game");
                break;
        }
    }

    #region Navigation
    /// <summary>
    /// Moves up one row and skips a header. In the sound list (master 0, music 1, sound FX 2,
    /// header 3, ambience 4), moving up from 4 lands on 3 and steps on to 2; a header at row 0
    /// sends the selection down to 1 instead.
    /// </summary>
    [GameHotkey(ActionType.NavUp, false, true)]
    public void NavigationUp() {
        if (gameSettingsList.GetCount() > 0 && gameSettingsList.selectedIndex > 0) {
            gameSettingsList.selectedIndex--;
            
            // skip header items
            if(gameSettingsList[gameSettingsList.selectedIndex].GetType() == typeof(HeaderListSettingsItem)) {
                
                if (gameSettingsList.selectedIndex == 0) {
                    gameSettingsList.selectedIndex++;
                }
                else {
                    gameSettingsList.selectedIndex--;
                }
            }
        }

        gameSettingsList?.UpdateList();
    }

    [GameHotkey(ActionType.NavDown, false, true)]
    public void NavigationDown() {
        // Moves down one row and skips a header by stepping one further, so moving down from sound
        // FX at 2 passes the header at 3 and lands on ambience at 4.
        if (gameSettingsList.GetCount() > 0 && (gameSettingsList.selectedIndex + 1) < gameSettingsList.GetCount()) {
            gameSettingsList.selectedIndex++;
            
            // skip header items
            if (gameSettingsList[gameSettingsList.selectedIndex].GetType() == typeof(HeaderListSettingsItem)) {
                gameSettingsList.selectedIndex++;
            }
        }

        gameSettingsList?.UpdateList();
    }

    /// <summary>
    /// Returns when the list is empty or the selection is out of range; otherwise the selected item
    /// steps to its previous value and the list redraws.
    /// </summary>
    [GameHotkey(ActionType.NavLeft, false, true)]
    public void NavigationLeft() {
        var count = gameSettingsList.GetCount();
        if (count == 0 || gameSettingsList.selectedIndex < 0 || gameSettingsList.selectedIndex >= count)
            return;
        gameSettingsList.GetSelectedItem().PrevValue();
        gameSettingsList?.UpdateList();
    }

    /// <summary>
    /// Mirrors NavigationLeft, stepping the selected item to its next value.
    /// </summary>
    [GameHotkey(ActionType.NavRight, false, true)]
    public void NavigationRight() {
        var count = gameSettingsList.GetCount();
        if (count == 0 || gameSettingsList.selectedIndex < 0 || gameSettingsList.selectedIndex >= count)
            return;
        gameSettingsList.GetSelectedItem().NextValue();
        gameSettingsList?.UpdateList();
    }

    /// <summary>
    /// Saves the current category before hiding the context; for graphics this may show the
    /// apply-and-restart prompt. When the main state is GarageGUIState, the main menu context, if
    /// present, is told that settings were left.
    /// </summary>
    public void NavCancel() {
        switch (m_currentSettingsIndex) {
            case STEER_POS:
                break;

            case GRAPHIC_POS:
                SaveGraphicsSettings();
                break;

            case SOUNDS_POS:
                SaveSoundsSettings();
                break;

            default:
                SaveGameSettings();
                break;
        }
        Hide();

        if (States.mainCurrent is GarageGUIState && (States.mainCurrent as GarageGUIState) is var contextState) {
            UIMainMenuContext menuContext = contextState.contextOwner.Get<UIMainMenuContext>();

            if (menuContext != null)
                menuContext.OnSwitchToSettings();
        }
    }

    /// <summary>
    /// Opens the reset question for the current category; STEER_POS has nothing to reset.
    /// </summary>
    public void NavReset() {
        switch (m_currentSettingsIndex) {
            case STEER_POS:
                break;
            case GRAPHIC_POS:
                ResetGraphicsSettings();
                break;
            case SOUNDS_POS:
                ResetSoundsSettings();
                break;
            default:
                ResetGameSettings();
                break;
        }
    }

    #endregion
}
