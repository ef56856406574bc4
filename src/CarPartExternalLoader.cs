using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Loads the models of mod car parts (files beside a mod's car.xml) as part prefabs. A file is read once and
// its prefab kept, inactive, until CleanUp. There is no model importer here: a loaded part is an empty
// object named after its file (nothing is drawn), standing where the imported model would.
public static class CarPartExternalLoader
{
    private static readonly Dictionary<string, GameObject> m_cache = new Dictionary<string, GameObject>();
    private static GameObject m_root;

    // the prefab of the part model in this file, or null when there is no such file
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

        var prefab = new GameObject(Path.GetFileNameWithoutExtension(fullPath).ToLowerInvariant());
        prefab.transform.SetParent(m_root.transform, false);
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
