// Stand-in for the Rewired input plug-in (Rewired): a controller with its buttons (and, below, axes). Element
// values come from the state a test or the start sets (SetButton/SetAxis); Rewired samples that state once per
// frame (and once per fixed step for code running in FixedUpdate), which gives values, previous values and edges.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rewired.Interfaces;

namespace Rewired
{
    public abstract class Controller
    {
        readonly List<Button> m_buttons = new List<Button>();
        readonly List<ControllerElementIdentifier> m_buttonIdentifiers = new List<ControllerElementIdentifier>();
        readonly List<ControllerElementIdentifier> m_elementIdentifiers = new List<ControllerElementIdentifier>();
        readonly List<IControllerExtension> m_extensions = new List<IControllerExtension>();
        readonly Dictionary<string, int> m_buttonByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal bool m_connected = true;

        internal Controller(ControllerType type, int id, string name, string hardwareIdentifier, Guid hardwareTypeGuid, Guid deviceInstanceGuid)
        {
            this.type = type;
            this.id = id;
            this.name = name;
            hardwareName = name;
            this.hardwareIdentifier = hardwareIdentifier ?? name;
            this.hardwareTypeGuid = hardwareTypeGuid;
            this.deviceInstanceGuid = deviceInstanceGuid;
            Buttons = m_buttons.AsReadOnly();
            ButtonElementIdentifiers = m_buttonIdentifiers.AsReadOnly();
            ElementIdentifiers = m_elementIdentifiers.AsReadOnly();
        }

        public int id { get; }
        public ControllerType type { get; }
        public string name { get; internal set; }
        public string hardwareName { get; }
        public string hardwareIdentifier { get; }
        public Guid hardwareTypeGuid { get; }
        public Guid deviceInstanceGuid { get; }
        public ControllerIdentifier identifier => new ControllerIdentifier(type, id, hardwareIdentifier, hardwareTypeGuid, deviceInstanceGuid);
        public string tag { get; set; }
        // a disabled controller reports no input
        public bool enabled { get; set; } = true;
        public bool isConnected => m_connected;

        public int buttonCount => m_buttons.Count;
        public int elementCount => m_elementIdentifiers.Count;
        public IList<Button> Buttons { get; }
        public IList<ControllerElementIdentifier> ButtonElementIdentifiers { get; }
        public IList<ControllerElementIdentifier> ElementIdentifiers { get; }

        public bool GetButton(int index) => m_buttons[index].value;
        public bool GetButtonDown(int index) => m_buttons[index].justPressed;
        public bool GetButtonUp(int index) => m_buttons[index].justReleased;

        public bool GetAnyButton()
        {
            foreach (Button button in m_buttons)
            {
                if (button.value)
                    return true;
            }
            return false;
        }

        public bool GetAnyButtonDown()
        {
            foreach (Button button in m_buttons)
            {
                if (button.justPressed)
                    return true;
            }
            return false;
        }

        public T GetExtension<T>() where T : class, IControllerExtension
        {
            foreach (IControllerExtension extension in m_extensions)
            {
                if (extension is T found)
                    return found;
            }
            return null;
        }

        public override string ToString()
        {
            return name;
        }

        // --- stand-in controls: what the hardware would report ---

        // sets the pressed state of a button; Rewired sees it at its next update (the next frame or fixed step)
        public void SetButton(int index, bool pressed)
        {
            m_buttons[index].m_raw = pressed ? 1f : 0f;
        }

        public void SetButton(string elementName, bool pressed)
        {
            if (!m_buttonByName.TryGetValue(elementName, out int index))
                throw new ArgumentException($"'{name}' has no button named '{elementName}'", nameof(elementName));
            SetButton(index, pressed);
        }

        // releases every button and centres every axis
        public virtual void ClearState()
        {
            foreach (Button button in m_buttons)
                button.m_raw = 0f;
        }

        // --- internals ---

        internal Button AddButton(int elementId, string elementName)
        {
            var identifier = new ControllerElementIdentifier(elementId, elementName, ControllerElementType.Button);
            var button = new Button(this, identifier, m_buttons.Count);
            m_buttonByName.TryAdd(elementName, m_buttons.Count);
            m_buttons.Add(button);
            m_buttonIdentifiers.Add(identifier);
            m_elementIdentifiers.Add(identifier);
            return button;
        }

        internal void AddElementIdentifier(ControllerElementIdentifier identifier)
        {
            m_elementIdentifiers.Add(identifier);
        }

        internal bool isLive => m_connected && enabled;

        // takes a new sample of every element for the given view; true if the controller showed activity
        internal virtual bool Sample(int view, double time)
        {
            bool live = isLive;
            bool active = false;
            foreach (Button button in m_buttons)
            {
                button.Sample(view, live, time);
                if (button.m_state[view].value != 0f && button.m_state[view].prev == 0f)
                    active = true;
            }
            return active;
        }

        // the elements that went down in the current sample, in element order
        internal virtual void CollectElementsDown(List<ControllerPollingInfo> results, bool buttonsOnly)
        {
            if (!isLive)
                return;
            foreach (Button button in m_buttons)
            {
                if (button.justPressed)
                    results.Add(new ControllerPollingInfo(this, button, Pole.Positive));
            }
        }

        internal struct ElementState
        {
            public float value;
            public float prev;
            public double lastTimeChanged;
        }

        public abstract class Element
        {
            internal float m_raw;
            internal readonly ElementState[] m_state = new ElementState[2];

            internal Element(Controller controller, ControllerElementIdentifier identifier, int index)
            {
                this.controller = controller;
                elementIdentifier = identifier;
                this.index = index;
            }

