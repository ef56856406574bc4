// Stand-in for the PelvaLix car physics engine (PelvaLix): small vector helpers used by the camera code.
using UnityEngine;

namespace PelvaLix
{
    public static class MathExt
    {
        public static readonly Vector3 vZero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 vUp = new Vector3(0f, 1f, 0f);

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static void FastNormalize(ref Vector3 v)
        {
            float length = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            float inv = 1f / length;
            v = new Vector3(v.x * inv, v.y * inv, v.z * inv);
        }

        // leaves a (near) zero vector as it is
        public static void FastNormalizeSafe(ref Vector3 v)
        {
            float sqr = v.x * v.x + v.y * v.y + v.z * v.z;
            if (sqr < 1e-12f)
                return;
            float inv = 1f / Mathf.Sqrt(sqr);
            v = new Vector3(v.x * inv, v.y * inv, v.z * inv);
        }
    }
}
