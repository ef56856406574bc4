// Stand-in for the Unity engine (UnityEngine): Instantiate. Clones a GameObject with its children and
// components, copying the serialized fields the way Unity does; references inside the clone point into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldPositionStays, position, rotation, out _);
                case Component component:
                    CloneTree(component.gameObject, parent, worldPositionStays, position, rotation, out Dictionary<object, object> map);
                    return (Object)map[component];
                case ScriptableObject so:
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    CopyFields(so, copy, new Dictionary<object, object>(), 0);
                    copy.name = so.name + "(Clone)";
                    PlayerLoop.RegisterScriptableObject(copy);
                    return copy;
                default:
                    Object shallow = original.ShallowCopy();
                    shallow.name = original.name + "(Clone)";
                    return shallow;
            }
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = null;
            Dictionary<object, object> m = map;
            PlayerLoop.Build(() =>
            {
                clone = CreateCopies(original, m, pairs);
                clone.name = original.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs)
                    CopyFields(pair.Key, pair.Value, m, 0);
                if (parent != null)
                    clone.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue)
                    clone.transform.position = position.Value;
                if (rotation.HasValue)
                    clone.transform.rotation = rotation.Value;
            });
            PlayerLoop.WakeTree(clone);
            return clone;
        }

        static GameObject CreateCopies(GameObject original, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(original.name, false);
            go.layer = original.layer;
            go.tag = original.tag;
            go.m_activeSelf = original.m_activeSelf;
            map[original] = go;
            foreach (Component component in original.m_components.ToArray())
            {
                if (component.m_destroyed)
                    continue;
                Component copy;
                if (component is Transform t)
                {
                    if (t is RectTransform rect)
                    {
                        var copyRect = go.AddComponent<RectTransform>();
                        copyRect.anchorMin = rect.anchorMin;
                        copyRect.anchorMax = rect.anchorMax;
                        copyRect.pivot = rect.pivot;
                        copyRect.sizeDelta = rect.sizeDelta;
                    }
                    copy = go.transform;
                    copy.transform.localPosition = t.localPosition;
                    copy.transform.localRotation = t.localRotation;
                    copy.transform.localScale = t.localScale;
                }
                else
                {
                    copy = go.GetComponents<Component>().FirstOrDefault(c => c.GetType() == component.GetType() && !map.ContainsKey(c) && !map.Values.Contains(c))
                           ?? go.AddComponent(component.GetType());
                }
                if (copy is Behaviour b)
                    b.m_enabled = ((Behaviour)component).m_enabled;
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (Transform child in original.transform.m_children.ToArray())
            {
                GameObject childCopy = CreateCopies(child.gameObject, map, pairs);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
                PlayerLoop.sceneObjects.Remove(childCopy);
                PlayerLoop.sceneObjects.Add(childCopy);
            }
            return go;
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
                return false;
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field))
                        yield return field;
                }
            }
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            if (source is Transform)
                return;
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                object value = field.GetValue(source);
                if (TryCopy(value, field.FieldType, map, depth, out object copy))
                    field.SetValue(target, copy);
            }
        }

        static bool TryCopy(object value, Type declared, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null)
                return true;
            if (value is Object obj)
            {
                copy = map.TryGetValue(obj, out object mapped) ? mapped : obj;
                return true;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
                return true;
            if (depth > 10)
                return false;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopy(array.GetValue(i), element, map, depth + 1, out object item))
                        result.SetValue(item, i);
                }
                copy = result;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var result = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (object item in (IList)value)
                    result.Add(TryCopy(item, element, map, depth + 1, out object itemCopy) ? itemCopy : null);
                copy = result;
                return true;
            }
            if (value is KeyValuePair<Object, string> binding)
            {
                // a slider's bound property (a component and its field's name) is the clone's component's own
                copy = Relink(binding, map);
                return true;
            }
            if (type.IsValueType)
                return true;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                // the clone has its own event with the prefab's calls, to the clone's objects; listeners added at run time
                // are not copied
                var unityEvent = (Events.UnityEventBase)Activator.CreateInstance(type, true);
                foreach (KeyValuePair<Object, string> call in ((Events.UnityEventBase)value).persistentCalls)
                    unityEvent.persistentCalls.Add(Relink(call, map));
                copy = unityEvent;
                return true;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false))
                return false;
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, instance, map, depth + 1);
            copy = instance;
            return true;
        }

        // a prefab's object and the name of its member, pointing at the clone's own object
        static KeyValuePair<Object, string> Relink(KeyValuePair<Object, string> link, Dictionary<object, object> map)
        {
            return new KeyValuePair<Object, string>(link.Key != null && map.TryGetValue(link.Key, out object mapped) ? (Object)mapped : link.Key, link.Value);
        }
    }
}
