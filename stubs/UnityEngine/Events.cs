// Stand-in for the Unity engine (UnityEngine.Events): events with the calls their prefab connects and runtime listeners.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // the calls the prefab connects (an object and the name of its public method), made before the runtime listeners
        internal readonly List<KeyValuePair<Object, string>> persistentCalls = new List<KeyValuePair<Object, string>>();

        protected void InvokePersistentCalls()
        {
            foreach (KeyValuePair<Object, string> call in persistentCalls)
            {
                if (call.Key)
                    call.Key.GetType().GetMethod(call.Value, BindingFlags.Instance | BindingFlags.Public, null, System.Type.EmptyTypes, null).Invoke(call.Key, null);
            }
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (UnityAction listener in m_listeners.ToArray())
                listener();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls();
            foreach (UnityAction<T0> listener in m_listeners.ToArray())
                listener(arg0);
        }
    }
}
