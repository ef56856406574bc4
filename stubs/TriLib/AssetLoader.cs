// Stand-in for TriLib (TriLib.AssetLoader): loads a model file at once, on the calling thread, and builds it as
// AssetLoaderAsync does; null (the error logged) when the file could not be read.
using System;
using UnityEngine;

namespace TriLib
{
    public class AssetLoader
    {
        public GameObject LoadFromFile(string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null, string basePath = null)
        {
            try
            {
                return ModelBuilder.Build(ObjReader.Read(filename, basePath), filename, wrapperGameObject, options == null || options.UseCutoutMaterials);
            }
            catch (Exception e)
            {
                Debug.LogError("TriLib: could not load " + filename + ": " + e.Message);
                return null;
            }
        }
    }
}
