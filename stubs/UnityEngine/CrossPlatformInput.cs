// Stand-in for Unity's Standard Assets (UnityStandardAssets.CrossPlatformInput): axes come from a table that SetAxis fills; no virtual button is ever pressed.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static float GetAxis(string name)
        {
            return s_axes.TryGetValue(name, out float value) ? value : 0f;
        }

        public static bool GetButton(string name)
        {
            return false;
        }

        public static void SetAxis(string name, float value)
        {
            s_axes[name] = value;
        }
    }
}
