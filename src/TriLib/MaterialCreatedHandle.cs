using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called after a material is created.
    /// </summary>
    public delegate void MaterialCreatedHandle(uint materialIndex, bool isOverriden, Material material);
}
