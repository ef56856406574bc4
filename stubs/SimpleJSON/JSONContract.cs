// Stand-in for the SimpleJSON plug-in (SimpleJSON): per-type metadata for the reflective serialiser (which members, how to build).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SimpleJSON
{
    internal enum JSONContractKind
    {
        Unsupported,
        Scalar,
        Enum,
        Nullable,
        Implicit,
        Array,
        Collection,
        Dictionary,
        Object,
        Node,
        Any,
    }

    internal sealed class JSONMember
    {
        public string Name;
        public Type Type;
        public FieldInfo Field;
        public PropertyInfo Property;
        public bool CanWrite;

        public object GetValue(object target)
        {
            return Field != null ? Field.GetValue(target) : Property.GetValue(target);
        }

        public void SetValue(object target, object value)
        {
            if (Field != null)
                Field.SetValue(target, value);
            else
                Property.SetValue(target, value);
        }
    }

    internal sealed class JSONContract
    {
        const BindingFlags k_declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly ConcurrentDictionary<Type, JSONContract> s_cache = new ConcurrentDictionary<Type, JSONContract>();

        static readonly HashSet<Type> s_scalars = new HashSet<Type>
        {
            typeof(string), typeof(bool), typeof(char),
            typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal),
            typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid),
        };

        public Type Type;
        public JSONContractKind Kind;
        // Array/Collection element, Nullable underlying type, Implicit plain type, Dictionary value type.
        public Type ElementType;
        public Type KeyType;
        // Concrete type built when reading a collection or dictionary.
        public Type CreateType;
        public MethodInfo ToPlain;
        public MethodInfo FromPlain;
        public List<JSONMember> Members;
        public Dictionary<string, JSONMember> MembersByName;

        public static bool IsScalar(Type type)
        {
            return s_scalars.Contains(type);
        }

        public static JSONContract Get(Type type)
        {
            JSONContract contract;
            if (s_cache.TryGetValue(type, out contract))
                return contract;
            contract = Build(type);
            return s_cache.GetOrAdd(type, contract);
        }

        static JSONContract Build(Type type)
        {
            var c = new JSONContract { Type = type };
            Type generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;

            if (s_scalars.Contains(type))
            {
                c.Kind = JSONContractKind.Scalar;
            }
            else if (type.IsEnum)
            {
                c.Kind = JSONContractKind.Enum;
            }
            else if (generic == typeof(Nullable<>))
            {
                c.Kind = JSONContractKind.Nullable;
                c.ElementType = type.GetGenericArguments()[0];
            }
            else if (typeof(JSONNode).IsAssignableFrom(type))
            {
                c.Kind = JSONContractKind.Node;
            }
            else if (type == typeof(object))
            {
                c.Kind = JSONContractKind.Any;
            }
            else if (IsUnsupported(type))
            {
                c.Kind = JSONContractKind.Unsupported;
            }
            else if (FindImplicitPair(type, c))
            {
                c.Kind = JSONContractKind.Implicit;
            }
            else if (type.IsArray)
            {
                c.Kind = JSONContractKind.Array;
                c.ElementType = type.GetElementType();
            }
            else if (FindDictionary(type, c))
            {
                c.Kind = JSONContractKind.Dictionary;
            }
            else if (FindCollection(type, c))
            {
                c.Kind = JSONContractKind.Collection;
            }
            else if (type.IsGenericTypeDefinition || type.ContainsGenericParameters)
            {
                c.Kind = JSONContractKind.Unsupported;
            }
            else
            {
                c.Kind = JSONContractKind.Object;
                CollectMembers(c);
            }
            return c;
        }

        static bool IsUnsupported(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type.IsByRef || type.IsByRefLike
                || type == typeof(IntPtr) || type == typeof(UIntPtr)
                || typeof(MemberInfo).IsAssignableFrom(type) || typeof(Assembly).IsAssignableFrom(type)
                || typeof(System.Threading.Tasks.Task).IsAssignableFrom(type) || typeof(System.IO.Stream).IsAssignableFrom(type)
                || (type.IsArray && type.GetArrayRank() != 1))
                return true;
            // Engine objects (game objects, components, assets) are references, not data; ScriptableObjects are data.
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
                return true;
            return false;
        }

        // A type that converts implicitly both to and from one scalar type (obscured values, LayerMask) is written as that scalar.
        static bool FindImplicitPair(Type type, JSONContract c)
        {
            if (type.IsPrimitive)
                return false;
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach (MethodInfo from in methods)
            {
                if (from.Name != "op_Implicit" || from.ReturnType != type)
                    continue;
                ParameterInfo[] fromParams = from.GetParameters();
                if (fromParams.Length != 1 || !s_scalars.Contains(fromParams[0].ParameterType))
                    continue;
                Type plain = fromParams[0].ParameterType;
                foreach (MethodInfo to in methods)
                {
                    if (to.Name != "op_Implicit" || to.ReturnType != plain)
                        continue;
                    ParameterInfo[] toParams = to.GetParameters();
                    if (toParams.Length == 1 && toParams[0].ParameterType == type)
                    {
                        c.ElementType = plain;
                        c.FromPlain = from;
                        c.ToPlain = to;
                        return true;
                    }
                }
            }
            return false;
        }

        static Type FindGenericInterface(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
                return type;
            foreach (Type itf in type.GetInterfaces())
            {
                if (itf.IsGenericType && itf.GetGenericTypeDefinition() == definition)
                    return itf;
            }
            return null;
        }

        static bool FindDictionary(Type type, JSONContract c)
        {
            Type itf = FindGenericInterface(type, typeof(IDictionary<,>)) ?? FindGenericInterface(type, typeof(IReadOnlyDictionary<,>));
            if (itf == null)
                return false;
            Type[] args = itf.GetGenericArguments();
            c.KeyType = args[0];
            c.ElementType = args[1];
            if (type.IsInterface || type.IsAbstract)
                c.CreateType = typeof(Dictionary<,>).MakeGenericType(args);
            else if (FindGenericInterface(type, typeof(IDictionary<,>)) != null)
                c.CreateType = type;
            else
                c.CreateType = null;
            return true;
        }

        static bool FindCollection(Type type, JSONContract c)
        {
            Type itf = FindGenericInterface(type, typeof(ICollection<>));
            if (itf == null && type.IsInterface)
            {
                itf = FindGenericInterface(type, typeof(IEnumerable<>));
            }
            if (itf == null)
                return false;
            Type element = itf.GetGenericArguments()[0];
            c.ElementType = element;
            if (type.IsInterface || type.IsAbstract)
            {
                Type def = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
                c.CreateType = def == typeof(ISet<>) ? typeof(HashSet<>).MakeGenericType(element) : typeof(List<>).MakeGenericType(element);
                if (!type.IsAssignableFrom(c.CreateType))
                    c.CreateType = null;
            }
            else
            {
                c.CreateType = type;
            }
            return true;
        }

        static bool IsEngineObjectBase(Type declaring)
        {
            return declaring.Namespace == "UnityEngine" && typeof(UnityEngine.Object).IsAssignableFrom(declaring);
        }

        static void CollectMembers(JSONContract c)
        {
            var chain = new List<Type>();
            for (Type t = c.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);

            // Engine value types (Vector3, Color, Rect...) are their fields, like the engine's own serialiser.
            bool engineStruct = c.Type.IsValueType && c.Type.Namespace == "UnityEngine";
            bool engineStructHasPublicFields = engineStruct && c.Type.GetFields(BindingFlags.Instance | BindingFlags.Public).Length > 0;

            var members = new List<JSONMember>();
            var byName = new Dictionary<string, JSONMember>();

            foreach (Type t in chain)
            {
                if (IsEngineObjectBase(t))
                    continue;

                foreach (FieldInfo field in t.GetFields(k_declared))
                {
                    if (field.IsDefined(typeof(CompilerGeneratedAttribute), false) || field.Name.IndexOf('<') >= 0)
                        continue;
                    if (field.IsDefined(typeof(JsonIgnoreAttribute), true) || (field.Attributes & FieldAttributes.NotSerialized) != 0)
                        continue;
                    bool wanted;
                    if (engineStruct)
                        wanted = engineStructHasPublicFields ? field.IsPublic : true;
                    else
                        wanted = (field.IsPublic && !field.IsInitOnly) || field.IsDefined(typeof(JsonSerializeAttribute), true);
                    if (!wanted || IsUnsupported(field.FieldType))
                        continue;
                    AddMember(members, byName, new JSONMember
                    {
                        Name = field.Name,
                        Type = field.FieldType,
                        Field = field,
                        CanWrite = !field.IsLiteral,
                    });
                }

                if (engineStruct)
                    continue;

                foreach (PropertyInfo property in t.GetProperties(k_declared))
                {
                    if (property.GetIndexParameters().Length > 0)
                        continue;
                    MethodInfo getter = property.GetGetMethod(true);
                    if (getter == null)
                        continue;
                    if (Attribute.IsDefined(property, typeof(JsonIgnoreAttribute), true))
                    {
                        // an ignored override hides the base declaration too
                        JSONMember hidden;
                        if (byName.TryGetValue(property.Name, out hidden))
                        {
                            members.Remove(hidden);
                            byName.Remove(property.Name);
                        }
                        continue;
                    }
                    MethodInfo setter = property.GetSetMethod(true);
                    bool wanted = (getter.IsPublic && setter != null) || Attribute.IsDefined(property, typeof(JsonSerializeAttribute), true);
                    if (!wanted || IsUnsupported(property.PropertyType))
                        continue;
                    AddMember(members, byName, new JSONMember
                    {
                        Name = property.Name,
                        Type = property.PropertyType,
                        Property = property,
                        CanWrite = setter != null,
                    });
                }
            }

            c.Members = members;
            c.MembersByName = byName;
        }

        // A member redeclared further down the hierarchy keeps the first position and takes the newest declaration.
        static void AddMember(List<JSONMember> members, Dictionary<string, JSONMember> byName, JSONMember member)
        {
            JSONMember previous;
            if (byName.TryGetValue(member.Name, out previous))
                members[members.IndexOf(previous)] = member;
            else
                members.Add(member);
            byName[member.Name] = member;
        }
    }
}
