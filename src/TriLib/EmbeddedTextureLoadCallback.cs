using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called to load the data of an embedded texture.
    /// </summary>
    public delegate EmbeddedTextureData EmbeddedTextureLoadCallback(string path);
}
