/*
 * Keeps a single scene-wide input component that turns Rewired controllers into per-device binding
 * profiles, evaluates those bindings into per-action values, and routes vibration and force
 * feedback to whichever device is steering. Awake builds the action table, lists the connected
 * controllers under "hardwareName#n" profile keys, loads the JSON settings and calls UpdateBinds,
 * which binds each native controller's profile into one flat bind array and hands the binds out to
 * their actions. Each fixed tick (or each frame while time is paused) UpdateActions clears the
 * actions, updates every bind and applies the results. Query methods then read the action table by
 * casting ActionType to an index, and may fall back to a paired duplicate action. Update follows
 * the latest steering bind to pick the steering device and the effect device, while static state
 * holds a single input-lock owner and a short click-effect block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using GameOverlay;
using Rewired;
using Rewired.Platforms.XboxOne;
using SimpleJSON;
using DI;
using Core;
using UnityEngine;
using UnityEngine.UI;

using Rewired.ControllerExtensions;
using Pool;
using Core.Settings;
using Utility;

namespace GameInput
{
    /// <summary>
    /// Singleton MonoBehaviour; Awake stores itself in instance, and the static helpers that use
    /// instance (TryShowBindStarterIgnitionMsg, IsSupportFFB, IsWheelConnected) depend on that
    /// having run.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awakened component; never cleared in the code shown,
        /// so it can still point to a destroyed object.
        /// </summary>
        public static InputManager instance { get; private set; }

        /// <summary>
        /// Shared binding settings. LoadConfig parses into this object and replaces it with a fresh
        /// InputSettings if parsing throws. Its devices dictionary is keyed by the profile names
        /// stored as values in activeControllers.
        /// </summary>
        public static InputSettings settings = new InputSettings();

        /// <summary>
        /// Only IsInputLocked reads this; while it is true that method reports input as locked.
        /// </summary>
        public static bool steamOverlayActive { private get; set; } = false;

        /// <summary>
        /// Set only when UpdateLastSteeringDevice switches to a new steering device: true when the
        /// bind that caused the switch is not a BindButtonElement. GetLastSteeringMode reports Axis
        /// when this is true and the device is not a wheel.
        /// </summary>
        public bool isLastSteeringIsAxis {get; private set;}

        /// <summary>
        /// Resolved through DependencyInjector in Awake. StopAllInputFX, EnableAllInputFX and
        /// UpdateFXDevice call it without a null check, so they need Awake to have run first.
        /// </summary>
        private WheelForceFeedbackSupport m_wheelFeedback;
        public bool dbgLogActions = false;
        public GameObject dbgInpugInfo;
        private GameObject m_dbgInpugInfoInstance;
        /// <summary>
        /// Flat list of every bind from every bound profile, buttons first and then axes for each
        /// controller. UpdateBinds rebuilds it, PreDisconnectController drops the binds of the
        /// controller being disconnected, and UpdateActions calls Update on each entry every tick.
        /// </summary>
        private BindElement[] m_activeBinds = new BindElement[0];
        
        /// <summary>
        /// Typed subsets of m_activeBinds, rebuilt by RecalculateButtonsAndAxises. UpdateActions
        /// applies only the button subset directly; axis values reach the actions through
        /// ApplyAxis.
        /// </summary>
        private BindButtonElement[] m_activeBindButtons = new BindButtonElement[0];
        private BindAxisElement[] m_activeBindAxises = new BindAxisElement[0];
        
        /// <summary>
        /// Indexed by (int)ActionType and gives a second action to try when the first is not
        /// active. InitActionDublicates fills it for the four Navigate directions, which fall back
        /// to their NavDPad counterparts.
        /// </summary>
        private ActionType[] m_duplicateActions;

        /// <summary>
        /// Indexed directly by (int)ActionType in every query, with no bounds check except in
        /// GetLastActiveBindByAction, so entry i must be the action for enum value i.
        /// CheckActionsCorrectness checks this in the editor.
        /// </summary>
        private Action[] m_actions = new Action[0];
        private List<Joystick> m_vibroControllers = new List<Joystick>();
        private Joystick m_currentVibroController;
        /// <summary>
        /// PlayImpactVibro doubles its argument: PlayImpactVibro(0.5f) stores an impulse of 1.0.
        /// </summary>
        private const float VIBRO_IMPACT_IMPULSE_FACTOR = 2f;
        /// <summary>
        /// Fade is in impulse units per second. An impulse of 1.0 falls below the 0.05 cutoff after
        /// about (1.0 - 0.05) / 3 ≈ 0.32 s of frames.
        /// </summary>
        private const float VIBRO_IMPACT_IMPULSE_FADE = 3f;
        private float m_impactVibroImpulse;

        /// <summary>
        /// Sustained motor levels set by PlayVibro. They stay until PlayVibro or StopAllVibro
        /// changes them, and UpdateVibroEffects sends them to the device each frame.
        /// </summary>
        private float m_currentVibroValueL;
        private float m_currentVibroValueR;
        /// <summary>
        /// Cleared by StopAllInputFX and set again by EnableAllInputFX. While false, UpdateFXDevice
        /// does not move vibration or feedback to a new device.
        /// </summary>
        private bool m_isFXEnabled = true;
        /// <summary>
        /// Backing field for CurSteeringDevice. Assign through the property so that
        /// m_CurSteeringDeviceType stays in step with it.
        /// </summary>
        private ControllerMetaInfo m_curSteeringDevice;
        public ControllerMetaInfo CurSteeringDevice {
            get {
                return m_curSteeringDevice;
            }
            private set {
                m_curSteeringDevice = value;
                // Caches the device type; a null device maps to DeviceType.Unknown, which makes
                // every wheel check fail.
                m_CurSteeringDeviceType = m_curSteeringDevice != null ? m_curSteeringDevice.deviceType : DeviceType.Unknown;
            }
        }

        /// <summary>
        /// Device currently chosen for vibration or force feedback; null when none has been chosen.
        /// GetCurrentSteeringDeviceType prefers its type over the steering device's type.
        /// </summary>
        private ControllerMetaInfo m_curFXDevice;
        public ControllerMetaInfo CurFXDevice {
            get {
                return m_curFXDevice;
            }
            set {
                m_curFXDevice = value;
            }
        }

        private DeviceType m_CurSteeringDeviceType;

        public DeviceType CurSteeringDeviceType => m_CurSteeringDeviceType;

        /// <summary>
        /// Awake sets -1 and UpdateControllers increments it first, so the first controller list is
        /// generation 0. Callers can compare generations to tell when the list was rebuilt.
        /// </summary>
        public int controllersListGeneration { get; private set; }

        // if true - duplicate actions will be ignored in IsActionPressed, IsActionReleased and IsActionHold functions
        public bool ignoreDuplicateActions { get; set; }

        /// <summary>
        /// Maps each enabled controller to its profile key "hardwareName#n", where n counts
        /// controllers that share a hardware name in enumeration order. Two identical pads give
        /// "Pad#1" and "Pad#2". Rebuilt by UpdateControllers.
        /// </summary>
        public readonly Dictionary<Controller, string> activeControllers = new Dictionary<Controller, string>();

        /// <summary>
        /// Updated by OnDeviceChanged and OnAddedController and cleared by OnControllerRelease;
        /// Update reads it again from Rewired while it is null.
        /// </summary>
        public Controller lastController { get; private set; }
        public System.Action<Controller> onDeviceAdd;			//CONTROLLER ADDED to the system.
        public System.Action<Controller> onDeviceRemove;        //CONTROLLER REMOVED from the system.
        /// <summary>
        /// Together with lastActionDevice, this is written as a side effect of GetActionValue and
        /// the IsAction* queries. It describes the last action queried, not the last physical
        /// input.
        /// </summary>
        public bool lastActionByButton;

        public DeviceType lastActionDevice = DeviceType.Unknown;

        [Header("Input FX Params")]
        public float onClickActionTimeOut = 0.1f;

        /// <summary>
        /// Duration in seconds of both the fade tween and the scale tween in
        /// PlayClickEffectCoroutine.
        /// </summary>
        public float fxEfffectTime = 0.2f;
        /// <summary>
        /// Alpha the image fades toward; the old colour is restored once the tween ends.
        /// </summary>
        public float fxEndFade = 0.1f;
        /// <summary>
        /// Scale the image grows toward; the old scale is restored once the tween ends.
        /// </summary>
        public float fxEndScale = 1.5f;

        public System.Action<Rewired.Controller> onChangeActiveDevice;

        /// <summary>
        /// Frame number of the last focus change, set by OnFocusChange.
        /// </summary>
        private static int m_lastChangeFocusFrame = 0;
        /// <summary>
        /// True in the frame of a focus change and the frame after it. For a change at frame 500,
        /// frames 500 and 501 are true and frame 502 is false. While true, UpdateActions returns
        /// early, so the actions keep the values from the last tick.
        /// </summary>
        private static bool m_isChangedFocus => Time.frameCount - m_lastChangeFocusFrame < 2;

        /// <summary>
        /// Counts down once per UpdateActions call and is clamped at zero.
        /// </summary>
        private int m_pollingCount;
        public bool pollingMode {
            get { return m_pollingCount > 0; }
            // Setting true loads 3, so pollingMode reads true for the next three UpdateActions
            // ticks and then false; setting false ends it at once.
            set { m_pollingCount = value ? 3 : 0; }
        }

        private float m_cursorMoveTime;

        /// <summary>
        /// Registers UpdateActions with TickManager's fixed-update list under the "input" tag for
        /// as long as the component is enabled.
        /// </summary>
        private void OnEnable() {
            TickManager.RegisterFixedUpdate(UpdateActions, tag: "input");
        }

        private void OnDisable() {
            TickManager.UnregisterFixedUpdate(UpdateActions);
        }

        /// <summary>
        /// Returns the value that UpdateActions left in the action. It also records the action's
        /// last device and whether its last active bind is a button. The type must be a valid index
        /// into m_actions.
        /// </summary>
        public float GetActionValue(ActionType type) {
            var idx = (int)type;
            lastActionDevice = m_actions[idx].GetLastDeviceType();
            lastActionByButton = m_actions[idx].lastActiveBind is BindButtonElement;
            return m_actions[idx].value;
        }

        public static int GetUserId(Controller controller) {
            return 0;
        }

        /// <summary>
        /// No bounds check; an ActionType outside m_actions throws instead of returning null.
        /// </summary>
        public Action GetActionInfo(ActionType typeAction)
        {
            int indexAction = (int)typeAction;
            return m_actions[indexAction];
        }

        /// <summary>
        /// Static entry point that forwards to the singleton, so instance must be set.
        /// </summary>
        public static void TryShowBindStarterIgnitionMsg(bool needShow, float displayTime = 10f, Controller controller = null,
            Action<ActionType, bool> callback = null) => instance.ShowBindStarterIgnitionMsgIfNeed(needShow, displayTime, controller, callback);

        /// <summary>
        /// Shows the message when Ignition or Starter has no bind for the device, but only if
        /// automatic clutch is off or holdIgnition is on. The callback receives Starter when
        /// Ignition is bound and Ignition otherwise, plus whether the message was needed. Example:
        /// Ignition bound, Starter unbound, automatic clutch off gives the message and
        /// callback(Starter, true). The local named clutchIsBinding holds the Ignition result.
        /// </summary>
        private void ShowBindStarterIgnitionMsgIfNeed(bool canShowMsg, float displayTime, Controller controller = null,
            Action<ActionType, bool> callback = null) {
            bool clutchIsBinding = IsActionBindedForCurrentDevice(ActionType.Ignition, controller);
            bool starterIsBinging = IsActionBindedForCurrentDevice(ActionType.Starter, controller);
            bool showMsg = !clutchIsBinding || !starterIsBinging;
            showMsg &= !InputManager.settings.Params.automaticClutchEnabled || InputManager.settings.Params.holdIgnition;
            
            if (showMsg && canShowMsg) {
                GUICommonGodVoice.ShowText(LocalizationKeys.need_bind_ignition_starter.Localized(), displayTime);
            }
            callback?.SafeCall(clutchIsBinding ? ActionType.Starter : ActionType.Ignition, showMsg);
        }

        /// <summary>
        /// Counts an action as bound (returns true) when the action or its bind list is null, or
        /// when Rewired has no last active controller. If a controller is passed, only a bind with
        /// the same hardwareIdentifier counts. Otherwise the last active controller is used, and
        /// mouse and keyboard are treated as one device: with the mouse active, a bind on any
        /// active keyboard counts, and the reverse. An empty bind list returns false.
        /// </summary>
        private bool IsActionBindedForCurrentDevice(ActionType actionType, Controller controller) {
            Action actionInfo = GetActionInfo(actionType);
            if (actionInfo == null || actionInfo.activeBinds == null)
                return true;
            
            if (controller != null) {
                foreach (var bind in actionInfo.activeBinds) {
                    if (bind.deviceInfo.hardwareIdentifier == controller.hardwareIdentifier) {
                        return true;
                    }
                }
                return false;
            }
            
            var currentController = ReInput.controllers.GetLastActiveController();
            if (currentController == null)
                return true;
            
            foreach (var bind in actionInfo.activeBinds) {
                var currentControllerMeta = ControllerMetaInfoManager.GetMetaInfo(currentController);
                if (currentControllerMeta == null)
                    continue;
                
                if (currentControllerMeta.hardwareIdentifier == bind.deviceInfo.hardwareIdentifier) {
                    return true;
                }
                
                // Pairing mouse and keyboard lets a keyboard bind satisfy the check while the
                // mouse was the last thing touched, and the reverse.
                if (currentControllerMeta.deviceType == DeviceType.Mouse || currentControllerMeta.deviceType == DeviceType.Keyboard) {
                    foreach (var activeController in activeControllers.Keys) {
                        var activeControllerMeta = ControllerMetaInfoManager.GetMetaInfo(activeController);

                        if (activeControllerMeta == null)
                            continue;
                        
                        if ((currentControllerMeta.deviceType == DeviceType.Mouse && activeControllerMeta.deviceType == DeviceType.Keyboard) ||
                            (currentControllerMeta.deviceType == DeviceType.Keyboard && activeControllerMeta.deviceType == DeviceType.Mouse)) {
                            if (activeControllerMeta.hardwareIdentifier == bind.deviceInfo.hardwareIdentifier) {
                                return true;
                            }
                        }
                    }    
                }
            }

            return false;
        }

        /// <summary>
        /// Picks one bind of the action for a controller, in this priority: an exact
        /// hardwareIdentifier match, returned at once; prevBind if it is still among the binds; the
        /// last bind with the same DeviceType; the last bind with the same Rewired ControllerType;
        /// and finally the first bind. Later matches overwrite earlier ones, so "last" wins.
        /// Returns null when the action has no binds. With a null controller the loop is skipped,
        /// so prevBind is ignored and the first bind is returned.
        /// </summary>
        public BindElement GetActionInfoByDevice(ActionType typeAction, Controller controller, BindElement prevBind)
        {
            bool findPrevBind = false;
            BindElement goodRewireTypeBind = null;
            BindElement goodDeviceTypeBind = null;

            // Calls GetMetaInfo without a null check, so a non-null controller needs registered
            // meta info.
            var deviceType = controller != null ? ControllerMetaInfoManager.GetMetaInfo(controller).deviceType : DeviceType.Unknown;

            Action actionInfo = GetActionInfo(typeAction);
            if (actionInfo == null)
                return null;
            
            if (controller != null)
            {
                foreach (var activeBind in actionInfo.activeBinds)
                {
                    if (activeBind.deviceInfo.hardwareIdentifier.Equals(controller.hardwareIdentifier))
                        return activeBind;
               
                    if (activeBind == prevBind)
                        findPrevBind = true;
                    if (activeBind.deviceInfo.rewiredController.type == controller.type)
                        goodRewireTypeBind = activeBind;
                    if (activeBind.deviceInfo.deviceType == deviceType)
                        goodDeviceTypeBind = activeBind;
                }
            }

            if (actionInfo.activeBinds.Count > 0)
            {
                if (findPrevBind)
                    return prevBind;

                if (goodDeviceTypeBind != null)
                    return goodDeviceTypeBind;

                if (goodRewireTypeBind != null)
                    return goodRewireTypeBind;

                return actionInfo.activeBinds[0];
            }

            return null;
        }

        /// <summary>
        /// Reads the 2D axis pair at index cameraOrbitStick from the last active controller. This
        /// only happens when that controller is a native-platform joystick and not pedals; a
        /// negative index disables it. In every other case axis is zero and the result is false.
        /// </summary>
        public bool IsLastActiveJoystickAxis2D(int cameraOrbitStick, out Vector2 axis) {
            var lastController = InputManager.instance.lastController;
            if (lastController != null && lastController.type == ControllerType.Joystick && cameraOrbitStick > -1
                && IsNativePlatformController(lastController)) {

                if (lastController is Joystick joystick && ControllerMetaInfoManager.GetMetaInfo(joystick).deviceType != DeviceType.Pedals) {
                    axis = joystick.GetAxis2D(cameraOrbitStick);
                    return true;
                }
            }
            axis = Vector2.zero;
            return false;
        }

        /// <summary>
        /// Sets deviceData to -1 on the meta info of each active controller and clears the steering
        /// and effect devices, so the next steering bind change picks both again.
        /// </summary>
        public void ResetMetaDeviceData() {
            foreach (var controller in activeControllers.Keys) {
                ControllerMetaInfoManager.GetMetaInfo(controller).deviceData = -1;
            }
            CurSteeringDevice = null;
            CurFXDevice = null;
        }

        /// <summary>
        /// Joins the elementIds of the action's binds with ", ". Binds with ids "A" and "X" give
        /// "A, X". No binds, or ids that join to an empty string, give "NONE".
        /// </summary>
        public string GetActionBinds(ActionType typeAction)
        {
            int indexAction = (int)typeAction;

            Action action = m_actions[indexAction];
            string result = "";
            for (int i = 0; i < action.activeBinds.Count - 1; i++)
            {
                BindElement bindElement = action.activeBinds[i];
                result += bindElement.elementId + ", ";
            }

            if (action.activeBinds.Count > 0)
                result += action.activeBinds[action.activeBinds.Count - 1].elementId;

            if (!string.IsNullOrEmpty(result))
                return result;
            return "NONE";
        }

        /// <summary>
        /// False when there is no instance, no feedback component or no controller; otherwise the
        /// feedback component decides.
        /// </summary>
        public static bool IsSupportFFB(Controller controller) {
            return instance && instance.m_wheelFeedback && controller != null && instance.m_wheelFeedback.IsCurrentrlySupportFFB(controller);
        }

        /// <summary>
        /// Get the BindElement that was last active for a given action.
        /// </summary>
        /// <param name="type">Type.</param>
        public BindElement GetActionActiveBind(ActionType type) {
            // Set by the bind processing in UpdateActions and reset to null by
            // RecalculateButtonsAndAxises, so it can be null right after a rebind.
            var idx = (int)type;
            return m_actions[idx].lastActiveBind;
        }

        /// <summary>
        /// Get the BindElement of a given action that matches the type of the last active controller.
        /// </summary>
        /// <param name="type">Type.</param>
        public BindElement GetActionBindOfLastInput(ActionType type, bool allowFallbackToKeyboard = false) {
            // Returns the first bind whose Rewired type matches lastController, which must not be
            // null. While scanning it remembers the first keyboard bind, and returns that only
            // when allowFallbackToKeyboard is true and no bind matched.
            var idx = (int)type;
            var info = m_actions[idx];
            BindElement fallback = null;
            foreach (var activeBind in info.activeBinds) {
                if (lastController.type == activeBind.deviceInfo.rewiredType)
                    return activeBind;
                if (fallback == null && activeBind.deviceInfo.rewiredType == ControllerType.Keyboard)
                    fallback = activeBind;
            }
            return allowFallbackToKeyboard ? fallback : null;
        }

        public DeviceType GetActionDeviceType(ActionType type) {
            return m_actions[(int)type].GetLastDeviceType();
        }

        /// <summary>
        /// When the action is not held and duplicates are not ignored, the call is repeated for the
        /// paired duplicate action. Example: NavigateUp not held, so NavDPadUp is checked.
        /// lastActionDevice and lastActionByButton then describe the duplicate.
        /// </summary>
        public bool IsActionHold(ActionType type) {
            var idx = (int)type;
            lastActionDevice = m_actions[idx].GetLastDeviceType();
            lastActionByButton = m_actions[idx].lastActiveBind is BindButtonElement;
            bool result = m_actions[idx].lastActiveBind != null && m_actions[idx].lastActiveBind.IsHold();
            if (!result && !ignoreDuplicateActions) {
                type = m_duplicateActions[idx];
                if (type != ActionType.None)
                    return IsActionHold(type);
            }
            return result;
        }

        /// <summary>
        /// Same fallback to the duplicate action as IsActionHold, using IsPressed on the last
        /// active bind.
        /// </summary>
        public bool IsActionPressed(ActionType type) {
            var idx = (int)type;
            lastActionDevice = m_actions[idx].GetLastDeviceType();
            lastActionByButton = m_actions[idx].lastActiveBind is BindButtonElement;
            bool result = m_actions[idx].lastActiveBind != null && m_actions[idx].lastActiveBind.IsPressed();
            if (!result && !ignoreDuplicateActions) {
                type = m_duplicateActions[idx];
                if (type != ActionType.None)
                    return IsActionPressed(type);
            }
            return result;
        }

        /// <summary>
        /// Same fallback to the duplicate action as IsActionHold, using IsReleased on the last
        /// active bind.
        /// </summary>
        public bool IsActionReleased(ActionType type) {
            var idx = (int)type;
            lastActionDevice = m_actions[idx].GetLastDeviceType();
            lastActionByButton = m_actions[idx].lastActiveBind is BindButtonElement;
            bool result = m_actions[idx].lastActiveBind != null && m_actions[idx].lastActiveBind.IsReleased();
            if (!result && !ignoreDuplicateActions) {
                type = m_duplicateActions[idx];
                if (type != ActionType.None)
                    return IsActionReleased(type);
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless the flag actually changes. On a change it stops every effect, which
        /// also clears m_isFXEnabled until EnableAllInputFX runs, turns the feedback off, and
        /// clears CurFXDevice when this device held it. The flag reaches the saved profile through
        /// Save.
        /// </summary>
        public void SetDeviceDisableFFB(ControllerMetaInfo device, bool disableFFB) {
            if (device.disableFFB != disableFFB) {
                device.disableFFB = disableFFB;
                if (m_wheelFeedback != null) {
                    StopAllInputFX();
                    m_wheelFeedback.FeedbackActive = false;
                }
                if (device == CurFXDevice) {
                    CurFXDevice = null;
                }
            }
        }

        /// <summary>
        /// Get all actions regardless of values. Can be used for configuration UI.
        /// </summary>
        public Action[] GetActions() {
            // Returns the internal array itself, so changes made by the caller affect the
            // manager's own actions.
            return m_actions;
        }

        /// <summary>
        /// Looks up the profile through activeControllers, so the controller must be in that
        /// dictionary or the indexer throws. Returns the first non-system button or axis bind whose
        /// element name matches, and null for a null controller or an empty identifier.
        /// </summary>
        public BindElement GetBind(Controller controller, ControllerElementType elementType, string elementIdentifier, bool isNegative=false) {
            if (controller == null)
                return null;
            if (string.IsNullOrEmpty(elementIdentifier))
                return null;
            var devName = activeControllers[controller];
            var dev = settings.devices[devName];
            BindElement b = null;
            if (elementType == ControllerElementType.Button) {
                b = dev.buttons.Find(e => !e.IsSystemAction() && e.IsBindElementName(elementIdentifier));
            } else {
                b = dev.axises.Find(e => !e.IsSystemAction() && e.IsBindElementName(elementIdentifier));
            }
            return b;
        }

        /// <summary>
        /// Removes the non-system binds of this action on the named element from the controller's
        /// profile, then rebuilds every bind so that the change takes effect.
        /// </summary>
        public void RemoveElement(Controller controller, ControllerElementType elementType, ActionType actionType, string elementIdentifier) {
            var devName = activeControllers[controller];
            var dev = settings.devices[devName];
            if (elementType == ControllerElementType.Button) {
                dev.buttons.RemoveAll(e => e.IsBindElementName(elementIdentifier) && !e.IsSystemAction() && e.bindedAction==actionType);
            } else {
                dev.axises.RemoveAll(e => e.IsBindElementName(elementIdentifier) && !e.IsSystemAction() && e.bindedAction==actionType);
            }
            UpdateBinds();
        }

        /// <summary>
        /// Case-insensitive match of the Logitec constant against the steering device's name or
        /// hardware identifier; only applies when the device type is Wheel.
        /// </summary>
        public bool IsLogitechWheelLastSteeingDevice() {
            return (CurSteeringDeviceType == DeviceType.Wheel) 
                && CurSteeringDevice != null 
                && (CurSteeringDevice.name.ToLower().Contains(Logitec) || CurSteeringDevice.hardwareIdentifier.ToLower().Contains(Logitec));
        }

        public bool IsControllerLogitechWheel(Controller controller) {
            if (controller == null)
                return false;

            var meta = ControllerMetaInfoManager.GetMetaInfo(controller);
            if (meta == null)
                return false;

            return meta.name.ToLower().Contains(Logitec) || meta.hardwareIdentifier.ToLower().Contains(Logitec);
        }

        /// <summary>
        /// A given controller with meta info decides the result by itself, even if it is not a
        /// wheel. Otherwise the current steering device is checked and must be a Wheel.
        /// </summary>
        public bool IsThrusmasterT248LastSteeringDeviceOrController(Controller controller = null) {
            if (controller != null) {
                var meta = ControllerMetaInfoManager.GetMetaInfo(controller);
                if (meta != null)
                    return meta.name.ToLower().Contains(Thrust248) || meta.hardwareIdentifier.ToLower().Contains(Thrust248);
            }

            return (CurSteeringDeviceType == DeviceType.Wheel)
                && CurSteeringDevice != null
                && (CurSteeringDevice.name.ToLower().Contains(Thrust248) || CurSteeringDevice.hardwareIdentifier.ToLower().Contains(Thrust248));
        }
        
        private const string Logitec = "logitec";
        private const string Thrust248 = "t248";

        /// <summary>
        /// Wheel devices give Wheel or LogitechWheel. Any other device gives Axis if the switch to
        /// it came from a non-button bind, and Buttons otherwise, including when no steering device
        /// is set.
        /// </summary>
        public SteeringMode GetLastSteeringMode() {
            if (CurSteeringDeviceType == DeviceType.Wheel) {
                if (!IsLogitechWheelLastSteeingDevice())
                    return SteeringMode.Wheel;
                return SteeringMode.LogitechWheel;
            }
            else if (isLastSteeringIsAxis)
                return SteeringMode.Axis;
            return SteeringMode.Buttons;
        }

        /// <summary>
        /// The overlay decides which controllers are native; only those get bound in UpdateBinds.
        /// </summary>
        public bool IsNativePlatformController(Rewired.Controller controller) {
            return Overlay.instance.IsNativePlatformController(controller);
        }

        /// <summary>
        /// Removes every bind of the action from this controller's profile, system binds included,
        /// then rebuilds the binds.
        /// </summary>
        public void ClearAction(Controller controller,Action action) {
            var devName = activeControllers[controller];
            var dev = settings.devices[devName];
            dev.buttons.RemoveAll(e => e.bindedAction == action.actionType);
            dev.axises.RemoveAll(e => e.bindedAction == action.actionType);
            UpdateBinds();
        }

        /// <summary>
        /// Edits the profile of one controller and returns the newly created bind, or null. System
        /// actions are refused. A null controller removes this action's axis binds from every
        /// profile. An empty identifier removes this controller's button binds of the action with
        /// the given polarity, or all of its axis binds. Otherwise the element is freed from other
        /// actions and the action's old binds on this controller are removed. Binding an element
        /// that already had this exact bind removes it and adds nothing, so a second assignment
        /// toggles it off.
        /// </summary>
        public BindElement SetBind(Controller controller, ControllerElementType elementType, Action action, string elementIdentifier, bool isNegative = false)
        {
            if (Action.IsSystemAction(action.actionType))
                return null;
            
            if (controller == null)
            {
                foreach(var dev in settings.devices.Values)
                {
                    dev.axises.RemoveAll(e => e.bindedAction == action.actionType);
                }
                UpdateBinds();
                return null;
            }

            // remove original binding
            if (string.IsNullOrEmpty(elementIdentifier))
            {
                // Polarity chosen by isNegative; button removal only touches binds of that
                // polarity, so the other direction of a two-way action stays.
                var bType = isNegative ? BindButtonType.Negative : BindButtonType.Positive;
                var devName = activeControllers[controller];
                var dev = settings.devices[devName];
                if (elementType == ControllerElementType.Button)
                    dev.buttons.RemoveAll(e => e.bindedAction == action.actionType && e.bindType == bType);
                else
                    dev.axises.RemoveAll(e => e.bindedAction == action.actionType);
                UpdateBinds();
                return null;
            }
            var bindType = isNegative ? BindButtonType.Negative : BindButtonType.Positive;
            var devName2 = activeControllers[controller];
            var dev2 = settings.devices[devName2];
            BindElement foundbind = null;
            if (elementType == ControllerElementType.Button)
            {
                // Remember whether this exact element, action and polarity was already bound,
                // before the removals below delete it.
                foundbind = dev2.buttons.Find(e => e.bindedAction == action.actionType && 
                    e.IsBindElementName(elementIdentifier) && e.bindType == bindType);

                // Clears every non-system bind on this element, so one button drives at most one
                // action in this profile.
                dev2.buttons.RemoveAll(e => e.IsBindElementName(elementIdentifier) &&
                !e.IsSystemAction());
                System.Func<BindButtonElement, bool> canRemoveButton =
                    e => e.deviceInfo.rewiredController == controller &&
                    e.bindedAction == action.actionType && e.bindType == bindType;
                System.Func<BindAxisElement, bool> canRemoveAxis =
                    e => e.deviceInfo.rewiredController == controller &&
                    e.bindedAction == action.actionType;
                // Loops run backwards so RemoveAt does not skip the entry that shifts into the
                // freed slot.
                for (int i = dev2.buttons.Count - 1; i >= 0; i--)
                    if (canRemoveButton(dev2.buttons[i]))
                        dev2.buttons.RemoveAt(i);
                for (int i = dev2.axises.Count - 1; i >= 0; i--)
                    if (canRemoveAxis(dev2.axises[i]))
                        dev2.axises.RemoveAt(i);
                // Only a new assignment gets a bind; when foundbind was found, the removal above
                // deleted it and the method returns null.
                if (foundbind == null)
                {
                    // The identifier is compared in lower case, so any casing of the left mouse
                    // button name is refused for HideUI.
                    if (controller.type == ControllerType.Mouse && action.actionType == ActionType.HideUI && elementIdentifier.ToLower() == "left mouse button")
                    {
                        // Cannot bind LBM to UI Hide
                        GUICommonGodVoice.ShowText("UI Hide action cant be assigned to the LBM");
                        return null;
                    }
                    foundbind = new BindButtonElement(elementIdentifier, action.actionType, bindType);
                    dev2.buttons.Add(foundbind as BindButtonElement);
                }
                else
                    foundbind = null;
            }
            else
            {
                // Remember whether this element already drove this action before the removals
                // below.
                foundbind = dev2.axises.Find(e => e.bindedAction == action.actionType && 
                    e.IsBindElementName(elementIdentifier));
                // Frees the element from other non-system axis binds, except that two gear-change
                // actions may share one axis element.
                dev2.axises.RemoveAll(e => e.IsBindElementName(elementIdentifier) &&
                    !e.IsSystemAction() &&
                    IsNeedRemoveGearChangeElemBindBySelectedAction(elementType, action.actionType, e.bindedAction)
                );
                System.Func<BindButtonElement, bool> canRemoveButton =
                    e => e.deviceInfo.rewiredController == controller &&
                    e.bindedAction == action.actionType && e.bindType == bindType;
                System.Func<BindAxisElement, bool> canRemoveAxis =
                    e => e.deviceInfo.rewiredController == controller &&
                    e.bindedAction == action.actionType;
                for (int i = dev2.buttons.Count - 1; i >= 0; i--)
                    if (canRemoveButton(dev2.buttons[i]))
                        dev2.buttons.RemoveAt(i);
                for (int i = dev2.axises.Count - 1; i >= 0; i--)
                    if (canRemoveAxis(dev2.axises[i]))
                        dev2.axises.RemoveAt(i);
                
                if (foundbind == null)
                {
                    var bindedActionType = action.actionType;
                    // Full-range actions get a minimum of -1 and others 0; the maximum is 1 and
                    // the axis is not inverted, in the order minValue, maxValue, invert.
                    var value = action.valueType == ActionValueType.Full ? -1f : 0f;

                    string ortogonalAxisElemName = GetTurnActionOrtogonalAxisName(
                        ControllerMetaInfoManager.GetMetaInfo(controller).deviceType, elementIdentifier, bindedActionType);
                    if (!string.IsNullOrEmpty(ortogonalAxisElemName))
                    {
                        foundbind = new BindAxisGamepadElement(elementIdentifier, ortogonalAxisElemName, value, 1f, false, bindedActionType);
                        dev2.axises.Add(foundbind as BindAxisGamepadElement);
                    }
                    else
                    {
                        foundbind = new BindAxisElement(elementIdentifier, value, 1f, false, bindedActionType);
                        dev2.axises.Add(foundbind as BindAxisElement);
                    }
                }
                else
                    foundbind = null;
            }
            UpdateBinds();
            return foundbind;
        }

        /// <summary>
        /// Always false for non-axis elements. For axes it is false only when both the chosen and
        /// the existing action are gear-change actions, which lets such pairs keep sharing one
        /// axis. Example: a gear-change action plus a non-gear action gives true, and the old bind
        /// is removed.
        /// </summary>
        private bool IsNeedRemoveGearChangeElemBindBySelectedAction(ControllerElementType elementType,
            ActionType selectedAction, ActionType elemAction) {
            if (elementType != ControllerElementType.Axis)
                return false;
            return !Action.IsGearChangeAction(selectedAction) || !Action.IsGearChangeAction(elemAction);
        }

        private string GetTurnActionOrtogonalAxisName(DeviceType deviceType, string axis, ActionType actionType) {
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds m_activeBinds from scratch by binding every active native controller and then
        /// hands the binds out to their actions. Controllers that are not native contribute no
        /// binds. Called after every profile edit.
        /// </summary>
        public void UpdateBinds() {
            m_activeBinds = new BindElement[0];
            foreach (var c in activeControllers.Keys) {
                if (IsNativePlatformController(c)) {
                    BindController(c);
                }
            }
            RecalculateButtonsAndAxises();
        }

        /// <summary>
        /// Pairs each axis with the identifier name at the same position, so AxisElementIdentifiers
        /// must line up with Axes. Controllers with no axes are left out.
        /// </summary>
        public Dictionary<Controller, List<AxisDescriptor>> GetAxises() {
            var result = new Dictionary<Controller, List<AxisDescriptor>>();
            foreach (var dev in activeControllers) {
                ControllerWithAxes axisCont = dev.Key as ControllerWithAxes;
                if (axisCont != null) {
                    var descs = new List<AxisDescriptor>();
                    var index = 0;
                    foreach (var axis in axisCont.Axes) {
                        descs.Add(new AxisDescriptor {
                            axis = axis,
                            name = axisCont.AxisElementIdentifiers[index].name
                        });
                        ++index;
                    }
                    if (descs.Count > 0)
                        result.Add(dev.Key, descs);
                }
            }
            return result;
        }

        /// <summary>
        /// Passed values will be played for several seconds and requires constant updating.
        /// </summary>
        /// <param name="leftMotorValue">Left motor value in range [0..1].</param>
        /// <param name="rightMotorValue">Right motor value in range [0..1].</param>
        public void PlayVibro(float leftMotorValue, float rightMotorValue)
        {
            // Only stores the levels; UpdateVibroEffects sends them each frame, and only while the
            // vibrating device is also the steering device.
            m_currentVibroValueL = leftMotorValue;
            m_currentVibroValueR = rightMotorValue;
        }

        /// <summary>
        /// Replaces any impulse still fading rather than adding to it.
        /// </summary>
        public void PlayImpactVibro(float value) {
            m_impactVibroImpulse = value * VIBRO_IMPACT_IMPULSE_FACTOR;
        }

        /// <summary>
        /// Stop any input feedback playback (e.g. vibrations).
        /// </summary>
        public void StopAllInputFX() {
            // Sets m_isFXEnabled to false, zeroes vibration, and stops and disables force
            // feedback. EnableAllInputFX turns them back on.
            m_isFXEnabled = false;
            StopAllVibro();
            m_wheelFeedback.StopFFBEffects(true);
            m_wheelFeedback.SetEnabledFFB(false);
        }

        /// <summary>
        /// Clears the steering and effect devices so that the next steering bind change counts as a
        /// new device and runs UpdateFXDevice again.
        /// </summary>
        public void EnableAllInputFX() {
            m_isFXEnabled = true;
            m_wheelFeedback.SetEnabledFFB(true);
            CurSteeringDevice = null;
            CurFXDevice = null;            
        }

        /// <summary>
        /// Stop all currently playing vibration effects.
        /// </summary>
        public void StopAllVibro()
        {
            // Zeroes all stored levels and stops vibration on every vibration-capable controller,
            // not only the current one.
            m_impactVibroImpulse = 0f;
            m_currentVibroValueL = m_currentVibroValueR = 0f;
            foreach(var c in m_vibroControllers)
            {
                c.StopVibration();
            }
        }

        public void SetCursorVisibility(bool showCursor, bool lockState = false)
        {
            Cursor.visible = showCursor;
            // The lockState flag maps to Locked; false maps to None.
            Cursor.lockState = !lockState ? CursorLockMode.None : CursorLockMode.Locked;
        }

        /// <summary>
        /// The order matters. The duplicate table and the action table must exist before
        /// UpdateBinds hands out binds. The controllers are listed before Load so that profile keys
        /// exist. UpdateControllers runs before the feedback component is resolved, which is why
        /// the feedback component is told about the controller list explicitly at the end.
        /// </summary>
        private void Awake()
        {
            controllersListGeneration = -1;
            instance = this;
            FocusState.onChanged += OnFocusChange;
            InitActionDublicates();
            m_actions = Action.GetActionDefines();
            FilterPlatformActions();
            ReInput.ControllerConnectedEvent += AddController;
            ReInput.ControllerPreDisconnectEvent += PreDisconnectController;
            UpdateControllers(null, null);
            Load();
            UpdateBinds();

            // On engine stop the handlers are removed and the bindings are saved.
            GameEvents.OnGameEngineStop += (e) =>
            {
                FocusState.onChanged -= OnFocusChange;
                ReInput.ControllerConnectedEvent -= AddController;
                ReInput.ControllerPreDisconnectEvent -= PreDisconnectController;
                Save();
            };
            lastController = ReInput.controllers.GetLastActiveController();
            ReInput.controllers.AddLastActiveControllerChangedDelegate(OnDeviceChanged);

            m_wheelFeedback = DependencyInjector.Resolve<WheelForceFeedbackSupport>();
            m_wheelFeedback.Init(this);
            m_wheelFeedback.OnControllerListChanged(null, null);
        }

        private void FilterPlatformActions()
        {
        }

        private void InitActionDublicates()
        {
            // Sized by the number of ActionType names, one slot per enum member, so it can be
            // indexed the same way as m_actions.
            m_duplicateActions = new ActionType[Enum.GetNames(typeof(ActionType)).Length];
            m_duplicateActions[(int)ActionType.NavigateUp] = ActionType.NavDPadUp;
            m_duplicateActions[(int)ActionType.NavigateDown] = ActionType.NavDPadDown;
            m_duplicateActions[(int)ActionType.NavigateLeft] = ActionType.NavDPadLeft;
            m_duplicateActions[(int)ActionType.NavigateRight] = ActionType.NavDPadRight;

        }

        /// <summary>
        /// Editor-only check that each action sits at the index of its own ActionType; None entries
        /// are allowed anywhere.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void CheckActionsCorrectness()
        {
            for (int i = 0; i < m_actions.Length; ++i) {
                var action = m_actions[i];
                if ((int)action.actionType != i && action.actionType != ActionType.None) {
                    Debug.LogErrorFormat("Action {0} has invalid index in m_action (at position of {1})", action.actionType, (ActionType)i);
                }
            }
        }

        /// <summary>
        /// Per-player file in persistentDataPath, named from the overlay's player hash.
        /// </summary>
        private string GetCfgFilePath() {
            return Path.Combine(Application.persistentDataPath, $"input_{GameOverlay.Overlay.GetPlayerHashString()}.cfg");
        }

        /// <summary>
        /// Falls back to the shared input.cfg when the per-player file does not exist yet. Save
        /// always writes the per-player path.
        /// </summary>
        void Load() {
            var filePath = GetCfgFilePath();
            if (!File.Exists(filePath) ) {
                filePath = Path.Combine(Application.persistentDataPath, "input.cfg");
            }
            LoadConfig(filePath);
        }

        /// <summary>
        /// A missing file leaves settings unchanged. A parse failure replaces settings with
        /// defaults. In both success and failure, finally makes sure devices is a dictionary,
        /// because BindController and Save use it.
        /// </summary>
        void LoadConfig(string fname) {
            if (File.Exists(fname)) {
                try {
                    using (StreamReader file = new StreamReader(fname)) {
                        JSON.Parse(file.ReadToEnd(), settings, immutable: true);
                    }
                }
                catch {
                    GameLog.Print(AlertLevel.Error, "InputManager", "Loading input config is failed - loading default data");
                    
                    settings = new InputSettings();
                }
                finally {
                    if (settings.devices == null) {
                        settings.devices = new Dictionary<string, InputSettings.DeviceProfile>();
                    }
                }
            }
        }

        // временный фикс конфликтов биндингов на стики
        private void PatchGamepadStickBindings() {
            foreach (var profileKeyValue in settings.devices) {
                List<BindAxisElement> axises = profileKeyValue.Value.axises;
                for (int i = 0; i < axises.Count; ++i) {
                    BindAxisElement axisElem = axises[i];
                    if (axisElem != null) {
                        string axisElemName = axisElem.elementName;
                        ActionType actionType = axisElem.bindedAction;

                        string ortogonalAxisElemName = GetTurnActionOrtogonalAxisName(
                            profileKeyValue.Value.deviceType, axisElemName, actionType);
                        if (!string.IsNullOrEmpty(ortogonalAxisElemName)) {
                            axises[i] = new BindAxisGamepadElement(axisElemName, ortogonalAxisElemName,
                                axisElem.minValue, axisElem.maxValue, axisElem.invert, actionType);
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Copies each active controller's disableFFB from its meta info into the matching profile
        /// before writing, so the setting persists. Profiles of disconnected controllers are
        /// written unchanged.
        /// </summary>
        public void Save() {
            //geting controllers 
            foreach(var devPair in activeControllers) {
                if (settings.devices.TryGetValue(devPair.Value, out InputSettings.DeviceProfile profile)) {
                    profile.disableFFB = ControllerMetaInfoManager.GetMetaInfo(devPair.Key).disableFFB;
                }
            }

            var filePath = GetCfgFilePath();
            using (StreamWriter file = new StreamWriter(filePath)) {
                string res = JSON.Serialize(settings);
                file.WriteLine(res);
                GameLog.Print(AlertLevel.Notify, "Input", "Bindings saved to " + filePath);
            }
        }

        /// <summary>
        /// Records the frame so that m_isChangedFocus can suppress input for two frames.
        /// </summary>
        private void OnFocusChange(bool focus) {
            m_lastChangeFocusFrame = Time.frameCount;
        }

        /// <summary>
        /// Single lock slot shared across the app; LockInput replaces the previous owner without
        /// checking it.
        /// </summary>
        private static MonoBehaviour m_inputLockedObject = null;

        /// <summary>
        /// Only the current owner can release the lock; a call from any other object does nothing.
        /// </summary>
        public static void ResetLockInput(MonoBehaviour obj) {
            if (m_inputLockedObject == obj)
                m_inputLockedObject = null;
        }

        public static void LockInput(MonoBehaviour obj) {
            m_inputLockedObject = obj;
        }

        public static MonoBehaviour GetLockedInputObject() {
            return m_inputLockedObject;
        }

        /// <summary>
        /// Check whether input is not blocked by any object.
        /// </summary>
        /// <returns><c>true</c> if input is available, <c>false</c> otherwise.</returns>
        public static bool IsInputLocked() {
            // Input counts as locked when the app is not really active for fixed updates, when
            // steamOverlayActive is set, during a click effect, or when a lock owner exists and is
            // active and enabled. A disabled owner does not lock input.
            return !FocusState.IsRealFixedActive || steamOverlayActive || IsBlockedByClickEffect() || (m_inputLockedObject && m_inputLockedObject.isActiveAndEnabled);
        }

        /// <summary>
        /// True only when obj is the current owner and is active and enabled.
        /// </summary>
        public static bool IsInputLocked(MonoBehaviour obj) {
            return obj == m_inputLockedObject && m_inputLockedObject != null && m_inputLockedObject.isActiveAndEnabled;
        }

        /// <summary>
        /// True when the IDualShock4Extension is present, or when element names contain both
        /// "cross" and "triangle" (case-insensitive).
        /// </summary>
        public static bool IsPS4PadCompatible(Controller controller) {
            if (controller.GetExtension<IDualShock4Extension>() != null) {
                return true;
            }

            if (controller.ElementIdentifiers.HasAny(el => el.name.ToLower().Contains("cross"))) {
                if (controller.ElementIdentifiers.HasAny(el => el.name.ToLower().Contains("triangle"))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the XboxOneGamepadExtension is present, or when there are elements named
        /// exactly "a" and "b" (case-insensitive).
        /// </summary>
        public static bool IsXboxCompatible(Controller controller) {
            if (controller.GetExtension<XboxOneGamepadExtension>() != null) {
                return true;
            }

            if (controller.ElementIdentifiers.HasAny(el => el.name.ToLower() == "a")) {
                if (controller.ElementIdentifiers.HasAny(el => el.name.ToLower() == "b")) {
                    return true;
                }
            }
            return false;
        }

        private static GraphicsQuality m_graphicsQuality = null;
        /// <summary>
        /// When a wheel is connected and vSync is on, it stores the old vSync value in
        /// vSyncPrevVal, turns vSync off, shows a five-second message and returns true. Called on
        /// every active-device change.
        /// </summary>
        public static bool CheckIsNeedDisableVSync() {
            if(m_graphicsQuality == null)
                m_graphicsQuality = DependencyInjector.Resolve<GraphicsQuality>();

            if(!IsWheelConnected() || m_graphicsQuality.vSync == 0)
                return false;

            m_graphicsQuality.settings.vSyncPrevVal = m_graphicsQuality.vSync;
            m_graphicsQuality.vSync = 0;

            GUICommonGodVoice.ShowText(LocalizationKeys.vsync_wheel_disable.Localized(), 5f);
            return true;
        }

        /// <summary>
        /// Checks only non-keyboard, non-mouse controllers; TryGetMetaInfo may give null, and the
        /// null-conditional treats that as not a wheel.
        /// </summary>
        public static bool IsWheelConnected() {
            if(instance == null)
                return false;

            foreach(var it in instance.activeControllers) {
                var controller = it.Key;
                if(controller != null && controller.type != ControllerType.Keyboard && controller.type != ControllerType.Mouse) {
                    var meta = ControllerMetaInfoManager.TryGetMetaInfo(controller);
                    if(meta?.deviceType == DeviceType.Wheel)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Order: clear a stuck click block, recover lastController, update the actions while
        /// paused, then choose the steering and effect devices and drive vibration.
        /// </summary>
        private void Update() {
            TryUnblockClickEffect();
            //we need it, if Awake was not called
            if (lastController == null)
            {
                lastController = ReInput.controllers.GetLastActiveController();
                if (lastController != null)
                {
                    OnDeviceChanged(lastController);
                }
            }

            // Unity runs no fixed-step updates while timeScale is 0, so the actions are updated
            // here to keep menus responsive during a pause.
            if (Time.timeScale == 0) {
                UpdateActions();
            }

            UpdateLastSteeringDevice();
            UpdateVibroEffects();
        }

        /// <summary>
        /// Active when any mouse button is down or the squared cursor delta exceeds 8.99. A delta
        /// of (3,0) gives 9 and counts; (2,2) gives 8 and does not.
        /// </summary>
        private bool IsMouseActive()
        {
            if (ReInput.controllers.Mouse.GetAnyButton())
                return true;
            float mouseSqSpeed = ReInput.controllers.Mouse.screenPositionDelta.sqrMagnitude;
            float threshold = 3 * 3 - 0.01f;
            if (mouseSqSpeed > threshold)
                return true;

            return false;
        }

        /// <summary>
        /// Vibrates only when vibration is enabled, some level or impulse is positive, and the
        /// vibrating joystick is the steering device (same deviceInstanceGuid) with FFB allowed.
        /// Each motor gets clamp01(level × 0.8 + impulse × 1.0). Example: level 0.5 with impulse
        /// 0.4 gives 0.8. Otherwise a single stop is sent, guarded by m_zeroVibroSetted.
        /// </summary>
        private void UpdateVibroEffects()
        {
            if (m_currentVibroController != null)
            {
                if (settings.Params.gamepadParams.vibrationEnabled && 
                    (m_currentVibroValueL > 0f || m_currentVibroValueR > 0f || m_impactVibroImpulse > 0f) && 
                    CurSteeringDevice != null && 
                    CurSteeringDevice.rewiredController.identifier.deviceInstanceGuid.Equals(m_currentVibroController.identifier.deviceInstanceGuid) &&
                    !CurSteeringDevice.disableFFB)
                {
                    m_zeroVibroSetted = false;
                    var factor = 0.8f;
                    var l = Mathf.Clamp01(m_currentVibroValueL * factor + m_impactVibroImpulse * (factor + 0.2f));
                    var r = Mathf.Clamp01(m_currentVibroValueR * factor + m_impactVibroImpulse * (factor + 0.2f));
                    ControllerSetVibration(m_currentVibroController, l, r);
                    m_impactVibroImpulse -= Time.deltaTime * VIBRO_IMPACT_IMPULSE_FADE;
                    if (m_impactVibroImpulse < 0.05f) {
                        m_impactVibroImpulse = 0;
                    }
                }
                else
                {
                    if (!m_zeroVibroSetted)
                    {
                        m_zeroVibroSetted = true;
                        ControllerStopVibration(m_currentVibroController);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the XboxOneGamepadExtension when present and the generic joystick call otherwise.
        /// </summary>
        private void ControllerStopVibration(Joystick joystick) {
            var xboxCont = joystick.GetExtension<XboxOneGamepadExtension>();
            if (xboxCont != null) {
                xboxCont.StopVibration();
            } else {
                joystick.StopVibration();
            }
        }

        /// <summary>
        /// The extension path sets the left and right motors separately; the generic path sets both
        /// in one call.
        /// </summary>
        private void ControllerSetVibration(Joystick joystick, float leftMotorLevel, float rightMotorLevel) {
            var xboxCont = joystick.GetExtension<XboxOneGamepadExtension>();
            if (xboxCont != null) {
                xboxCont.SetVibration(XboxOneGamepadMotorType.Left, leftMotorLevel);
                xboxCont.SetVibration(XboxOneGamepadMotorType.Right, rightMotorLevel);
            } else {
                joystick.SetVibration(leftMotorLevel, rightMotorLevel);
            }
        }

        /// <summary>
        /// True once a stop has been sent, so the idle branch of UpdateVibroEffects sends it only
        /// once until vibration resumes.
        /// </summary>
        private bool m_zeroVibroSetted = false;

        /// <summary>
        /// Null changes are ignored, so lastController keeps its old value. Otherwise the
        /// controller is stored, the vSync rule for wheels is checked and listeners are notified.
        /// </summary>
        private void OnDeviceChanged(Rewired.Controller controller)
        {
            if (controller == null)
            {
                return;
            }
            lastController = controller;
            GameLog.Print(AlertLevel.Notify, "Input", $"OnChangedDevice: {controller}:'{(controller != null ? ControllerMetaInfoManager.Name(controller) : null)}' id:{controller?.id}");

            CheckIsNeedDisableVSync();
            onChangeActiveDevice.SafeCall(controller);
        }
        
        /// <summary>
        /// Skipped for two frames after a focus change. Otherwise actions are cleared, every bind
        /// polls its element, button binds write into their action, and each action then folds in
        /// its axis values. The order matters, because a clear after applying would erase the
        /// frame's input.
        /// </summary>
        private void UpdateActions() {
            if(m_isChangedFocus)
                return;

            for (int i = 0; i < m_actions.Length; ++i) {
                m_actions[i].Clear();
            }
            for (int i = 0; i < m_activeBinds.Length; ++i) {
                m_activeBinds[i].Update();
            }
            for(int i = 0; i< m_activeBindButtons.Length; ++i) {
                var b = m_activeBindButtons[i];
                var a = m_actions[(int)b.bindedAction];
                b.Apply(a);
            }
   
            for (int i = 0; i < m_actions.Length; ++i) {
                var a = m_actions[i];
                a.ApplyAxis();
            }

            --m_pollingCount;
            if (m_pollingCount < 0)
                m_pollingCount = 0;
        }

        /// <summary>
        /// Bounds-checked lookup that returns null for an out-of-range type instead of throwing.
        /// </summary>
        private BindElement GetLastActiveBindByAction(ActionType actionType) {
            int actionTypeInt = (int)actionType;
            if (actionTypeInt >= 0 && actionTypeInt < m_actions.Length)
                return m_actions[actionTypeInt].lastActiveBind;
            return null;
        }

        /// <summary>
        /// Chooses between the Turn bind and the Accelerate bind by whichever changed value more
        /// recently; ties and missing binds favour Turn. Accelerate on pedals is ignored, so
        /// pressing pedals does not move steering to the pedal device. Example: Turn changed at 10
        /// s and Accelerate on a keyboard at 12 s, so the keyboard bind wins.
        /// </summary>
        private BindElement GetLastActiveBindForSteerChange() {
            var steerBind = GetLastActiveBindByAction(ActionType.Turn);
            var gasBind = GetLastActiveBindByAction(ActionType.Accelerate);

            if (gasBind != null && gasBind.deviceInfo?.deviceType == DeviceType.Pedals)
                gasBind = null;

            var lastActiveBindTime = steerBind?.lastTimeValueChanged ?? 0;
            var lastActiveActionTime = gasBind?.lastTimeValueChanged ?? 0;

            return lastActiveBindTime < lastActiveActionTime ? gasBind : steerBind;
        }

        /// <summary>
        /// Prefers the effect device's type, because a device receiving vibration or feedback can
        /// differ from the steering device.
        /// </summary>
        public DeviceType GetCurrentSteeringDeviceType() {
			
            if (CurFXDevice != null)
                return CurFXDevice.deviceType;
				
            return CurSteeringDeviceType;
        }

        private float m_wheelLostTime;
        /// <summary>
        /// Seconds after losing a wheel during which mouse input cannot take over steering.
        /// </summary>
        private const float WHEEL_LOST_COOLDOWN = 2f;

        /// <summary>
        /// Switches the steering device when the latest steering bind belongs to a different,
        /// non-null device, and then updates the effect device. Within two seconds of losing a
        /// wheel, mouse input only stops FFB and changes nothing. Example: wheel lost at 100.0 s
        /// and mouse moves at 101.5 s, so the switch is skipped; at 102.1 s it goes ahead.
        /// </summary>
        private void UpdateLastSteeringDevice() {

            ControllerMetaInfo curSteering = CurSteeringDevice;

            BindElement b = GetLastActiveBindForSteerChange();
            var newController = b?.deviceInfo;
            if (newController?.deviceType == DeviceType.Mouse) {
                if (CurSteeringDeviceType != DeviceType.Wheel && Time.realtimeSinceStartup - m_wheelLostTime < WHEEL_LOST_COOLDOWN) {
                    m_wheelFeedback.StopFFBEffects(true);
                    return;
                }
            }

            if (curSteering != newController && newController!=null) {
                CurSteeringDevice = newController;
                isLastSteeringIsAxis = !(b is BindButtonElement);
                UpdateFXDevice(curSteering);
            }
        }

        /// <summary>
        /// Keeps the effect device as it is when it already equals the steering device or the
        /// steering device has FFB disabled. A change of vibration joystick makes that joystick the
        /// effect device and turns feedback off. Otherwise the steering device becomes the effect
        /// device only if feedback is enabled in settings and the feedback component reports
        /// support; on failure the ffbManager is told and the effect device is cleared.
        /// </summary>
        private void UpdateFXDevice(ControllerMetaInfo oldSteeringDevice) {
            if (CurSteeringDevice == CurFXDevice) {
                return;
            }

            if (CurSteeringDevice != null && CurSteeringDevice.disableFFB) {
                return;
            }
            var curFXDeviceType = CurFXDevice != null ? CurFXDevice.deviceType : DeviceType.Unknown;

            if (m_isFXEnabled) {

                // lost wheel event
                if (CurSteeringDeviceType != DeviceType.Wheel && curFXDeviceType == DeviceType.Wheel) {
                    // Records when the wheel stopped steering, for the mouse cooldown in
                    // UpdateLastSteeringDevice.
                    m_wheelLostTime = Time.realtimeSinceStartup;
                    m_wheelFeedback.StopFFBEffects(true);
                }

                bool valuesSetted = false;
                var oldVibro = m_currentVibroController;
                // CurSteeringDevice is not null here, because the only caller has just set it to a
                // non-null device.
                m_currentVibroController = CurSteeringDevice.isVibroSupport ? CurSteeringDevice.rewiredController as Joystick : null;
                if (oldVibro != m_currentVibroController) {
                    StopAllVibro();
                    if (m_currentVibroController != null) {
                        valuesSetted = true;
                        CurFXDevice = CurSteeringDevice;
                        m_wheelFeedback.FeedbackActive = false;
                    }
                }

                if (!valuesSetted) {
                    if (!settings.Params.wheelParams.feedbackEnabled) {
                        if (m_wheelFeedback.FeedbackActive) {
                            m_wheelFeedback.FeedbackActive = false;
                        }
                    } else {
                        m_wheelFeedback.FeedbackActive = m_wheelFeedback.IsCurrentrlySupportFFB(CurSteeringDevice.rewiredController);
                        if (m_wheelFeedback.FeedbackActive) {
                            CurFXDevice = CurSteeringDevice;
                        } else {
                            m_wheelFeedback.ffbManager.OnFailedCurrentllySupported(CurSteeringDeviceType, oldSteeringDevice, CurSteeringDevice);
                            CurFXDevice = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the controller's profile; UpdateBinds then finds no profile and builds a default
        /// one in BindController.
        /// </summary>
        public void DeviceReset(Controller controller) {
            var devName = activeControllers[controller];
            settings.devices.Remove(devName);
            UpdateBinds();
        }

        /// <summary>
        /// Dictionary.Add throws when the name already exists, so callers remove the old profile or
        /// check for it first.
        /// </summary>
        private InputSettings.DeviceProfile AddDefaultProfile(Controller controller, string name) {
            var dev = new InputSettings.DeviceProfile();
            settings.devices.Add(name, dev);
            dev.ConstructDefault(ControllerMetaInfoManager.GetMetaInfo(controller));
            return dev;
        }

        /// <summary>
        /// Binds the profile stored for this controller, creating a default one if none exists. If
        /// Bind throws, the profile is replaced by a default and bound once more; a second failure
        /// propagates. The profile's disableFFB goes to the meta info. Its buttons and then its
        /// axes are appended to m_activeBinds.
        /// </summary>
        private void BindController(Controller controller) {
            var devName = activeControllers[controller];
            InputSettings.DeviceProfile profile = null;
            if (!settings.devices.TryGetValue(devName, out profile)) {
                profile = AddDefaultProfile(controller, devName);
            }
            try {
                profile.Bind(controller);
            }
            catch {
                // device profile is messed up! just clear it, so it will be recreated all over again
                settings.devices.Remove(devName);
                profile = AddDefaultProfile(controller, devName);
                profile.Bind(controller);
            }
            ControllerMetaInfoManager.GetMetaInfo(controller).disableFFB = profile.disableFFB;

            if (profile.buttons.Count > 0) {
                int at = m_activeBinds.GetLength();
                int i = 0;
                m_activeBinds = m_activeBinds.Resize(at + profile.buttons.Count);
                foreach (var d in profile.buttons) {
                    m_activeBinds[at + i] = d;
                    ++i;
                }
            }

            if (profile.axises.Count > 0) {
                int at = m_activeBinds.GetLength();
                int i = 0;
                m_activeBinds = m_activeBinds.Resize(at + profile.axises.Count);
                foreach (var d in profile.axises) {
                    m_activeBinds[at + i] = d;
                    ++i;
                }
            }
        }

        /// <summary>
        /// Rewired connect event; the controller's own name is used as its registration name.
        /// </summary>
        private void AddController(ControllerStatusChangedEventArgs e) {
            var controller = ReInput.controllers.GetController(e.controllerType, e.controllerId);
            OnAddedController(controller, controller.name);
        }

        /// <summary>
        /// Drops the controller's binds before the release, so that no tick updates binds of a
        /// device that is going away.
        /// </summary>
        private void PreDisconnectController(ControllerStatusChangedEventArgs e) {
            var controller = ReInput.controllers.GetController(e.controllerType, e.controllerId);
            m_activeBinds = m_activeBinds.Filter(b => b.deviceInfo.rewiredController != controller);
            OnControllerRelease(controller);
        }

        /// <summary>
        /// Registers the meta info before the controller list is rebuilt, so that binding can read
        /// the device type. The added device is then made the last controller and announced.
        /// </summary>
        private void OnAddedController(Controller controller, string controllerName) {
            ControllerMetaInfoManager.RegisterDevice(controller, controllerName);
            UpdateControllers(controller, null);
            UpdateBinds();
            onDeviceAdd.Call(controller);
            lastController = controller;
            OnDeviceChanged(lastController);
        }

        public void OnCustomControllerCreated(CustomController controller, string controllerName) {
            OnAddedController(controller, controllerName);
        }

        /// <summary>
        /// Unregisters the controller and rebuilds the list with it excluded, then rebinds;
        /// lastController is cleared and Update picks a new one.
        /// </summary>
        public void OnControllerRelease(Controller controller) {
            ControllerMetaInfoManager.UnregisterDevice(controller);
            UpdateControllers(null, controller);
            UpdateBinds();
            onDeviceRemove.Call(controller);
            lastController = null;
        }

        /// <summary>
        /// Rebuilds activeControllers and the vibration list from all Rewired controllers. Ignored
        /// controllers are disabled and skipped, and the removing controller is left out. Names get
        /// a per-hardware counter: a second "Pad" becomes "Pad#2". Each call increments
        /// controllersListGeneration.
        /// </summary>
        private void UpdateControllers(Controller addedController, Controller removedController) {
            m_vibroControllers.Clear();
            int generation = ++controllersListGeneration;
            var counts = new Dictionary<string, int>();
            int cnt = 0;
            activeControllers.Clear();
            foreach (var c in ReInput.controllers.Controllers) {
                if (NeedIngoreController(c)) {
                    c.enabled = false;
                    continue;
                }
                if (c == removedController) {
                    continue;
                }
                string hardwareName = c.hardwareName;
                if (!counts.TryGetValue(hardwareName, out cnt)) {
                    cnt = 1;
                    counts.Add(hardwareName, 1);
                } else {
                    ++cnt;
                    counts[hardwareName] = cnt;
                }
                activeControllers.Add(c, hardwareName + "#" + cnt);
                var joy = c as Joystick;
                if (joy != null && joy.supportsVibration) {
                    m_vibroControllers.Add(joy);
                }
            }
            if (m_wheelFeedback != null) {
                m_wheelFeedback.OnControllerListChanged(addedController, removedController);
            }

            //Keyboard need to be always enabled
            ReInput.controllers.Keyboard.enabled = true;
        }

        /// <summary>
        /// Matches controllers with an empty hardware type GUID and a hardware identifier that
        /// contains this substring; UpdateControllers disables them.
        /// </summary>
        private bool NeedIngoreController(Controller ctrl) {
            return 
                ctrl.hardwareTypeGuid == Guid.Empty && ctrl.hardwareIdentifier.Contains("00050eb7")
            ;
        }

        /// <summary>
        /// Empties every action's bind list and last bind, then adds each active bind to the action
        /// at (int)bindedAction and rebuilds the button and axis subsets.
        /// </summary>
        private void RecalculateButtonsAndAxises() {
            foreach (var a in m_actions) {
                a.activeBinds.Clear();
                a.lastActiveBind = null;
            }
            foreach (var b in m_activeBinds) {
                m_actions[(int)b.bindedAction].activeBinds.Add(b);
            }
            m_activeBindButtons = m_activeBinds.Convert<BindElement, BindButtonElement>(b => b is BindButtonElement, b => b as BindButtonElement);
            m_activeBindAxises = m_activeBinds.Convert<BindElement,BindAxisElement>(a => a is BindAxisElement, a => a as BindAxisElement);
        }

        /// <summary>
        /// Case-insensitive equality using the invariant culture.
        /// </summary>
        public static bool CompareControlElementName(string elementName, string originalName) {
            if (string.Equals(elementName, originalName, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Lower-cases the name and removes spaces, so "Wheel Pro" becomes "wheelpro".
        /// </summary>
        private static string PrepareNameToCompare(string s) {
            return s.ToLower().Replace(" ", string.Empty);
        }

        /// <summary>
        /// Matches when either prepared name is a prefix of the other: "wheel" and "wheelpro" match
        /// both ways.
        /// </summary>
        private static bool CheckNameToDeviceName(string paramName, string prepairedDeviceName) {
            paramName = PrepareNameToCompare(paramName);
            if (prepairedDeviceName.StartsWith(paramName)) {
                return true;
            }
            if (paramName.StartsWith(prepairedDeviceName)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries hardwareName first and then the controller name, each using the two-way prefix
        /// rule.
        /// </summary>
        public static bool CompareControllerName(Controller controller, string deviceName) {
            deviceName = PrepareNameToCompare(deviceName);
            if (CheckNameToDeviceName(controller.hardwareName, deviceName)) {
                return true;
            }
            if (CheckNameToDeviceName(controller.name, deviceName)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocks input from the first step by storing the frame number, then plays the click
        /// sound. When there is an image it runs a fade and a scale tween that ignore timeScale and
        /// restore the original colour and scale when done. The coroutine then waits
        /// onClickActionTimeOut of real time, or one frame when the pause is skipped, clears the
        /// block and runs the callback.
        /// </summary>
        private IEnumerator PlayClickEffectCoroutine(Image image, System.Action action, bool skipPauseToAction) {
            m_blockInputFrame = Time.frameCount;
            PlayClickSound();

            if (image != null) {
                float showTime = fxEfffectTime;
                // Finishes any running tweens first, so the "old" colour and scale read below are
                // their final values and not mid-tween values.
                image.DOKill(true);
                var oldColor = image.color;

                var color = oldColor;
                color.a = 1f;
                image.color = color;

                image.DOFade(fxEndFade, showTime).OnComplete(() => { image.color = oldColor; }).SetUpdate(true);
                var rt = image.rectTransform;
                rt.DOKill(true);
                var oldScale = rt.localScale;
                rt.DOScale(fxEndScale, showTime).OnComplete(() => { rt.localScale = oldScale; }).SetUpdate(true);
            }
            if (!skipPauseToAction) {
                yield return new WaitForSecondsRealtime(onClickActionTimeOut);
            } else {
                yield return null;
            }
            m_blockInputFrame = 0;
            action.SafeCall();
        }

        /// <summary>
        /// Zero means no click effect is running; otherwise it holds the frame in which the effect
        /// started.
        /// </summary>
        private static int m_blockInputFrame = 0;

        public static void PlayClickSound() {
            SoundController.Play2DUISound(SoundSample.DefaultBtn);
        }

        /// <summary>
        /// Releases a click block that has lasted more than 100 frames, for example when the
        /// coroutine stopped before it could clear the block itself.
        /// </summary>
        private static void TryUnblockClickEffect() {
            if (m_blockInputFrame != 0 && (Time.frameCount - m_blockInputFrame) > 100) {
                Debug.LogWarning("Unblocking input effect");
                m_blockInputFrame = 0;
            }
        }

        private static bool IsBlockedByClickEffect() {
            return m_blockInputFrame != 0;
        }

        /// <summary>
        /// Ignored while the UI is hidden, unless skipUIHiddenTest is set, and while another click
        /// effect or an input lock is active. A null image always skips the pause before the
        /// callback.
        /// </summary>
        public void PlayClickEffect(Image image, System.Action action, bool skipPauseToAction = false, bool skipUIHiddenTest = false) {
            if (!skipUIHiddenTest && KeepAliveManager.isUIHidden) {
                return;
            }
            if (IsBlockedByClickEffect() || IsInputLocked()) {
                return;
            }

            StartCoroutine(PlayClickEffectCoroutine(image, action, skipPauseToAction || image == null));
        }

        public void PlayActionElementBindingPressedEffect(Binding.Components.ActionElementBinding actionBinding, System.Action action, bool skipPauseToAction = false) {
            // Page navigation runs its callback without the realtime pause.
            if (actionBinding.actionType == ActionType.NavNextPage || actionBinding.actionType == ActionType.NavPrevPage) {
                skipPauseToAction = true;
            }

            PlayClickEffect(actionBinding.clickEffectImage, action, skipPauseToAction);
        }

        public void PlayNavigateEffect(ElementNavigate navigate, ActionType actionType, System.Action action) {
            // Navigation runs with no image and no pause; the navigate and actionType arguments
            // are not used.
            PlayClickEffect(null, action, true);
        }

        public void PlayHotkeyPressedEffect(ActionType actionType, System.Action action) {
            // NavBack bypasses the hidden-UI test, so it still works while the UI is hidden.
            PlayClickEffect(null, action, true, actionType == ActionType.NavBack);
        }

        /// <summary>
        /// Pairs a Rewired axis with its element identifier name, as built by GetAxises.
        /// </summary>
        public class AxisDescriptor {
            public string name;
            public Rewired.Controller.Axis axis;
        }
    }
}
