// Stand-in for the FMOD for Unity integration (FMODUnity): 3D attributes of a moving body (needs UnityEngine.Rigidbody).
using FMOD;
using UnityEngine;

namespace FMODUnity
{
    public static partial class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null)
        {
            ATTRIBUTES_3D attributes = To3DAttributes(transform);
            if (rigidbody)
            {
                attributes.velocity = ToFMODVector(rigidbody.velocity);
            }
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody rigidbody = null)
        {
            return To3DAttributes(go.transform, rigidbody);
        }
    }
}
