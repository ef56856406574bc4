// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): random keys for the obscured values.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class ObscuredKeys
    {
        public static int NextKey()
        {
            return Random.Shared.Next(1, int.MaxValue);
        }
    }
}
