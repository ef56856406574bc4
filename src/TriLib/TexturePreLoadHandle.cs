using System;
using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Represents a delegate which is called before a texture is loaded for a given Material Property.
    /// </summary>
    /// <param name="scene">The scene object.</param>
    /// <param name="path">The texture path.</param>
    /// <param name="name">The texture name.</param>
    /// <param name="material">The material object.</param>
    /// <param name="propertyName">The property name.</param>
    /// <param name="checkAlphaChannel">The check alpha channel value.</param>
    /// <param name="textureWrapMode">The texture wrap mode.</param>
    /// <param name="basePath">The base path.</param>
    /// <param name="onTextureLoaded">The on texture loaded callback.</param>
    /// <param name="textureCompression">The texture compression.</param>
    /// <param name="isNormalMap">Indicates this texture is a normal map.</param>
    public delegate void TexturePreLoadHandle(IntPtr scene, string path, string name, Material material, string propertyName, ref bool checkAlphaChannel, TextureWrapMode textureWrapMode = TextureWrapMode.Repeat, string basePath = null, TextureLoadHandle onTextureLoaded = null, TextureCompression textureCompression = TextureCompression.None, bool isNormalMap = false);
}
