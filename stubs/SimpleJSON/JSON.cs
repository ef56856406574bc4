// Stand-in for the SimpleJSON plug-in (SimpleJSON): JSON text <-> node tree, and reflective (de)serialisation of game objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace SimpleJSON
{
    // What gets written: public fields (not readonly) and properties with a public getter and any setter,
    // plus non-public fields/properties marked [JsonSerialize]; never [JsonIgnore] / [NonSerialized] members,
    // statics, indexers, delegates or engine object references. Enums are written by name, numbers in the
    // invariant culture, dictionaries as objects keyed by the key's text, lists/sets/arrays as arrays, and a
    // value whose runtime type differs from the declared type carries "$type". A type that converts implicitly
    // to and from one plain type (the obscured values) is written as that plain value.
    public static class JSON
    {
        // The node tree of a JSON text (null for blank text).
        public static JSONNode Parse(string json)
        {
            return JSONParser.Parse(json);
        }

        // Fills an existing object from JSON text. Members missing from the text keep their values.
        // simpleParse: a value that doesn't fit its member is skipped (true) or stops the parse with an exception (false).
        // immutable: nested objects already present are left untouched and replaced by new ones built from the text.
        public static void Parse(string json, object target, bool simpleParse = true, bool immutable = false)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            JSONNode root = JSONParser.Parse(json);
            if (root == null)
                return;
            new JSONReader(simpleParse, immutable).Populate(root, target);
        }

        // Builds a new object of type T from JSON text (default for blank text or "null").
        public static T Parse<T>(string json, bool simpleParse = true)
        {
            return (T)Parse(json, typeof(T), simpleParse);
        }

        public static object Parse(string json, Type type, bool simpleParse = true)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            JSONNode root = JSONParser.Parse(json);
            if (root == null || root.IsNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            var reader = new JSONReader(simpleParse, true);
            if (!simpleParse)
                return reader.Read(root, type, null);
            try
            {
                return reader.Read(root, type, null);
            }
            catch (FormatException)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }

        // Compact JSON text of an object graph.
        public static string Serialize(object obj)
        {
            return JSONWriter.Write(obj);
        }

        // Builds the member tables of the game's serialisable types ahead of the first save/load, a slice per frame.
        // The first three counts are the original's node-pool sizes: nodes aren't pooled here, so they go unused;
        // maxTypes bounds how many types are prepared.
        public static IEnumerator PrewarmCache(int objectNodes, int arrayNodes, int valueNodes, int maxTypes)
        {
            const int typesPerFrame = 64;
            Assembly self = typeof(JSON).Assembly;
            int prepared = 0;
            int inFrame = 0;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == self || assembly.IsDynamic || !References(assembly, self))
                    continue;
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (prepared >= maxTypes)
                        yield break;
                    if (!UsesJsonAttributes(type))
                        continue;
                    try
                    {
                        JSONContract.Get(type);
                    }
                    catch (Exception)
                    {
                        // a type that can't be inspected now is inspected (and fails) on first use instead
                    }
                    prepared++;
                    if (++inFrame >= typesPerFrame)
                    {
                        inFrame = 0;
                        yield return null;
                    }
                }
            }
        }

        static bool References(Assembly assembly, Assembly target)
        {
            string name = target.GetName().Name;
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                if (reference.Name == name)
                    return true;
            }
            return false;
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            var result = new List<Type>(types.Length);
            foreach (Type type in types)
            {
                if (type != null && !type.IsGenericTypeDefinition && (type.IsClass || type.IsValueType) && !type.IsAbstract)
                    result.Add(type);
            }
            return result;
        }

        static bool UsesJsonAttributes(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            try
            {
                foreach (MemberInfo member in type.GetMembers(all))
                {
                    if ((member is FieldInfo || member is PropertyInfo)
                        && (member.IsDefined(typeof(JsonSerializeAttribute), false) || member.IsDefined(typeof(JsonIgnoreAttribute), false)))
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
    }
}
