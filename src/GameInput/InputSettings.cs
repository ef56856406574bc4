/*
 * Stores the player's input configuration and turns each device's list of bindings into live
 * Rewired controller elements. InputSettings holds global tuning values in Params, which is saved
 * as a JSON string through paramsProxy, and one DeviceProfile per key in devices.
 * DeviceProfile.Bind is the per-controller entry point. It checks the profile's stored version and
 * adds default bindings the profile has not yet received. It then drops and rebuilds the system
 * (navigation/menu) bindings for the device type. It resolves every binding to a hardware button
 * or axis by element name using the static GetInput helpers, and prunes bindings that found no
 * element. GamepadParams and WheelParams fall back to the global settings reached through
 * InputManager.settings when a value has not been set on them.
 */
using System;
using System.Collections.Generic;
using Rewired;
using SimpleJSON;

namespace GameInput
{
    public class InputSettings
    {
        /// <summary>
        /// Current format number for a DeviceProfile. CheckVersion compares each profile's stored
        /// version with it, runs the default-binding blocks for the stored version, and then stamps
        /// the profile with this value.
        /// </summary>
        private const int VERSION = 10;

        /// <summary>
        /// Params is marked JsonIgnore, so this string-typed property is the only way the
        /// parameters reach the serializer. The serializer reads it when saving and assigns it when
        /// loading.
        /// </summary>
        [JsonSerialize]
        private string paramsProxy
        {
            get
            {
                try
                {
                    // Serialization errors are swallowed, and an empty string is saved in their
                    // place.
                    return JSON.Serialize(Params);
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                try
                {
                    // Parses into the existing Params instance rather than replacing the
                    // reference. Any handlers already attached to events on it, such as
                    // autoClutchChanged, therefore stay attached.
                    JSON.Parse(value, Params, false);
                }
                catch
                {
                    // On a parse error the failure is only logged. Params keeps whatever state it
                    // had at that point, and loading of the enclosing settings continues.
                    GameLog.Print(AlertLevel.Error, "System",
                        "Failure with parse InputSettings.Params! Parsing aborted");
                }
            }
        }

        /// <summary>
        /// Finds the controller button whose element identifier name matches the binding. It is a
        /// linear scan over buttonCount, the first match wins, and it returns null when nothing
        /// matches. Bind later discards bindings whose result is null.
        /// </summary>
        public static Controller.Button GetInputButton(Controller controller, BindElement bind)
        {
            // The binding's resource is refreshed lazily, only when it has not been prepared yet,
            // before IsBindElementName is used.
            if (bind.elementActionResource == null)
                bind.UpdateElementActionResource();

            for (int i = 0; i < controller.buttonCount; i++)
            {
                if (bind.IsBindElementName(controller.ButtonElementIdentifiers[i].name))
                    return controller.Buttons[i];
            }

            return null;
        }

        /// <summary>
        /// Axis counterpart of GetInputButton. It scans axisCount identifiers, returns the first
        /// axis whose name the binding accepts, and returns null when there is no match.
        /// </summary>
        public static Controller.Axis GetInputAxis(ControllerWithAxes controller, BindElement bind)
        {
            if (bind.elementActionResource == null)
                bind.UpdateElementActionResource();

            for (int i = 0; i < controller.axisCount; i++)
            {
                if (bind.IsBindElementName(controller.AxisElementIdentifiers[i].name))
                    return controller.Axes[i];
            }

            return null;
        }

        /// <summary>
        /// Overload for two-axis gamepad bindings that resolves the Y element. It compares
        /// elementNameY against the axis names ordinal and case-insensitive, so "LEFT STICK Y"
        /// matches "Left Stick Y". C# picks this overload only when the argument's static type is
        /// BindAxisGamepadElement.
        /// </summary>
        public static Controller.Axis GetInputAxis(ControllerWithAxes controller, BindAxisGamepadElement bind)
        {
            if (bind.elementActionResource == null)
                bind.UpdateElementActionResource();

            for (int i = 0; i < controller.axisCount; i++)
            {
                if (bind.elementNameY.Equals(controller.AxisElementIdentifiers[i].name,
                        StringComparison.OrdinalIgnoreCase))
                    return controller.Axes[i];
            }

            return null;
        }

        /// <summary>
        /// Excluded from direct serialization. It is written and read as a string through
        /// paramsProxy above.
        /// </summary>
        [JsonIgnore] public Parameters Params = new Parameters();

        /// <summary>
        /// Holds one binding profile per string key. Each entry carries its own version and binding
        /// lists.
        /// </summary>
        public Dictionary<string, DeviceProfile> devices = new Dictionary<string, DeviceProfile>();

        public InputSettings()
        {
        }

        /// <summary>
        /// Global tuning values shared by all devices. GamepadParams and WheelParams read several
        /// of these as fallbacks when their own override is unset.
        /// </summary>
        public class Parameters
        {
            public bool holdIgnition = false;
            /// <summary>
            /// The setter raises autoClutchChanged only on a real change. Assigning the current
            /// value again does nothing, so listeners are not called repeatedly by reloads that
            /// write the same value.
            /// </summary>
            public bool automaticClutchEnabled
            {
                get => m_automaticClutchEnabled;
                set
                {
                    if (m_automaticClutchEnabled == value)
                        return;

                    m_automaticClutchEnabled = value;
                    autoClutchChanged.SafeCall(m_automaticClutchEnabled);
                }
            }

            private bool m_automaticClutchEnabled = true;
            [JsonIgnore] public Action<bool> autoClutchChanged;

            /// <summary>
            /// Derived value that is true whenever either automation is on. For example, with the
            /// gearbox automatic and the clutch manual it is still true.
            /// </summary>
            public bool autoClutch =>
                automaticGearboxEnabled || automaticClutchEnabled;

            public float steeringDeadzone;
            /// <summary>
            /// Forwards to wheelParams. Writing here therefore goes through WheelParams' setter and
            /// raises its SteeringWheelAngleChanged.
            /// </summary>
            public ESteeringWheelAngle steeringWheelAngle
            {
                get => wheelParams.steeringWheelAngle;
                set => wheelParams.steeringWheelAngle = value;
            }
            public ESteeringSpeed steeringSpeed = ESteeringSpeed.FAST;
            public float steeringLinearity = 1f;
            public float accLinearity = 1f;
            public float brakeLinearity = 1f;
            public float clutchLinearity = 1f;
            public float cursorAcceleration = 1f;
            public float handbrakeLinearity = 1f;
            public float buttonForce = 1;
            public bool automaticGearboxEnabled = true;
            public GamepadParams gamepadParams = new GamepadParams();
            public WheelParams wheelParams = new WheelParams();
            public float forceFeedback = 0.8f;
            public bool vibrationEnabled = true;

            public List<ControlsSetup.Setup> defaultUnlockedPhysicsParams;
            public List<ControlsSetup.Setup> customUnlockedPhysicsParams;

            /// <summary>
            /// Not serialized, so the two built-in presets are recreated with every new Parameters
            /// instance instead of being loaded from disk.
            /// </summary>
            [JsonIgnore]
            public List<StaticWheelPreset> staticWheelPresets = new List<StaticWheelPreset>
            {
                new StaticWheelPreset(WheelPresetType.Beginner),
                new StaticWheelPreset(WheelPresetType.Pro)
            };
            public WheelPresetType currentWheelPresetType;
            public bool isLogitechLastSteeringDevice = false;
        }

        /// <summary>
        /// Per-gamepad override of the global vibration flag, kept as a nullable so "not set" can
        /// be told apart from false.
        /// </summary>
        public class GamepadParams
        {
            private bool? m_vibrationEnabled;
            public bool vibrationEnabled
            {
                get
                {
                    // When no override is set, the value comes from the global settings object
                    // reached through InputManager.settings, not from the enclosing instance. For
                    // example, if the override is unset and the global flag is true, it returns
                    // true. After vibrationEnabled = false it returns false whatever the global
                    // flag later becomes.
                    if (!m_vibrationEnabled.HasValue)
                        return InputManager.settings.Params.vibrationEnabled;
                    return m_vibrationEnabled.Value;
                }
                set => m_vibrationEnabled = value;
            }
        }

        /// <summary>
        /// Wheel-specific settings. Deadzone and force feedback are nullable overrides that fall
        /// back to the global Params values, in the same way as GamepadParams.
        /// </summary>
        public class WheelParams
        {
            public bool isThrust248AccelParamOverrided = false;
            public bool isThrustAccelOverrided = false;
            public bool isLogitechAccelOverrided = false;
            [JsonIgnore] public System.Action SteeringWheelAngleChanged;
            /// <summary>
            /// Uses the effective forceFeedback, override or global, with a small threshold. The
            /// global default of 0.8 gives true, while 0.005 gives false.
            /// </summary>
            [JsonIgnore] public bool feedbackEnabled => forceFeedback > 0.01f;

            /// <summary>
            /// Широта руля
            /// </summary>
            public ESteeringWheelAngle steeringWheelAngle
            {
                get => m_steeringWheelAngle;
                // Unlike automaticClutchEnabled, this setter raises SteeringWheelAngleChanged on
                // every assignment, even when the value is unchanged.
                set
                {
                    m_steeringWheelAngle = value;
                    SteeringWheelAngleChanged.SafeCall();
                }
            }

            /// <summary>
            /// Returns the override when one has been set, otherwise
            /// InputManager.settings.Params.steeringDeadzone.
            /// </summary>
            public float steeringDeadzone
            {
                get
                {
                    if (!m_steeringDeadzone.HasValue)
                        return InputManager.settings.Params.steeringDeadzone;
                    return m_steeringDeadzone.Value;
                }
                set => m_steeringDeadzone = value;
            }
            /// <summary>
            /// Returns the override when one has been set, otherwise the global forceFeedback (0.8
            /// unless changed).
            /// </summary>
            public float forceFeedback
            {
                get
                {
                    if (!m_forceFeedback.HasValue)
                        return InputManager.settings.Params.forceFeedback;
                    return m_forceFeedback.Value;
                }
                set => m_forceFeedback = value;
            }

            /// <summary>
            /// A fresh WheelParams starts at R1080. Assigning through the property is what notifies
            /// listeners.
            /// </summary>
            private ESteeringWheelAngle m_steeringWheelAngle = ESteeringWheelAngle.R1080;
            private float? m_steeringDeadzone;
            private float? m_forceFeedback;
        }

        /// <summary>
        /// Binding lists for one physical device, tagged with the version of defaults they contain.
        /// Bind must run against a live controller before the lists hold resolved inputButton and
        /// inputAxis references.
        /// </summary>
        public class DeviceProfile
        {
            /// <summary>
            /// Starts at 1 for a new profile. CheckVersion passes the stored value to
            /// ConstructDefault, so it decides which default blocks (version &lt; 1, &lt; 2, and so
            /// on) are appended.
            /// </summary>
            public int version = 1;

            public List<BindButtonElement> buttons = new List<BindButtonElement>();
            public List<BindAxisElement> axises = new List<BindAxisElement>();
            public DeviceType deviceType = DeviceType.Unknown;
            public bool disableFFB = false;

            /// <summary>
            /// The order of steps matters. CheckVersion may append defaults first.
            /// RemoveOldSystemBindings then clears stale system bindings so that
            /// ReConstructSystemBindings does not duplicate them. Only after that is every binding
            /// resolved to hardware, and bindings that could not be resolved are pruned last.
            /// </summary>
            public void Bind(Controller rewiredController)
            {
                var controllerMeta = ControllerMetaInfoManager.GetMetaInfo(rewiredController);
                CheckVersion(controllerMeta);
                RemoveOldSystemBindings();
                ReConstructSystemBindings(controllerMeta);
                // Each button binding is matched to the controller by name. Names the device does
                // not have yield null and are removed below, which is why the defaults list
                // several alternative names for the same control.
                foreach (var button in buttons)
                {
                    button.deviceInfo = controllerMeta;
                    button.inputButton = GetInputButton(rewiredController, button);
                }

                // Only controllers with axes can resolve axis bindings. For any other controller
                // every axis binding is dropped in the else branch.
                if (rewiredController is ControllerWithAxes c)
                {
                    foreach (var axis in axises)
                    {
                        axis.deviceInfo = controllerMeta;
                        // The static type here is BindAxisElement, so this calls the BindElement
                        // overload and resolves the primary axis even for gamepad bindings.
                        axis.inputAxis = GetInputAxis(c, axis);

                        // For two-axis bindings the Y axis is resolved separately through the
                        // BindAxisGamepadElement overload, which matches on elementNameY.
                        if (axis is BindAxisGamepadElement a)
                            a.inputAxisY = GetInputAxis(c, a);
                    }
                }
                else
                {
                    axises.Clear();
                }

                // Final pruning. Bindings with no hardware element, or with the ErrorAction
                // marker, are removed, so after Bind every remaining button has a non-null
                // inputButton.
                buttons.RemoveAll(b => null == b.inputButton || b.bindedAction == ActionType.ErrorAction);
                axises.RemoveAll(a => null == a.inputAxis || a.bindedAction == ActionType.ErrorAction);
            }

            private int GetButtonElementHash(BindButtonElement element)
            {
                return (byte) element.bindedAction + ((byte) element.bindType << 16);
            }

            /// <summary>
            /// Removes non-system bindings that share an element with another non-system binding.
            /// Buttons are compared by elementId and axes by elementName.
            /// </summary>
            private void RemoveDublicates()
            {
                HashSet<string> hashs = new HashSet<string>();

                List<BindButtonElement> forRm = new List<BindButtonElement>();
                // The scan runs from the end, so the last binding for an element is seen first and
                // kept. For example, with two non-system bindings on "Z" at indexes 2 and 9, index
                // 9 stays and index 2 is queued for removal.
                for (int i = buttons.Count - 1; i >= 0; i--)
                {
                    BindButtonElement c = buttons[i];
                    if (c.IsSystemAction())
                        continue;
                    if (hashs.Contains(c.elementId))
                        forRm.Add(c);
                    else
                        hashs.Add(c.elementId);
                }

                // Removal is deferred until after the scan so the index loop is not disturbed.
                // Remove deletes the first list entry equal to each queued binding.
                foreach (var c1 in forRm)
                {
                    buttons.Remove(c1);
                }

                // The same set is reused for axis names, so it is cleared first to keep button ids
                // from colliding with axis names.
                hashs.Clear();
                List<BindAxisElement> forRm1 = new List<BindAxisElement>();
                for (int i = axises.Count - 1; i >= 0; i--)
                {
                    BindAxisElement c = axises[i];
                    if (c.IsSystemAction())
                        continue;
                    if (hashs.Contains(c.elementName))
                        forRm1.Add(c);
                    else
                        hashs.Add(c.elementName);
                }

                foreach (var c1 in forRm1)
                {
                    axises.Remove(c1);
                }
            }

            /// <summary>
            /// Runs the default and upgrade blocks either when the profile has no real (non-system,
            /// non-default) bindings or when its stored version differs from VERSION. It then
            /// deduplicates and stamps the current version, so the next Bind skips this unless the
            /// bindings were later emptied.
            /// </summary>
            private void CheckVersion(ControllerMetaInfo controllerMeta)
            {
                if (!HasNonSystemBinds(controllerMeta) || version != VERSION)
                {
                    // The stored version is passed on, so only blocks newer than it run. A profile
                    // stored at 7 gets just the "version < 8" blocks, while one at 0 gets every
                    // block.
                    ConstructDefault(controllerMeta, version);
                    RemoveDublicates();

                    version = VERSION;
                }
            }

            /// <summary>
            /// Public entry point for a full rebuild. It stamps VERSION and then runs every block
            /// (version 0). The lists are not cleared here, so defaults are appended to whatever
            /// the profile already holds.
            /// </summary>
            public void ConstructDefault(ControllerMetaInfo controllerMeta)
            {
                version = VERSION;
                ConstructDefault(controllerMeta, 0);
            }

            /// <summary>
            /// Returns false immediately for a controller that reports zero elements. When
            /// rewiredController is null, the null-conditional gives null, which is not equal to 0,
            /// so counting proceeds as usual.
            /// </summary>
            bool HasNonSystemBinds(ControllerMetaInfo controllerMeta)
            {
                if (controllerMeta.rewiredController?.elementCount == 0)
                    return false;
                int count = 0;
                CountNonSystemBinds(buttons, ref count);
                CountNonSystemBinds(axises, ref count);
                return count != 0;
            }

            /// <summary>
            /// Adds to count, rather than overwriting it, so the button and axis lists can share
            /// one running total.
            /// </summary>
            internal static void CountNonSystemBinds<T>(List<T> binds, ref int count) where T : BindElement
            {
                foreach (var bind in binds)
                {
                    ActionType action = bind.bindedAction;
                    // A binding counts only when its action is neither a system action nor the
                    // enum's default value. An unassigned binding therefore does not stop
                    // CheckVersion from rebuilding defaults.
                    if (!Action.IsSystemAction(action) && action != default(ActionType))
                        count++;
                }
            }

            /// <summary>
            /// Records the device type and dispatches to the per-type default builder. Each builder
            /// appends only the blocks whose version threshold is above the given version.
            /// </summary>
            public void ConstructDefault(ControllerMetaInfo controllerMeta, int version)
            {
                deviceType = controllerMeta.deviceType;
                switch (controllerMeta.deviceType)
                {
                    case DeviceType.Keyboard:
                        ConstructDefaultKeyboard(controllerMeta.rewiredController as Keyboard, version);
                        break;
                    case DeviceType.Mouse:
                        ConstructDefaultMouse(controllerMeta.rewiredController as Mouse, version);
                        break;
                    case DeviceType.Pedals:
                        ConstructDefaultPedals(controllerMeta.rewiredController as ControllerWithAxes, version);
                        break;
                    default:
                        // Any device other than keyboard, mouse or pedals first gets the H-pattern
                        // shifter bindings. These survive Bind only if the device actually has
                        // "Shifter N" buttons.
                        TryMapShifter(controllerMeta.rewiredController, version);
                        switch (controllerMeta.deviceType)
                        {
                            case DeviceType.ButtonPanel:
                                ConstructDefaultNoAxis(controllerMeta.rewiredController, version);
                                break;
                            case DeviceType.Wheel:
                                // A wheel compatible with a PS4 pad gets both the wheel defaults
                                // and the pad defaults.
                                if (controllerMeta.isPS4PadCompatible)
                                    ConstructDefaultWheelWithPad(controllerMeta.rewiredController as ControllerWithAxes,
                                        version);
                                else
                                    ConstructDefaultWheel(controllerMeta.rewiredController as ControllerWithAxes,
                                        version);
                                break;
                            default:
                                // Gamepads and any other unlisted types fall through to the pad
                                // defaults with their stick and trigger driving axes.
                                ConstructDefaultPad(controllerMeta.rewiredController as ControllerWithAxes, version,
                                    false);
                                break;
                        }

                        break;
                }
            }

            /// <summary>
            /// Passing isWheel true makes the pad builder skip its stick and trigger
            /// steering/throttle/brake axes, because the wheel defaults already provide those
            /// actions.
            /// </summary>
            void ConstructDefaultWheelWithPad(ControllerWithAxes controllerWithAxes, int version)
            {
                ConstructDefaultWheel(controllerWithAxes, version);
                ConstructDefaultPad(controllerWithAxes, version, true);
            }

            /// <summary>
            /// Returns true if any axis name, lower-cased, contains the given text. The match is
            /// case-insensitive only when the argument is itself lower case, as every call here
            /// passes it. A null controller yields false.
            /// </summary>
            static bool IsHaveAxis(ControllerWithAxes controller, string axisNameSubstring)
            {
                if (controller != null)
                {
                    foreach (var axis in controller.AxisElementIdentifiers)
                    {
                        if (axis.name.ToLower().Contains(axisNameSubstring))
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Classifies a controller from its Rewired type, its axis names and the device name,
            /// checked in that order.
            /// </summary>
            public static DeviceType DetermineDeviceType(Controller controller, string deviceName)
            {
                if (controller is Keyboard)
                    return DeviceType.Keyboard;

                if (controller is Mouse)
                    return DeviceType.Mouse;

                // A controller without axes can only be a button panel at this point.
                var axesController = controller as ControllerWithAxes;
                if (axesController == null)
                    return DeviceType.ButtonPanel;

                // A "wheel" axis marks a wheel. Without one, an accelerator and a brake axis
                // together mark pedals. For example, axes "Accelerator", "Brake" and "Clutch" give
                // Pedals.
                bool isWheel = IsHaveAxis(axesController, "wheel");

                if (isWheel == false)
                {
                    if (IsHaveAxis(axesController, "accelerator") && IsHaveAxis(axesController, "brake"))
                    {
                        return DeviceType.Pedals;
                    }
                }

                // The device name can still make it a wheel. A gamepad-shaped device named "USB
                // Racing Controller" with no wheel axis is classed as Wheel, while "USB
                // Controller" with no wheel axis falls to Gamepad.
                string nameLowerInv = deviceName.ToLower();
                bool isWheelDevice = nameLowerInv.Contains("wheel")
                                     || nameLowerInv.Contains("racing")
                                     || nameLowerInv.Contains("driving");

                if (isWheelDevice == false)
                    isWheelDevice = isWheel;

                if (isWheelDevice == false)
                    return DeviceType.Gamepad;
                
                return DeviceType.Wheel;
            }


            /// <summary>
            /// Drops every system binding so ReConstructSystemBindings can add a fresh set. The
            /// loops run backwards so RemoveAt does not skip the element that shifts into the freed
            /// index.
            /// </summary>
            void RemoveOldSystemBindings()
            {
                for (int i = buttons.Count - 1; i > -1; i--)
                {
                    if (buttons[i].IsSystemAction())
                        buttons.RemoveAt(i);
                }

                for (int i = axises.Count - 1; i > -1; i--)
                {
                    if (axises[i].IsSystemAction())
                        axises.RemoveAt(i);
                }
            }

            void RemoveButtonElement(ref string[] arr)
            {
            }

            void RemoveAxisElement(ref string[] arr)
            {
            }

            /// <summary>
            /// Adds the fixed system bindings for the device type on every Bind. These are never
            /// version-gated and are replaced each time, because RemoveOldSystemBindings clears
            /// them first.
            /// </summary>
            void ReConstructSystemBindings(ControllerMetaInfo controllerMeta)
            {
                switch (controllerMeta.deviceType)
                {
                    case DeviceType.Keyboard:
                        // Keys may appear several times for different actions, for example W for
                        // both NavAxisUp and CarCameraMove. RemoveDublicates skips system actions,
                        // so these entries coexist.
                        buttons.Add(new BindButtonElement(@"E", ActionType.NavSwitchTab, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Q", ActionType.NavSwitchTabback, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"W", ActionType.NavAxisUp, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Up Arrow", ActionType.NavAxisUp, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"S", ActionType.NavAxisDown, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Down Arrow", ActionType.NavAxisDown, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"D", ActionType.NavAxisRight, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Right Arrow", ActionType.NavAxisRight, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"A", ActionType.NavAxisLeft, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Arrow", ActionType.NavAxisLeft, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"X", ActionType.NavActionX, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Y", ActionType.NavActionY, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"1", ActionType.NavLeftTrigger, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"3", ActionType.NavRightTrigger, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"ESC", ActionType.NavCancel, BindButtonType.Positive, true));
                        buttons.Add(new BindButtonElement(@"Space", ActionType.NavSelect, BindButtonType.Positive, true));
                        buttons.Add(new BindButtonElement(@"Return", ActionType.NavSelect, BindButtonType.Positive, true));
                        buttons.Add(new BindButtonElement(@"ESC", ActionType.NavMenu, BindButtonType.Positive, true));
                        buttons.Add(new BindButtonElement(@"Tab", ActionType.TogglePause, BindButtonType.Positive, true));
                        buttons.Add(new BindButtonElement(@"Keypad8", ActionType.NavUpUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Keypad2", ActionType.NavDownUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Keypad6", ActionType.NavRightUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Keypad4", ActionType.NavLeftUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"G", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"T", ActionType.ToolAction, BindButtonType.Positive, false));
                        
                        buttons.Add(new BindButtonElement(@"Z", ActionType.NavUpUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"C", ActionType.NavDownUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"V", ActionType.NavLeftUIBtn, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"B", ActionType.NavRightUIBtn, BindButtonType.Positive, false));
                        
                        buttons.Add(new BindButtonElement(@"R", ActionType.TogglePhotoMode, BindButtonType.Positive, false));
                        
                        // The free-camera bindings split one action into two buttons. Positive and
                        // Negative give opposite directions, so W/S drive CarCameraMove forward
                        // and back, and D/A drive CarCameraStrafe.
                        buttons.Add(new BindButtonElement(@"W", ActionType.CarCameraMove, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"S", ActionType.CarCameraMove, BindButtonType.Negative, false));
                        buttons.Add(new BindButtonElement(@"A", ActionType.CarCameraStrafe, BindButtonType.Negative, false));
                        buttons.Add(new BindButtonElement(@"D", ActionType.CarCameraStrafe, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Up Arrow", ActionType.CarCameraMove, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Down Arrow", ActionType.CarCameraMove, BindButtonType.Negative, false));
                        buttons.Add(new BindButtonElement(@"Right Arrow", ActionType.CarCameraStrafe, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Arrow", ActionType.CarCameraStrafe, BindButtonType.Negative, false));
                        
                        buttons.Add(new BindButtonElement(@"Space", ActionType.CarCameraUp, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Control", ActionType.CarCameraDown, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Shift", ActionType.CarCameraBoost, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"P", ActionType.CarCameraReset, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Tab", ActionType.CarCameraSwitchTarget, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"G", ActionType.CarCameraHideUI, BindButtonType.Positive, false));
                        break;

                    // Gamepad names from several naming schemes are all listed ("Cross" and "Cross
                    // Button", "L3" and "Left Stick Button"). Bind keeps only the ones the
                    // connected pad reports.
                    case DeviceType.Gamepad:
                        axises.Add(new BindAxisElement(@"Left Trigger", 0, 1, false, ActionType.NavLeftTrigger));
                        axises.Add(new BindAxisElement(@"Right Trigger", 0, 1, false, ActionType.NavRightTrigger));

                        buttons.Add(new BindButtonElement(@"Right Shoulder", ActionType.NavSwitchTab, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Shoulder", ActionType.NavSwitchTabback, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"B", ActionType.NavCancel, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"A", ActionType.NavSelect, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"X", ActionType.NavActionX, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Y", ActionType.NavActionY, BindButtonType.Positive, false));

                        // The same stick button feeds several actions, such as CarCameraBoost and
                        // ToolAction on the right stick button. Which one applies is decided where
                        // the actions are consumed.
                        buttons.Add(new BindButtonElement(@"Right Stick Button", ActionType.CarCameraBoost, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Square", ActionType.CarCameraPause, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Triangle", ActionType.CarCameraHideUI, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Left Stick Button", ActionType.CarCameraReset, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Left Stick Button", ActionType.TogglePhotoMode, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Cross", ActionType.CarCameraSwitchTarget, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Cross Button", ActionType.CarCameraSwitchTarget, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"L3", ActionType.CarCameraReset, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"L3", ActionType.TogglePhotoMode, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"R3", ActionType.CarCameraBoost, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Left Stick Button", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Right Stick Button", ActionType.ToolAction, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"L3", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"R3", ActionType.ToolAction, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Menu", ActionType.NavMenu, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Start", ActionType.NavMenu, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Start", ActionType.TogglePause, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Menu", ActionType.TogglePause, BindButtonType.Positive, false));

                        // Full-range stick axes drive the free camera, while AddNavigations below
                        // adds one-sided bindings on the same sticks for menu movement.
                        axises.Add(new BindAxisElement(@"Left Stick X", -1, 1, false, ActionType.CarCameraStrafe));
                        axises.Add(new BindAxisElement(@"Left Stick Y", -1, 1, false, ActionType.CarCameraMove));
                        axises.Add(new BindAxisElement(@"Right Stick X", -1, 1, false, ActionType.CarCameraYaw));
                        axises.Add(new BindAxisElement(@"Right Stick Y", -1, 1, false, ActionType.CarCameraPitch));

                        // For screenshot camera
                        {
                            // Triggers are listed under both their "R2/L2 Button" and "Right/Left
                            // Trigger" names, so whichever name the pad reports survives pruning.
                            axises.Add(new BindAxisElement(@"R2 Button", 0, 1, false, ActionType.CarCameraUp));
                            axises.Add(new BindAxisElement(@"L2 Button", 0, 1, false, ActionType.CarCameraDown));
                            axises.Add(new BindAxisElement(@"Right Trigger", 0, 1, false, ActionType.CarCameraUp));
                            axises.Add(new BindAxisElement(@"Left Trigger", 0, 1, false, ActionType.CarCameraDown));
                            buttons.Add(new BindButtonElement(@"Right Stick Button", ActionType.CarCameraBoost, BindButtonType.Positive, false));
                            buttons.Add(new BindButtonElement(@"X", ActionType.CarCameraPause, BindButtonType.Positive, false));
                            buttons.Add(new BindButtonElement(@"Y", ActionType.CarCameraHideUI, BindButtonType.Positive, false));
                            buttons.Add(new BindButtonElement(@"A", ActionType.CarCameraSwitchTarget, BindButtonType.Positive, false));
                        }

                        // Every gamepad gets the D-pad and stick navigation bindings and the
                        // PS4-style names, whatever its brand. Unmatched names are removed by
                        // Bind.
                        AddNavigations();

                        AddPS4PadElements();
                        break;

                    // The mouse gets only the left-button click as a system binding.
                    case DeviceType.Mouse:
                        buttons.Add(new BindButtonElement(@"Left Mouse Button", ActionType.NavClick, BindButtonType.Positive, false));
                        break;

                    case DeviceType.ButtonPanel:
                        break;

                    // Wheels get paddle and menu buttons, plus the shared navigation set. Xbox or
                    // PS4 face-button names are added only when the metadata flags the wheel as
                    // compatible.
                    case DeviceType.Wheel:
                        buttons.Add(new BindButtonElement(@"Left Paddle", ActionType.NavSwitchTabback, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Right Paddle", ActionType.NavSwitchTab, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Option", ActionType.NavMenu, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Option", ActionType.TogglePause, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Menu", ActionType.NavMenu, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Back", ActionType.NavMenu, BindButtonType.Positive, false));

                        buttons.Add(new BindButtonElement(@"Start", ActionType.NavMenu, BindButtonType.Positive, false));
                        buttons.Add(new BindButtonElement(@"Start", ActionType.TogglePause, BindButtonType.Positive, false));

                        AddNavigations();
                        if (controllerMeta.isXboxCompatible)
                            AddXboxElements();
                        if (controllerMeta.isPS4PadCompatible)
                            AddPS4PadElements();
                        break;
                }
            }

            /// <summary>
            /// Adds D-pad buttons and splits each stick axis into one binding per direction. For
            /// example, Left Stick Y feeds NavAxisUp with 0 to 1 and NavAxisDown with 0 to -1.
            /// </summary>
            void AddNavigations()
            {
                buttons.Add(new BindButtonElement(@"D-Pad Up", ActionType.NavUpUIBtn, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"D-Pad Down", ActionType.NavDownUIBtn, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"D-Pad Right", ActionType.NavRightUIBtn, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"D-Pad Left", ActionType.NavLeftUIBtn, BindButtonType.Positive, false));

                axises.Add(new BindAxisElement(@"Left Stick Y", 0, 1, false, ActionType.NavAxisUp));
                axises.Add(new BindAxisElement(@"Left Stick Y", 0, -1, false, ActionType.NavAxisDown));
                axises.Add(new BindAxisElement(@"Left Stick X", 0, 1, false, ActionType.NavAxisRight));
                axises.Add(new BindAxisElement(@"Left Stick X", 0, -1, false, ActionType.NavAxisLeft));

                // The right stick gets its own set of directional navigation actions, separate
                // from the left stick's NavAxis actions.
                axises.Add(new BindAxisElement(@"Right Stick Y", 0, 1, false, ActionType.NavAxisRightUp));
                axises.Add(new BindAxisElement(@"Right Stick Y", 0, -1, false, ActionType.NavAxisRightDown));
                axises.Add(new BindAxisElement(@"Right Stick X", 0, 1, false, ActionType.NavAxisRightRight));
                axises.Add(new BindAxisElement(@"Right Stick X", 0, -1, false, ActionType.NavAxisRightLeft));
            }

            /// <summary>
            /// PS4-style names for triggers, face buttons, shoulders, options and stick clicks.
            /// Both the short and the "Button" variants are added so either naming scheme resolves.
            /// </summary>
            void AddPS4PadElements()
            {
                axises.Add(new BindAxisElement(@"L2", 0, 1, false, ActionType.NavLeftTrigger));
                axises.Add(new BindAxisElement(@"R2", 0, 1, false, ActionType.NavRightTrigger));

                buttons.Add(new BindButtonElement(@"Circle", GetPS4EnterButtonModeAction(ActionType.NavCancelBtnB), BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Cross", GetPS4EnterButtonModeAction(ActionType.NavSelectBtnA), BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Square", ActionType.NavActionX, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Triangle", ActionType.NavActionY, BindButtonType.Positive, false));

                buttons.Add(new BindButtonElement(@"Circle Button", GetPS4EnterButtonModeAction(ActionType.NavCancelBtnB), BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Cross Button", GetPS4EnterButtonModeAction(ActionType.NavSelectBtnA), BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"L1 Button", ActionType.NavSwitchTabback, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"R1 Button", ActionType.NavSwitchTab, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"L2 Button", ActionType.NavLeftTrigger, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"R2 Button", ActionType.NavRightTrigger, BindButtonType.Positive, false));

                buttons.Add(new BindButtonElement(@"Options Button", ActionType.NavMenu, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Options", ActionType.NavMenu, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Options Button", ActionType.TogglePause, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Options", ActionType.TogglePause, BindButtonType.Positive, false));

                buttons.Add(new BindButtonElement(@"Left Stick Button", ActionType.TogglePhotoMode, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Left Stick Button", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Right Stick Button", ActionType.ToolAction, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"L3", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"R3", ActionType.ToolAction, BindButtonType.Positive, false));
            }

            /// <summary>
            /// Xbox-style names, added for wheels flagged as Xbox compatible. View is bound to both
            /// NavMenu and CarPause.
            /// </summary>
            void AddXboxElements()
            {
                buttons.Add(new BindButtonElement(@"B", ActionType.NavCancel, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"A", ActionType.NavSelect, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"X", ActionType.NavActionX, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Y", ActionType.NavActionY, BindButtonType.Positive, false));
                
                buttons.Add(new BindButtonElement(@"View", ActionType.NavMenu, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"View", ActionType.CarPause, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Menu", ActionType.TogglePause, BindButtonType.Positive, false));
                
                buttons.Add(new BindButtonElement(@"LSB", ActionType.ChangeBreakSettingsView, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"RSB", ActionType.ToolAction, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"LSB", ActionType.TogglePhotoMode, BindButtonType.Positive, false));

                buttons.Add(new BindButtonElement(@"Left Shoulder", ActionType.NavLeftTrigger, BindButtonType.Positive, false));
                buttons.Add(new BindButtonElement(@"Right Shoulder", ActionType.NavRightTrigger, BindButtonType.Positive, false));
            }

            ActionType GetPS4EnterButtonModeAction(ActionType action)
            {
                return action;
            }

            /// <summary>
            /// Keyboard driving defaults, applied cumulatively: each block runs only for profiles
            /// older than its threshold, so a version-0 profile gets every block in order.
            /// </summary>
            void ConstructDefaultKeyboard(Keyboard controller, int version)
            {
                // Base layout for a brand-new profile: arrow keys steer and drive, Z is the
                // clutch, and the numpad selects gears directly.
                if (version < 1)
                {
                    buttons.Add(new BindButtonElement("Left Arrow", ActionType.CarTurn, BindButtonType.Negative, false));
                    buttons.Add(new BindButtonElement("Right Arrow", ActionType.CarTurn, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Up Arrow", ActionType.CarMove, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Down Arrow", ActionType.CarBrake, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Z", ActionType.DriveClutch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Space", ActionType.CarHandbrake, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Left Shift", ActionType.ShiftGearUp, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Left Control", ActionType.ShiftGearDown, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("C", ActionType.CameraSwitch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("V", ActionType.CameraLookBack, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("B", ActionType.ResetCarPose, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("R", ActionType.UseNitro, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Insert", ActionType.CarSpawnPointReset, BindButtonType.Positive, false));
                    // Numpad bindings
                    buttons.Add(new BindButtonElement("Keypad 7", ActionType.ShiftSetGear1, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad 1", ActionType.ShiftSetGear2, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad 8", ActionType.ShiftSetGear3, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad 2", ActionType.ShiftSetGear4, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad 9", ActionType.ShiftSetGear5, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad 3", ActionType.ShiftSetGear6, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Keypad .", ActionType.ShiftSetGearReverse, BindButtonType.Positive, false));
                    // End Numpad bindings
                }

                if (version < 2)
                {
                    buttons.Add(new BindButtonElement(@"F11", ActionType.CarPause, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement(@"F9", ActionType.CarUIPauseToggle, BindButtonType.Positive, false));
                }

                if (version < 3)
                {
                    buttons.Add(new BindButtonElement(@"F5", ActionType.SwitchCameraTargetRight, BindButtonType.Positive, false));
                }

                if (version < 5)
                {
                    buttons.Add(new BindButtonElement(@"F", ActionType.NeutralGear, BindButtonType.Positive, false));
                }

                if (version < 6)
                {
                    buttons.Add(new BindButtonElement(@"H", ActionType.SwitchGearboxMode, BindButtonType.Positive, false));
                }

                // The version-8 upgrade moves the clutch off Z. Every binding on "Z" is removed
                // first, including any the player set, and Z is then rebound to ToggleCameraMode.
                // Doing these steps in the opposite order would delete the new binding.
                if (version < 8)
                {
                    buttons.RemoveAll(b => b.IsBindElementName("Z"));
                    buttons.Add(new BindButtonElement(@"Left Alt", ActionType.DriveClutch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement(@"Tab", ActionType.SwitchCameraTargetLeft, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement(@"X", ActionType.ChangeCameraView, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement(@"Z", ActionType.ToggleCameraMode, BindButtonType.Positive, false));
                }
            }

            /// <summary>
            /// The mouse has only one versioned default, added for profiles older than version 5.
            /// </summary>
            void ConstructDefaultMouse(Mouse controller, int version)
            {
                if (version < 5)
                {
                    buttons.Add(new BindButtonElement(@"Right Mouse Button", ActionType.CameraRotate, BindButtonType.Positive, false));
                }
            }

            void ConstructDefaultNoAxis(Controller controller, int version)
            {
            }

            /// <summary>
            /// Gamepad driving defaults. When isWheel is true the stick and trigger driving axes
            /// are skipped, but face buttons and shoulder gear shifts are still added.
            /// </summary>
            void ConstructDefaultPad(ControllerWithAxes controller, int version, bool isWheel)
            {
                if (version < 1)
                {
                    if (!isWheel)
                    {
                        axises.Add(new BindAxisElement("Left Stick X", -1, 1, false, ActionType.CarTurn));
                        axises.Add(new BindAxisElement("Right Trigger", 0, 1, false, ActionType.CarMove));
                        axises.Add(new BindAxisElement("Left Trigger", 0, 1, false, ActionType.CarBrake));
                    }

                    buttons.Add(new BindButtonElement("A", ActionType.CarHandbrake, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Y", ActionType.CameraSwitch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("B", ActionType.UseNitro, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("X", ActionType.DriveClutch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Right Shoulder", ActionType.ShiftGearUp, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Left Shoulder", ActionType.ShiftGearDown, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("R2 Button", ActionType.CarMove, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("L2 Button", ActionType.CarBrake, BindButtonType.Positive, false));

                    buttons.Add(new BindButtonElement("R1 Button", ActionType.ShiftGearUp, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("L1 Button", ActionType.ShiftGearDown, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Left Stick Button", ActionType.TogglePhotoMode, BindButtonType.Positive, false));
                }

                // The D-pad gets menu navigation actions here. The version < 8 block later adds
                // camera actions to the same D-pad buttons.
                if (version < 4)
                {
                    buttons.Add(new BindButtonElement("D-Pad Up", ActionType.NavUp, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Right", ActionType.NavRight, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Down", ActionType.NavDown, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Left", ActionType.NavLeft, BindButtonType.Positive, false));

                    buttons.Add(new BindButtonElement("Back", ActionType.NavBack, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("View", ActionType.CarPause, BindButtonType.Positive, false));
                }

                // The version-7 upgrade converts R2/L2 from digital buttons to analog axes. The
                // old button bindings are removed first so the throttle and brake are not bound
                // twice.
                if (version < 7)
                {
                    buttons.RemoveAll(b => b.IsBindElementName("R2 Button"));
                    buttons.RemoveAll(b => b.IsBindElementName("L2 Button"));

                    axises.Add(new BindAxisElement("R2 Button", 0, 1, false, ActionType.CarMove));
                    axises.Add(new BindAxisElement("L2 Button", 0, 1, false, ActionType.CarBrake));

                    // PS-style face-button names mirror the A/Y/B/X driving bindings. Only the set
                    // the pad reports survives Bind.
                    buttons.Add(new BindButtonElement("Cross", ActionType.CarHandbrake, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Triangle", ActionType.CameraSwitch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Circle", ActionType.UseNitro, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Square", ActionType.DriveClutch, BindButtonType.Positive, false));
                }

                // Camera actions are added on top of the D-pad navigation bindings from the
                // version < 4 block.
                if (version < 8)
                {
                    buttons.Add(new BindButtonElement("D-Pad Right", ActionType.SwitchCameraTargetRight, BindButtonType.Positive,
                        false));
                    buttons.Add(new BindButtonElement("D-Pad Left", ActionType.SwitchCameraTargetLeft, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Down", ActionType.ChangeCameraView, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Up", ActionType.ToggleCameraMode, BindButtonType.Positive, false));
                }
            }

            /// <summary>
            /// Pedal defaults exist only in the base block, so only profiles at version 0 receive
            /// them.
            /// </summary>
            void ConstructDefaultPedals(ControllerWithAxes controller, int version)
            {
                if (version < 1)
                {
                    axises.Add(new BindAxisElement("Accelerator", 0, 1, false, ActionType.CarMove));
                    axises.Add(new BindAxisElement("Brake", 0, 1, false, ActionType.CarBrake));
                    axises.Add(new BindAxisElement("Clutch", 0, 1, false, ActionType.DriveClutch));
                    axises.Add(new BindAxisElement("HandBrake", 0, 1, false, ActionType.CarHandbrake));
                }
            }

            /// <summary>
            /// Wheel defaults, all in the base block. A full-range "Wheel" axis steers, the pedals
            /// use 0 to 1 axes, and the paddles shift gears.
            /// </summary>
            void ConstructDefaultWheel(ControllerWithAxes controller, int version)
            {
                if (version < 1)
                {
                    axises.Add(new BindAxisElement("Wheel", -1, 1, false, ActionType.CarTurn));
                    axises.Add(new BindAxisElement("Accelerator", 0, 1, false, ActionType.CarMove));
                    axises.Add(new BindAxisElement("Brake", 0, 1, false, ActionType.CarBrake));
                    axises.Add(new BindAxisElement("Clutch", 0, 1, false, ActionType.DriveClutch));
                    axises.Add(new BindAxisElement("HandBrake", 0, 1, false, ActionType.CarHandbrake));

                    buttons.Add(new BindButtonElement("A", ActionType.CarHandbrake, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Y", ActionType.CameraSwitch, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("B", ActionType.UseNitro, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("X", ActionType.DriveClutch, BindButtonType.Positive, false));

                    buttons.Add(new BindButtonElement("D-Pad Right", ActionType.SwitchCameraTargetRight, BindButtonType.Positive,
                        false));
                    buttons.Add(new BindButtonElement("D-Pad Left", ActionType.SwitchCameraTargetLeft, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Down", ActionType.ChangeCameraView, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("D-Pad Up", ActionType.ToggleCameraMode, BindButtonType.Positive, false));

                    buttons.Add(new BindButtonElement("Right Paddle", ActionType.ShiftGearUp, BindButtonType.Positive,
                        false));
                    buttons.Add(new BindButtonElement("Left Paddle", ActionType.ShiftGearDown, BindButtonType.Positive,
                        false));
                    buttons.Add(new BindButtonElement("RSB", ActionType.CameraSwitch,
                        BindButtonType.Positive,
                        false));
                    buttons.Add(new BindButtonElement("LSB", ActionType.CameraLookBack, BindButtonType.Positive, false));
                }
            }

            /// <summary>
            /// Shifter gate buttons 1–6 select gears and "Shifter 7" selects reverse. Devices
            /// without these names lose the bindings during Bind's pruning.
            /// </summary>
            void TryMapShifter(Controller controller, int version)
            {
                if (version < 1)
                {
                    buttons.Add(new BindButtonElement("Shifter 1", ActionType.ShiftSetGear1, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 2", ActionType.ShiftSetGear2, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 3", ActionType.ShiftSetGear3, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 4", ActionType.ShiftSetGear4, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 5", ActionType.ShiftSetGear5, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 6", ActionType.ShiftSetGear6, BindButtonType.Positive, false));
                    buttons.Add(new BindButtonElement("Shifter 7", ActionType.ShiftSetGearReverse, BindButtonType.Positive, false));
                }
            }
        }
    }
}
