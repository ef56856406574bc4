// Stand-in for the Unity engine (UnityEngine): layer masks and a fixed layer table, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        // Built-in layers plus the ones the game looks up by name.
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Car", 8 },
            { "LocalCar", 9 },
            { "DoNotCar", 10 },
            { "Road", 11 },
        };

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName != null && s_Layers.TryGetValue(layerName, out int layer))
            {
                return layer;
            }
            return -1;
        }
    }
}
