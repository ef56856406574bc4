/*
 * Drives a menu screen where the player tunes the cockpit camera. It keeps two lists of setting
 * items, a general list and a dynamic-camera list, and each has a data list and a matching list of
 * pooled UI rows indexed by NavigationMode. OnActivate makes sure a cockpit camera is active,
 * SwitchTo fills the general list from the car's saved camera settings and the globals, and
 * BuildDynamicCamSettingsList fills the second list from a working copy of the global dynamic
 * parameters. Item change callbacks write into preview objects or globals, mostly push the value
 * onto the live camera, and move focus to that item through CheckSelectedIndex. On leaving or
 * switching camera, previews are compared with snapshots taken at first build, and a dialog offers
 * to save, or to roll back and save.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using DI;
using PrefsModels;
using UnityEngine;
using UnityEngine.UI;

[AudioFXBlocker(true)]
public class UICameraCustomizationContext : Binding.Base.BaseBindingBehaviourTarget
{
    /// <summary>
    /// For each category of settings contains a separate container with UI items and generates its own 
    /// </summary>
    #region Models

    private enum NavigationMode
    {
        /// <summary>
        /// Index 0 of every per-list array; the integer value of a mode selects the entry in
        /// m_listItemUI, m_listItemData and m_cachedSelectedItemUI.
        /// </summary>
        CamGeneralSettingsList,
        DynamCamSettingsList,
        /// <summary>
        /// Sentinel with no array entry; every loop over the enum values in this class skips it, so
        /// it never indexes the two-element arrays.
        /// </summary>
        Count
    }

    /// <summary>
    /// Pooled UI rows per list, indexed by (int)NavigationMode. A row's position must match its
    /// data item's position in m_listItemData, since BuildSettingsList binds rows by index.
    /// </summary>
    private List<BaseSettingsItemController>[] m_listItemUI = new List<BaseSettingsItemController>[] { new List<BaseSettingsItemController>(), new List<BaseSettingsItemController>() };
    /// <summary>
    /// Setting items per list. General-list items are appended only on first creation in SwitchTo,
    /// so their order is creation order; the dynamic list is cleared and refilled on every
    /// BuildDynamicCamSettingsList call.
    /// </summary>
    private List<BaseListSettingsItem>[] m_listItemData = new List<BaseListSettingsItem>[] { new List<BaseListSettingsItem>(), new List<BaseListSettingsItem>() };
    /// <summary>
    /// Row that has focus and receives left, right and reset input; SwitchTo sets it to null and
    /// the focus helpers replace it.
    /// </summary>
    private BaseSettingsItemController m_currentItemUI = new BaseSettingsItemController();
    /// <summary>
    /// Last focused row of each list, written by ChangeListFocus when a list is left so focus can
    /// return to it later.
    /// </summary>
    private BaseSettingsItemController[] m_cachedSelectedItemUI = new BaseSettingsItemController[2];

    /// <summary>
    /// While true, CheckSelectedIndex does nothing and ToggleDynamicCamSettings does not move
    /// focus, so values assigned while building or resetting don't jump the selection. It starts
    /// true for the build in OnActivate, which clears it; resets set it again and clear it one
    /// frame later.
    /// </summary>
    private bool m_setDefault = true;
    
    [DI.Dependency]
    private GamePrefs m_prefs;
    /// <summary>
    /// FOV, the hide toggles and the dynamic camera mode are written into these globals directly as
    /// the user edits, before any save.
    /// </summary>
    private GlobalModel m_global => m_prefs.globals;

    private CarSettingsModel m_carSettings;
    
    public readonly Binding.Base.Property<int> camerasCount = new Binding.IntProperty(1);
    public readonly Binding.Base.Property<string> selectedCameraName = new Binding.StringProperty();
    /// <summary>
    /// Bound flag that shows the dynamic-camera list; it is true when the cockpit mode switch is on
    /// its third entry.
    /// </summary>
    public readonly Binding.BoolProperty m_dynamicCamSettingsToggle = new Binding.BoolProperty(false);

    /// <summary>
    /// List that receives up/down input and whose rows are focused.
    /// </summary>
    private NavigationMode m_navMode = NavigationMode.CamGeneralSettingsList;

    [Header("Cockpit camera's general settings")]
    [SerializeField] private ScrollRect m_camGeneralSettingsScrollRect;
    [SerializeField] private BaseSettingsItemController m_prefabItem;
     
    [Header("Dynamic cockpit camera's settings")]
    [SerializeField] private ScrollRect m_dynamicCamSettingsScrollRect;
    [SerializeField] private BaseSettingsItemController m_prefabDynamicCamItem;
    
    #endregion

    /// <summary>
    /// Chain of required objects
    /// </summary>
    #region Required Objects
    
    private int m_idCar;
    
    private PelvaLix.BaseCamera m_currentCamera;
    /// <summary>
    /// Live edits of the selected camera's settings; Save stores it in the car settings under its
    /// identifier.
    /// </summary>
    private CarCameraSettings m_previewSettings;
    /// <summary>
    /// Copy of the preview taken while values are not yet stored; SwitchCamera and IsSettingsDiffer
    /// compare the preview against it.
    /// </summary>
    private CarCameraSettings m_currentSettings;

    /// <summary>
    /// Working copy of the global dynamic parameters, created on first activation only;
    /// dynamic-list items write into it and Save assigns it to the globals.
    /// </summary>
    private DynamicCamParameters m_previewDynamicCamSettings;
    /// <summary>
    /// Fresh copy of the global dynamic parameters, made on each dynamic-list build.
    /// </summary>
    private DynamicCamParameters m_currentDynamicCamSettings;
    /// <summary>
    /// Baseline for the dynamic parameters, copied only while values are not yet stored.
    /// </summary>
    private DynamicCamParameters m_initialDynamicCamSettings;

    //============================
    //Store for initial values
    //============================
    private bool m_storedWindowsToggle;
    /// <summary>
    /// Hide toggles as they were before editing. The toggles write to the globals immediately, so
    /// IsSettingsDiffer compares the globals with these to detect changes.
    /// </summary>
    private bool m_storedDriverToggle;
    private bool m_storedWheelToggle;

    #endregion

    /// <summary>
    /// List items UI data
    /// </summary>
    #region List Fields

    //============================
    //Local Settings 
    //============================
    private TrackListSettingsItem m_height;
    private TrackListSettingsItem m_offsetX;
    private TrackListSettingsItem m_offsetZ;
    private TrackListSettingsItem m_pitchAngle;
    private TrackListSettingsItem m_fov;

    //============================
    //General Settings
    //============================
    private SwitchListSettingsItem m_dynamicCamCockpit;
    private ToggleListSettingsItem m_hideDriver;
    private ToggleListSettingsItem m_hideWheel;
    private ToggleListSettingsItem m_hideWindows;

    /// <summary>
    /// Section headers in the general list; hotkey focus skips them and BuildSettingsList disables
    /// ElementNavigate on their rows.
    /// </summary>
    private HeaderListSettingsItem m_localSettings;
    private HeaderListSettingsItem m_globalSettings;
    
    #endregion

    /// <summary>
    /// List Dynamic Cam items UI data
    /// </summary>
    #region List Dynamic Cam Fields

    private TrackListSettingsItem m_cockpitCamSmooth;
    private TrackListSettingsItem m_cockpitCamVelScale;

    private TrackListSettingsItem m_cockpitCamMaxRotSpeed;
    private TrackListSettingsItem m_cockpitCamMaxRotAngle;
    private TrackListSettingsItem m_cockpitCamDeadZone;
    /// <summary>
    /// The index is cast straight to DynamicCamParameters.AimMode, so list order sets the mapping:
    /// index 0 is the steer entry, 1 the velocity entry.
    /// </summary>
    private SwitchListSettingsItem m_cockpitCamAimMode;

    private ToggleListSettingsItem m_cockpitCamAccelMovingToggle;
    private TrackListSettingsItem m_cockpitCamAccelMovingSmooth;

    #endregion 
    
    private CameraSwitch m_cameraSwitch;
    
    private PelvaLix.RearCamera m_rearCam;
    /// <summary>
    /// SwitchTo sets both to null and then fills at most one of them by camera type. The cockpit
    /// camera has updUp cleared while it is being customized and set again when it is left.
    /// </summary>
    private PelvaLix.CockpitCamera m_cockpitCam;
    
    /// <summary>
    /// Cleared by SwitchTo and set by the height and X offset change handlers.
    /// </summary>
    private bool m_changed = false;
    /// <summary>
    /// True once initial values are stored; while true, SwitchTo and BuildDynamicCamSettingsList
    /// keep their existing baselines. The save dialogs in NavCancel clear it.
    /// </summary>
    private bool m_valuesStored;

    /// <summary>
    /// Driver camera switch handler of the player car, looked up once; its cameraPlaceObjects go to
    /// SetHeadOnCockpit when the X or Z offset changes.
    /// </summary>
    private CarCameraSwitchHandler m_pilot;
    private CameraPartMarker[] m_cameraPlaceObjects;

    /// <summary>
    /// Order matters: the cockpit camera must be active before SwitchTo reads it, and both lists
    /// must be built before focus and SetDefaultValues. m_setDefault is cleared only after
    /// building, so values assigned during construction don't move focus.
    /// </summary>
    protected override void OnActivate()
    {
        // Templates are hidden so that only pooled copies show.
        m_prefabItem.gameObject.SetActive(false);
        m_prefabDynamicCamItem.gameObject.SetActive(false);

        base.OnActivate();
        
        BringForwardByDepth();
        
        // Resolved on first activation only; if the car has no handler, m_cameraPlaceObjects stays
        // null and head repositioning is skipped.
        if (m_pilot == null)
        {
            m_pilot = PlayerCarControl.instance.car.driverCamSwitchHandler;
            if (m_pilot != null)
                m_cameraPlaceObjects = m_pilot.cameraPlaceObjects;
        }
        
        m_carSettings = m_prefs.carSettings;

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.customization_cameras.Localized());

        m_idCar = m_global.lastCarId;
        
        if (m_cameraSwitch == null)
            m_cameraSwitch = CameraSwitch.instance;
            
        // Any camera other than a cockpit camera is replaced before building; SwitchTo then
        // receives whatever FindActiveCamera returns after that.
        var activeCam = m_cameraSwitch.FindActiveCamera();
        if (!(activeCam is PelvaLix.CockpitCamera))
            m_cameraSwitch.ActivateCamera(CameraSwitch.ECameraType.Race, 4);
        
        // Created on the first activation only, so the working copy persists across reopening the
        // screen.
        if (m_previewDynamicCamSettings == null)
            m_previewDynamicCamSettings = FillDefaultDynamicCamSettings();

        SwitchTo(m_cameraSwitch.FindActiveCamera());
        
        BuildDynamicCamSettingsList();
        // Focuses the first non-header row of the current mode's list, which at this point is the
        // general list unless a previous session left another mode.
        SetFirstItemFocus(ref m_currentItemUI, m_listItemUI[(int)m_navMode], m_navMode == NavigationMode.CamGeneralSettingsList ? m_camGeneralSettingsScrollRect : m_dynamicCamSettingsScrollRect);

        UpdateBottomPanel();

        m_setDefault = false;
        // Shows the dynamic list when the switch sits on its third entry; e.g. a stored mode whose
        // int is 1 gives index 2, which is greater than 1.
        m_dynamicCamSettingsToggle.value = m_dynamicCamCockpit.index > 1;

        // Must follow both list builds so that every item's initial value is captured; it stores
        // only once per session.
        SetDefaultValues();
    }

    /// <summary>
    /// Sets updUp back on the cockpit camera, as SwitchTo does when it leaves a cockpit camera,
    /// since editing keeps it cleared.
    /// </summary>
    protected override void OnDeactivate()
    {
        //e.g. setting reset while the camera is disabled
        if (m_cockpitCam != null)
            m_cockpitCam.updUp = true;

        base.OnDeactivate();
    }

    /// <summary>
    /// Persists camera settings per car and dynamic parameters globally. The preview dynamic object
    /// itself is assigned to the globals, so after a save both refer to one instance and later
    /// dynamic-list edits change the globals too.
    /// </summary>
    private void Save()
    {
        // The identifier is the key built in SwitchTo, so this adds or overwrites the entry for
        // this car and camera.
        m_carSettings.camerasSettings[m_previewSettings.indentifier] = m_previewSettings;
        m_carSettings.Save();

        m_global.dynamicCamParams = m_previewDynamicCamSettings;
        m_global.Save();
    }

    /// <summary>
    /// Asks every item in both lists to remember its current value, which ResetToPreviousState
    /// later returns to; the guard keeps the first snapshot on later calls.
    /// </summary>
    private void SetDefaultValues()
    {
        if (m_valuesStored)
            return;

        var navigationModes = (NavigationMode[])Enum.GetValues(typeof(NavigationMode));

        for (int i = 0; i < navigationModes.Length; i++)
        {
            if (navigationModes[i] == NavigationMode.Count)
                continue;

            foreach (var item in m_listItemData[(int)navigationModes[i]])
            {
                item.StoreInitialValue();
            }
        }

        m_valuesStored = true;
    }

    /// <summary>
    /// Switches at once when the preview equals its baseline. Otherwise a dialog is shown whose
    /// callbacks precede the Cancel, Yes and No labels: Cancel keeps the current camera, Yes saves
    /// and switches, No rolls items back to their initial values (which reapplies them to the
    /// camera), saves, then switches.
    /// </summary>
    public void SwitchCamera(PelvaLix.BaseCamera camera)
    {
        var equal = PublicInstancePropertiesEqual(m_previewSettings, m_currentSettings);
        if (equal == false)
            UIMessageBox.ShowComplexDialog(LocalizationKeys.customization_cameras_save_changes_text.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () =>
            {
                Save();
                SwitchTo(camera);
            }, LocalizationKeys.Yes.Localized(), () =>
            {
                ResetToPreviousState();
                Save();
                SwitchTo(camera);
            }, LocalizationKeys.No.Localized());
        else
        {
            SwitchTo(camera);
        }
    }

    /// <summary>
    /// Makes the pool provide a row for each data item and binds row i to data item i. Empty data
    /// returns early and leaves existing rows untouched.
    /// </summary>
    private void BuildSettingsList(BaseSettingsItemController templateItem, List<BaseSettingsItemController> conteinerItemUI, List<BaseListSettingsItem> containerItemData)
    {
        var elementsNeeded = containerItemData.Count;
        if (elementsNeeded <= 0)
            return;

        GOPool.Allocate(templateItem, ref conteinerItemUI, elementsNeeded, (itemUI) =>
        {
            // Rows are matched to data by their position in the UI list, so both lists must keep
            // the same order.
            var index = conteinerItemUI.IndexOf(itemUI);
            itemUI.SetItem(containerItemData[index]);

            // Header rows only show a title; their ElementNavigate is disabled, while hotkey
            // navigation skips them separately.
            if (containerItemData[index] as HeaderListSettingsItem != null)
                itemUI.GetComponent<ElementNavigate>().enabled = false;

            // Every bound row starts deselected; focus is set afterwards by the focus helpers.
            itemUI.SetSelected(false);

            if (!itemUI.gameObject.activeSelf)
                itemUI.gameObject.SetActive(true);
        }, (itemUI) =>
        {
            // Surplus rows are hidden, not destroyed; e.g. with 11 data items, rows at index 11
            // and above are deactivated.
            if (conteinerItemUI.IndexOf(itemUI) > elementsNeeded - 1)
                if (itemUI.gameObject.activeSelf)
                    itemUI.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Loads the chosen camera's settings into the preview. For a cockpit camera it creates or
    /// refreshes the general-list items from the camera and globals, subscribes their handlers and
    /// copies the shown values back into the preview; a rear camera only keeps the reference and
    /// leaves list data as it is. The general list rows are then rebuilt and refreshed.
    /// </summary>
    private void SwitchTo(PelvaLix.BaseCamera camera)
    {
        m_currentCamera = camera;

        // An int plus a string concatenates: e.g. car id 12 and identifier "cockpit" give the key
        // "12cockpit", so settings are stored per car and per camera.
        var idx = m_idCar + camera.identifier;

        // With no saved entry for the key, defaults come from the camera itself.
        if (!m_carSettings.camerasSettings.TryGetValue(idx, out m_previewSettings))
            m_previewSettings = FillDefaultSettings(idx, camera);

        m_changed = false;

        m_rearCam = null;

        // The previous cockpit camera gets updUp back before the references are cleared.
        if (m_cockpitCam != null)
            m_cockpitCam.updUp = true;

        m_cockpitCam = null;

        // Focus is dropped because rows may be rebound below.
        m_currentItemUI = null;

        switch (camera)
        {
            case PelvaLix.RearCamera rear:
                m_rearCam = rear;
                break;
            case PelvaLix.CockpitCamera cockpit:
                selectedCameraName.value = LocalizationKeys.cockpit_camera.Localized();
                var camLimits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetCockpitLimits(cockpit.identifier);
                // An empty identifier marks a missing limits entry; the error is logged and the
                // returned limits are still used.
                if (string.IsNullOrEmpty(camLimits.identifier))
                    GameLog.Print(AlertLevel.Error, "System", $"Limits for cockpitCam \"{cockpit.identifier}\" not found. Set defaults values.");

                // Each item is created and added only once, in this order, so the general list
                // reads: local header, height, X, Z, pitch, global header, FOV, dynamic mode, hide
                // driver, hide wheel, hide windows. Titles and values are refreshed on every call.
                if (m_localSettings == null)
                {
                    m_localSettings = new HeaderListSettingsItem();
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_localSettings);
                }
                m_localSettings.title = LocalizationKeys.local_camera_settings.Localized();

                m_cockpitCam = cockpit;
                m_cockpitCam.updUp = false;
                if (m_height == null)
                {
                    m_height = new TrackListSettingsItem(camLimits.offsetMin.y, camLimits.offsetMax.y, camLimits.offsetStep, "{0:F2}");
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_height);
                }
                m_height.title = LocalizationKeys.camera_customizer_offset_y.Localized();
                // Height is the Y component of the camera offset.
                m_height.value = m_cockpitCam.offset.y;
                m_height.onDefaultValue += OnDefaultHeight;
                m_height.onChangedValue += OnChangeHeight;
                m_height.onClick += () => CheckSelectedIndex(m_height);

                if (m_offsetX == null)
                {
                    m_offsetX = new TrackListSettingsItem(camLimits.offsetMin.x, camLimits.offsetMax.x, camLimits.offsetStep, "{0:F2}");
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_offsetX);
                }
                m_offsetX.title = LocalizationKeys.camera_customizer_offset_x.Localized();
                m_offsetX.value = m_cockpitCam.offset.x;
                m_offsetX.onDefaultValue += OnDefaultOffSetX;
                m_offsetX.onChangedValue += OnChangeXOffset;
                m_offsetX.onClick += () => CheckSelectedIndex(m_offsetX);

                if (m_offsetZ == null)
                {
                    m_offsetZ = new TrackListSettingsItem(camLimits.offsetMin.z, camLimits.offsetMax.z, camLimits.offsetStep, "{0:F2}");
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_offsetZ);
                }
                m_offsetZ.title = LocalizationKeys.camera_customizer_offset_z.Localized();
                m_offsetZ.value = m_cockpitCam.offset.z;
                m_offsetZ.onDefaultValue += OnDefaultOffSetZ;
                m_offsetZ.onChangedValue += OnChangeZOffset;
                m_offsetZ.onClick += () => CheckSelectedIndex(m_offsetZ);

                if (m_pitchAngle == null)
                {
                    m_pitchAngle = new TrackListSettingsItem(camLimits.pitch.x, camLimits.pitch.y, camLimits.pitchStep, "{0:F1}");
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_pitchAngle);
                }
                m_pitchAngle.title = LocalizationKeys.camera_customizer_pitch_angle.Localized();
                // Pitch is the X Euler angle of the camera.
                m_pitchAngle.value = m_cockpitCam.eulerAngles.x;
                m_pitchAngle.onDefaultValue += OnDefaultPitchAngle;
                m_pitchAngle.onChangedValue += OnChangePitchAngle;
                m_pitchAngle.onClick += () => CheckSelectedIndex(m_pitchAngle);

                if (m_globalSettings == null)
                {
                    m_globalSettings = new HeaderListSettingsItem();
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_globalSettings);
                }

                m_globalSettings.title = LocalizationKeys.global_camera_settings.Localized();

                if (m_fov == null)
                {
                    // The FOV range is fixed at 20 to 120 here; only its step comes from the
                    // camera limits.
                    m_fov = new TrackListSettingsItem(20, 120, camLimits.fovStep, "{0:F0}");
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_fov);
                }
                m_fov.title = LocalizationKeys.settings_graphics_vfov_cockpit.Localized();
                // FOV is a global setting, not per car, so the shown value comes from the globals.
                m_fov.value = m_global.cockpitFov;
                m_fov.onDefaultValue += OnDefaultFOV;
                m_fov.onChangedValue += OnChangeFOV;
                m_fov.onClick += () => CheckSelectedIndex(m_fov);

                if (m_dynamicCamCockpit == null)
                {
                    m_dynamicCamCockpit = new SwitchListSettingsItem()
                    {
                        title = LocalizationKeys.settings_game_camera_cockpit.Localized()
                    };

                    // This order fixes the index mapping used below: 0 off, 1 legacy, 2 improved.
                    m_dynamicCamCockpit.list.AddRange(new string[]
                    {
                        LocalizationKeys.control_off.Localized(),
                        LocalizationKeys.settings_game_camera_dynamic_mode_legacy.Localized(),
                        LocalizationKeys.settings_game_camera_dynamic_mode_improved.Localized()
                    });
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_dynamicCamCockpit);
                }
                // The switch index is the mode's int plus one, so mode -1 shows the off entry at
                // index 0 and mode 1 shows the third entry.
                m_dynamicCamCockpit.index = ((int)m_global.dynamicCamParams.cockpitCamMode) + 1;
                m_dynamicCamCockpit.onDefaultValue += OnDefaultDynamicCam;
                m_dynamicCamCockpit.onChangedValue += OnChangeDynamicCam;
                m_dynamicCamCockpit.onClick += () => CheckSelectedIndex(m_dynamicCamCockpit);
                
                if (m_hideDriver == null)
                {
                    m_hideDriver = new ToggleListSettingsItem()
                    {
                        title = LocalizationKeys.input_action_.AddLocalized("hidedriver")
                    };
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_hideDriver);
                }
                m_hideDriver.value = m_global.hideDriver;
                m_hideDriver.onChangedValue += OnChangeDriverVisibility;
                m_hideDriver.onDefaultValue += OnDefaultDriverVisibility;
                m_hideDriver.onClick += () => CheckSelectedIndex(m_hideDriver);

                if (m_hideWheel == null)
                {
                    m_hideWheel = new ToggleListSettingsItem()
                    {
                        title = LocalizationKeys.input_action_.AddLocalized("hidewheel")
                    };
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_hideWheel);
                }
                m_hideWheel.value = m_global.hideWheel;
                m_hideWheel.onChangedValue += OnChangeWheelVisibility;
                m_hideWheel.onDefaultValue += OnDefaultWheelVisibility;
                m_hideWheel.onClick += () => CheckSelectedIndex(m_hideWheel);

                if (m_hideWindows == null)
                {
                    m_hideWindows = new ToggleListSettingsItem()
                    {
                        title = LocalizationKeys.settings_game_hidewindows.Localized()
                    };
                    m_listItemData[(int)NavigationMode.CamGeneralSettingsList].Add(m_hideWindows);
                }
                m_hideWindows.value = m_global.hideWindows;
                m_hideWindows.onChangedValue += OnChangeWindowsVisibility;
                m_hideWindows.onDefaultValue += OnDefaultWindowsVisibility;
                m_hideWindows.onClick += () => CheckSelectedIndex(m_hideWindows);

                // The preview takes what the items now hold, so even a preview made by
                // FillDefaultSettings ends up with the camera's current offset and pitch and the
                // global FOV.
                m_previewSettings.offset = new Vector3(m_offsetX.value, m_height.value, m_offsetZ.value);
                m_previewSettings.pitch = m_pitchAngle.value;
                m_previewSettings.fov = m_fov.value;

                break;
        }
        
        // Baselines for change detection are taken only while values are not yet stored.
        if (!m_valuesStored)
        {
            m_currentSettings = m_previewSettings.Copy();

            m_storedDriverToggle = m_global.hideDriver;
            m_storedWheelToggle = m_global.hideWheel;
            m_storedWindowsToggle = m_global.hideWindows;
        }

        // The general list is rebuilt for any camera type, reusing the items that already exist.
        BuildSettingsList(m_prefabItem, m_listItemUI[(int)NavigationMode.CamGeneralSettingsList], m_listItemData[(int)NavigationMode.CamGeneralSettingsList]);
        UpdateUIList(m_currentItemUI, m_listItemUI[(int)NavigationMode.CamGeneralSettingsList], m_listItemData[(int)NavigationMode.CamGeneralSettingsList]);
    }

    /// <summary>
    /// Builds settings for a camera with no saved entry. A cockpit camera supplies its default
    /// offset, pitch (X Euler angle) and FOV; for a rear camera only the identifier is set.
    /// </summary>
    private CarCameraSettings FillDefaultSettings(string key, PelvaLix.BaseCamera camera)
    {
        var value = new CarCameraSettings();
        value.indentifier = key;
        switch (camera)
        {
            case PelvaLix.RearCamera rear:
                break;
            case PelvaLix.CockpitCamera cockpit:
                value.offset = cockpit.defaultOffset;
                value.pitch = cockpit.defaultEulerAngles.x;
                value.fov = cockpit.defaultCameraFOV;
                break;
        }
        return value;
    }

    /// <summary>
    /// Returns a copy, so list edits leave the globals alone until Save assigns the preview back.
    /// </summary>
    private DynamicCamParameters FillDefaultDynamicCamSettings()
    {
        return m_prefs.globals.dynamicCamParams.Copy();
    }
    
    #region Default Methods
    /// <summary>
    /// The reset handlers write the camera's built-in default into the item and the preview, and do
    /// nothing when no cockpit camera is selected.
    /// </summary>
    private void OnDefaultHeight()
    {
        if (m_cockpitCam != null)
        {
            m_height.value = m_cockpitCam.defaultOffset.y;
            m_previewSettings.offset = new Vector3(m_previewSettings.offset.x, m_height.value, m_previewSettings.offset.z);
        }
    }
    private void OnDefaultOffSetX()
    {
        if (m_cockpitCam != null)
        {
            m_offsetX.value = m_cockpitCam.defaultOffset.x;
            m_previewSettings.offset = new Vector3(m_offsetX.value, m_previewSettings.offset.y, m_previewSettings.offset.z);

            // Resetting X or Z also repositions the head via SetHeadOnCockpit when the marker
            // objects are known.
            if (m_cameraPlaceObjects != null)
                m_cockpitCam.SetHeadOnCockpit(m_cameraPlaceObjects);
        }
    }
    private void OnDefaultOffSetZ()
    {
        if (m_cockpitCam != null)
        {
            m_offsetZ.value = m_cockpitCam.defaultOffset.z;
            m_previewSettings.offset = new Vector3(m_previewSettings.offset.x, m_previewSettings.offset.y, m_offsetZ.value);

            if (m_cameraPlaceObjects != null)
                m_cockpitCam.SetHeadOnCockpit(m_cameraPlaceObjects);
        }
    }
    private void OnDefaultPitchAngle()
    {
        if (m_cockpitCam != null)
        {
            m_pitchAngle.value = m_cockpitCam.defaultEulerAngles.x;
            m_previewSettings.pitch = m_pitchAngle.value;
        }
    }
    private void OnDefaultFOV()
    {
        if (m_cockpitCam != null)
        {
            // The global FOV is stored as an int, so a default of 74.6 is truncated to 74 there
            // while the item and preview keep 74.6.
            m_global.cockpitFov = (int)m_cockpitCam.defaultCameraFOV;
            m_fov.value = m_cockpitCam.defaultCameraFOV;
            m_previewSettings.fov = m_fov.value;
        }
    }
    private void OnDefaultDynamicCam()
    {
        if (m_cockpitCam != null)
        {
            // Applies the camera's default mode to the switch (index = mode + 1), the globals and
            // the current copy; velocity scale becomes zero only when the index lands on the off
            // entry at 0.
            m_dynamicCamCockpit.index = ((int)m_cockpitCam.defaultDynamic) + 1;
            m_global.dynamicCamParams.cockpitCamMode = m_cockpitCam.defaultDynamic;
            m_cockpitCam.velocityScale = m_dynamicCamCockpit.index > 0 ? m_global.dynamicCamParams.velocityScale : 0f;
            m_currentDynamicCamSettings.cockpitCamMode = (GlobalModel.DynamicCockpitCamMode)(m_dynamicCamCockpit.index - 1);
        }
    }
    private void OnDefaultDriverVisibility()
    {
        // Visibility defaults are off, and they are written to the globals at once.
        m_hideDriver.value = false;
        m_global.hideDriver = false;
    }
    private void OnDefaultWheelVisibility()
    {
        m_hideWheel.value = false;
        m_global.hideWheel = m_hideWheel.value;
    }
    private void OnDefaultWindowsVisibility()
    {
        m_hideWindows.value = false;
        m_global.hideWindows = m_hideWindows.value;
    }
    #endregion

    #region On Change Methods
    /// <summary>
    /// Rebuilds the offset changing only Y, pushes it to the live camera and moves focus to the
    /// height row.
    /// </summary>
    private void OnChangeHeight()
    {
        m_previewSettings.offset = new Vector3(m_previewSettings.offset.x, m_height.value, m_previewSettings.offset.z);
        if (m_cockpitCam != null)
        {
            m_cockpitCam.offset = m_previewSettings.offset;
            CheckSelectedIndex(m_height);
        }
        m_changed = true;
    }

    private void OnChangeXOffset()
    {
        // Only X changes; focus follows this row only when head marker objects exist, since the
        // focus call sits inside that check.
        m_previewSettings.offset = new Vector3(m_offsetX.value, m_previewSettings.offset.y, m_previewSettings.offset.z);
        if (m_cockpitCam != null)
        {
            m_cockpitCam.offset = m_previewSettings.offset;

            if (m_cameraPlaceObjects != null)
            {
                m_cockpitCam.SetHeadOnCockpit(m_cameraPlaceObjects);
                CheckSelectedIndex(m_offsetX);
            }
        }
        m_changed = true;
    }

    private void OnChangeZOffset()
    {
        // Only Z changes; as with X, the head is repositioned and focus moves only when marker
        // objects exist.
        m_previewSettings.offset = new Vector3(m_previewSettings.offset.x, m_previewSettings.offset.y, m_offsetZ.value);
        if (m_cockpitCam != null)
        {
            m_cockpitCam.offset = m_previewSettings.offset;

            if (m_cameraPlaceObjects != null)
            {
                m_cockpitCam.SetHeadOnCockpit(m_cameraPlaceObjects);
                CheckSelectedIndex(m_offsetZ);
            }
        }
    }

    private void OnChangePitchAngle()
    {
        m_previewSettings.pitch = m_pitchAngle.value;
        if (m_cockpitCam != null)
        {
            // Only pitch changes; the camera's yaw and roll are kept.
            m_cockpitCam.eulerAngles = new Vector3(m_previewSettings.pitch, m_cockpitCam.eulerAngles.y, m_cockpitCam.eulerAngles.z);
            CheckSelectedIndex(m_pitchAngle);
        }
    }

    private void OnChangeFOV()
    {
        // The value is rounded first, so a slider value of 74.6 becomes 75 in both the globals and
        // the preview.
        m_global.cockpitFov = Mathf.RoundToInt(m_fov.value);
        m_previewSettings.fov = m_global.cockpitFov;
        if (m_cockpitCam != null)
        {
            m_cockpitCam.SetFOV(m_previewSettings.fov);
            CheckSelectedIndex(m_fov);
        }
    }

    /// <summary>
    /// Maps the switch index back to a mode (index minus one), writes it into the working copy and
    /// the globals, and applies it to the camera. Velocity scale is zero for the off mode (-1). The
    /// third entry (index 2) shows and focuses the dynamic list; other entries hide it and keep
    /// focus on this switch.
    /// </summary>
    private void OnChangeDynamicCam()
    {
        if (m_cockpitCam != null)
        {
            m_previewDynamicCamSettings.cockpitCamMode = (GlobalModel.DynamicCockpitCamMode)(m_dynamicCamCockpit.index - 1);

            m_global.dynamicCamParams.cockpitCamMode = m_previewDynamicCamSettings.cockpitCamMode;
            m_cockpitCam.dynamicCameraMode = m_global.dynamicCamParams.cockpitCamMode;
            m_cockpitCam.velocityScale = (int)m_global.dynamicCamParams.cockpitCamMode > -1 ? m_global.dynamicCamParams.velocityScale : 0f;

            var toggle = m_dynamicCamCockpit.index > 1;
            ToggleDynamicCamSettings(toggle);

            if (!toggle)
                CheckSelectedIndex(m_dynamicCamCockpit);
        }
    }

    private void OnChangeDriverVisibility()
    {
        // Toggles are global and take effect immediately; IsSettingsDiffer compares them with the
        // stored toggles.
        m_global.hideDriver = m_hideDriver.value;
        CheckSelectedIndex(m_hideDriver);
    }
    private void OnChangeWheelVisibility()
    {
        m_global.hideWheel = m_hideWheel.value;
        CheckSelectedIndex(m_hideWheel);
    }
    private void OnChangeWindowsVisibility()
    {
        m_global.hideWindows = m_hideWindows.value;
        CheckSelectedIndex(m_hideWindows);
    }
    #endregion

    #region Check states territory
    /// <summary>
    /// Reports unsaved edits when any hide toggle differs from its stored value, when the dynamic
    /// working copy differs from its baseline, or when the camera preview differs from its
    /// baseline.
    /// </summary>
    private bool IsSettingsDiffer()
    {
        var isGameSettingsDiffer = (m_storedDriverToggle != m_global.hideDriver) ||
                                   (m_storedWheelToggle != m_global.hideWheel) ||
                                   (m_storedWindowsToggle != m_global.hideWindows);

        var isDynamicCamSettingsDiffer = !PublicInstancePropertiesEqual(m_previewDynamicCamSettings, m_initialDynamicCamSettings);

        var disparity = !PublicInstancePropertiesEqual(m_previewSettings, m_currentSettings) || isDynamicCamSettingsDiffer ||
                     isGameSettingsDiffer;

        return disparity;
    }
    #endregion

    #region Nav methods
    
    /// <summary>
    /// Clears the flag on the next frame, so change callbacks fired in the reset frame still see it
    /// set and don't move focus.
    /// </summary>
    private IEnumerator WaitOneFrameToOffDefault()
    {
        yield return null;
        m_setDefault = false;
    }

    /// <summary>
    /// Switches to the item's list and focuses its row; it does nothing while m_setDefault is set.
    /// The mode defaults to the general list, so dynamic items pass theirs explicitly. When no row
    /// is bound to the item, SetItemFocus just clears the focus.
    /// </summary>
    private void CheckSelectedIndex(BaseListSettingsItem item, NavigationMode navMode = NavigationMode.CamGeneralSettingsList)
    {
        if (!m_setDefault)
        {
            var itemUI = FindeItemUI(item, m_listItemUI[(int)navMode]);
            ScrollRect scrollRect = null;
            switch (navMode)
            {
                case NavigationMode.CamGeneralSettingsList:
                    scrollRect = m_camGeneralSettingsScrollRect;
                    break;

                case NavigationMode.DynamCamSettingsList:
                    scrollRect = m_dynamicCamSettingsScrollRect;
                    break;

            }

            ChangeListFocus(navMode);
            SetItemFocus(itemUI, ref m_currentItemUI, scrollRect);
        }
    }

    /// <summary>
    /// Refreshes every row of a list; currentItemUI is passed only to tell which row keeps its
    /// selection.
    /// </summary>
    private void UpdateUIList(BaseSettingsItemController currentItemUI, List<BaseSettingsItemController> containerUI, List<BaseListSettingsItem> containerData)
    {
        for (int i = 0; i < containerData.Count; i++)
        {
            var itemData = containerData[i];
            UpdateItemUI(itemData, currentItemUI, containerUI);
        }
    }

    private void UpdateItemUI(BaseListSettingsItem itemData, BaseSettingsItemController currentItemUI, List<BaseSettingsItemController> containerUI)
    {
        var itemUI = FindeItemUI(itemData, containerUI);
        if (itemUI != null)
        {
            // Deselects stray selected rows so only the focused one stays highlighted.
            if (itemUI.selected.value && currentItemUI != itemUI)
                itemUI.SetSelected(false);

            itemUI.UpdateValue();
        }
    }

    /// <summary>
    /// Linear search by reference; returns null for a null item or when no row is bound to it.
    /// </summary>
    private BaseSettingsItemController FindeItemUI(BaseListSettingsItem itemData, List<BaseSettingsItemController> containerUI)
    {
        if (itemData != null)
        {
            for (int i = 0; i < containerUI.Count; i++)
            {
                if (containerUI[i].item == itemData)
                    return containerUI[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Moves focus one row in the given direction, skipping headers, or focuses the first item when
    /// nothing is focused. The loop bound is the data count while it indexes the UI list, so the UI
    /// list must hold at least as many rows as there are data items.
    /// </summary>
    private void MoveItemSelection(int next, ref BaseSettingsItemController currentItemUI, List<BaseSettingsItemController> containerUI, List<BaseListSettingsItem> containerData, ScrollRect scrollRect)
    {
        if (currentItemUI == null)
        {
            SetFirstItemFocus(ref currentItemUI, containerUI, scrollRect);
            return;
        }

        var currentIndex = containerUI.IndexOf(currentItemUI);
        // Clamped at 0. Moving up from height (index 1) gives candidate 0, the local header, which
        // is skipped; i then reaches -1 and focus stays on height.
        currentIndex = Mathf.Max(currentIndex + next, 0);
        BaseSettingsItemController itemUI = null;
        int step = next > 0 ? 1 : -1;

        for (int i = currentIndex; (i < containerData.Count) && (i >= 0); i += step)
        {
            itemUI = containerUI[i];
            if (itemUI.item as HeaderListSettingsItem != null)
                continue;

            // The look-ahead is taken from the first candidate, not from i: e.g. moving up from X
            // offset (2) gives candidate 1, height, and index 0 is the local header, so that
            // header is passed for scrolling and stays visible.
            var index = currentIndex + step;
            if (index >= 0 && index < containerData.Count)
                if (containerData[index] as HeaderListSettingsItem != null)
                {
                    SetItemFocus(itemUI, ref currentItemUI, scrollRect, containerUI[index]);
                    return;
                }

            SetItemFocus(itemUI, ref currentItemUI, scrollRect);
            return;
        }
    }

    /// <summary>
    /// Focuses the first non-header row; an empty or all-header list leaves focus unchanged.
    /// </summary>
    private void SetFirstItemFocus(ref BaseSettingsItemController currentItemUI, List<BaseSettingsItemController> containerUI, ScrollRect scrollRect)
    {
        if (containerUI.Count > 0)
        {
            for (int i = 0; i < containerUI.Count; i++)
            {
                if (containerUI[i].item as HeaderListSettingsItem != null)
                    continue;

                SetItemFocus(containerUI[i], ref currentItemUI, scrollRect);
                return;
            }
        }
    }

    /// <summary>
    /// Deselects the old row and selects the new one. A header passed in is preferred for scrolling
    /// when it is off screen; otherwise the item is scrolled to if hidden. A null item only clears
    /// the focus.
    /// </summary>
    private void SetItemFocus(BaseSettingsItemController itemUI, ref BaseSettingsItemController currentItemUI, ScrollRect scrollRect, BaseSettingsItemController headerUI = null)
    {
        if (itemUI == currentItemUI)
            return; //Do not refocus selected item

        if (currentItemUI != null)
        {
            currentItemUI.SetSelected(false);
            currentItemUI = null;
        }

        if (itemUI != null)
        {
            itemUI.SetSelected(true);
            currentItemUI = itemUI;

            if (headerUI != null && !scrollRect.IsScrollItemVerticalyVisible(headerUI.rectTransform))
                scrollRect.SnapScrollTo(headerUI.rectTransform);
            else if (!scrollRect.IsScrollItemVerticalyVisible(itemUI.rectTransform))
                scrollRect.SnapScrollTo(itemUI.rectTransform);
        }
    }
    #endregion

    #region Nav Input
    
    /// <summary>
    /// In the general list, unsaved edits open the save dialog and no edits just close the screen.
    /// In the dynamic list, cancel only returns focus to the general list.
    /// </summary>
    public void NavCancel()
    {
        switch (m_navMode)
        {
            case NavigationMode.CamGeneralSettingsList:
                if (IsSettingsDiffer())
                    UIMessageBox.ShowComplexDialog(LocalizationKeys.customization_cameras_save_changes_text.Localized(), () => { }, LocalizationKeys.Cancel.Localized(), () =>
                    {
                        Save();
                        Hide();
                        // Clearing the flag makes the next activation take fresh snapshots.
                        m_valuesStored = false;
                    }, LocalizationKeys.Yes.Localized(),() =>
                    {
                        ResetToPreviousState();
                        Save();
                        Hide();
                        m_valuesStored = false;
                    }, LocalizationKeys.No.Localized());
                else
                    Hide();
                break;

            case NavigationMode.DynamCamSettingsList:
                ChangeListFocus(NavigationMode.CamGeneralSettingsList);
                break;
        }
        
    }
    
    [GameHotkey(GameInput.ActionType.NavUp)]
    public void NavUp()
    {
        // Up is -1 in list order; both modes call the same helper with their own list and scroll
        // rect.
        var direction = -1;
        switch (m_navMode)
        {
            case NavigationMode.CamGeneralSettingsList:
                MoveItemSelection(direction, ref m_currentItemUI, m_listItemUI[(int)m_navMode], m_listItemData[(int)m_navMode], m_camGeneralSettingsScrollRect);
                break;

            case NavigationMode.DynamCamSettingsList:
                MoveItemSelection(direction, ref m_currentItemUI, m_listItemUI[(int)m_navMode], m_listItemData[(int)m_navMode], m_dynamicCamSettingsScrollRect);
                break;

        }
    }
    
    [GameHotkey(GameInput.ActionType.NavDown)]
    public void NavDown()
    {
        var direction = 1;
        switch (m_navMode)
        {
            case NavigationMode.CamGeneralSettingsList:
                MoveItemSelection(direction, ref m_currentItemUI, m_listItemUI[(int)m_navMode], m_listItemData[(int)m_navMode], m_camGeneralSettingsScrollRect);
                break;

            case NavigationMode.DynamCamSettingsList:
                MoveItemSelection(direction, ref m_currentItemUI, m_listItemUI[(int)m_navMode], m_listItemData[(int)m_navMode], m_dynamicCamSettingsScrollRect);
                break;

        }
    }
    
    [GameHotkey(GameInput.ActionType.NavLeft)]
    public void NavigationLeft()
    {
        var itemUI = m_currentItemUI;

        // A null or destroyed row fails this Unity object check and is skipped.
        if (itemUI)
        {
            // The item steps its own value, and the row then redraws it.
            itemUI.item.PrevValue();
            itemUI.UpdateValue();
        }
    }

    [GameHotkey(GameInput.ActionType.NavRight)]
    public void NavigationRight()
    {
        var itemUI = m_currentItemUI;

        if (itemUI)
        {
            itemUI.item.NextValue();
            itemUI.UpdateValue();
        }
    }

    /// <summary>
    /// Resets the focused item with m_setDefault set, so its callbacks don't move focus; the flag
    /// is cleared next frame.
    /// </summary>
    public void NavResetParam()
    {
        var itemUI = m_currentItemUI;

        if (itemUI)
        {
            m_setDefault = true;
            itemUI.item.ResetToDefault();
            itemUI.UpdateValue();
            StartCoroutine(WaitOneFrameToOffDefault());
        }
    }

    /// <summary>
    /// Resets every item of the current list, or of both lists when resetAllCategories is true,
    /// refreshes the rows and refocuses the first row of the current list. m_setDefault is held
    /// until the next frame.
    /// </summary>
    public void NavResetAll(bool resetAllCategories = false)
    {
        m_setDefault = true;
        var navigationModes = resetAllCategories ? (NavigationMode[])Enum.GetValues(typeof(NavigationMode)) : new NavigationMode[] { m_navMode };
        for (int i = 0; i < navigationModes.Length; i++)
        {
            if (navigationModes[i] == NavigationMode.Count)
                continue;

            foreach (var item in m_listItemData[(int)navigationModes[i]])
            {
                item.ResetToDefault();
            }

            UpdateUIList(m_currentItemUI, m_listItemUI[(int)navigationModes[i]], m_listItemData[(int)navigationModes[i]]);
        }

        ScrollRect scrollRect = null;
        switch (m_navMode)
        {
            case NavigationMode.CamGeneralSettingsList:
                scrollRect = m_camGeneralSettingsScrollRect;
                break;

            case NavigationMode.DynamCamSettingsList:
                scrollRect = m_dynamicCamSettingsScrollRect;
                break;
        }

        SetFirstItemFocus(ref m_currentItemUI, m_listItemUI[(int)m_navMode], scrollRect);
        StartCoroutine(WaitOneFrameToOffDefault());
    }

    /// <summary>
    /// Returns every item of both lists to its stored initial value and fires its change callback
    /// so the previews, globals and live camera follow. Those callbacks can switch lists through
    /// CheckSelectedIndex, so the mode captured beforehand is restored and its first row focused.
    /// </summary>
    private void ResetToPreviousState()
    {
        var navigationModes = (NavigationMode[])Enum.GetValues(typeof(NavigationMode));
        var initialNavMode = this.m_navMode;

        for (int i = 0; i < navigationModes.Length; i++)
        {
            if (navigationModes[i] == NavigationMode.Count)
                continue;

            var index = (int)navigationModes[i];

            foreach (var item in m_listItemData[index])
            {
                item.ReturnToInitialValue();
                item.onChangedValue?.SafeCall();
            }

            UpdateUIList(m_currentItemUI, m_listItemUI[index], m_listItemData[index]);
        }

        this.m_navMode = initialNavMode;
        ScrollRect scrollRect = m_camGeneralSettingsScrollRect;
        switch (m_navMode)
        {
            case NavigationMode.DynamCamSettingsList:
                scrollRect = m_dynamicCamSettingsScrollRect;
                break;
        }

        SetFirstItemFocus(ref m_currentItemUI, m_listItemUI[(int)m_navMode], scrollRect);
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Compares two objects through the cached public instance properties of T; fields are not
    /// compared and names in ignore are skipped. Two nulls count as equal, one null as unequal.
    /// </summary>
    public static bool PublicInstancePropertiesEqual<T>(T self, T to, params string[] ignore) where T : class
    {
        if (self != null && to != null)
        {
            Type type = typeof(T);
            
            var properties = DynamicTypesManager.GetCachedProperties(type, BindingFlags.Instance | BindingFlags.Public);


            foreach (PropertyInfo prop in properties)
            {
                if (Array.IndexOf(ignore, prop.Name) != -1)
                    continue;

                var property = type.GetProperty(prop.Name);

                var selfValue = property.GetValue(self, null);
                var toValue = property.GetValue(to, null);

                // Boxed values are separate objects, so this reference test is true for any two
                // boxed values; Equals then decides, e.g. two boxed 1.5f values compare equal.
                if (selfValue != toValue)
                {
                    if (selfValue == null || !selfValue.Equals(toValue))
                        return false;
                }
            }

            return true;
        }

        return self == to;
    }
    #endregion

    #region Build DynamicCam Settings Item view
    /// <summary>
    /// Creates the dynamic items on first call, each bound to a field of the working copy and to
    /// limits looked up by name, then refills the data list with the same instances and rebuilds
    /// the rows. Items that already exist keep their values.
    /// </summary>
    public void BuildDynamicCamSettingsList()
    {
        m_listItemData[(int)NavigationMode.DynamCamSettingsList].Clear();

        if (m_cockpitCamAimMode == null)
        {
            m_cockpitCamAimMode = new SwitchListSettingsItem()
            {
                title = LocalizationKeys.cockpit_camera_aim_mode.Localized(),
                onChangedValue = () => 
                {
                    m_previewDynamicCamSettings.camAimMode = (DynamicCamParameters.AimMode)m_cockpitCamAimMode.index;
                    CheckSelectedIndex(m_cockpitCamAimMode, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    // The default aim mode is the first entry.
                    m_cockpitCamAimMode.index = 0;
                },
                onClick = ()=> CheckSelectedIndex(m_cockpitCamAimMode, NavigationMode.DynamCamSettingsList)
            };
            m_cockpitCamAimMode.list.AddRange(new string[]
            {
                        LocalizationKeys.cockpit_camera_aim_mode_steer.Localized(),
                        LocalizationKeys.cockpit_camera_aim_mode_velocity.Localized()
            });
            // The initial index is read from the working copy only when the item is created.
            m_cockpitCamAimMode.index = (int)m_previewDynamicCamSettings.camAimMode;
        }

        if (m_cockpitCamMaxRotSpeed == null)
        {
            // Min, max and step come from a named limits entry; the format sets the shown
            // decimals, e.g. {0:F0} shows 12.7 as 13.
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("maxRotationSpeed");
            m_cockpitCamMaxRotSpeed = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F0}")
            {
                title = LocalizationKeys.cockpit_camera_max_rotation_speed.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.maxRotSpeed = m_cockpitCamMaxRotSpeed.value;
                    CheckSelectedIndex(m_cockpitCamMaxRotSpeed, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    // Defaults are read from the limits asset at reset time, not cached.
                    m_cockpitCamMaxRotSpeed.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("maxRotationSpeed").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamMaxRotSpeed, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.maxRotSpeed
            };
        }

        if (m_cockpitCamMaxRotAngle == null)
        {
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("maxRotationAngle");
            m_cockpitCamMaxRotAngle = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F0}")
            {
                title = LocalizationKeys.cockpit_camera_max_rotation_angle.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.maxRotAngle = m_cockpitCamMaxRotAngle.value;
                    CheckSelectedIndex(m_cockpitCamMaxRotAngle, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    m_cockpitCamMaxRotAngle.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("maxRotationAngle").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamMaxRotAngle, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.maxRotAngle
            };
        }

        
        if (m_cockpitCamVelScale == null)
        {
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("vectorScale");
            m_cockpitCamVelScale = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F2}")
            {
                title = LocalizationKeys.cockpit_camera_velocity_scale.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.velocityScale = m_cockpitCamVelScale.value;
                    CheckSelectedIndex(m_cockpitCamVelScale, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    m_cockpitCamVelScale.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("vectorScale").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamVelScale, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.velocityScale
            };
        }

        if (m_cockpitCamSmooth == null)
        {
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("rotationSmooth");
            m_cockpitCamSmooth = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F2}")
            {
                title = LocalizationKeys.cockpit_camera_smooth.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.cameraSmooth = m_cockpitCamSmooth.value;
                    CheckSelectedIndex(m_cockpitCamSmooth, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    m_cockpitCamSmooth.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("rotationSmooth").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamSmooth, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.cameraSmooth
            };
        }

        if (m_cockpitCamAccelMovingToggle == null)
        {
            m_cockpitCamAccelMovingToggle = new ToggleListSettingsItem()
            {
                title = LocalizationKeys.cockpit_camera_accel_toggle.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.moveWithAccel = m_cockpitCamAccelMovingToggle.value;
                    CheckSelectedIndex(m_cockpitCamAccelMovingToggle, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    // Acceleration movement defaults to on.
                    m_cockpitCamAccelMovingToggle.value = true;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamAccelMovingToggle, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.moveWithAccel
            };
        }

        if (m_cockpitCamAccelMovingSmooth == null)
        {
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("accelSmooth");
            m_cockpitCamAccelMovingSmooth = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F2}")
            {
                title = LocalizationKeys.cockpit_camera_accel_smooth.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.accelSmooth = m_cockpitCamAccelMovingSmooth.value;
                    m_cockpitCam.accelSmooth = m_cockpitCamAccelMovingSmooth.value; //quick hotfix
                    CheckSelectedIndex(m_cockpitCamAccelMovingSmooth, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    m_cockpitCamAccelMovingSmooth.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("accelSmooth").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamAccelMovingSmooth, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.accelSmooth
            };
        }

        if (m_cockpitCamDeadZone == null)
        {
            var limits = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("deadzone");
            m_cockpitCamDeadZone = new TrackListSettingsItem(limits.min, limits.max, limits.step, "{0:F2}")
            {
                title = LocalizationKeys.cockpit_camera_deadzone.Localized(),
                onChangedValue = () =>
                {
                    m_previewDynamicCamSettings.dynamicCamDeadZone = m_cockpitCamDeadZone.value;
                    CheckSelectedIndex(m_cockpitCamDeadZone, NavigationMode.DynamCamSettingsList);
                },
                onDefaultValue = () =>
                {
                    m_cockpitCamDeadZone.value = ScriptableSingleton<CameraCustomizerLimits>.instance.GetDynamicCockpitLimits("deadzone").defaultValue;
                },
                onClick = () => CheckSelectedIndex(m_cockpitCamDeadZone, NavigationMode.DynamCamSettingsList),
                value = m_previewDynamicCamSettings.dynamicCamDeadZone
            };
        }
        


        // Display order is fixed here, independent of the creation order above.
        m_listItemData[(int)NavigationMode.DynamCamSettingsList].AddRange(new BaseListSettingsItem[]
        {
            m_cockpitCamAimMode,
            m_cockpitCamMaxRotSpeed,
            m_cockpitCamMaxRotAngle,
            m_cockpitCamVelScale,
            m_cockpitCamDeadZone,
            m_cockpitCamSmooth,
            m_cockpitCamAccelMovingToggle,
            m_cockpitCamAccelMovingSmooth
        });

        // A fresh copy of the globals is taken each build; it becomes the dynamic baseline only
        // while values are not yet stored.
        m_currentDynamicCamSettings = FillDefaultDynamicCamSettings();

        BuildSettingsList(m_prefabDynamicCamItem, m_listItemUI[(int)NavigationMode.DynamCamSettingsList], m_listItemData[(int)NavigationMode.DynamCamSettingsList]);
        UpdateUIList(m_currentItemUI, m_listItemUI[(int)NavigationMode.DynamCamSettingsList], m_listItemData[(int)NavigationMode.DynamCamSettingsList]);

        if (!m_valuesStored)
            m_initialDynamicCamSettings = m_currentDynamicCamSettings.Copy();
    }

    /// <summary>
    /// Shows or hides the dynamic list through the bound flag and focuses the list being shown.
    /// When the flag already matches and the list is shown, focus still moves to it unless a reset
    /// is running.
    /// </summary>
    private void ToggleDynamicCamSettings(bool toggle)
    {
        if (m_dynamicCamSettingsToggle.value == toggle)
        {
            if (toggle && !m_setDefault)
                ChangeListFocus(NavigationMode.DynamCamSettingsList);
            return;
        }

        m_dynamicCamSettingsToggle.value = toggle;

        var mode = toggle ? NavigationMode.DynamCamSettingsList : NavigationMode.CamGeneralSettingsList;
        ChangeListFocus(mode);
    }
    #endregion

    /// <summary>
    /// Remembers the focused row for the list being left, switches mode, then restores the target
    /// list's remembered row or its first row. Called with the current mode, it caches and
    /// refocuses the same row, which changes nothing.
    /// </summary>
    private void ChangeListFocus(NavigationMode navMode)
    {
        m_cachedSelectedItemUI[(int)m_navMode] = m_currentItemUI;
        ScrollRect scrollRect = m_camGeneralSettingsScrollRect;
        switch (navMode)
        {
            case NavigationMode.CamGeneralSettingsList:
                scrollRect = m_camGeneralSettingsScrollRect;
                break;

            case NavigationMode.DynamCamSettingsList:
                scrollRect = m_dynamicCamSettingsScrollRect;
                break;
        }

        this.m_navMode = navMode;

        // A destroyed cached row fails this Unity object check and the first row is focused
        // instead.
        if (m_cachedSelectedItemUI[(int)m_navMode])
        {
            SetItemFocus(m_cachedSelectedItemUI[(int)m_navMode], ref m_currentItemUI, scrollRect);
            return;
        }

        SetFirstItemFocus(ref m_currentItemUI, m_listItemUI[(int)m_navMode], scrollRect);
    }

    /// <summary>
    /// Builds hints for going back, resetting the focused item and resetting all; the reset-all
    /// hint calls NavResetAll with its default, so only the current list is reset.
    /// </summary>
    private void UpdateBottomPanel()
    {
        var actionHintsData = new List<ActionHintData>() {
            new ActionHintData() {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = GameInput.ActionType.NavCancelBtnB,
                action = () => NavCancel(),
            }
        };
        actionHintsData.AddRange(
            new ActionHintData[]{
                new ActionHintData() {
                    hint = LocalizationKeys.nav_hint_input_settings_advanced_reset.Localized(),
                    type = GameInput.ActionType.NavAdditional0BtnX,
                    action = () => NavResetParam(),
                },
                new ActionHintData() {
                    hint = LocalizationKeys.nav_hint_input_settings_advanced_reset_all.Localized(),
                    type = GameInput.ActionType.NavAdditionalPrevBtnL2,
                    action =()=> NavResetAll(),
                }
            }
            );
        ShowBottomPanel(actionHintsData.ToArray());
    }
}
