// Stand-in for the SimpleJSON plug-in (SimpleJSON): type names written for polymorphic values ("$type") and their lookup.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace SimpleJSON
{
    internal static class JSONTypes
    {
        static readonly ConcurrentDictionary<string, Type> s_byName = new ConcurrentDictionary<string, Type>();

        public static string NameOf(Type type)
        {
            return type.FullName ?? type.Name;
        }

        // Null when no loaded assembly has the type.
        public static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            Type found;
            if (s_byName.TryGetValue(name, out found))
                return found;
            found = Type.GetType(name, false);
            if (found == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        found = assembly.GetType(name, false);
                    }
                    catch (Exception)
                    {
                        found = null;
                    }
                    if (found != null)
                        break;
                }
            }
            if (found != null)
                s_byName[name] = found;
            return found;
        }
    }
}
