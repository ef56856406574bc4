// Stand-in for the Rewired input plug-in (Rewired.Platforms.XboxOne): the Xbox One gamepad's motors; the levels set
// are kept, no hardware is driven.
using UnityEngine;
using Rewired.ControllerExtensions;

namespace Rewired.Platforms.XboxOne
{
    public enum XboxOneGamepadMotorType
    {
        Left = 0,
        Right = 1,
        LeftTrigger = 2,
        RightTrigger = 3
    }

    public sealed class XboxOneGamepadExtension : ControllerExtension
    {
        readonly float[] m_levels = new float[4];

        public void SetVibration(XboxOneGamepadMotorType motor, float motorLevel)
        {
            m_levels[(int)motor] = Mathf.Clamp01(motorLevel);
        }

        public void StopVibration()
        {
            for (int i = 0; i < m_levels.Length; i++)
                m_levels[i] = 0f;
        }
    }
}
