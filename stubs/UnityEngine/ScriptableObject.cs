// Stand-in for the Unity engine (UnityEngine): ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            PlayerLoop.RegisterScriptableObject(so);
            return so;
        }

        internal void CallMessage(string message)
        {
            PlayerLoop.CallByName(this, message);
        }
    }
}
