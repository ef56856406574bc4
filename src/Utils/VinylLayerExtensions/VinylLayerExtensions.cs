using UnityEngine;
using VinylSystem;

namespace Utils.VinylLayerExtensions
{
    // Comparing vinyl layers and reading their group masks.
    public static class VinylLayerExtensions
    {
        // the same vinyl, placed, sized, mirrored and coloured the same way
        public static bool LayerEquals(this VinylLayer layer, VinylLayer other)
        {
            if (ReferenceEquals(layer, other))
            {
                return true;
            }
            if (layer == null || other == null)
            {
                return false;
            }

            return layer.rawId == other.rawId
                   && layer.position == other.position
                   && layer.rotation == other.rotation
                   && Mathf.Approximately(layer.angle, other.angle)
                   && layer.scale == other.scale
                   && layer.groupMask == other.groupMask
                   && layer.isSymmetry == other.isSymmetry
                   && layer.isHorizontalFlip == other.isHorizontalFlip
                   && layer.isVerticalFlip == other.isVerticalFlip
                   && ColorsEqual(layer.colors, other.colors)
                   && MaterialsEqual(layer.materialProps, other.materialProps);
        }

        // the layer covers this surface group (VinylLayer.GROUP_BODY, VinylLayer.GROUP_GLASS); a mask of 0
        // (old saves) covers all of them, as -1 does
        public static bool IsGroupEnabled(this VinylLayer layer, int group)
        {
            if (layer == null)
            {
                return false;
            }
            int mask = layer.groupMask;
            return mask == 0 || (mask & (1 << group)) != 0;
        }

        private static bool ColorsEqual(Color[] left, Color[] right)
        {
            int leftCount = left != null ? left.Length : 0;
            int rightCount = right != null ? right.Length : 0;
            if (leftCount != rightCount)
            {
                return false;
            }
            for (int i = 0; i < leftCount; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool MaterialsEqual(int[] left, int[] right)
        {
            int leftCount = left != null ? left.Length : 0;
            int rightCount = right != null ? right.Length : 0;
            if (leftCount != rightCount)
            {
                return false;
            }
            for (int i = 0; i < leftCount; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
