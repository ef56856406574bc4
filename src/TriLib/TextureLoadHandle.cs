using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called after a texture is loaded for a given Material Property.
    /// </summary>
    /// <param name="sourcePath">The source path of the texture.</param>
    /// <param name="material">The generated material.</param>
    /// <param name="propertyName">The property name where the texture will be applied.</param>
    /// <param name="texture">The loaded texture.</param>
    public delegate void TextureLoadHandle(string sourcePath, Material material, string propertyName, Texture2D texture);
}
