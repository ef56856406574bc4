// Stand-in for the Rewired input plug-in (Rewired.ControllerExtensions): hardware extras of some gamepads. The
// DualShock 4 keeps its light colour and touch pad contacts (set by a test); no hardware is driven.
using UnityEngine;
using Rewired.Interfaces;

namespace Rewired.ControllerExtensions
{
    public abstract class ControllerExtension : IControllerExtension
    {
        // the controller the extension was added to
        public Controller controller { get; internal set; }
    }

    public interface IDualShock4Extension : IControllerExtension
    {
        void SetLightColor(Color color);
        bool GetTouchPosition(int touchIndex, out Vector2 position);
    }

    public class DualShock4Extension : ControllerExtension, IDualShock4Extension
    {
        public const int maxTouches = 2;

        readonly bool[] m_touching = new bool[maxTouches];
        readonly Vector2[] m_touchPositions = new Vector2[maxTouches];

        public Color lightColor { get; private set; }

        public void SetLightColor(Color color)
        {
            lightColor = color;
        }

        // position of a finger on the touch pad (0..1 from the top left) while it touches
        public bool GetTouchPosition(int touchIndex, out Vector2 position)
        {
            if (touchIndex < 0 || touchIndex >= maxTouches || !m_touching[touchIndex])
            {
                position = Vector2.zero;
                return false;
            }
            position = m_touchPositions[touchIndex];
            return true;
        }

        // --- stand-in control: a finger on or off the touch pad ---
        public void SetTouch(int touchIndex, bool touching, Vector2 position = default)
        {
            m_touching[touchIndex] = touching;
            m_touchPositions[touchIndex] = touching ? position : Vector2.zero;
        }
    }

    public class DualSenseExtension : ControllerExtension
    {
        public Color lightColor { get; private set; }

        public void SetLightColor(Color color)
        {
            lightColor = color;
        }
    }
}
