// Stand-in for the Unity engine (UnityEngine): Input from a state table set through the Set* methods (seen from the next frame), and Cursor.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // a button's state and the frame from which it holds
        struct Button
        {
            public bool pressed;
            public int frame;
        }

        static readonly Dictionary<KeyCode, Button> s_keys = new Dictionary<KeyCode, Button>();

        public static Vector3 mousePosition { get; private set; }

        // no wheel and no touch screen
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        static Button State(KeyCode key)
        {
            return s_keys.TryGetValue(key, out Button b) ? b : default;
        }

        public static bool GetKey(KeyCode key)
        {
            Button b = State(key);
            return b.pressed ? b.frame <= Time.frameCount : b.frame > Time.frameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            Button b = State(key);
            return b.pressed && b.frame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            Button b = State(key);
            return !b.pressed && b.frame == Time.frameCount;
        }

        static KeyCode Mouse(int button)
        {
            return KeyCode.Mouse0 + button;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(Mouse(button));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(Mouse(button));
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(Mouse(button));
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        // stand-in: presses or releases a key from the next frame on
        public static void SetKey(KeyCode key, bool pressed)
        {
            Button b = State(key);
            if (b.pressed == pressed)
                return;
            s_keys[key] = new Button { pressed = pressed, frame = Time.frameCount + 1 };
        }

        // stand-in: 0 = left, 1 = right, 2 = middle
        public static void SetMouseButton(int button, bool pressed)
        {
            SetKey(Mouse(button), pressed);
        }

        // stand-in: in pixels, from the bottom left of the screen
        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        public static void ResetInputAxes()
        {
            s_keys.Clear();
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
