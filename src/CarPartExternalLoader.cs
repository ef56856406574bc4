using System.Collections.Generic;
using System.IO;
using TriLib;
using UnityEngine;

// Loads the models of mod car parts (files beside a mod's car.xml) as part prefabs, through TriLib as the map
// mods are loaded. A file is read once and its prefab kept, inactive, until CleanUp.
public static class CarPartExternalLoader
{
    private static readonly Dictionary<string, GameObject> m_cache = new Dictionary<string, GameObject>();
    private static GameObject m_root;

    // the prefab of the part model in this file, or null when there is no such file or it can't be read
    public static GameObject LoadFromFile(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        string fullPath = Path.GetFullPath(path);
        if (m_cache.TryGetValue(fullPath, out GameObject cached) && cached != null)
        {
            return cached;
        }

        if (!File.Exists(fullPath))
        {
            GameLog.Print(AlertLevel.Warning, "CarPartExternalLoader", "Part model not found: " + fullPath);
            return null;
        }

        if (m_root == null)
        {
            m_root = new GameObject("ExternalCarParts");
            m_root.SetActive(false);
            Object.DontDestroyOnLoad(m_root);
        }

        AssetLoaderOptions options = ScriptableObject.CreateInstance<AssetLoaderOptions>();
        options.UseCutoutMaterials = false;
        GameObject prefab = new AssetLoader().LoadFromFile(fullPath, options, m_root);
        m_cache[fullPath] = prefab;
        return prefab;
    }

    // forgets and destroys every loaded part model
    public static void CleanUp()
    {
        foreach (GameObject prefab in m_cache.Values)
        {
            if (prefab != null)
            {
                Object.Destroy(prefab);
            }
        }
        m_cache.Clear();
    }
}
