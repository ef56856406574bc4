// Stand-in for the Unity engine (UnityEngine): JsonUtility. Reads JSON into an object as the engine's serialiser
// sees it: its public fields and the private ones marked [SerializeField], down into nested serializable
// classes, arrays and lists; values (numbers, strings, enums, vectors) are read by the SimpleJSON stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SimpleJSON;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            object value = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, value);
            return (T)value;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JSONNode root = JSON.Parse(json);
            if (root != null && objectToOverwrite != null)
                Overwrite(root, objectToOverwrite);
        }

        // the node's values into the object (Resources applies a prefab's data with it too)
        internal static void Overwrite(JSONNode node, object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)) || !node.HasKey(field.Name))
                        continue;
                    field.SetValue(target, Read(node[field.Name], field.FieldType, field.GetValue(target)));
                }
            }
        }

        static object Read(JSONNode node, Type type, object current)
        {
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JSONNode child in node.Children)
                    items.Add(Read(child, element, null));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            if (type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly)
            {
                object value = current ?? Activator.CreateInstance(type, true);
                Overwrite(node, value);
                return value;
            }
            return new JSONReader(true, true).Read(node, type, null);
        }
    }
}