            public Controller controller { get; }
            public ControllerElementIdentifier elementIdentifier { get; }
            public int id => elementIdentifier.id;
            public string name => elementIdentifier.name;
            public ControllerElementType type => elementIdentifier.elementType;
            public int index { get; }

            internal ElementState current
            {
                get
                {
                    InputClock.Sync();
                    return m_state[InputClock.view];
                }
            }

            internal virtual float Filter(float raw)
            {
                return raw;
            }

            internal void Sample(int view, bool live, double time)
            {
                ElementState state = m_state[view];
                float value = live ? Filter(m_raw) : 0f;
                state.prev = state.value;
                if (value != state.value)
                    state.lastTimeChanged = time;
                state.value = value;
                m_state[view] = state;
            }

            public override string ToString()
            {
                return name;
            }
        }

        public sealed class Button : Element
        {
            internal Button(Controller controller, ControllerElementIdentifier identifier, int index) : base(controller, identifier, index)
            {
            }

            public bool value => current.value != 0f;
            public bool valuePrev => current.prev != 0f;
            public bool justPressed
            {
                get
                {
                    ElementState state = current;
                    return state.value != 0f && state.prev == 0f;
                }
            }
            public bool justReleased
            {
                get
                {
                    ElementState state = current;
                    return state.value == 0f && state.prev != 0f;
                }
            }
            public double lastTimeStateChanged => current.lastTimeChanged;
        }

        public sealed class Axis : Element
        {
            readonly bool m_clamp;

            internal Axis(Controller controller, ControllerElementIdentifier identifier, int index, bool clamp) : base(controller, identifier, index)
            {
                m_clamp = clamp;
            }

            public float value => current.value;
            public float valuePrev => current.prev;
            public float valueRaw => current.value;
            public double lastTimeValueChanged => current.lastTimeChanged;

            internal override float Filter(float raw)
            {
                return m_clamp ? Math.Clamp(raw, -1f, 1f) : raw;
            }
        }
    }

    public abstract class ControllerWithAxes : Controller
    {
        // an axis moved past this (from below) counts as pressed for polling and activity
        internal const float AxisDownThreshold = 0.5f;

        readonly List<Axis> m_axes = new List<Axis>();
        readonly List<ControllerElementIdentifier> m_axisIdentifiers = new List<ControllerElementIdentifier>();
        readonly Dictionary<string, int> m_axisByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        internal ControllerWithAxes(ControllerType type, int id, string name, string hardwareIdentifier, Guid hardwareTypeGuid, Guid deviceInstanceGuid)
            : base(type, id, name, hardwareIdentifier, hardwareTypeGuid, deviceInstanceGuid)
        {
            Axes = m_axes.AsReadOnly();
            AxisElementIdentifiers = m_axisIdentifiers.AsReadOnly();
        }

        public int axisCount => m_axes.Count;
        public IList<Axis> Axes { get; }
        public IList<ControllerElementIdentifier> AxisElementIdentifiers { get; }

        public float GetAxis(int index) => m_axes[index].value;
        public float GetAxisRaw(int index) => m_axes[index].valueRaw;

        // 2D axis n is the pair of axes 2n (x) and 2n+1 (y): left stick, right stick, ...
        public UnityEngine.Vector2 GetAxis2D(int index)
        {
            int x = index * 2;
            if (index < 0 || x + 1 >= m_axes.Count)
                return UnityEngine.Vector2.zero;
            return new UnityEngine.Vector2(m_axes[x].value, m_axes[x + 1].value);
        }

        // --- stand-in controls ---

        // sets the position of an axis (-1..1; mouse axes are unbounded deltas); seen at Rewired's next update
        public void SetAxis(int index, float value)
        {
            m_axes[index].m_raw = value;
        }

        public void SetAxis(string elementName, float value)
        {
            if (!m_axisByName.TryGetValue(elementName, out int index))
                throw new ArgumentException($"'{name}' has no axis named '{elementName}'", nameof(elementName));
            SetAxis(index, value);
        }

        public override void ClearState()
        {
            base.ClearState();
            foreach (Axis axis in m_axes)
                axis.m_raw = 0f;
        }

        // --- internals ---

        internal Axis AddAxis(int elementId, string elementName, bool clamp = true)
        {
            var identifier = new ControllerElementIdentifier(elementId, elementName, ControllerElementType.Axis);
            var axis = new Axis(this, identifier, m_axes.Count, clamp);
            m_axisByName.TryAdd(elementName, m_axes.Count);
            m_axes.Add(axis);
            m_axisIdentifiers.Add(identifier);
            AddElementIdentifier(identifier);
            return axis;
        }

        internal override bool Sample(int view, double time)
        {
            bool active = base.Sample(view, time);
            bool live = isLive;
            foreach (Axis axis in m_axes)
            {
                axis.Sample(view, live, time);
                ElementState state = axis.m_state[view];
                if (state.value != state.prev && Math.Abs(state.value) >= AxisDownThreshold)
                    active = true;
            }
            return active;
        }

        internal override void CollectElementsDown(List<ControllerPollingInfo> results, bool buttonsOnly)
        {
            base.CollectElementsDown(results, buttonsOnly);
            if (buttonsOnly || !isLive)
                return;
            foreach (Axis axis in m_axes)
            {
                float value = axis.value;
                if (Math.Abs(value) >= AxisDownThreshold && Math.Abs(axis.valuePrev) < AxisDownThreshold)
                    results.Add(new ControllerPollingInfo(this, axis, value < 0f ? Pole.Negative : Pole.Positive));
            }
        }
    }
}
