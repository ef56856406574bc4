// Stand-in for Unity's Standard Assets (UnityStandardAssets.CrossPlatformInput): axes and buttons come from a table that a test or the start sets.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly Dictionary<string, bool> s_buttons = new Dictionary<string, bool>();

        public static float GetAxis(string name)
        {
            return s_axes.TryGetValue(name, out float value) ? value : 0f;
        }

        public static bool GetButton(string name)
        {
            return s_buttons.TryGetValue(name, out bool pressed) && pressed;
        }

        public static void SetAxis(string name, float value)
        {
            s_axes[name] = value;
        }

        public static void SetButtonDown(string name)
        {
            s_buttons[name] = true;
        }

        public static void SetButtonUp(string name)
        {
            s_buttons[name] = false;
        }
    }
}
