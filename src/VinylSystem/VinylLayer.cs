using System;
using UnityEngine;

namespace VinylSystem
{
    // One decal of a livery: the vinyl it shows (rawId), where it is projected onto the car (a point in car
    // space and the projection rotation), its roll angle, size and mirroring, the surfaces it covers (group
    // mask: bit 0 body, bit 1 glass, -1 all) and a colour and material per colour layer of the vinyl.
    // Saved with the car's visual settings and vinyl presets.
    [Serializable]
    public class VinylLayer
    {
        public const int GROUP_BODY = 0;
        public const int GROUP_GLASS = 1;
        public const int ALL_GROUPS = -1;

        public int rawId = -1;
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public float angle;
        public Vector2 scale = Vector2.one;
        public int groupMask = ALL_GROUPS;
        public Color[] colors = new Color[0];
        public int[] materialProps = new int[0];
        public bool isSymmetry;
        public bool isHorizontalFlip;
        public bool isVerticalFlip;

        // changed since the livery last baked it
        [NonSerialized]
        private bool m_dirty = true;

        public bool IsDirty()
        {
            return m_dirty;
        }

        public void SetDirty()
        {
            m_dirty = true;
        }

        internal void ClearDirty()
        {
            m_dirty = false;
        }

        public VinylLayer Copy()
        {
            var copy = (VinylLayer)MemberwiseClone();
            copy.colors = colors != null ? (Color[])colors.Clone() : new Color[0];
            copy.materialProps = materialProps != null ? (int[])materialProps.Clone() : new int[0];
            copy.m_dirty = true;
            return copy;
        }
    }
}
