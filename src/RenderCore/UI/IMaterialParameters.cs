using UnityEngine;

namespace RenderCore.UI
{
    // A UI effect that changes the material of its graphic: Modify sets its parameters on a material, and
    // Compare tells whether another effect's parameters are the same, so that both can share one material.
    public interface IMaterialParameters
    {
        bool Compare(IMaterialParameters other);

        void Modify(Material material);
    }
}
