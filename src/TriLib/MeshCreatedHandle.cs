using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called after a mesh is created.
    /// </summary>
    public delegate void MeshCreatedHandle(uint meshIndex, Mesh mesh);
}
