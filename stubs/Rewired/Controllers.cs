// Stand-in for the Rewired input plug-in (Rewired): the kinds of controller (keyboard, mouse, joystick, custom).
// Key, button and axis states come from the stand-in setters; vibration levels are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Keyboard : Controller
    {
        readonly Dictionary<KeyboardKeyCode, int> m_indexByKey = new Dictionary<KeyboardKeyCode, int>();
        readonly List<KeyboardKeyCode> m_keyByIndex = new List<KeyboardKeyCode>();

        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard", "Keyboard", Guid.Empty, Guid.Empty)
        {
            foreach (KeyValuePair<KeyboardKeyCode, string> key in KeyboardKeys.all)
            {
                m_indexByKey[key.Key] = m_keyByIndex.Count;
                m_keyByIndex.Add(key.Key);
                AddButton((int)key.Key, key.Value);
            }
        }

        public bool GetKey(KeyboardKeyCode key) => m_indexByKey.TryGetValue(key, out int index) && GetButton(index);
        public bool GetKeyDown(KeyboardKeyCode key) => m_indexByKey.TryGetValue(key, out int index) && GetButtonDown(index);
        public bool GetKeyUp(KeyboardKeyCode key) => m_indexByKey.TryGetValue(key, out int index) && GetButtonUp(index);

        // --- stand-in control: presses or releases a key; seen at Rewired's next update ---
        public void SetKey(KeyboardKeyCode key, bool pressed)
        {
            if (!m_indexByKey.TryGetValue(key, out int index))
                throw new ArgumentException($"the keyboard has no key {key}", nameof(key));
            SetButton(index, pressed);
        }
    }

    public sealed class Mouse : ControllerWithAxes
    {
        public static readonly string[] axisNames = { "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Mouse Wheel Horizontal" };
        public static readonly string[] buttonNames =
        {
            "Left Mouse Button", "Right Mouse Button", "Mouse Button 3", "Mouse Button 4", "Mouse Button 5", "Mouse Button 6", "Mouse Button 7"
        };

        Vector2 m_rawPosition;
        readonly Vector2[] m_position = new Vector2[2];
        readonly Vector2[] m_positionPrev = new Vector2[2];

        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse", "Mouse", Guid.Empty, Guid.Empty)
        {
            // mouse axes are movement deltas, not clamped
            for (int i = 0; i < axisNames.Length; i++)
                AddAxis(i, axisNames[i], false);
            for (int i = 0; i < buttonNames.Length; i++)
                AddButton(axisNames.Length + i, buttonNames[i]);
        }

        public Vector2 screenPosition
        {
            get
            {
                InputClock.Sync();
                return m_position[InputClock.view];
            }
        }

        public Vector2 screenPositionDelta
        {
            get
            {
                InputClock.Sync();
                return m_position[InputClock.view] - m_positionPrev[InputClock.view];
            }
        }

        internal override bool Sample(int view, double time)
        {
            bool active = base.Sample(view, time);
            m_positionPrev[view] = m_position[view];
            if (isLive)
                m_position[view] = m_rawPosition;
            if (m_position[view] != m_positionPrev[view])
                active = true;
            return active;
        }
    }

    public sealed class Joystick : ControllerWithAxes
    {
        float m_leftMotor;
        float m_rightMotor;

        internal Joystick(int id, string name, IList<string> buttonNames, IList<string> axisNames, string hardwareIdentifier, Guid hardwareTypeGuid, bool supportsVibration)
            : base(ControllerType.Joystick, id, name, hardwareIdentifier, hardwareTypeGuid, Guid.NewGuid())
        {
            this.supportsVibration = supportsVibration;
            int elementId = 0;
            if (axisNames != null)
            {
                foreach (string axisName in axisNames)
                    AddAxis(elementId++, axisName);
            }
            if (buttonNames != null)
            {
                foreach (string buttonName in buttonNames)
                    AddButton(elementId++, buttonName);
            }
        }

        public bool supportsVibration { get; }
        public float vibrationLeftMotor
        {
            get => m_leftMotor;
            set => m_leftMotor = supportsVibration ? Mathf.Clamp01(value) : 0f;
        }
        public float vibrationRightMotor
        {
            get => m_rightMotor;
            set => m_rightMotor = supportsVibration ? Mathf.Clamp01(value) : 0f;
        }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            vibrationLeftMotor = leftMotorLevel;
            vibrationRightMotor = rightMotorLevel;
        }

        public void SetVibration(int motorIndex, float motorLevel)
        {
            if (motorIndex == 0)
                vibrationLeftMotor = motorLevel;
            else if (motorIndex == 1)
                vibrationRightMotor = motorLevel;
        }

        public void StopVibration()
        {
            m_leftMotor = 0f;
            m_rightMotor = 0f;
        }
    }

    public sealed class CustomController : ControllerWithAxes
    {
        internal CustomController(int id, Custom.CustomControllerDefinition definition)
            : base(ControllerType.Custom, id, definition.name, definition.hardwareIdentifier, Guid.Empty, Guid.NewGuid())
        {
            sourceControllerId = definition.id;
            int elementId = 0;
            foreach (string axisName in definition.axisNames)
                AddAxis(elementId++, axisName);
            foreach (string buttonName in definition.buttonNames)
                AddButton(elementId++, buttonName);
        }

        // the id of the custom controller definition it was made from
        public int sourceControllerId { get; }
    }
}
