// Stand-in for the Unity engine (UnityEngine): global random numbers, written from the game's callers.
using System;

namespace UnityEngine
{
    // Xorshift128 generator with one shared state, like the engine's global Random.
    public static class Random
    {
        private static uint s_x, s_y, s_z, s_w;
        private static readonly object s_lock = new object();

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            lock (s_lock)
            {
                // Spread the seed over the four state words (never all zero).
                uint s = (uint)seed;
                s_x = s;
                s_y = s_x * 1812433253u + 1u;
                s_z = s_y * 1812433253u + 1u;
                s_w = s_z * 1812433253u + 1u;
                if ((s_x | s_y | s_z | s_w) == 0u)
                {
                    s_w = 1u;
                }
            }
        }

        private static uint NextUInt()
        {
            lock (s_lock)
            {
                uint t = s_x ^ (s_x << 11);
                s_x = s_y;
                s_y = s_z;
                s_z = s_w;
                s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
                return s_w;
            }
        }

        // Uniform in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Max is exclusive; if min > max the two are swapped first.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive > maxExclusive)
            {
                int t = minInclusive;
                minInclusive = maxExclusive;
                maxExclusive = t;
            }
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            ulong span = (ulong)((long)maxExclusive - minInclusive);
            return (int)(minInclusive + (long)(NextUInt() % span));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Quaternion rotation
        {
            get
            {
                // Uniformly distributed unit quaternion from a point on the 4D sphere.
                while (true)
                {
                    Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqr = Quaternion.Dot(q, q);
                    if (sqr <= 1f && sqr > 1e-6f)
                    {
                        return Quaternion.Normalize(q);
                    }
                }
            }
        }
    }
}
