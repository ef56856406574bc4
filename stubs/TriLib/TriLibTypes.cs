// Stand-in for TriLib (TriLib): the loader options and the data types named by TriLib's delegates.
using UnityEngine;

namespace TriLib
{
    public class AssetLoaderOptions : ScriptableObject
    {
        // materials with transparency get alpha testing (cutout) instead of alpha blending
        public bool UseCutoutMaterials = true;
    }

    // the pixels of a texture that is stored inside a model file
    public class EmbeddedTextureData
    {
        public byte[] Data;
        public int Width;
        public int Height;
    }

    public enum AssimpMetadataType
    {
        AI_BOOL = 0,
        AI_INT32 = 1,
        AI_UINT64 = 2,
        AI_FLOAT = 3,
        AI_DOUBLE = 4,
        AI_AISTRING = 5,
        AI_AIVECTOR3D = 6
    }
}
