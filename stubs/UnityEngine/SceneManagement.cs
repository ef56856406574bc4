// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are names; loading one records it,
// unloads the objects of the scene it replaces and raises the events. What a scene would hold is created
// by the code that asks for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int m_handle;

        internal Scene(int handle)
        {
            m_handle = handle;
        }

        public int handle => m_handle;
        public string name => SceneManager.NameOf(m_handle);
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => SceneUtility.buildScenes.IndexOf(path);
        public bool isLoaded => SceneManager.IsLoaded(m_handle);

        public bool IsValid()
        {
            return m_handle != 0;
        }

        public GameObject[] GetRootGameObjects()
        {
            int handle = m_handle;
            return PlayerLoop.sceneObjects.Where(go => go && go.transform.parent == null && go.m_scene.m_handle == handle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_handle == b.m_handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_handle != b.m_handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.m_handle == m_handle;
        }

        public override int GetHashCode()
        {
            return m_handle;
        }
    }

    // the scenes of the build settings, as "Assets/.../Name.unity" paths; the start fills them
    public static class SceneUtility
    {
        public static readonly List<string> buildScenes = new List<string>();

        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < buildScenes.Count ? buildScenes[buildIndex] : string.Empty;
        }
    }

    public static class SceneManager
    {
        static readonly List<string> s_names = new List<string> { null, "DontDestroyOnLoad" };
        static readonly HashSet<int> s_loaded = new HashSet<int>();
        static Scene s_active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene dontDestroyOnLoadScene => new Scene(1);
        public static int sceneCountInBuildSettings => SceneUtility.buildScenes.Count;

        internal static string NameOf(int handle)
        {
            return handle > 0 && handle < s_names.Count ? s_names[handle] : string.Empty;
        }

        internal static bool IsLoaded(int handle)
        {
            return s_loaded.Contains(handle);
        }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_active = default;
        }

        static Scene Handle(string name)
        {
            int index = s_names.IndexOf(name);
            if (index < 0)
            {
                s_names.Add(name);
                index = s_names.Count - 1;
            }
            return new Scene(index);
        }

        public static Scene GetActiveScene()
        {
            if (!s_active.IsValid())
            {
                s_active = Handle("Main");
                s_loaded.Add(s_active.handle);
            }
            return s_active;
        }

        public static Scene GetSceneByName(string name)
        {
            Scene scene = Handle(name);
            return scene.isLoaded ? scene : default;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Scene scene = Handle(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in PlayerLoop.sceneObjects.ToArray())
                {
                    if (go && go.transform.parent == null && go.m_scene.handle != dontDestroyOnLoadScene.handle)
                        PlayerLoop.DestroyNow(go);
                }
                s_loaded.Clear();
                s_active = scene;
            }
            s_loaded.Add(scene.handle);
            sceneLoaded?.Invoke(scene, mode);
        }

        // a root object (with its children) goes to a loaded scene
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.IsValid() || go.transform.parent != null)
                throw new ArgumentException("MoveGameObjectToScene takes a root object and a valid scene");
            go.m_scene = scene;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            operation.m_onAllow = () =>
            {
                if (!operation.isDone)
                {
                    LoadScene(sceneName, mode);
                    operation.isDone = true;
                }
            };
            operation.allowSceneActivation = true;
            return operation;
        }
    }
}
