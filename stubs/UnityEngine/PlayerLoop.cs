// Stand-in for the Unity engine (UnityEngine): the player. It calls the messages (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) in Unity's order, resumes coroutines, runs Invoke
// and destroys objects at the end of the frame. The program's start (or a test) runs it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal sealed class Invocation
        {
            public readonly string method;
            public float time;
            public readonly float repeat;

            public Invocation(string method, float time, float repeat)
            {
                this.method = method;
                this.time = time;
                this.repeat = repeat;
            }
        }

        sealed class Messages
        {
            public MethodInfo awake, onEnable, start, update, lateUpdate, fixedUpdate, onDisable, onDestroy, onApplicationQuit;
            public int order;
        }

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static int s_suppressMessages;
        static float s_fixedAccumulator;

        // the frame length of game time; the start paces frames to it, tests run them back to back
        public static float frameTime = 1f / 60f;
        public static bool quitRequested { get; internal set; }
        public static bool hasQuit { get; private set; }

        public static void RunFrame()
        {
            if (hasQuit)
                return;
            Time.BeginFrame(frameTime);
            RunStarts();
            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                Broadcast(m => m.fixedUpdate, true);
                Physics.UpdateTriggers();
                ResumeCoroutines(typeof(WaitForFixedUpdate));
                Time.EndFixedStep();
            }
            RunStarts();
            Broadcast(m => m.update, true);
            ResumeCoroutines(null);
            RunInvokes();
            Broadcast(m => m.lateUpdate, true);
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            ProcessDestroys();
            if (quitRequested)
                Quit();
        }

        // runs frames until the condition holds or the frame limit is reached; true if it holds
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames && !hasQuit; i++)
            {
                if (condition())
                    return true;
                RunFrame();
            }
            return condition();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !hasQuit; i++)
                RunFrame();
        }

        // destroys every object and starts the clock again (between tests)
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go && go.transform.parent == null)
                    DestroyNow(go);
            }
            sceneObjects.Clear();
            scriptableObjects.Clear();
            s_behaviours.Clear();
            s_pendingDestroy.Clear();
            s_fixedAccumulator = 0f;
            quitRequested = false;
            hasQuit = false;
            Time.Reset();
            Input.ResetInputAxes();
            SceneManagement.SceneManager.Reset();
        }

        static void Quit()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb && mb.m_awoken)
                    Call(mb, Get(mb).onApplicationQuit);
            }
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go && go.transform.parent == null)
                    DestroyNow(go);
            }
            PlayerPrefs.Save();
            hasQuit = true;
        }

        static Messages Get(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_messages.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    awake = Find(type, "Awake"),
                    onEnable = Find(type, "OnEnable"),
                    start = Find(type, "Start"),
                    update = Find(type, "Update"),
                    lateUpdate = Find(type, "LateUpdate"),
                    fixedUpdate = Find(type, "FixedUpdate"),
                    onDisable = Find(type, "OnDisable"),
                    onDestroy = Find(type, "OnDestroy"),
                    onApplicationQuit = Find(type, "OnApplicationQuit"),
                    order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
                };
                s_messages[type] = m;
            }
            return m;
        }

        // a message is found by name on any access level, the most derived declaration first
        static MethodInfo Find(Type type, string name, int parameters = 0)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == parameters && !method.IsAbstract)
                        return method;
                }
            }
            return null;
        }

        static void Call(MonoBehaviour mb, MethodInfo method)
        {
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(mb, null);
                if (result is IEnumerator routine && mb && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static void Broadcast(Func<Messages, MethodInfo> message, bool needsStart)
        {
            foreach (MonoBehaviour mb in s_behaviours.Where(b => message(Get(b)) != null).OrderBy(b => Get(b).order).ToArray())
            {
                if (mb && mb.isActiveAndEnabled && (!needsStart || mb.m_started))
                    Call(mb, message(Get(mb)));
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_behaviours.OrderBy(b => Get(b).order).ToArray())
            {
                if (mb && !mb.m_started && mb.m_enableCalled && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    Call(mb, Get(mb).start);
                }
            }
        }

        static void ResumeCoroutines(Type phase)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb || mb.m_coroutines.Count == 0 || !mb.gameObject.activeInHierarchy)
                    continue;
                foreach (Coroutine c in mb.m_coroutines.ToArray())
                {
                    if (!c.m_done && c.IsReady(phase) && mb)
                        c.Step();
                }
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb || mb.m_invokes.Count == 0 || !mb.gameObject.activeInHierarchy)
                    continue;
                foreach (Invocation invocation in mb.m_invokes.ToArray())
                {
                    if (Time.time < invocation.time || !mb.m_invokes.Contains(invocation))
                        continue;
                    if (invocation.repeat > 0f)
                        invocation.time += invocation.repeat;
                    else
                        mb.m_invokes.Remove(invocation);
                    Call(mb, Find(mb.GetType(), invocation.method));
                }
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour mb))
                return;
            s_behaviours.Add(mb);
            if (s_suppressMessages == 0 && mb.gameObject.activeInHierarchy)
                Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, Get(mb).awake);
            }
            if (mb && mb.m_enabled && !mb.m_enableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.m_enableCalled = true;
                Call(mb, Get(mb).onEnable);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Call(mb, Get(mb).onDisable);
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || s_suppressMessages > 0 || !mb.gameObject.activeInHierarchy)
                return;
            if (mb.m_enabled)
                Wake(mb);
            else
                Sleep(mb);
        }

        static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.m_children.ToArray())
            {
                foreach (GameObject go in Tree(child.gameObject))
                    yield return go;
            }
        }

        // children before their parents, the order in which a loading scene's objects awake
        static IEnumerable<GameObject> ChildrenFirst(GameObject root)
        {
            foreach (Transform child in root.transform.m_children.ToArray())
            {
                foreach (GameObject go in ChildrenFirst(child.gameObject))
                    yield return go;
            }
            yield return root;
        }

        // applies a change of activeSelf or parent, then wakes or sleeps what it activated or deactivated
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var before = ChildrenFirst(root).Select(go => new KeyValuePair<GameObject, bool>(go, go.activeInHierarchy)).ToList();
            change();
            if (s_suppressMessages > 0)
                return;
            foreach (KeyValuePair<GameObject, bool> pair in before)
            {
                GameObject go = pair.Key;
                bool now = go.activeInHierarchy;
                if (now == pair.Value)
                    continue;
                foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb)
                        continue;
                    if (now && go.activeInHierarchy)
                    {
                        Wake(mb);
                    }
                    else if (!now)
                    {
                        Sleep(mb);
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        // builds objects without messages, then wakes what is active (Instantiate)
        internal static void Build(Action build)
        {
            s_suppressMessages++;
            try
            {
                build();
            }
            finally
            {
                s_suppressMessages--;
            }
        }

        internal static void WakeTree(GameObject root)
        {
            foreach (GameObject go in Tree(root).ToArray())
            {
                foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb && go.activeInHierarchy)
                        Wake(mb);
                }
            }
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            scriptableObjects.Add(so);
            so.CallMessage("Awake");
            so.CallMessage("OnEnable");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> pending in s_pendingDestroy.ToArray())
            {
                if (pending.Value > Time.time)
                    continue;
                s_pendingDestroy.Remove(pending);
                if (pending.Key)
                    DestroyNow(pending.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var tree = Tree(go).ToList();
                    foreach (GameObject g in tree)
                    {
                        foreach (MonoBehaviour mb in g.m_components.OfType<MonoBehaviour>().ToArray())
                        {
                            Sleep(mb);
                            mb.StopAllCoroutines();
                            mb.m_invokes.Clear();
                        }
                    }
                    foreach (GameObject g in tree)
                    {
                        foreach (MonoBehaviour mb in g.m_components.OfType<MonoBehaviour>().ToArray())
                        {
                            if (mb.m_awoken)
                                Call(mb, Get(mb).onDestroy);
                        }
                    }
                    go.transform.m_parent?.m_children.Remove(go.transform);
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g.m_components)
                        {
                            c.m_destroyed = true;
                            if (c is MonoBehaviour mb)
                                s_behaviours.Remove(mb);
                        }
                        g.m_destroyed = true;
                        sceneObjects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component component:
                    if (component is MonoBehaviour behaviour)
                    {
                        Sleep(behaviour);
                        behaviour.StopAllCoroutines();
                        if (behaviour.m_awoken)
                            Call(behaviour, Get(behaviour).onDestroy);
                        s_behaviours.Remove(behaviour);
                    }
                    component.m_destroyed = true;
                    component.gameObject.m_components.Remove(component);
                    break;
                case ScriptableObject so:
                    so.CallMessage("OnDisable");
                    so.CallMessage("OnDestroy");
                    so.m_destroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        // a message with one argument (trigger and collision messages), on any access level
        internal static void CallByName(MonoBehaviour target, string name, object argument)
        {
            if (!target)
                return;
            MethodInfo method = Find(target.GetType(), name, 1);
            if (method == null)
                return;
            try
            {
                method.Invoke(target, new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void CallByName(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }
    }
}
