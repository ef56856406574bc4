using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called after an object is loaded.
    /// </summary>
    /// <param name="loadedGameObject">The loaded game object.</param>
    public delegate void ObjectLoadedHandle(GameObject loadedGameObject);
}
