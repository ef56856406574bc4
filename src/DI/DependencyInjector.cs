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
            if (m_services.TryGetValue(type, out object service) && !(service is UnityEngine.Object obj && obj == null))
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
