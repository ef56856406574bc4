// Stand-in for the PelvaLix car physics engine (PelvaLix): one wheel of a car. The car fills it every fixed step
// from its own motion: spin, slip, load and the ground patch under it.
using UnityEngine;

namespace PelvaLix
{
    public class Wheel
    {
        internal bool m_hasPatch;
        internal Vector3 m_patchPoint;
        internal Vector3 m_patchNormal = Vector3.up;
        internal Vector3 m_patchVelocity;
        internal int m_surfaceIndex = -1;

        internal Wheel(WheelIndex index)
        {
            this.index = index;
        }

        internal WheelIndex index { get; }
        internal bool isFront => index == WheelIndex.FrontLeft || index == WheelIndex.FrontRight;
        internal bool isLeft => ((int)index & 1) == 0;

        public bool enabled { get; internal set; } = true;
        // m
        public float radius { get; internal set; } = 0.33f;
        public float width { get; internal set; } = 0.245f;
        // Pa
        public float tyrePressure { get; internal set; }
        // degrees the wheel is steered by
        public float addSteerAngle { get; internal set; }
        // angular velocity of the wheel, rad/s
        public float w { get; internal set; }
        // angular velocity the wheel would have rolling freely over the ground, rad/s
        public float w0 { get; internal set; }
        // slip angle, degrees (angle between the wheel's heading and its motion over the ground)
        public float sa { get; internal set; }
        // slip ratio: (w * radius - ground speed) / ground speed
        public float sr { get; internal set; }
        // how loud the side slip / the spin slip is (sound and smoke levels)
        public float saVol { get; internal set; }
        public float srVol { get; internal set; }
        // force of the ground on the wheel
        public Vector3 vertForce { get; internal set; }

        public bool HasPatch()
        {
            return m_hasPatch;
        }

        // the contact patch: where the tyre touches the ground, the ground's normal, the point set on the
        // ground surface, and the velocity of the patch
        public bool GetPatch(out Vector3 point, out Vector3 normal, out Vector3 adjustedPoint, out Vector3 velocity)
        {
            point = m_patchPoint;
            normal = m_patchNormal;
            adjustedPoint = m_patchPoint + m_patchNormal * 0.01f;
            velocity = m_patchVelocity;
            return m_hasPatch;
        }

        // the index (in SurfaceManager) of the surface template under the wheel
        public bool GetUserData(out int surfaceIndex)
        {
            surfaceIndex = m_surfaceIndex;
            return m_hasPatch && m_surfaceIndex >= 0;
        }

        // true while the tyre slides or spins enough to smoke
        public bool GetSmoke()
        {
            return m_hasPatch && (saVol > 2f || srVol > 0.3f) && Mathf.Max(Mathf.Abs(w * radius), Mathf.Abs(w0 * radius)) > 2f;
        }
    }
}
