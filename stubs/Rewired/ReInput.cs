// Stand-in for the Rewired input plug-in (Rewired): ReInput, the entry point. It keeps the connected controllers
// (a keyboard and a mouse always, joysticks that a test or the start adds and removes, custom controllers), raises
// the connect/disconnect events, tracks the last active controller and answers polling for pressed elements.
using System;
using System.Collections.Generic;
using Rewired.Custom;

namespace Rewired
{
    public delegate void ActiveControllerChangedDelegate(Controller controller);

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType, Controller controller)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
            this.controller = controller;
        }

        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
        public Controller controller { get; }
    }

    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(Controller controller, Controller.Element element, Pole pole)
        {
            success = true;
            this.controller = controller;
            elementIndex = element.index;
            elementIdentifier = element.elementIdentifier;
            axisPole = pole;
        }

        public bool success { get; }
        public Controller controller { get; }
        public int playerId => -1;
        public int controllerId => controller != null ? controller.id : -1;
        public string controllerName => controller != null ? controller.name : string.Empty;
        public ControllerType controllerType => controller != null ? controller.type : ControllerType.Keyboard;
        public ControllerElementType elementType => elementIdentifier != null ? elementIdentifier.elementType : ControllerElementType.Axis;
        public int elementIndex { get; }
        public ControllerElementIdentifier elementIdentifier { get; }
        public string elementIdentifierName => elementIdentifier != null ? elementIdentifier.name : string.Empty;
        public Pole axisPole { get; }
    }

    public static class ReInput
    {
        static ControllerHelper s_controllers = new ControllerHelper();
        static readonly TimeHelper s_time = new TimeHelper();

        public static bool isReady => true;

        public static ControllerHelper controllers
        {
            get
            {
                InputClock.EnsureDriver();
                return s_controllers;
            }
        }

        public static TimeHelper time => s_time;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        // raised at each input update before the values are read (custom controllers feed their values here)
        public static event Action InputSourceUpdateEvent;

        // --- stand-in controls ---

        // element names of the standard gamepad that AddGamepad connects (2D axis 0 = left stick, 1 = right stick)
        public static readonly string[] gamepadAxisNames = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger" };
        public static readonly string[] gamepadButtonNames =
        {
            "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "View", "Menu", "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        // connects a joystick with the given element names (axes get element ids first, then buttons) and raises
        // ControllerConnectedEvent
        public static Joystick AddJoystick(string name, IList<string> buttonNames, IList<string> axisNames, string hardwareIdentifier = null,
            Guid hardwareTypeGuid = default, bool supportsVibration = false)
        {
            return s_controllers.AddJoystick(name, buttonNames, axisNames, hardwareIdentifier, hardwareTypeGuid, supportsVibration);
        }

        public static Joystick AddGamepad(string name = "Xbox One Controller", bool supportsVibration = true)
        {
            return AddJoystick(name, gamepadButtonNames, gamepadAxisNames, null, default, supportsVibration);
        }

        // raises ControllerPreDisconnectEvent, removes the joystick, then raises ControllerDisconnectedEvent
        public static void RemoveJoystick(Joystick joystick)
        {
            s_controllers.RemoveJoystick(joystick);
        }

        // back to a fresh plug-in: keyboard and mouse only, no state, no event handlers (between tests)
        public static void Reset()
        {
            s_controllers = new ControllerHelper();
            ControllerConnectedEvent = null;
            ControllerPreDisconnectEvent = null;
            ControllerDisconnectedEvent = null;
            InputSourceUpdateEvent = null;
            InputClock.Reset();
        }

        // --- internals ---

        internal static void Sample(int view)
        {
            InputSourceUpdateEvent?.Invoke();
            double time = UnityEngine.Time.unscaledTime;
            Controller active = null;
            foreach (Controller controller in s_controllers.m_all.ToArray())
            {
                if (controller.Sample(view, time))
                    active = controller;
            }
            if (view == InputClock.UpdateView && active != null)
                s_controllers.SetLastActive(active);
        }

        static void Raise(Action<ControllerStatusChangedEventArgs> handler, Controller controller)
        {
            handler?.Invoke(new ControllerStatusChangedEventArgs(controller.name, controller.id, controller.type, controller));
        }

        public sealed class TimeHelper
        {
            internal TimeHelper()
            {
            }

            // the unscaled time of the current input update (what element change times are stamped with)
            public float unscaledTime => UnityEngine.Time.unscaledTime;
            public float unscaledDeltaTime => UnityEngine.Time.unscaledDeltaTime;
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Controller> m_all = new List<Controller>();
            readonly List<Joystick> m_joysticks = new List<Joystick>();
            readonly List<CustomController> m_customControllers = new List<CustomController>();
            readonly List<ActiveControllerChangedDelegate> m_lastActiveChanged = new List<ActiveControllerChangedDelegate>();
            internal readonly Dictionary<int, CustomControllerDefinition> m_definitions = new Dictionary<int, CustomControllerDefinition>();
            int m_nextJoystickId;
            int m_nextCustomId;
            Controller m_lastActive;

            internal ControllerHelper()
            {
                Keyboard = new Keyboard();
                Mouse = new Mouse();
                Controllers = m_all.AsReadOnly();
                Joysticks = m_joysticks.AsReadOnly();
                CustomControllers = m_customControllers.AsReadOnly();
                polling = new PollingHelper(this);
                m_lastActive = Keyboard;
                Rebuild();
            }

            public Keyboard Keyboard { get; }
            public Mouse Mouse { get; }
            // keyboard, mouse, joysticks, custom controllers
            public IList<Controller> Controllers { get; }
            public IList<Joystick> Joysticks { get; }
            public IList<CustomController> CustomControllers { get; }
            public PollingHelper polling { get; }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                foreach (Controller controller in m_all)
                {
                    if (controller.type == controllerType && controller.id == controllerId)
                        return controller;
                }
                return null;
            }

            // the controller that last had a button pressed or an axis moved (the keyboard until then)
            public Controller GetLastActiveController()
            {
                InputClock.Sync();
                return m_lastActive;
            }

            public T GetLastActiveController<T>() where T : Controller
            {
                return GetLastActiveController() as T;
            }

            public ControllerType GetLastActiveControllerType()
            {
                Controller controller = GetLastActiveController();
                return controller != null ? controller.type : ControllerType.Keyboard;
            }

            public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback)
            {
                if (callback != null)
                    m_lastActiveChanged.Add(callback);
            }

            public void RemoveLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback)
            {
                m_lastActiveChanged.Remove(callback);
            }

            // builds a custom controller from the definition with that id; null if there is none
            public CustomController CreateCustomController(int sourceId)
            {
                if (!m_definitions.TryGetValue(sourceId, out CustomControllerDefinition definition))
                {
                    UnityEngine.Debug.LogError($"Rewired: no custom controller definition with id {sourceId}");
                    return null;
                }
                var controller = new CustomController(m_nextCustomId++, definition);
                m_customControllers.Add(controller);
                Rebuild();
                return controller;
            }

            public CustomController CreateCustomController(int sourceId, string tag)
            {
                CustomController controller = CreateCustomController(sourceId);
                if (controller != null)
                    controller.tag = tag;
                return controller;
            }

            public void DestroyCustomController(CustomController customController)
            {
                if (customController == null || !m_customControllers.Remove(customController))
                    return;
                customController.m_connected = false;
                Rebuild();
                ForgetIfLastActive(customController);
            }

            internal Joystick AddJoystick(string name, IList<string> buttonNames, IList<string> axisNames, string hardwareIdentifier, Guid hardwareTypeGuid, bool supportsVibration)
            {
                var joystick = new Joystick(m_nextJoystickId++, name, buttonNames, axisNames, hardwareIdentifier, hardwareTypeGuid, supportsVibration);
                m_joysticks.Add(joystick);
                Rebuild();
                Raise(ControllerConnectedEvent, joystick);
                return joystick;
            }

            internal void RemoveJoystick(Joystick joystick)
            {
                if (joystick == null || !m_joysticks.Contains(joystick))
                    return;
                Raise(ControllerPreDisconnectEvent, joystick);
                m_joysticks.Remove(joystick);
                joystick.m_connected = false;
                joystick.StopVibration();
                Rebuild();
                ForgetIfLastActive(joystick);
                Raise(ControllerDisconnectedEvent, joystick);
            }

            internal void SetLastActive(Controller controller)
            {
                if (controller == m_lastActive)
                    return;
                m_lastActive = controller;
                foreach (ActiveControllerChangedDelegate callback in m_lastActiveChanged.ToArray())
                    callback(controller);
            }

            void ForgetIfLastActive(Controller controller)
            {
                if (m_lastActive == controller)
                    SetLastActive(Keyboard);
            }

            void Rebuild()
            {
                m_all.Clear();
                m_all.Add(Keyboard);
                m_all.Add(Mouse);
                m_all.AddRange(m_joysticks);
                m_all.AddRange(m_customControllers);
            }

            public sealed class PollingHelper
            {
                readonly ControllerHelper m_owner;

                internal PollingHelper(ControllerHelper owner)
                {
                    m_owner = owner;
                }

                // every button that went down and every axis that moved past half way in the current update
                public IEnumerable<ControllerPollingInfo> PollAllControllersForAllElementsDown()
                {
                    return Collect(m_owner.m_all.ToArray(), false);
                }

                public IEnumerable<ControllerPollingInfo> PollControllerForAllButtonsDown(ControllerType controllerType, int controllerId)
                {
                    return Collect(new[] { m_owner.GetController(controllerType, controllerId) }, true);
                }

                public ControllerPollingInfo PollControllerForFirstButtonDown(ControllerType controllerType, int controllerId)
                {
                    return First(PollControllerForAllButtonsDown(controllerType, controllerId));
                }

                static List<ControllerPollingInfo> Collect(Controller[] controllers, bool buttonsOnly)
                {
                    InputClock.Sync();
                    var results = new List<ControllerPollingInfo>();
                    foreach (Controller controller in controllers)
                        controller?.CollectElementsDown(results, buttonsOnly);
                    return results;
                }

                static ControllerPollingInfo First(IEnumerable<ControllerPollingInfo> infos)
                {
                    foreach (ControllerPollingInfo info in infos)
                        return info;
                    return default;
                }
            }
        }
    }
}
