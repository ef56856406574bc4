using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DI
{
    // The game's services: the scene singletons (found in the scene) and plain classes (made once).
    public static class DependencyInjector
    {
        private static readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            if (m_services.TryGetValue(type, out object service) && !(service is UnityEngine.Object obj && obj == null) && !HoldsDestroyed(service))
            {
                return service;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                service = UnityEngine.Object.FindObjectOfType(type, true);
                if (service == null)
                {
                    GameLog.Print(AlertLevel.Error, "System", $"DependencyInjector: no {type.Name} in the scene", null);
                    return null;
                }
            }
            else
            {
                service = Activator.CreateInstance(type, true);
                m_services[type] = service;
                MakeDependenciesInjected(service);
            }
            m_services[type] = service;
            return service;
        }

        private static readonly Dictionary<Type, List<FieldInfo>> m_sceneFields = new Dictionary<Type, List<FieldInfo>>();

        // a plain service made for a game whose scene is gone (a scene singleton it was given is destroyed) is
        // made anew for the game now running
        private static bool HoldsDestroyed(object service)
        {
            if (service is UnityEngine.Object)
            {
                return false;
            }
            Type type = service.GetType();
            if (!m_sceneFields.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsDefined(typeof(DependencyAttribute), true) && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
                        {
                            fields.Add(field);
                        }
                    }
                }
                m_sceneFields[type] = fields;
            }
            foreach (FieldInfo field in fields)
            {
                var value = field.GetValue(service) as UnityEngine.Object;
                if (!ReferenceEquals(value, null) && value == null)
                {
                    return true;
                }
            }
            return false;
        }

        // fills the [Dependency] fields of an object
        public static void MakeDependenciesInjected(object target)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(DependencyAttribute), true))
                    {
                        field.SetValue(target, Resolve(field.FieldType));
                    }
                }
            }
        }

        public static void InjectObjectsInto(object target)
        {
            MakeDependenciesInjected(target);
        }

    }
}
