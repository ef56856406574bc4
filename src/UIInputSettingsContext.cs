/*
 * Runs the input settings screen, which has a devices page listing connected controllers and an
 * advanced page of gearbox, linearity and steering physics options for the chosen controller type.
 * On activation it subscribes to InputManager device events and works out whether a wheel is
 * plugged. It then reconciles a saved snapshot of ControlsSetup's unlocked physics parameters with
 * the user's editable copies, and builds the list items and fills them from inputSettings. Each
 * item's change handler writes its value back into inputSettings or into the custom setup of the
 * current steering mode. Editing a value that a static wheel preset controls switches the preset
 * to the custom one. Deactivation saves the settings and reapplies ControlsSetup for the last
 * steering mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Binding;
using Binding.Base;
using DI;
using PelvaLix;
using GameOverlay;
using GameInput;
using PrefsModels;
using Action = System.Action;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
[AudioFXBlocker(true)]
public class UIInputSettingsContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Header switcher. OnActivate gives it two entries: entry 0 opens the devices page and entry 1
    /// the advanced page. The page hotkeys and the SwitchPrev/NextPage methods step through them.
    /// </summary>
    public SwitcherActions switcherActions = new SwitcherActions();

    /// <summary>
    /// Page selector: 0 is the devices list and 1 is the advanced list. Hints, selection,
    /// navigation and the device actions all branch on this value, and SwitchCategoryTo logs an
    /// error for any other value.
    /// </summary>
    public Property<int> categoryIndex = new IntProperty(0);

    public BoolProperty showDeviceTypeTitle = new BoolProperty();

    /// <summary>
    /// Text shown for the selected advanced item. It falls back to m_defaultDescription when
    /// nothing is selected or the item has no description.
    /// </summary>
    public StringProperty description = new StringProperty();

    /// <summary>
    /// Cleared and refilled by LoadListSettingsItems. The item objects are created once and reused,
    /// so handlers find them by reference with IndexOf and re-select them after a change.
    /// </summary>
    public SettingsGameList advancedSettingsList;

    /// <summary>
    /// Curve preview for the post-process X and Y sliders. It is redrawn when either slider or the
    /// toggle changes, and it is visible only while the X or Y slider is selected.
    /// </summary>
    [SerializeField]
    private AssistPostprocessGraph m_postprocessGraph;

    /// <summary>
    /// Found lazily among the children on the first UpdateListFromControllers call. Update,
    /// navigation and the device event handlers use it without a null check, so that call must come
    /// first, which OnActivate ensures.
    /// </summary>
    private SettingsDevicesList m_devicesList;

    /// <summary>
    /// Steering device seen on the previous frame. Update compares it and m_lastFXController with
    /// InputManager each frame, so device rows refresh only when either one changes.
    /// </summary>
    private ControllerMetaInfo m_lastController;

    private ControllerMetaInfo m_lastFXController;

    private SwitchListSettingsItem m_controllerType;

    private SwitchListSettingsItem m_gearboxType;

    private SwitchListSettingsItem m_clutchType;

    private SwitchListSettingsItem m_holdIgnition;

    private ToggleListSettingsItem m_steeringAssist_Wheel;

    private ToggleListSettingsItem m_steeringAssist_Gamepad;

    private SwitchListSettingsItem m_steeringAngle;

    /// <summary>
    /// Every ESteeringWheelAngle value in enum order. The steering angle item lists the same values
    /// in the same order, so that item's index indexes straight into this array.
    /// </summary>
    private ESteeringWheelAngle[] m_steerAngleValue;

    private ToggleListSettingsItem m_vibration;

    private TrackListSettingsItem m_feedback;

    private TrackListSettingsItem m_autoCenterPar;

    private SwitchListSettingsItem m_presetType;

    private TrackListSettingsItem m_stabilization;

    private TrackListSettingsItem m_prediction;

    private TrackListSettingsItem m_inertia;

    private TrackListSettingsItem m_acceleration;

    private TrackListSettingsItem m_smoothing;

    private ToggleListSettingsItem m_postprocess;

    private TrackListSettingsItem m_postprocessX;

    private TrackListSettingsItem m_postprocessY;

    private TrackListSettingsItem m_steeringDeadzone;

    private TrackListSettingsItem m_steeringLinearity;

    private TrackListSettingsItem m_accLinearity;

    private TrackListSettingsItem m_breakLinearity;

    private TrackListSettingsItem m_handbrakeLinearity;

    private TrackListSettingsItem m_clutchLinearity;

    private TrackListSettingsItem m_cursorAcceleration;

    private string m_defaultDescription;

    /// <summary>
    /// References into inputSettings.customUnlockedPhysicsParams, one per steering mode, set by
    /// LoadSetupsRefs. They point at the saved objects, not at copies, so editing a pair changes
    /// the saved data.
    /// </summary>
    private ControlsSetup.Setup m_buttonsSetup;

    private ControlsSetup.Setup m_axisSetup;

    private ControlsSetup.Setup m_wheelSetup;

    private ControlsSetup.Setup m_logitechWheelSetup;

    /// <summary>
    /// The custom setup whose steering mode matches the selected controller type. Every slider edit
    /// and every read of the non-preset values goes through it.
    /// </summary>
    private ControlsSetup.Setup m_currentUsedSetup;

    /// <summary>
    /// Static preset whose type equals inputSettings.currentWheelPresetType. It is null when no
    /// preset in the list has that type.
    /// </summary>
    private StaticWheelPreset m_currentStaticWheelPreset;

    /// <summary>
    /// Last pair found by TrySetCurrentFloatPairByParamType, kept to skip repeated searches.
    /// LoadSetupsRefs nulls this and m_currentIntPair, so an edit made after a setup switch never
    /// lands in a pair of the previous setup.
    /// </summary>
    private ControlsSetup.FloatPair m_currentFloatPair;

    private ControlsSetup.IntPair m_currentIntPair;

    private bool m_isLogitechActiveWheel;

    /// <summary>
    /// Set on activation from the last steering mode and updated by OnActiveWheelChange. While it
    /// is false, the choice between Wheel and LogitechWheel falls back to the saved
    /// isLogitechLastSteeringDevice flag.
    /// </summary>
    private bool m_isWheelPlugged;

    /// <summary>
    /// Name of the last wheel handled by OnActiveWheelChange. A change to a wheel with the same
    /// name is ignored, so presets are not reapplied on every notification.
    /// </summary>
    private string m_prevWheelControllerName;

    /// <summary>
    /// Set when editing a slider away from its static preset value forced the custom preset. While
    /// it is set, TryLoadValuesToPresetDependentParams leaves the sliders alone, so the values on
    /// screen are what gets written into the custom setup. It is cleared on a controller type
    /// change, on choosing a non-custom preset and on reset.
    /// </summary>
    private bool m_customWheelPresetForceSelected;

    /// <summary>
    /// True only inside ReloadPostProcessItems. It makes OnPostProcessChange re-insert the X and Y
    /// sliders even though the toggle did not change, and skips the scrolling and re-selection.
    /// </summary>
    private bool m_forceUpdatePostProcessItems;

    /// <summary>
    /// Controller type shown on the advanced page. Its int value doubles as the index of the
    /// controller type item. It is None only until HandleDeviceTypeSettingChoose runs.
    /// </summary>
    private ControllerDeviceType m_currentControllerDeviceType = ControllerDeviceType.None;

    /// <summary>
    /// When true, the next InitUnlockedPhysicsParams skips reapplying the static preset and the
    /// T248 thrust override, because the caller has just done both.
    /// TryLoadValuesToPresetDependentParams sets it back to false, so later rebuilds apply them
    /// again.
    /// </summary>
    private bool m_skipAccelOverride = true;

    /// <summary>
    /// When true, OnWheelPresetChange moves the selection onto the preset item. Programmatic preset
    /// changes clear it first so the cursor stays put. Every preset-dependent slider handler sets
    /// it back to true.
    /// </summary>
    private bool m_forceSelectWheelPresetItem = true;

    private const int DEFAULT_ACC_T248 = 1;

    /// <summary>
    /// Static, so every instance shares it: a newly created screen opens on the controller type
    /// picked last. None means no type has been picked yet in this run.
    /// </summary>
    private static ControllerDeviceType m_storedConrollerDeviceType = ControllerDeviceType.None;

    /// <summary>
    /// The seven float parameter types the user may edit. Only these are copied into the default
    /// snapshot and the custom setups, and TryLoadNewPhysicsParams adds any of them that saved data
    /// lacks.
    /// </summary>
    private static List<ParamFloat> m_unlockedFloatParams = new List<ParamFloat>
    {
        ParamFloat.tireLimitAssist,
        ParamFloat.zeroTransitionTime,
        ParamFloat.afterZeroSteerApproach,
        ParamFloat.limitAssistPXY,
        ParamFloat.limitAssistPXZ,
        ParamFloat.thrust,
        ParamFloat.autoCenterParW
    };

    /// <summary>
    /// The three int parameter types the user may edit. They are treated the same way as the float
    /// list above.
    /// </summary>
    private static List<ParamInt> m_unlockedIntParams = new List<ParamInt>
    {
        ParamInt.steerSmoothing,
        ParamInt.useElasticity,
        ParamInt.iGearAutoThrust
    };

    /// <summary>
    /// Static flag. It is set when TryOverrideAccelThrustT248 matches a T248 with save data
    /// requested, and cleared when that wheel disconnects. While it is set, the automatic
    /// acceleration override is blocked and static presets get auto thrust 1.
    /// </summary>
    private static bool m_isThrustmasterT248PrevPlugged = false;

    /// <summary>
    /// Read from InputManager on every access. After ResetParamsBySelectedDevice replaces Params,
    /// the code therefore keeps working on the new object rather than a stale one.
    /// </summary>
    public static InputSettings.Parameters inputSettings => InputManager.settings.Params;

    public static ControlsSetup controlsSetup => ScriptableSingleton<ControlsSetup>.instance;

    /// <summary>
    /// True for a wheel steering mode with any preset other than Default. In that case the
    /// preset-dependent sliders show the static preset's values and edits do not go straight into
    /// the custom setup.
    /// </summary>
    public bool isWheelDeviceTypeStaticPreset
    {
        get
        {
            if (inputSettings.currentWheelPresetType != WheelPresetType.Default)
            {
                return isWheelDeviceType;
            }
            return false;
        }
    }

    /// <summary>
    /// True for a wheel steering mode on the Default preset. In that case slider edits are written
    /// into m_currentUsedSetup.
    /// </summary>
    public bool isWheelDeviceTypeCustomPreset
    {
        get
        {
            if (inputSettings.currentWheelPresetType == WheelPresetType.Default)
            {
                return isWheelDeviceType;
            }
            return false;
        }
    }

    /// <summary>
    /// Decided by the steering mode of m_currentUsedSetup, not by m_currentControllerDeviceType. It
    /// is therefore only correct after LoadSetupsRefs has picked the setup for the current type.
    /// </summary>
    public bool isWheelDeviceType
    {
        get
        {
            if (m_currentUsedSetup.steeringMode != SteeringMode.Wheel)
            {
                return m_currentUsedSetup.steeringMode == SteeringMode.LogitechWheel;
            }
            return true;
        }
    }

    [Dependency]
    protected GamePrefs m_prefs;

    protected GlobalModel m_globals;

    protected override void OnActivate()
    {
        base.OnActivate();
        // Adds the background context only when it is not already active, so reopening the screen
        // does not stack a second one. OnDeactivate hides it again.
        if (!owner.IsActive<UIBackgroundContext>())
        {
            owner.Add<UIBackgroundContext>();
        }
        BringForwardByDepth();
        m_globals = m_prefs.globals;
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.settings_category_steer_title.Localized());
        // Cleared first so the switcher holds exactly these two entries however many times the
        // screen is activated.
        switcherActions.ClearActions();
        switcherActions.AddActions(new HeaderActionData
        {
            text = LocalizationKeys.input_settings_devices_category.Localized(),
            action = SwitchToDevicesCategory
        }, new HeaderActionData
        {
            text = LocalizationKeys.input_settings_devices_advanced.Localized(),
            action = SwitchToDevicesAdvanced
        });
        switcherActions.Select(0);
        SwitchToDevicesCategory();
        UpdateListFromControllers();
        // These three subscriptions are removed in OnDeactivate. Without that, a closed screen
        // would keep reacting to device changes.
        InputManager.instance.onDeviceAdd += OnControllerConnected;
        InputManager.instance.onDeviceRemove += OnControllerDisconnected;
        InputManager.instance.onChangeActiveDevice += OnActiveWheelChange;
        showDeviceTypeTitle.value = true;
        // Must run before TryGetUnlockedPhysicsParams, because LoadSetupsRefs and the preset step
        // map the controller type to a steering mode and need a type other than None.
        HandleDeviceTypeSettingChoose();
        // Any last steering mode other than Axis or Buttons counts as a plugged wheel. Its
        // Logitech flag is stored in inputSettings so it can decide the wheel mode later when no
        // wheel is plugged.
        SteeringMode lastSteeringMode = InputManager.instance.GetLastSteeringMode();
        if (lastSteeringMode != SteeringMode.Axis && lastSteeringMode != SteeringMode.Buttons)
        {
            m_isWheelPlugged = true;
            m_isLogitechActiveWheel = lastSteeringMode == SteeringMode.LogitechWheel;
            inputSettings.isLogitechLastSteeringDevice = m_isLogitechActiveWheel;
        }
        else
        {
            m_isWheelPlugged = false;
        }
        // Physics data, setup references and the static preset are prepared first, because
        // BuildAdvancedInputSettings reads m_currentUsedSetup and m_currentStaticWheelPreset while
        // filling the sliders.
        TryGetUnlockedPhysicsParams();
        TryGetStaticWheelPreset();
        BuildAdvancedInputSettings();
        if (advancedSettingsList.GetCount() > 0)
        {
            advancedSettingsList.selectedIndex = 0;
        }
        BringForwardByDepth();
        m_defaultDescription = LocalizationKeys.input_settings_devices_advanced.Localized();
        description.value = m_defaultDescription;
        // Subscribed only after the list is built and the first item is selected. The initial
        // selection therefore leaves the default description in place.
        advancedSettingsList.onChangeSelectedIndex += OnSelectedItemChanged;
        // Draws the curve for the loaded X and Y values, but keeps it hidden until one of those
        // sliders is selected.
        m_postprocessGraph.DrawGraph(m_postprocessX.value, m_postprocessY.value);
        m_postprocessGraph.SetVisible(visible: false);
    }

    /// <summary>
    /// When no snapshot exists, it takes one from ControlsSetup.custom and copies it into the
    /// custom setups. When a snapshot exists but ControlsSetup differs from it, only the snapshot
    /// is refreshed, so the user's custom values survive. Then it adds missing unlocked params and
    /// picks the setup references. After that it applies the T248 override and the static preset
    /// for the current mode, and sets m_skipAccelOverride so BuildAdvancedInputSettings does not
    /// repeat those two steps.
    /// </summary>
    private void TryGetUnlockedPhysicsParams()
    {
        if (inputSettings.defaultUnlockedPhysicsParams == null)
        {
            StoreDefaultPhysicsParamsFromControlsSetup();
            UploadDefaultPhysicsParamsToActual();
        }
        else if (IsControlsSetupChanged())
        {
            StoreDefaultPhysicsParamsFromControlsSetup();
        }
        TryLoadNewPhysicsParams();
        LoadSetupsRefs();
        TryOverrideAccelThrustT248();
        TryApplyNonCustomPresetBySteeringMode(GetSteeringModeByCurrentControllerType());
        m_skipAccelOverride = true;
    }

    private void TryGetStaticWheelPreset()
    {
        WheelPresetType savedWheelPreset = inputSettings.currentWheelPresetType;
        // Matched by preset type. When no static preset has the saved type, the result is null.
        m_currentStaticWheelPreset = inputSettings.staticWheelPresets.Find((StaticWheelPreset preset) => preset.wheelPreset == savedWheelPreset);
    }

    /// <summary>
    /// Maps the selected controller type to the steering mode whose custom setup it edits. For a
    /// wheel it uses the live Logitech flag while a wheel is plugged, and otherwise the saved one.
    /// For example, Wheel with nothing plugged and isLogitechLastSteeringDevice true gives
    /// LogitechWheel. None or any unlisted type gives Buttons.
    /// </summary>
    private SteeringMode GetSteeringModeByCurrentControllerType()
    {
        switch (m_currentControllerDeviceType)
        {
            case ControllerDeviceType.Keyboard:
                return SteeringMode.Buttons;
            case ControllerDeviceType.Gamepad:
                return SteeringMode.Axis;
            case ControllerDeviceType.Wheel:
                if (!m_isWheelPlugged)
                {
                    if (inputSettings.isLogitechLastSteeringDevice)
                    {
                        return SteeringMode.LogitechWheel;
                    }
                    return SteeringMode.Wheel;
                }
                if (m_isLogitechActiveWheel)
                {
                    return SteeringMode.LogitechWheel;
                }
                return SteeringMode.Wheel;
            default:
                return SteeringMode.Buttons;
        }
    }

    private void LoadSetupsRefs()
    {
        // Cleared so the next slider edit searches the new setup instead of writing into a cached
        // pair of the old one.
        m_currentFloatPair = null;
        m_currentIntPair = null;
        SteeringMode steeringModeByCurrentControllerType = GetSteeringModeByCurrentControllerType();
        // Walks the saved custom setups once, storing one reference per steering mode. If several
        // setups share a mode, the last one wins.
        foreach (ControlsSetup.Setup customUnlockedPhysicsParam in inputSettings.customUnlockedPhysicsParams)
        {
            switch (customUnlockedPhysicsParam.steeringMode)
            {
                case SteeringMode.Buttons:
                    m_buttonsSetup = customUnlockedPhysicsParam;
                    break;
                case SteeringMode.Axis:
                    m_axisSetup = customUnlockedPhysicsParam;
                    break;
                case SteeringMode.Wheel:
                    m_wheelSetup = customUnlockedPhysicsParam;
                    break;
                case SteeringMode.LogitechWheel:
                    m_logitechWheelSetup = customUnlockedPhysicsParam;
                    break;
            }
            // If no custom setup has the wanted mode, m_currentUsedSetup keeps whatever it pointed
            // to before.
            if (steeringModeByCurrentControllerType == customUnlockedPhysicsParam.steeringMode)
            {
                m_currentUsedSetup = customUnlockedPhysicsParam;
            }
        }
    }

    /// <summary>
    /// Resolves the controller type against the static record. On the very first call of a run, the
    /// type is forced to Keyboard and stored. On a later fresh instance, the type is still None, so
    /// the stored type is taken, for example Gamepad. On the same instance after the user picked
    /// Wheel, Wheel is written to the record.
    /// </summary>
    private void HandleDeviceTypeSettingChoose()
    {
        if (m_storedConrollerDeviceType == ControllerDeviceType.None)
        {
            m_currentControllerDeviceType = ControllerDeviceType.Keyboard;
        }
        if (m_currentControllerDeviceType != ControllerDeviceType.None)
        {
            m_storedConrollerDeviceType = m_currentControllerDeviceType;
        }
        else
        {
            m_currentControllerDeviceType = m_storedConrollerDeviceType;
        }
    }

    /// <summary>
    /// Brings saved data up to date with the unlocked lists. For each saved default setup, it finds
    /// the unlocked params the setup lacks and copies their values from the ControlsSetup.custom
    /// setup of the same mode. The values go into both the snapshot and the custom setup, as
    /// separate pair objects. For example, if the saved Wheel setup has no autoCenterParW and
    /// ControlsSetup's Wheel setup has 0.5, both get a 0.5 pair. Modes without a matching source or
    /// custom setup are skipped.
    /// </summary>
    private void TryLoadNewPhysicsParams()
    {
        List<ControlsSetup.Setup> defaultUnlockedPhysicsParams = inputSettings.defaultUnlockedPhysicsParams;
        List<ControlsSetup.Setup> customUnlockedPhysicsParams = inputSettings.customUnlockedPhysicsParams;
        if (defaultUnlockedPhysicsParams == null || customUnlockedPhysicsParams == null)
        {
            return;
        }
        foreach (ControlsSetup.Setup savedDefaultSetup in defaultUnlockedPhysicsParams)
        {
            List<ParamFloat> lostFloatParams = m_unlockedFloatParams.FindAll((ParamFloat unlockedParam) => !savedDefaultSetup.floatParams.Exists((ControlsSetup.FloatPair floatPair) => floatPair.paramType == unlockedParam));
            List<ParamInt> lostIntParams = m_unlockedIntParams.FindAll((ParamInt unlockedIntParam) => !savedDefaultSetup.intParams.Exists((ControlsSetup.IntPair intPair) => intPair.paramType == unlockedIntParam));
            if (lostFloatParams == null || lostIntParams == null)
            {
                continue;
            }
            ControlsSetup.Setup sourceSetup = controlsSetup.custom.Find((ControlsSetup.Setup setup) => setup.steeringMode == savedDefaultSetup.steeringMode);
            if (sourceSetup == null)
            {
                continue;
            }
            ControlsSetup.Setup customSetup = customUnlockedPhysicsParams.Find((ControlsSetup.Setup setup) => setup.steeringMode == savedDefaultSetup.steeringMode);
            if (customSetup == null)
            {
                continue;
            }
            foreach (ParamFloat lostFloatParam in lostFloatParams)
            {
                ControlsSetup.FloatPair floatPair = sourceSetup.floatParams.Find((ControlsSetup.FloatPair pair) => pair.paramType == lostFloatParam);
                if (floatPair != null)
                {
                    savedDefaultSetup.floatParams.Add(new ControlsSetup.FloatPair
                    {
                        value = floatPair.value,
                        paramType = floatPair.paramType
                    });
                    customSetup.floatParams.Add(new ControlsSetup.FloatPair
                    {
                        value = floatPair.value,
                        paramType = floatPair.paramType
                    });
                }
            }
            foreach (ParamInt lostIntParam in lostIntParams)
            {
                ControlsSetup.IntPair intPair = sourceSetup.intParams.Find((ControlsSetup.IntPair intParams) => intParams.paramType == lostIntParam);
                if (intPair != null)
                {
                    savedDefaultSetup.intParams.Add(new ControlsSetup.IntPair
                    {
                        value = intPair.value,
                        paramType = intPair.paramType
                    });
                    customSetup.intParams.Add(new ControlsSetup.IntPair
                    {
                        value = intPair.value,
                        paramType = intPair.paramType
                    });
                }
            }
        }
    }

    /// <summary>
    /// Reports a change when the counts differ, when a stored mode is missing from ControlsSetup,
    /// or when a stored param is missing or not exactly equal. Params that ControlsSetup has but
    /// the snapshot lacks do not count here; TryLoadNewPhysicsParams adds those.
    /// </summary>
    private bool IsControlsSetupChanged()
    {
        if (inputSettings.defaultUnlockedPhysicsParams.Count != controlsSetup.custom.Count)
        {
            return true;
        }
        foreach (ControlsSetup.Setup customDefaultStoredSetup in inputSettings.defaultUnlockedPhysicsParams)
        {
            ControlsSetup.Setup currentSetup = controlsSetup.custom.Find((ControlsSetup.Setup setup) => setup.steeringMode == customDefaultStoredSetup.steeringMode);
            if (currentSetup == null)
            {
                return true;
            }
            foreach (ControlsSetup.FloatPair storedFloatPair in customDefaultStoredSetup.floatParams)
            {
                ControlsSetup.FloatPair floatPair = currentSetup.floatParams.Find((ControlsSetup.FloatPair floatPairItem) => floatPairItem.paramType == storedFloatPair.paramType);
                if (floatPair == null)
                {
                    return true;
                }
                if (floatPair.value != storedFloatPair.value)
                {
                    return true;
                }
            }
            foreach (ControlsSetup.IntPair storedIntPair in customDefaultStoredSetup.intParams)
            {
                ControlsSetup.IntPair pair = currentSetup.intParams.Find((ControlsSetup.IntPair intPairItem) => intPairItem.paramType == storedIntPair.paramType);
                if (pair == null)
                {
                    return true;
                }
                if (pair.value != storedIntPair.value)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns new pair objects holding only unlocked float params. The snapshot and the custom
    /// setups made from it never share a pair, so editing a custom value leaves the default
    /// untouched.
    /// </summary>
    private static List<ControlsSetup.FloatPair> GetUnlockedFloatParamsCopyFromSetup(ControlsSetup.Setup setup)
    {
        var list = new List<ControlsSetup.FloatPair>();
        foreach (ControlsSetup.FloatPair floatParam in setup.floatParams)
        {
            if (IsUnlockedFloatParam(floatParam))
            {
                list.Add(new ControlsSetup.FloatPair
                {
                    paramType = floatParam.paramType,
                    value = floatParam.value
                });
            }
        }
        return list;
    }

    private static List<ControlsSetup.IntPair> GetUnlockedIntParamsCopyFromSetup(ControlsSetup.Setup setup)
    {
        var list = new List<ControlsSetup.IntPair>();
        foreach (ControlsSetup.IntPair intParam in setup.intParams)
        {
            if (IsUnlockedIntParam(intParam))
            {
                list.Add(new ControlsSetup.IntPair
                {
                    paramType = intParam.paramType,
                    value = intParam.value
                });
            }
        }
        return list;
    }

    /// <summary>
    /// Copies only the unlocked params. Locked ones stay in ControlsSetup and never appear in the
    /// saved lists.
    /// </summary>
    private static ControlsSetup.Setup CopySetup(ControlsSetup.Setup fromSetup)
    {
        return new ControlsSetup.Setup
        {
            steeringMode = fromSetup.steeringMode,
            floatParams = GetUnlockedFloatParamsCopyFromSetup(fromSetup),
            intParams = GetUnlockedIntParamsCopyFromSetup(fromSetup)
        };
    }

    /// <summary>
    /// With a steering mode given, it replaces that mode's custom setup with a fresh copy of its
    /// default and leaves the others alone. If the snapshot has no setup for that mode, nothing
    /// changes. Without a mode, the whole custom list is rebuilt from the snapshot. Nothing happens
    /// while no snapshot exists.
    /// </summary>
    private static void UploadDefaultPhysicsParamsToActual(SteeringMode? targetSteeringMode = null)
    {
        if (inputSettings.defaultUnlockedPhysicsParams == null)
        {
            return;
        }
        if (targetSteeringMode.HasValue)
        {
            ControlsSetup.Setup defaultSetup = inputSettings.defaultUnlockedPhysicsParams.Find((ControlsSetup.Setup setup) => setup.steeringMode == targetSteeringMode);
            if (defaultSetup != null)
            {
                inputSettings.customUnlockedPhysicsParams.RemoveAll((ControlsSetup.Setup setup) => setup.steeringMode == targetSteeringMode);
                ControlsSetup.Setup copiedSetup = CopySetup(defaultSetup);
                inputSettings.customUnlockedPhysicsParams.Add(copiedSetup);
            }
            return;
        }
        inputSettings.customUnlockedPhysicsParams = new List<ControlsSetup.Setup>();
        foreach (ControlsSetup.Setup defaultUnlockedPhysicsParam in inputSettings.defaultUnlockedPhysicsParams)
        {
            ControlsSetup.Setup copiedSetup = CopySetup(defaultUnlockedPhysicsParam);
            inputSettings.customUnlockedPhysicsParams.Add(copiedSetup);
        }
    }

    /// <summary>
    /// Replaces the snapshot with a filtered copy of every ControlsSetup.custom setup. The custom
    /// setups are not touched.
    /// </summary>
    private static void StoreDefaultPhysicsParamsFromControlsSetup()
    {
        inputSettings.defaultUnlockedPhysicsParams = new List<ControlsSetup.Setup>();
        foreach (ControlsSetup.Setup item in controlsSetup.custom)
        {
            ControlsSetup.Setup setup = new ControlsSetup.Setup();
            setup.steeringMode = item.steeringMode;
            setup.floatParams = GetUnlockedFloatParamsCopyFromSetup(item);
            setup.intParams = GetUnlockedIntParamsCopyFromSetup(item);
            inputSettings.defaultUnlockedPhysicsParams.Add(setup);
        }
    }

    /// <summary>
    /// A null pair counts as locked. Otherwise the pair is unlocked when its type appears in
    /// m_unlockedFloatParams.
    /// </summary>
    private static bool IsUnlockedFloatParam(ControlsSetup.FloatPair floatPair)
    {
        if (floatPair == null)
        {
            return false;
        }
        return m_unlockedFloatParams.Exists((ParamFloat floatParam) => floatParam == floatPair.paramType);
    }

    private static bool IsUnlockedIntParam(ControlsSetup.IntPair intPair)
    {
        if (intPair == null)
        {
            return false;
        }
        return m_unlockedIntParams.Exists((ParamInt intParam) => intParam == intPair.paramType);
    }

    /// <summary>
    /// Rebuilds the device rows from the enabled Rewired controllers that the overlay reports as
    /// native platform controllers. AddControllerToSettingsList then drops mice. Recalculating,
    /// scrolling to the top and selecting row 0 are deferred to the end of the frame by
    /// RefreshDevicesList.
    /// </summary>
    private void UpdateListFromControllers()
    {
        if (m_devicesList == null)
        {
            m_devicesList = GetComponentInChildren<SettingsDevicesList>();
        }
        m_devicesList?.Clear();
        foreach (Rewired.Controller controller in Rewired.ReInput.controllers.Controllers)
        {
            if (controller.enabled && Overlay.instance.IsNativePlatformController(controller))
            {
                AddControllerToSettingsList(controller);
            }
        }
        StartCoroutine(RefreshDevicesList());
    }

    protected override void OnDeactivate()
    {
        advancedSettingsList.onChangeSelectedIndex -= OnSelectedItemChanged;
        owner.Hide<UIBackgroundContext>();
        // Saves input settings on every close. Edits made on the advanced page are otherwise only
        // held in memory.
        InputManager.instance.Save();
        InputManager.instance.onDeviceAdd -= OnControllerConnected;
        InputManager.instance.onDeviceRemove -= OnControllerDisconnected;
        InputManager.instance.onChangeActiveDevice -= OnActiveWheelChange;
        // Pushes the current params into ControlsSetup for the last steering mode, so the edits
        // take effect once the screen is gone.
        ControlsSetup.instance.ApplyParams(InputManager.instance.GetLastSteeringMode());
        base.OnDeactivate();
    }

    /// <summary>
    /// Polls the current steering and FX devices each frame. Device rows update their state only on
    /// the frame where either one changes.
    /// </summary>
    private void Update()
    {
        ControllerMetaInfo curSteeringDevice = InputManager.instance.CurSteeringDevice;
        ControllerMetaInfo curFXDevice = InputManager.instance.CurFXDevice;
        if (m_lastController == curSteeringDevice && curFXDevice == m_lastFXController)
        {
            return;
        }
        m_lastController = curSteeringDevice;
        m_lastFXController = curFXDevice;
        foreach (SettingsDeviceItemViewModel item in m_devicesList.items)
        {
            item.UpdateDeviceState();
        }
        m_devicesList.UpdateList();
    }

    /// <summary>
    /// The graph is shown only while the post-process X or Y slider is the selected item.
    /// </summary>
    private void OnSelectedItemChanged()
    {
        BaseListSettingsItem selectedItem = advancedSettingsList.GetSelectedItem();
        description.value = ((selectedItem != null) ? selectedItem.description : null) ?? m_defaultDescription;
        m_postprocessGraph.SetVisible(selectedItem == m_postprocessX || selectedItem == m_postprocessY);
    }

    /// <summary>
    /// Waits for the end of the frame before recalculating the list and selecting the first row.
    /// </summary>
    private IEnumerator RefreshDevicesList()
    {
        yield return new WaitForEndOfFrame();
        m_devicesList.RecalcList();
        m_devicesList.ScrollTo(0);
        m_devicesList.selectedIndex = 0;
    }

    public void ShowBinds(Rewired.Controller controller)
    {
        // Hides the current stack, pushes the binds screen and fills it for the given controller.
        UIInputBindsSettingsContext bindsContext = owner.HideStackAndPush<UIInputBindsSettingsContext>();
        bindsContext.BuildSettingsList(controller);
    }

    /// <summary>
    /// Adds the new device row right away and refreshes every row's name two seconds later through
    /// TimeController.
    /// </summary>
    private void OnControllerConnected(Rewired.Controller controller)
    {
        AddControllerToSettingsList(controller);
        m_devicesList.RecalcList();
        TimeController.AddCallback(2f, UpdateNames);
    }

    private void UpdateNames()
    {
        if (m_devicesList != null)
        {
            foreach (SettingsDeviceItemViewModel item in m_devicesList.items)
            {
                item.UpdateDeviceName();
            }
        }
    }

    private void AddControllerToSettingsList(Rewired.Controller controller)
    {
        if (controller.type == Rewired.ControllerType.Mouse)
        {
            return;
        }
        m_devicesList.AddItem(new SettingsDeviceItemViewModel(this, controller));
    }

    /// <summary>
    /// Rebuilds the list from the remaining controllers first, then also removes any row still
    /// bound to the disconnected controller. When that controller is the T248 or the last steering
    /// device is, the static T248 flag is cleared, so the acceleration override may run again.
    /// </summary>
    private void OnControllerDisconnected(Rewired.Controller controller)
    {
        UpdateListFromControllers();
        int removedIndex = -1;
        for (int i = 0; i < m_devicesList.GetCount(); i++)
        {
            if (m_devicesList[i].device.rewiredController == controller)
            {
                removedIndex = i;
                break;
            }
        }
        if (removedIndex >= 0)
        {
            m_devicesList.RemoveItem(removedIndex);
            m_devicesList.RecalcList();
        }
        if (InputManager.instance.IsThrusmasterT248LastSteeringDeviceOrController(controller))
        {
            m_isThrustmasterT248PrevPlugged = false;
        }
    }

    /// <summary>
    /// Reacts to a change of active device. A null controller or one without meta info is ignored,
    /// and a non-wheel only clears m_isWheelPlugged. A wheel with the same name as last time is
    /// ignored as well. A new wheel updates the Logitech flags, and if the wheel type is shown, it
    /// also reapplies the T248 override and static preset for the new wheel mode. It then reloads
    /// the preset values without moving the cursor and rebuilds the post-process rows.
    /// </summary>
    private void OnActiveWheelChange(Rewired.Controller controller)
    {
        if (controller == null)
        {
            return;
        }
        ControllerMetaInfo metaInfo = ControllerMetaInfoManager.GetMetaInfo(controller);
        if (metaInfo == null)
        {
            return;
        }
        if (metaInfo.deviceType != GameInput.DeviceType.Wheel)
        {
            m_isWheelPlugged = false;
            return;
        }
        if (string.Equals(m_prevWheelControllerName, metaInfo.name))
        {
            return;
        }
        m_prevWheelControllerName = metaInfo.name;
        inputSettings.isLogitechLastSteeringDevice = InputManager.instance.IsControllerLogitechWheel(controller);
        m_isWheelPlugged = true;
        m_isLogitechActiveWheel = inputSettings.isLogitechLastSteeringDevice;
        if (m_currentControllerDeviceType != ControllerDeviceType.Wheel)
        {
            return;
        }
        TryOverrideAccelThrustT248(controller);
        TryApplyNonCustomPresetBySteeringMode(m_isLogitechActiveWheel ? SteeringMode.LogitechWheel : SteeringMode.Wheel, null, controller);
        // The override and preset were just applied, so the InitUnlockedPhysicsParams inside
        // OnWheelPresetChange must not apply them again.
        m_skipAccelOverride = true;
        m_forceSelectWheelPresetItem = false;
        OnWheelPresetChange();
        ReloadPostProcessItems();
    }

    /// <summary>
    /// Removes the X and Y sliders, then runs OnPostProcessChange in forced mode so they are
    /// re-inserted after the toggle only when it is on. Removing first keeps a second copy from
    /// being inserted.
    /// </summary>
    private void ReloadPostProcessItems()
    {
        if (!(advancedSettingsList == null))
        {
            advancedSettingsList.RemoveItem(m_postprocessX);
            advancedSettingsList.RemoveItem(m_postprocessY);
            m_forceUpdatePostProcessItems = true;
            OnPostProcessChange();
            m_forceUpdatePostProcessItems = false;
        }
    }

    /// <summary>
    /// Stores the page index and shows that page's bottom hints. Page 0 offers back, device
    /// settings and the force feedback toggle; page 1 offers back and reset, and selects the first
    /// advanced item. Any other index leaves hints null and logs an error.
    /// </summary>
    public void SwitchCategoryTo(int index)
    {
        categoryIndex.value = index;
        ActionHintData[] hints = null;
        switch (categoryIndex.value)
        {
            case 0:
                hints = new ActionHintData[3]
                {
                    new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                        type = ActionType.NavCancelBtnB,
                        action = NavCancel
                    },
                    new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_goto_device_settings.Localized(),
                        type = ActionType.NavSelectBtnA,
                        action = NavSelect
                    },
                    new ActionHintData
                    {
                        hint = LocalizationKeys.switch_disable_ffb.Localized(),
                        type = ActionType.NavAdditional1BtnY,
                        action = SwitchDisableFFB
                    }
                };
                break;
            case 1:
                hints = new ActionHintData[2]
                {
                    new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                        type = ActionType.NavCancelBtnB,
                        action = NavCancel
                    },
                    new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_reset.Localized(),
                        type = ActionType.NavBtnExpand,
                        action = ResetAdditional
                    }
                };
                if (advancedSettingsList.GetCount() > 0)
                {
                    advancedSettingsList.selectedIndex = 0;
                }
                break;
        }
        if (hints == null)
        {
            Debug.LogError("UIInputSettingsContext >>> Check property values of " + categoryIndex.instanceName + " in prefab");
        }
        else
        {
            ShowBottomPanel(hints);
        }
    }

    public void SwitchToDevicesCategory()
    {
        SwitchCategoryTo(0);
    }

    public void SwitchToDevicesAdvanced()
    {
        SwitchCategoryTo(1);
    }

    public void SwitchPrevPage()
    {
        switcherActions.OnPrevPage();
    }

    public void SwitchNextPage()
    {
        switcherActions.OnNextPage();
    }

    /// <summary>
    /// The controller type is resolved first, so None never reaches the item setup. Items are
    /// initialized before the list is filled, because LoadWheelItems reads m_postprocess.value to
    /// decide whether the X and Y sliders appear.
    /// </summary>
    private void BuildAdvancedInputSettings()
    {
        HandleDeviceTypeSettingChoose();
        InitListSettingsItems();
        LoadListSettingsItems();
    }

    /// <summary>
    /// Shared physics sliders and general items are always initialized. Gamepad and Wheel add their
    /// own items, while Keyboard has none extra.
    /// </summary>
    private void InitListSettingsItems()
    {
        InitUnlockedPhysicsParams();
        InitGeneralItems();
        switch (m_currentControllerDeviceType)
        {
            case ControllerDeviceType.Gamepad:
                InitGamepadItems();
                break;
            case ControllerDeviceType.Wheel:
                InitWheelItems();
                break;
        }
    }

    /// <summary>
    /// Each slider is created and subscribed only once and reused afterwards. The stabilization and
    /// prediction descriptions are rebuilt on every call because their recommended values depend on
    /// the controller type. Then the preset-dependent values and the remaining custom values are
    /// loaded.
    /// </summary>
    private void InitUnlockedPhysicsParams()
    {
        if (m_stabilization == null)
        {
            // Range 0 to 3 in steps of 0.1, shown with one decimal.
            m_stabilization = new TrackListSettingsItem(0f, 3f, 0.1f, "{0:F1}")
            {
                title = LocalizationKeys.settings_input_stabilization.Localized()
            };
            m_stabilization.onChangedValue += OnStabilizationChange;
        }
        string stabilizationDescription = LocalizationKeys.settings_input_recommended_value.Localized();
        stabilizationDescription += ": \n";
        string stabilizationDesc = LocalizationKeys.settings_input_stabilization_desc.Localized();
        switch (m_currentControllerDeviceType)
        {
            case ControllerDeviceType.Keyboard:
                stabilizationDescription = stabilizationDescription + LocalizationKeys.settings_input_keyboard.Localized() + ": 1\n";
                // Keeps the localized description only from after the first "{1}" placeholder; the
                // +3 skips the placeholder's three characters.
                stabilizationDescription += stabilizationDesc.Substring(stabilizationDesc.IndexOf("{1}") + 3);
                break;
            case ControllerDeviceType.Gamepad:
                stabilizationDescription = stabilizationDescription + LocalizationKeys.settings_input_gamepad.Localized() + ": 1\n";
                stabilizationDescription += stabilizationDesc.Substring(stabilizationDesc.IndexOf("{1}") + 3);
                break;
            case ControllerDeviceType.Wheel:
                // For a wheel, the whole localized description is used with both format arguments
                // replaced by spaces.
                stabilizationDescription += LocalizationKeys.settings_input_stabilization_desc.LocalizedFormat(' ', ' ');
                break;
        }
        m_stabilization.description = stabilizationDescription;
        if (m_prediction == null)
        {
            m_prediction = new TrackListSettingsItem(0f, 1f, 0.1f, "{0:F1}")
            {
                title = LocalizationKeys.settings_input_prediction.Localized()
            };
            m_prediction.onChangedValue += OnPredictionChange;
        }
        string predictionDescription = LocalizationKeys.settings_input_prediction_desc.Localized();
        predictionDescription = predictionDescription + "\n\n" + LocalizationKeys.settings_input_recommended_value.Localized() + "\n";
        switch (m_currentControllerDeviceType)
        {
            case ControllerDeviceType.Keyboard:
                predictionDescription = predictionDescription + LocalizationKeys.settings_input_keyboard.Localized() + ": 1";
                break;
            case ControllerDeviceType.Gamepad:
                predictionDescription = predictionDescription + LocalizationKeys.settings_input_gamepad.Localized() + ": 1";
                break;
            case ControllerDeviceType.Wheel:
                predictionDescription = predictionDescription + LocalizationKeys.bind_wheel.Localized() + ": 0 - 0.5";
                break;
        }
        m_prediction.description = predictionDescription;
        if (m_acceleration == null)
        {
            m_acceleration = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_acceleration.Localized(),
                description = LocalizationKeys.settings_input_acceleration_desc.Localized()
            };
            m_acceleration.onChangedValue += OnAccelerationChange;
        }
        if (m_smoothing == null)
        {
            // Whole steps from 0 to 3. OnSmoothingChange casts the value to int for the
            // steerSmoothing param.
            m_smoothing = new TrackListSettingsItem(0f, 3f, 1f, "{0:F0}")
            {
                title = LocalizationKeys.settings_input_smoothing.Localized(),
                description = LocalizationKeys.settings_input_smoothing_desc.Localized()
            };
            m_smoothing.onChangedValue += OnSmoothingChange;
        }
        if (m_inertia == null)
        {
            m_inertia = new TrackListSettingsItem(0f, 2f, 0.1f, "{0:F1}")
            {
                title = LocalizationKeys.settings_input_inertia.Localized(),
                description = LocalizationKeys.settings_input_inertia_desc.Localized()
            };
            m_inertia.onChangedValue += OnInertiaChange;
        }
        if (m_autoCenterPar == null)
        {
            m_autoCenterPar = new TrackListSettingsItem(0f, 1f, 0.1f, "{0:F1}")
            {
                title = LocalizationKeys.settings_input_autocenterpar.Localized()
            };
            m_autoCenterPar.onChangedValue += OnAutoCenterParChange;
        }
        if (m_postprocess == null)
        {
            m_postprocess = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_input_postprocess.Localized(),
                description = LocalizationKeys.settings_input_postprocess_desc.Localized()
            };
            m_postprocess.onChangedValue += OnPostProcessChange;
        }
        if (m_postprocessX == null)
        {
            // X ranges from 0.05 to 0.9 while Y starts at 0. Both use 0.05 steps and two decimals.
            m_postprocessX = new TrackListSettingsItem(0.05f, 0.9f, 0.05f, "{0:F2}")
            {
                title = LocalizationKeys.settings_input_postprocess_x.Localized()
            };
            m_postprocessX.onChangedValue += OnPostProcessXChange;
        }
        if (m_postprocessY == null)
        {
            m_postprocessY = new TrackListSettingsItem(0f, 0.9f, 0.05f, "{0:F2}")
            {
                title = LocalizationKeys.settings_input_postprocess_y.Localized()
            };
            m_postprocessY.onChangedValue += OnPostProcessYChange;
        }
        // Skipped right after a caller has already applied the preset and the T248 override.
        // Otherwise every rebuild reapplies them, so a newly chosen preset gets its auto thrust
        // and thrust set before its values are loaded.
        if (!m_skipAccelOverride)
        {
            TryApplyNonCustomPresetBySteeringMode(GetSteeringModeByCurrentControllerType());
            TryOverrideAccelThrustT248();
        }
        TryLoadValuesToPresetDependentParams();
        LoadValuesToNonPresetDependentParams();
    }

    /// <summary>
    /// Loads the sliders that a static preset can control. It reads the preset's lists for a wheel
    /// on a non-Default preset, and the current custom setup otherwise. It does nothing while the
    /// custom preset was just forced, so the edited values on screen are kept. Running it re-arms
    /// the preset and T248 step for the next InitUnlockedPhysicsParams.
    /// </summary>
    private void TryLoadValuesToPresetDependentParams()
    {
        if (m_customWheelPresetForceSelected)
        {
            return;
        }
        m_skipAccelOverride = false;
        List<ControlsSetup.FloatPair> floatParams = new List<ControlsSetup.FloatPair>();
        List<ControlsSetup.IntPair> intParams = new List<ControlsSetup.IntPair>();
        bool allowAccelOverride = false;
        if (isWheelDeviceTypeStaticPreset)
        {
            floatParams = m_currentStaticWheelPreset.floatParams;
            intParams = m_currentStaticWheelPreset.intParams;
        }
        else
        {
            floatParams = m_currentUsedSetup.floatParams;
            intParams = m_currentUsedSetup.intParams;
            // The automatic acceleration override applies only when a wheel's custom setup is
            // shown, and never once a T248 has been plugged.
            allowAccelOverride = isWheelDeviceType;
        }
        allowAccelOverride = allowAccelOverride && !m_isThrustmasterT248PrevPlugged;
        ControlsSetup.FloatPair thrustPair = null;
        foreach (ControlsSetup.FloatPair floatParam in floatParams)
        {
            if (floatParam.paramType == ParamFloat.tireLimitAssist)
            {
                m_stabilization.value = floatParam.value;
            }
            if (floatParam.paramType == ParamFloat.zeroTransitionTime)
            {
                m_prediction.value = floatParam.value;
            }
            if (floatParam.paramType == ParamFloat.afterZeroSteerApproach)
            {
                m_inertia.value = floatParam.value;
            }
            if (floatParam.paramType == ParamFloat.thrust)
            {
                m_acceleration.value = floatParam.value;
                thrustPair = floatParam;
            }
        }
        foreach (ControlsSetup.IntPair intParam in intParams)
        {
            if (intParam.paramType == ParamInt.steerSmoothing)
            {
                m_smoothing.value = intParam.value;
            }
            // Runs once per wheel kind. If the Wheel or Logitech flag is still false, the int
            // iGearAutoThrust value replaces both the acceleration slider and the saved thrust
            // pair, and the flag is set. For example, with iGearAutoThrust 1 the thrust becomes 1
            // the first time; after that the user's saved thrust is left alone. thrustPair comes
            // from the float loop above, which runs first.
            if (intParam.paramType == ParamInt.iGearAutoThrust && allowAccelOverride)
            {
                if (m_currentUsedSetup.steeringMode == SteeringMode.Wheel && !inputSettings.wheelParams.isThrustAccelOverrided)
                {
                    m_acceleration.value = intParam.value;
                    thrustPair.value = intParam.value;
                    inputSettings.wheelParams.isThrustAccelOverrided = true;
                }
                else if (m_currentUsedSetup.steeringMode == SteeringMode.LogitechWheel && !inputSettings.wheelParams.isLogitechAccelOverrided)
                {
                    m_acceleration.value = intParam.value;
                    thrustPair.value = intParam.value;
                    inputSettings.wheelParams.isLogitechAccelOverrided = true;
                }
            }
        }
    }

    /// <summary>
    /// Loads values that no static preset controls, always from the current custom setup. The
    /// post-process toggle is on only when useElasticity equals 1. Nothing happens while no setup
    /// is selected.
    /// </summary>
    private void LoadValuesToNonPresetDependentParams()
    {
        if (m_currentUsedSetup == null)
        {
            return;
        }
        foreach (ControlsSetup.FloatPair floatParam in m_currentUsedSetup.floatParams)
        {
            if (floatParam.paramType == ParamFloat.limitAssistPXY)
            {
                m_postprocessX.value = floatParam.value;
            }
            if (floatParam.paramType == ParamFloat.limitAssistPXZ)
            {
                m_postprocessY.value = floatParam.value;
            }
            if (floatParam.paramType == ParamFloat.autoCenterParW)
            {
                m_autoCenterPar.value = floatParam.value;
            }
        }
        foreach (ControlsSetup.IntPair intParam in m_currentUsedSetup.intParams)
        {
            if (intParam.paramType == ParamInt.useElasticity)
            {
                m_postprocess.value = intParam.value == 1;
            }
        }
    }

    /// <summary>
    /// Static so other code can call it. It acts only when the given controller, or the last
    /// steering device, is a T248. With needCreateSaveData false it sets the runtime Wheel thrust
    /// in ControlsSetup to 1 and returns. Otherwise it records the T248 in the static flag and,
    /// once per save, sets the saved Wheel thrust to 1. Before doing so it creates the snapshot and
    /// custom lists if they are missing.
    /// </summary>
    public static void TryOverrideAccelThrustT248(Rewired.Controller pluggedController = null, bool needCreateSaveData = true)
    {
        InputManager instance = InputManager.instance;
        InputSettings.Parameters parameters = InputManager.settings.Params;
        if (!InputManager.instance.IsThrusmasterT248LastSteeringDeviceOrController(pluggedController))
        {
            return;
        }
        if (!needCreateSaveData)
        {
            ControlsSetup.instance.OverrideParamFloat(SteeringMode.Wheel, ParamFloat.thrust, 1f);
            return;
        }
        m_isThrustmasterT248PrevPlugged = true;
        // This flag makes the saved override happen only once. Values the user changes afterwards
        // are kept.
        if (parameters.wheelParams.isThrust248AccelParamOverrided)
        {
            return;
        }
        if (parameters.defaultUnlockedPhysicsParams == null)
        {
            StoreDefaultPhysicsParamsFromControlsSetup();
        }
        if (parameters.customUnlockedPhysicsParams == null)
        {
            UploadDefaultPhysicsParamsToActual();
        }
        ControlsSetup.Setup wheelSetup = parameters.customUnlockedPhysicsParams.Find((ControlsSetup.Setup setup) => setup.steeringMode == SteeringMode.Wheel);
        if (wheelSetup == null)
        {
            return;
        }
        ControlsSetup.FloatPair thrustPair = wheelSetup.floatParams.Find((ControlsSetup.FloatPair floatPair) => floatPair.paramType == ParamFloat.thrust);
        if (thrustPair != null)
        {
            thrustPair.value = 1f;
            parameters.wheelParams.isThrust248AccelParamOverrided = true;
        }
    }

    /// <summary>
    /// Fills a static wheel preset's acceleration from the custom setup or the T248 rule. It
    /// returns early unless the mode is a wheel mode and the current preset is not Default. The
    /// preset's iGearAutoThrust becomes 1 for a T248 and otherwise copies the custom setup's value;
    /// the preset's thrust then takes the same number. For example, a custom value of 0 with no
    /// T248 gives thrust 0f, while a T248 gives 1f. These edits change the shared preset objects in
    /// inputSettings.
    /// </summary>
    public static void TryApplyNonCustomPresetBySteeringMode(SteeringMode steeringMode, Action<List<ControlsSetup.FloatPair>, List<ControlsSetup.IntPair>> ApplyPhysics = null, Rewired.Controller pluggedController = null)
    {
        InputSettings.Parameters inputSettings = InputManager.settings.Params;
        List<ControlsSetup.Setup> customUnlockedPhysicsParams = inputSettings.customUnlockedPhysicsParams;
        if (customUnlockedPhysicsParams == null)
        {
            return;
        }
        ControlsSetup.Setup customSetup = customUnlockedPhysicsParams.Find((ControlsSetup.Setup setup) => setup.steeringMode == steeringMode);
        if ((steeringMode != SteeringMode.Wheel && steeringMode != SteeringMode.LogitechWheel) || inputSettings.currentWheelPresetType == WheelPresetType.Default)
        {
            return;
        }
        StaticWheelPreset staticWheelPreset = inputSettings.staticWheelPresets.Find((StaticWheelPreset preset) => preset.wheelPreset == inputSettings.currentWheelPresetType);
        if (staticWheelPreset == null)
        {
            return;
        }
        ControlsSetup.IntPair customAutoThrust = customSetup.intParams.Find((ControlsSetup.IntPair intPair) => intPair.paramType == ParamInt.iGearAutoThrust);
        ControlsSetup.IntPair presetAutoThrust = staticWheelPreset.intParams.Find((ControlsSetup.IntPair intPair) => intPair.paramType == ParamInt.iGearAutoThrust);
        if (presetAutoThrust != null && customAutoThrust != null)
        {
            bool isT248 = false;
            isT248 = (InputManager.instance.IsThrusmasterT248LastSteeringDeviceOrController(pluggedController) || m_isThrustmasterT248PrevPlugged);
            presetAutoThrust.value = (isT248 ? 1 : customAutoThrust.value);
        }
        ControlsSetup.FloatPair thrustPair = staticWheelPreset.floatParams.Find((ControlsSetup.FloatPair floatPair) => floatPair.paramType == ParamFloat.thrust);
        if (thrustPair != null && presetAutoThrust != null)
        {
            thrustPair.value = presetAutoThrust.value;
        }
        // The optional callback receives the preset's own lists, not copies.
        ApplyPhysics?.Invoke(staticWheelPreset.floatParams, staticWheelPreset.intParams);
    }

    /// <summary>
    /// Fills the advanced list in a fixed order: gearbox, clutch, ignition and controller type
    /// first, then the items for the controller type, then the five linearity sliders. Keyboard and
    /// any other type get only prediction and stabilization in the middle.
    /// </summary>
    private void LoadListSettingsItems()
    {
        advancedSettingsList.Clear();
        advancedSettingsList.AddItem(m_gearboxType);
        advancedSettingsList.AddItem(m_clutchType);
        advancedSettingsList.AddItem(m_holdIgnition);
        advancedSettingsList.AddItem(m_controllerType);
        switch (m_currentControllerDeviceType)
        {
            case ControllerDeviceType.Gamepad:
                LoadGamepadItems();
                break;
            case ControllerDeviceType.Wheel:
                LoadWheelItems();
                break;
            default:
                advancedSettingsList.AddItem(m_prediction);
                advancedSettingsList.AddItem(m_stabilization);
                break;
        }
        advancedSettingsList.AddItem(m_steeringLinearity);
        advancedSettingsList.AddItem(m_accLinearity);
        advancedSettingsList.AddItem(m_breakLinearity);
        advancedSettingsList.AddItem(m_handbrakeLinearity);
        advancedSettingsList.AddItem(m_clutchLinearity);
        advancedSettingsList.RecalcList();
    }

    private void LoadGamepadItems()
    {
        advancedSettingsList.AddItem(m_prediction);
        advancedSettingsList.AddItem(m_stabilization);
        advancedSettingsList.AddItem(m_vibration);
        advancedSettingsList.AddItem(m_steeringAssist_Gamepad);
    }

    private void LoadWheelItems()
    {
        advancedSettingsList.AddItem(m_steeringAngle);
        advancedSettingsList.AddItem(m_feedback);
        advancedSettingsList.AddItem(m_autoCenterPar);
        advancedSettingsList.AddItem(m_steeringAssist_Wheel);
        advancedSettingsList.AddItem(m_presetType);
        advancedSettingsList.AddItem(m_prediction);
        advancedSettingsList.AddItem(m_stabilization);
        advancedSettingsList.AddItem(m_smoothing);
        advancedSettingsList.AddItem(m_acceleration);
        advancedSettingsList.AddItem(m_inertia);
        advancedSettingsList.AddItem(m_postprocess);
        // The X and Y sliders are listed only while post-processing is on. OnPostProcessChange
        // inserts or removes them when the toggle flips.
        if (m_postprocess.value)
        {
            advancedSettingsList.AddItem(m_postprocessX);
            advancedSettingsList.AddItem(m_postprocessY);
        }
        advancedSettingsList.AddItem(m_steeringDeadzone);
    }

    /// <summary>
    /// Maps the toggle to AssistV2 or None and saves globals at once, unlike the inputSettings
    /// changes, which are saved on close.
    /// </summary>
    private void OnSteerAssistentWheelChange()
    {
        m_prefs.globals.steeringAssistentWheel = (m_steeringAssist_Wheel.value ? GlobalModel.SteeringAssist.AssistV2 : GlobalModel.SteeringAssist.None);
        m_prefs.globals.Save();
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_steeringAssist_Wheel);
    }

    public void OnSteerAssistentGamepadChange()
    {
        m_prefs.globals.steeringAssistentGamepad = (m_steeringAssist_Gamepad.value ? GlobalModel.SteeringAssist.AssistV2 : GlobalModel.SteeringAssist.None);
        m_prefs.globals.Save();
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_steeringAssist_Gamepad);
    }

    /// <summary>
    /// Switches the page to another controller type. The forced custom flag is cleared first so the
    /// new type's values load normally. The item's index is cast straight to ControllerDeviceType,
    /// and LoadSetupsRefs picks that type's setup before the page is rebuilt.
    /// </summary>
    private void OnControllerTypeChange()
    {
        m_customWheelPresetForceSelected = false;
        m_currentControllerDeviceType = (ControllerDeviceType)m_controllerType.index;
        LoadSetupsRefs();
        BuildAdvancedInputSettings();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_controllerType);
    }

    /// <summary>
    /// Index 0 is automatic. An automatic gearbox also forces an automatic clutch and locks the
    /// clutch item, while a manual gearbox unlocks it again.
    /// </summary>
    private void OnAutomaticGearboxChange()
    {
        bool isAutomatic = m_gearboxType.index == 0;
        inputSettings.automaticGearboxEnabled = isAutomatic;
        if (isAutomatic)
        {
            m_clutchType.index = 0;
            inputSettings.automaticClutchEnabled = true;
            m_clutchType.SetBlockToEditing();
        }
        else
        {
            m_clutchType.SetBlockToEditing(value: false);
        }
        GameEvents.GameSettingsInputUpdate();
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_gearboxType);
    }

    private void OnAutomaticClutchChange()
    {
        bool isAutomatic = m_clutchType.index == 0;
        inputSettings.automaticClutchEnabled = isAutomatic;
        // Manual clutch, index 1, passes true here.
        InputManager.TryShowBindStarterIgnitionMsg(!isAutomatic);
        GameEvents.GameSettingsInputUpdate();
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_clutchType);
    }

    private void OnVibrationChange()
    {
        inputSettings.gamepadParams.vibrationEnabled = m_vibration.value;
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_vibration);
    }

    private void OnHoldIgnitionChange()
    {
        // Index 1 is the cockpit entry and means the ignition must be held.
        bool holdIgnition = m_holdIgnition.index == 1;
        inputSettings.holdIgnition = holdIgnition;
        InputManager.TryShowBindStarterIgnitionMsg(holdIgnition);
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_holdIgnition);
    }

    private void OnFeedbackChange()
    {
        inputSettings.wheelParams.forceFeedback = m_feedback.value;
        advancedSettingsList.UpdateList();
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_feedback);
    }

    /// <summary>
    /// Applies the preset at the item's index as the current preset type. Picking any preset except
    /// Default clears the forced custom flag. The static preset, the setup references and the
    /// physics sliders are then reloaded, and the cursor moves to the preset item only when
    /// m_forceSelectWheelPresetItem allows it.
    /// </summary>
    private void OnWheelPresetChange()
    {
        WheelPresetType newWheelPreset = (WheelPresetType)m_presetType.index;
        if (newWheelPreset != WheelPresetType.Default)
        {
            m_customWheelPresetForceSelected = false;
        }
        inputSettings.currentWheelPresetType = newWheelPreset;
        m_currentStaticWheelPreset = inputSettings.staticWheelPresets.Find((StaticWheelPreset preset) => preset.wheelPreset == newWheelPreset);
        LoadSetupsRefs();
        InitUnlockedPhysicsParams();
        advancedSettingsList.UpdateList();
        if (m_forceSelectWheelPresetItem)
        {
            advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_presetType);
        }
    }

    /// <summary>
    /// The same pattern is shared by prediction, inertia, acceleration and smoothing. On a static
    /// preset, a value that differs from the preset switches to the custom preset, which copies the
    /// values on screen into the custom setup. The value is then snapped to the slider step and,
    /// for the custom preset or a non-wheel, written into the current setup.
    /// </summary>
    private void OnStabilizationChange()
    {
        if (isWheelDeviceTypeStaticPreset)
        {
            TrySetCustomWheelPresetOnEditingParam(ParamFloat.tireLimitAssist, m_stabilization.value);
        }
        m_forceSelectWheelPresetItem = true;
        HandleSliderDiscretizationByTrackItem(m_stabilization);
        if (isWheelDeviceTypeCustomPreset || !isWheelDeviceType)
        {
            TrySetCurrentFloatPairByParamType(ParamFloat.tireLimitAssist, m_stabilization.value);
        }
        advancedSettingsList.UpdateList();
    }

    private void OnPredictionChange()
    {
        if (isWheelDeviceTypeStaticPreset)
        {
            TrySetCustomWheelPresetOnEditingParam(ParamFloat.zeroTransitionTime, m_prediction.value);
        }
        m_forceSelectWheelPresetItem = true;
        HandleSliderDiscretizationByTrackItem(m_prediction);
        if (isWheelDeviceTypeCustomPreset || !isWheelDeviceType)
        {
            TrySetCurrentFloatPairByParamType(ParamFloat.zeroTransitionTime, m_prediction.value);
        }
        advancedSettingsList.UpdateList();
    }

    private void OnInertiaChange()
    {
        if (isWheelDeviceTypeStaticPreset)
        {
            TrySetCustomWheelPresetOnEditingParam(ParamFloat.afterZeroSteerApproach, m_inertia.value);
        }
        m_forceSelectWheelPresetItem = true;
        HandleSliderDiscretizationByTrackItem(m_inertia);
        if (isWheelDeviceTypeCustomPreset || !isWheelDeviceType)
        {
            TrySetCurrentFloatPairByParamType(ParamFloat.afterZeroSteerApproach, m_inertia.value);
        }
        advancedSettingsList.UpdateList();
    }

    private void OnAccelerationChange()
    {
        if (isWheelDeviceTypeStaticPreset)
        {
            TrySetCustomWheelPresetOnEditingParam(ParamFloat.thrust, m_acceleration.value);
        }
        m_forceSelectWheelPresetItem = true;
        HandleSliderDiscretizationByTrackItem(m_acceleration);
        if (isWheelDeviceTypeCustomPreset || !isWheelDeviceType)
        {
            TrySetCurrentFloatPairByParamType(ParamFloat.thrust, m_acceleration.value);
        }
        advancedSettingsList.UpdateList();
    }

    private void OnSmoothingChange()
    {
        if (isWheelDeviceTypeStaticPreset)
        {
            TrySetCustomWheelPresetOnEditingParam(ParamInt.steerSmoothing, (int)m_smoothing.value);
        }
        m_forceSelectWheelPresetItem = true;
        HandleSliderDiscretizationByTrackItem(m_smoothing);
        if (isWheelDeviceTypeCustomPreset || !isWheelDeviceType)
        {
            TrySetCurrentIntPairByParamType(ParamInt.steerSmoothing, (int)m_smoothing.value);
        }
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Not part of any preset. The value reaches the saved setup only when a wheel mode is
    /// selected.
    /// </summary>
    private void OnAutoCenterParChange()
    {
        HandleSliderDiscretizationByTrackItem(m_autoCenterPar);
        if (isWheelDeviceType)
        {
            TrySetCurrentFloatPairByParamType(ParamFloat.autoCenterParW, m_autoCenterPar.value);
        }
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Writes the toggle into the useElasticity pair as 1 or 0, searching the current setup for
    /// that pair if the cache holds another type. The X and Y sliders are inserted right after the
    /// toggle or removed only when the state flips, or when forced. For example, with the toggle at
    /// index 12, X lands at 13 and Y at 14.
    /// </summary>
    private void OnPostProcessChange()
    {
        if (m_currentIntPair == null || m_currentIntPair.paramType != ParamInt.useElasticity)
        {
            m_currentIntPair = m_currentUsedSetup.intParams.Find((ControlsSetup.IntPair intPair) => intPair.paramType == ParamInt.useElasticity);
        }
        bool wasEnabled = m_currentIntPair.value == 1;
        m_currentIntPair.value = (m_postprocess.value ? 1 : 0);
        m_postprocessGraph.DrawGraph(m_postprocessX.value, m_postprocessY.value);
        advancedSettingsList.UpdateList();
        if (wasEnabled != m_postprocess.value || m_forceUpdatePostProcessItems)
        {
            if (m_postprocess.value)
            {
                int index = advancedSettingsList.IndexOf(m_postprocess);
                advancedSettingsList.InsertItem(++index, m_postprocessX);
                advancedSettingsList.InsertItem(++index, m_postprocessY);
            }
            else
            {
                advancedSettingsList.RemoveItem(m_postprocessX);
                advancedSettingsList.RemoveItem(m_postprocessY);
            }
            advancedSettingsList.ApplyChangeList();
            if (!m_forceUpdatePostProcessItems)
            {
                advancedSettingsList.ScrollTo(m_postprocess);
            }
        }
        if (!m_forceUpdatePostProcessItems)
        {
            advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_postprocess);
        }
    }

    /// <summary>
    /// Always written to the current setup, since no preset controls the post-process curve. The
    /// graph is redrawn with both values.
    /// </summary>
    private void OnPostProcessXChange()
    {
        HandleSliderDiscretizationByTrackItem(m_postprocessX);
        TrySetCurrentFloatPairByParamType(ParamFloat.limitAssistPXY, m_postprocessX.value);
        m_postprocessGraph.DrawGraph(m_postprocessX.value, m_postprocessY.value);
        advancedSettingsList.UpdateList();
    }

    private void OnPostProcessYChange()
    {
        HandleSliderDiscretizationByTrackItem(m_postprocessY);
        TrySetCurrentFloatPairByParamType(ParamFloat.limitAssistPXZ, m_postprocessY.value);
        m_postprocessGraph.DrawGraph(m_postprocessX.value, m_postprocessY.value);
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Switches to the custom preset only when the static preset has this param and the new value
    /// differs from it. An equal value, a missing param or no current preset changes nothing.
    /// </summary>
    private void TrySetCustomWheelPresetOnEditingParam(ParamInt targetParamInt, int value)
    {
        if (m_currentStaticWheelPreset == null)
        {
            return;
        }
        ControlsSetup.IntPair presetPair = m_currentStaticWheelPreset.intParams.Find((ControlsSetup.IntPair intPair) => intPair.paramType == targetParamInt);
        if (presetPair != null && !Mathf.Approximately(presetPair.value, value))
        {
            ForceSetCustomWheelPreset();
        }
    }

    private void TrySetCustomWheelPresetOnEditingParam(ParamFloat targetParamFloat, float value)
    {
        if (m_currentStaticWheelPreset == null)
        {
            return;
        }
        ControlsSetup.FloatPair presetPair = m_currentStaticWheelPreset.floatParams.Find((ControlsSetup.FloatPair floatPair) => floatPair.paramType == targetParamFloat);
        if (presetPair != null && !Mathf.Approximately(presetPair.value, value))
        {
            ForceSetCustomWheelPreset();
        }
    }

    /// <summary>
    /// Moves to the custom preset after an edit. It sets index 0 and the forced flag, so the reload
    /// keeps the sliders as shown. It then calls every preset-dependent handler, which, with a
    /// custom preset now active, writes each slider value into the custom setup. For example, on a
    /// preset with stabilization 1.5, dragging it to 1.6 also copies that preset's prediction,
    /// smoothing, acceleration and inertia into the custom setup.
    /// </summary>
    private void ForceSetCustomWheelPreset()
    {
        if (!(m_presetType == null))
        {
            m_customWheelPresetForceSelected = true;
            m_presetType.index = 0;
            m_forceSelectWheelPresetItem = false;
            OnWheelPresetChange();
            OnPredictionChange();
            OnStabilizationChange();
            OnSmoothingChange();
            OnAccelerationChange();
            OnInertiaChange();
        }
    }

    /// <summary>
    /// Snaps a slider value to the nearest whole number of steps; a zero step is skipped to avoid
    /// dividing by zero. For example, 0.37 with step 0.1 gives 3.7 steps, rounded to 4, so the
    /// value becomes 0.4. Mathf.RoundToInt sends halves to the even neighbour.
    /// </summary>
    private void HandleSliderDiscretizationByTrackItem(TrackListSettingsItem trackListSettingsItem)
    {
        if (trackListSettingsItem != null && !Mathf.Approximately(trackListSettingsItem.step, 0f))
        {
            float steps = trackListSettingsItem.value / trackListSettingsItem.step;
            if (steps != Math.Truncate(steps))
            {
                trackListSettingsItem.value = Mathf.RoundToInt(steps) * trackListSettingsItem.step;
            }
        }
    }

    /// <summary>
    /// Reuses the cached pair when its type matches and otherwise searches m_currentUsedSetup. If
    /// the setup has no pair of that type, the value is dropped without an error.
    /// </summary>
    private void TrySetCurrentIntPairByParamType(ParamInt targetParamInt, int value)
    {
        if (m_currentIntPair == null || m_currentIntPair.paramType != targetParamInt)
        {
            m_currentIntPair = m_currentUsedSetup.intParams.Find((ControlsSetup.IntPair intPair) => intPair.paramType == targetParamInt);
        }
        if (m_currentIntPair != null)
        {
            m_currentIntPair.value = value;
        }
    }

    private void TrySetCurrentFloatPairByParamType(ParamFloat targetParamFloat, float value)
    {
        if (m_currentFloatPair == null || m_currentFloatPair.paramType != targetParamFloat)
        {
            m_currentFloatPair = m_currentUsedSetup.floatParams.Find((ControlsSetup.FloatPair floatPair) => floatPair.paramType == targetParamFloat);
        }
        if (m_currentFloatPair != null)
        {
            m_currentFloatPair.value = value;
        }
    }

    /// <summary>
    /// The handler the feedback slider is subscribed to; it writes the slider value into the wheel
    /// params.
    /// </summary>
    private void OnForceFeedBackChange()
    {
        inputSettings.wheelParams.forceFeedback = m_feedback.value;
        advancedSettingsList.UpdateList();
    }

    private void OnSteeringDeadzoneChange()
    {
        inputSettings.wheelParams.steeringDeadzone = m_steeringDeadzone.value;
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Shared by all five linearity sliders. Each change copies every slider back, so the handler
    /// does not need to know which one moved.
    /// </summary>
    private void OnLinearityChange()
    {
        inputSettings.steeringLinearity = m_steeringLinearity.value;
        inputSettings.steeringLinearity = m_steeringLinearity.value;
        inputSettings.accLinearity = m_accLinearity.value;
        inputSettings.brakeLinearity = m_breakLinearity.value;
        inputSettings.clutchLinearity = m_clutchLinearity.value;
        inputSettings.handbrakeLinearity = m_handbrakeLinearity.value;
        advancedSettingsList.UpdateList();
    }

    /// <summary>
    /// Converts the item's index into an angle through m_steerAngleValue. If the wheel's
    /// DirectInput feedback cannot take the chosen range, a message asks for calibration.
    /// </summary>
    private void OnChangeSteeringAngle()
    {
        inputSettings.wheelParams.steeringWheelAngle = m_steerAngleValue[m_steeringAngle.index];
        advancedSettingsList.UpdateList();
        if (DependencyInjector.Resolve<WheelForceFeedbackSupport>().currentFeedbackSystem is DirectInputFeedback directInputFeedback && !directInputFeedback.IsWheelAngleRangeSupported())
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.input_settings_need_wheel_calibration.Localized());
        }
        advancedSettingsList.selectedIndex = advancedSettingsList.IndexOf(m_steeringAngle);
    }

    /// <summary>
    /// Asks for confirmation. The first callback, paired with Cancel, does nothing. The second,
    /// paired with Ok, resets the settings for the current controller type, rebuilds the page and
    /// saves both globals and input settings.
    /// </summary>
    public void ResetAdditional()
    {
        UIMessageBox.ShowQuestion(LocalizationKeys.dyno_ask_reset_all_to_defaults.Localized(), delegate
        {
        }, LocalizationKeys.Cancel.Localized(), delegate
        {
            ResetParamsBySelectedDevice(m_currentControllerDeviceType);
            BuildAdvancedInputSettings();
            if (advancedSettingsList.GetCount() > 0)
            {
                advancedSettingsList.selectedIndex = 0;
            }
            m_prefs.globals.Save();
            InputManager.instance.Save();
            GameEvents.GameSettingsInputUpdate();
        }, LocalizationKeys.Ok.Localized());
    }

    /// <summary>
    /// Replaces Params with a fresh instance, so any field not restored here, including gearbox,
    /// clutch, ignition and linearity, returns to its default. The physics lists, static presets,
    /// Logitech flag and clutch callback are carried over. Each device type then keeps the other
    /// devices' param groups and resets only its own. The steering assist for gamepad or wheel is
    /// reset as well, and only this steering mode's custom physics are restored from the snapshot.
    /// </summary>
    private void ResetParamsBySelectedDevice(ControllerDeviceType controllerDeviceType)
    {
        InputSettings.GamepadParams gamepadParams = inputSettings.gamepadParams;
        InputSettings.WheelParams wheelParams = inputSettings.wheelParams;
        List<ControlsSetup.Setup> defaultUnlockedPhysicsParams = inputSettings.defaultUnlockedPhysicsParams;
        List<ControlsSetup.Setup> customUnlockedPhysicsParams = inputSettings.customUnlockedPhysicsParams;
        List<StaticWheelPreset> staticWheelPresets = inputSettings.staticWheelPresets;
        bool isLogitechLastSteeringDevice = inputSettings.isLogitechLastSteeringDevice;
        Action<bool> autoClutchChanged = inputSettings.autoClutchChanged;
        InputManager.settings.Params = new InputSettings.Parameters();
        inputSettings.autoClutchChanged = autoClutchChanged;
        inputSettings.defaultUnlockedPhysicsParams = defaultUnlockedPhysicsParams;
        inputSettings.customUnlockedPhysicsParams = customUnlockedPhysicsParams;
        inputSettings.staticWheelPresets = staticWheelPresets;
        inputSettings.isLogitechLastSteeringDevice = isLogitechLastSteeringDevice;
        switch (controllerDeviceType)
        {
            case ControllerDeviceType.Keyboard:
                inputSettings.gamepadParams = gamepadParams;
                inputSettings.wheelParams = wheelParams;
                break;
            case ControllerDeviceType.Gamepad:
                inputSettings.wheelParams = wheelParams;
                m_prefs.globals.steeringAssistentGamepad = GlobalModel.SteeringAssist.AssistV2;
                break;
            case ControllerDeviceType.Wheel:
                {
                    Action steeringWheelAngleChanged = wheelParams.SteeringWheelAngleChanged;
                    inputSettings.gamepadParams = gamepadParams;
                    m_prefs.globals.steeringAssistentWheel = GlobalModel.SteeringAssist.None;
                    // The fresh wheel params lose the angle-change callback, so it is copied back
                    // from the old object.
                    inputSettings.wheelParams.SteeringWheelAngleChanged = steeringWheelAngleChanged;
                    if (GetSteeringModeByCurrentControllerType() == SteeringMode.LogitechWheel)
                    {
                        inputSettings.wheelParams.isThrust248AccelParamOverrided = wheelParams.isThrust248AccelParamOverrided;
                    }
                    break;
                }
        }
        // Cleared so the rebuild after the reset loads preset values again.
        m_customWheelPresetForceSelected = false;
        UploadDefaultPhysicsParamsToActual(GetSteeringModeByCurrentControllerType());
        LoadSetupsRefs();
    }

    /// <summary>
    /// The list order must match ControllerDeviceType, because the index and the enum are cast to
    /// each other here and in OnControllerTypeChange.
    /// </summary>
    private void InitControllerSettingItem()
    {
        if (m_controllerType == null)
        {
            m_controllerType = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_input_controller_type.Localized()
            };
            m_controllerType.list.AddRange(new string[3]
            {
                LocalizationKeys.settings_input_keyboard.Localized(),
                LocalizationKeys.settings_input_gamepad.Localized(),
                LocalizationKeys.bind_wheel.Localized()
            });
            m_controllerType.onChangedValue += OnControllerTypeChange;
        }
        m_controllerType.index = (int)m_currentControllerDeviceType;
    }

    private void InitGeneralItems()
    {
        InitControllerSettingItem();
        if (m_gearboxType == null)
        {
            m_gearboxType = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_input_gearbox_type.Localized()
            };
            m_gearboxType.list.AddRange(new string[2]
            {
                LocalizationKeys.settings_input_gearbox_auto.Localized(),
                LocalizationKeys.settings_input_gearbox_manual.Localized()
            });
            m_gearboxType.onChangedValue += OnAutomaticGearboxChange;
        }
        // Index 0 is automatic for the gearbox, clutch and ignition items, and index 1 for
        // ignition means hold.
        m_gearboxType.index = (inputSettings.automaticGearboxEnabled ? 0 : 1);
        if (m_clutchType == null)
        {
            m_clutchType = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_input_clutch_type.Localized()
            };
            m_clutchType.list.AddRange(new string[2]
            {
                LocalizationKeys.settings_input_clutch_auto.Localized(),
                LocalizationKeys.settings_input_clutch_manual.Localized()
            });
            m_clutchType.onChangedValue += OnAutomaticClutchChange;
        }
        // The same rule as OnAutomaticGearboxChange: an automatic gearbox forces an automatic
        // clutch and locks the clutch item.
        if (inputSettings.automaticGearboxEnabled)
        {
            m_clutchType.index = 0;
            inputSettings.automaticClutchEnabled = true;
            m_clutchType.SetBlockToEditing();
        }
        else
        {
            m_clutchType.index = (inputSettings.automaticClutchEnabled ? 0 : 1);
        }
        if (m_holdIgnition == null)
        {
            m_holdIgnition = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_input_ignition_type.Localized()
            };
            m_holdIgnition.list.AddRange(new string[2]
            {
                LocalizationKeys.settings_input_ignition_simplified.Localized(),
                LocalizationKeys.settings_input_ignition_cockpit.Localized()
            });
            m_holdIgnition.onChangedValue += OnHoldIgnitionChange;
        }
        m_holdIgnition.index = (inputSettings.holdIgnition ? 1 : 0);
        if (m_steeringLinearity == null)
        {
            m_steeringLinearity = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_wheelLinearity.Localized()
            };
            m_steeringLinearity.onChangedValue += OnLinearityChange;
        }
        m_steeringLinearity.value = inputSettings.steeringLinearity;
        if (m_accLinearity == null)
        {
            m_accLinearity = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_accLinearity.Localized()
            };
            m_accLinearity.onChangedValue += OnLinearityChange;
        }
        m_accLinearity.value = inputSettings.accLinearity;
        if (m_breakLinearity == null)
        {
            m_breakLinearity = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_brakeLinearity.Localized()
            };
            m_breakLinearity.onChangedValue += OnLinearityChange;
        }
        m_breakLinearity.value = inputSettings.brakeLinearity;
        if (m_handbrakeLinearity == null)
        {
            m_handbrakeLinearity = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_handbrakeLinearity.Localized()
            };
            m_handbrakeLinearity.onChangedValue += OnLinearityChange;
        }
        m_handbrakeLinearity.value = inputSettings.handbrakeLinearity;
        if (m_clutchLinearity == null)
        {
            m_clutchLinearity = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_clutchLinearity.Localized()
            };
            m_clutchLinearity.onChangedValue += OnLinearityChange;
        }
        m_clutchLinearity.value = inputSettings.clutchLinearity;
    }

    private void InitGamepadItems()
    {
        if (m_steeringAssist_Gamepad == null)
        {
            string assistTitle = LocalizationKeys.settings_controls_st_assist_gamepad_xbox.Localized();
            m_steeringAssist_Gamepad = new ToggleListSettingsItem
            {
                title = assistTitle
            };
            m_steeringAssist_Gamepad.onChangedValue += OnSteerAssistentGamepadChange;
        }
        // The toggle is on only for AssistV2; any other value shows as off.
        m_steeringAssist_Gamepad.value = (m_prefs.globals.steeringAssistentGamepad == GlobalModel.SteeringAssist.AssistV2);
        if (m_vibration == null)
        {
            string title = LocalizationKeys.settings_input_vibration_xbox.Localized();
            m_vibration = new ToggleListSettingsItem
            {
                title = title
            };
            m_vibration.onChangedValue += OnVibrationChange;
        }
        m_vibration.value = inputSettings.gamepadParams.vibrationEnabled;
    }

    /// <summary>
    /// Creates the wheel-only items once and sets them from inputSettings on every call. The preset
    /// item's index is the int value of the preset type. The steering angle item lists each
    /// ESteeringWheelAngle value as an int, and the saved angle is selected by a matching search.
    /// </summary>
    private void InitWheelItems()
    {
        if (m_presetType == null)
        {
            m_presetType = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_input_preset_type.Localized()
            };
            m_presetType.list.AddRange(new string[3]
            {
                LocalizationKeys.settings_input_preset_custom.Localized(),
                LocalizationKeys.settings_input_preset_beginner.Localized(),
                LocalizationKeys.settings_input_preset_pro.Localized()
            });
            m_presetType.onChangedValue += OnWheelPresetChange;
        }
        m_presetType.index = (int)inputSettings.currentWheelPresetType;
        if (m_steeringAssist_Wheel == null)
        {
            m_steeringAssist_Wheel = new ToggleListSettingsItem
            {
                title = LocalizationKeys.settings_controls_st_assist_wheel_as_gamepad.Localized()
            };
            m_steeringAssist_Wheel.onChangedValue += OnSteerAssistentWheelChange;
        }
        m_steeringAssist_Wheel.value = (m_prefs.globals.steeringAssistentWheel == GlobalModel.SteeringAssist.AssistV2);
        if (m_steeringAngle == null)
        {
            m_steeringAngle = new SwitchListSettingsItem
            {
                title = LocalizationKeys.settings_game_steer_w_angle.Localized()
            };
            m_steerAngleValue = (ESteeringWheelAngle[])Enum.GetValues(typeof(ESteeringWheelAngle));
            foreach (ESteeringWheelAngle angle in m_steerAngleValue)
            {
                m_steeringAngle.list.Add((int)angle);
            }
            m_steeringAngle.onChangedValue += OnChangeSteeringAngle;
        }
        // On a match, the handler runs at once to apply the angle and its calibration check. If no
        // value matches, the index stays as it was.
        for (int i = 0; i < m_steerAngleValue.Length; i++)
        {
            if (m_steerAngleValue[i] == inputSettings.wheelParams.steeringWheelAngle)
            {
                m_steeringAngle.index = i;
                OnChangeSteeringAngle();
                break;
            }
        }
        if (m_feedback == null)
        {
            m_feedback = new TrackListSettingsItem(0f, 1f, 0.01f, "{0:F2}")
            {
                title = LocalizationKeys.settings_input_feedback.Localized()
            };
            m_feedback.onChangedValue += OnForceFeedBackChange;
        }
        m_feedback.value = inputSettings.wheelParams.forceFeedback;
        if (m_steeringDeadzone == null)
        {
            m_steeringDeadzone = new TrackListSettingsItem(0f, 1f, 0.1f)
            {
                title = LocalizationKeys.settings_input_wheeldeadzone.Localized()
            };
            m_steeringDeadzone.onChangedValue += OnSteeringDeadzoneChange;
        }
        m_steeringDeadzone.value = inputSettings.wheelParams.steeringDeadzone;
    }

    /// <summary>
    /// Closes the screen. Inside the garage state it also reopens the main menu's settings view.
    /// </summary>
    public void NavCancel()
    {
        Hide();
        if (States.mainCurrent is GarageGUIState)
        {
            UIMainMenuContext mainMenuContext = (States.mainCurrent as GarageGUIState).contextOwner.Get<UIMainMenuContext>();
            if (mainMenuContext != null)
            {
                mainMenuContext.OnSwitchToSettings();
            }
        }
    }

    public void NavSelect()
    {
        // Works only on the devices page and acts on the selected device row.
        if (categoryIndex.value <= 0)
        {
            m_devicesList[m_devicesList.selectedIndex].OnMissClick();
        }
    }

    /// <summary>
    /// Flips force feedback off or on for the selected device and refreshes its row; it does
    /// nothing on the advanced page.
    /// </summary>
    private void SwitchDisableFFB()
    {
        if (categoryIndex.value <= 0)
        {
            SettingsDeviceItemViewModel selectedItem = m_devicesList[m_devicesList.selectedIndex];
            InputManager.instance.SetDeviceDisableFFB(selectedItem.device, !selectedItem.device.disableFFB);
            selectedItem.UpdateDeviceState();
            m_devicesList.UpdateList();
        }
    }

    [GameHotkey(ActionType.NavNextPage, false, false)]
    public void OnSwitchNextPage()
    {
        switcherActions.OnNextPage();
    }

    [GameHotkey(ActionType.NavPrevPage, false, false)]
    public void OnSwitchPrevPage()
    {
        switcherActions.OnPrevPage();
    }

    /// <summary>
    /// Bound to NavDown. It moves to the next row, index plus one, and stops at the last row of the
    /// active page.
    /// </summary>
    [GameHotkey(ActionType.NavDown, false, true)]
    public void NavigateListUp()
    {
        switch (categoryIndex.value)
        {
            case 0:
                m_devicesList.selectedIndex++;
                if (m_devicesList.selectedIndex >= m_devicesList.GetCount())
                {
                    m_devicesList.selectedIndex = m_devicesList.GetCount() - 1;
                }
                break;
            case 1:
                NavigateAdvancedUp();
                break;
        }
    }

    /// <summary>
    /// Bound to NavUp. It moves to the previous row and stops at index 0.
    /// </summary>
    [GameHotkey(ActionType.NavUp, false, true)]
    public void NavigateListDown()
    {
        switch (categoryIndex.value)
        {
            case 0:
                m_devicesList.selectedIndex--;
                if (m_devicesList.selectedIndex < 0)
                {
                    m_devicesList.selectedIndex = 0;
                }
                break;
            case 1:
                NavigateAdvancedDown();
                break;
        }
    }

    [GameHotkey(ActionType.NavLeft, false, true)]
    public void NavigateLeft()
    {
        if (categoryIndex.value == 1)
        {
            NavigateAdvancedLeft();
        }
    }

    [GameHotkey(ActionType.NavRight, false, true)]
    public void NavigateRight()
    {
        if (categoryIndex.value == 1)
        {
            NavigateAdvancedRight();
        }
    }

    /// <summary>
    /// An empty list gets index -1, which the left and right handlers treat as no selection.
    /// Otherwise the index goes up by one and is clamped to the last item.
    /// </summary>
    private void NavigateAdvancedUp()
    {
        if (advancedSettingsList != null)
        {
            if (advancedSettingsList.GetCount() == 0)
            {
                advancedSettingsList.selectedIndex = -1;
                return;
            }
            advancedSettingsList.selectedIndex++;
            if (advancedSettingsList.selectedIndex >= advancedSettingsList.GetCount())
            {
                advancedSettingsList.selectedIndex = advancedSettingsList.GetCount() - 1;
            }
        }
    }

    private void NavigateAdvancedDown()
    {
        if (advancedSettingsList != null)
        {
            if (advancedSettingsList.GetCount() == 0)
            {
                advancedSettingsList.selectedIndex = -1;
                return;
            }
            advancedSettingsList.selectedIndex--;
            if (advancedSettingsList.selectedIndex < 0)
            {
                advancedSettingsList.selectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Steps the selected item to its previous value and redraws the list. With no selection only
    /// the redraw happens.
    /// </summary>
    private void NavigateAdvancedLeft()
    {
        if (advancedSettingsList != null)
        {
            if (advancedSettingsList.selectedIndex > -1)
            {
                advancedSettingsList.items[advancedSettingsList.selectedIndex].PrevValue();
            }
            advancedSettingsList.UpdateList();
        }
    }

    private void NavigateAdvancedRight()
    {
        if (advancedSettingsList != null)
        {
            if (advancedSettingsList.selectedIndex > -1)
            {
                advancedSettingsList.items[advancedSettingsList.selectedIndex].NextValue();
            }
            advancedSettingsList.UpdateList();
        }
    }
}
