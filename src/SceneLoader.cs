/*
 * Resolves a scene name against the build settings first and falls back to ResourcesWrapper for
 * any other name. The static constructor caches the bare file name of every scene in the build
 * list once. HasScene, LoadScene and LoadSceneAsync all check that set before choosing
 * SceneManager or the wrapper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Provides loading scene depend on it location.
/// </summary>
public static class SceneLoader
{
    private static HashSet<string> m_includedScenes;

    static SceneLoader()
    {
        m_includedScenes = new HashSet<string>();

        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(i);
            // Drops the six-character ".unity" extension, then everything up to the last slash.
            // Example: "Assets/Scenes/Menu.unity" becomes "Assets/Scenes/Menu", then "Menu".
            string sceneName = path.Substring(0, path.Length - 6).Substring(path.LastIndexOf('/')+1);
            m_includedScenes.Add(sceneName);
        }
    }

    public static bool ContainsInBuildList(string sceneName)
    {
        return m_includedScenes.Contains(sceneName);
    }

    public static bool HasScene(string sceneName)
    {
        bool ret = ContainsInBuildList(sceneName);
        if (!ret)
            ret = ResourcesWrapper.ContainsAsset(sceneName);

        return ret;
    }

    public static void LoadScene(string name, LoadSceneMode loadMode = LoadSceneMode.Single)
    {
        if (ContainsInBuildList(name))
            SceneManager.LoadScene(name, loadMode);
        else
            ResourcesWrapper.LoadScene(name, loadMode);
    }

    public static IEnumerator LoadSceneAsync(string name, LoadSceneMode loadMode = LoadSceneMode.Single)
    {
        if (ContainsInBuildList(name))
            yield return SceneManager.LoadSceneAsync(name, loadMode);
        else
            yield return ResourcesWrapper.LoadSceneAsync(name, loadMode);
    }
}
