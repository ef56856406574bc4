// Stand-in for the SimpleJSON plug-in (SimpleJSON): the reflective reader behind JSON.Parse (JSON node tree into objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SimpleJSON
{
    internal sealed class JSONReader
    {
        static readonly HashSet<string> s_reportedSetters = new HashSet<string>();

        // false: a value that doesn't fit its member throws; true: it is skipped and the member keeps its value.
        readonly bool m_lenient;
        // true: nested objects are built anew; false: existing nested objects are filled in place.
        readonly bool m_freshObjects;

        public JSONReader(bool lenient, bool freshObjects)
        {
            m_lenient = lenient;
            m_freshObjects = freshObjects;
        }

        // Fills the members of an existing object from a JSON object.
        public void Populate(JSONNode node, object target)
        {
            if (node == null || node.IsNull)
                return;
            if (!(node is JSONObject obj))
                throw new FormatException("SimpleJSON: expected a JSON object for " + target.GetType().Name + ", got " + node.Tag);
            JSONContract contract = JSONContract.Get(target.GetType());
            if (contract.Kind != JSONContractKind.Object)
                throw new InvalidOperationException("SimpleJSON: can't fill an object of type " + target.GetType().Name);
            PopulateMembers(obj, target, contract);
        }

        public object Read(JSONNode node, Type type, object existing)
        {
            JSONContract contract = JSONContract.Get(type);
            if (node == null || node.IsNull)
                return contract.Kind == JSONContractKind.Implicit && type.IsValueType
                    ? Activator.CreateInstance(type)
                    : NullFor(type);

            switch (contract.Kind)
            {
                case JSONContractKind.Scalar:
                    return ReadScalar(node, type);
                case JSONContractKind.Enum:
                    return ReadEnum(node, type);
                case JSONContractKind.Nullable:
                    return Read(node, contract.ElementType, existing);
                case JSONContractKind.Implicit:
                    return contract.FromPlain.Invoke(null, new[] { Read(node, contract.ElementType, null) });
                case JSONContractKind.Node:
                    if (!type.IsInstanceOfType(node))
                        throw new FormatException("SimpleJSON: expected " + type.Name + ", got " + node.Tag);
                    return node;
                case JSONContractKind.Any:
                    return ReadAny(node);
                case JSONContractKind.Array:
                    return ReadArray(node, contract);
                case JSONContractKind.Collection:
                    return ReadCollection(node, contract, existing);
                case JSONContractKind.Dictionary:
                    return ReadDictionary(node, contract, existing);
                case JSONContractKind.Object:
                    return ReadObject(node, type, existing);
                default:
                    return existing;
            }
        }

        static object NullFor(Type type)
        {
            if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
                return null;
            throw new FormatException("SimpleJSON: null given for a value of type " + type.Name);
        }

        // ---------- scalars ----------

        static string TextOf(JSONNode node)
        {
            if (node is JSONObject || node is JSONArray)
                throw new FormatException("SimpleJSON: expected a value, got " + node.Tag);
            return node.Value;
        }

        static object ReadScalar(JSONNode node, Type type)
        {
            string text = TextOf(node);
            CultureInfo inv = CultureInfo.InvariantCulture;

            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
            {
                if (node is JSONBool)
                    return node.AsBool;
                bool b;
                if (bool.TryParse(text, out b))
                    return b;
                double number;
                if (double.TryParse(text, NumberStyles.Float, inv, out number))
                    return number != 0.0;
                throw new FormatException("SimpleJSON: '" + text + "' is not a bool");
            }
            if (node is JSONBool)
                text = node.AsBool ? "1" : "0";
            if (type == typeof(char))
            {
                if (text.Length == 1)
                    return text[0];
                throw new FormatException("SimpleJSON: '" + text + "' is not a single character");
            }
            if (type == typeof(float))
                return float.Parse(text, NumberStyles.Float, inv);
            if (type == typeof(double))
                return double.Parse(text, NumberStyles.Float, inv);
            if (type == typeof(decimal))
                return decimal.Parse(text, NumberStyles.Float, inv);
            if (type == typeof(DateTime))
            {
                if (node is JSONNumber)
                    return new DateTime(long.Parse(text, NumberStyles.Integer, inv));
                return DateTime.Parse(text, inv, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(text, inv, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, inv);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return ReadInteger(text, type);
        }

        static object ReadInteger(string text, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(ulong))
            {
                ulong u;
                if (ulong.TryParse(text, NumberStyles.Integer, inv, out u))
                    return u;
            }
            else
            {
                long l;
                if (long.TryParse(text, NumberStyles.Integer, inv, out l))
                    return Convert.ChangeType(l, type, inv);
            }
            // "3.0" or "1e3" for an integer member
            decimal d = decimal.Parse(text, NumberStyles.Float, inv);
            if (decimal.Truncate(d) != d)
                throw new FormatException("SimpleJSON: '" + text + "' is not a whole number");
            return Convert.ChangeType(d, type, inv);
        }

        static object ReadEnum(JSONNode node, Type type)
        {
            string text = TextOf(node).Trim();
            if (node is JSONNumber)
                return Enum.ToObject(type, ReadInteger(text, Enum.GetUnderlyingType(type)));
            object value;
            if (Enum.TryParse(type, text, true, out value))
                return value;
            throw new FormatException("SimpleJSON: '" + text + "' is not a " + type.Name);
        }

        object ReadAny(JSONNode node)
        {
            switch (node.Tag)
            {
                case JSONNodeType.String:
                    return node.Value;
                case JSONNodeType.Number:
                    return node.AsDouble;
                case JSONNodeType.Boolean:
                    return node.AsBool;
                case JSONNodeType.Array:
                    var list = new List<object>();
                    foreach (JSONNode child in node.Children)
                        list.Add(child == null || child.IsNull ? null : ReadAny(child));
                    return list;
                case JSONNodeType.Object:
                    Type tagged = JSONTypes.Resolve(node[JSONWriter.TypeKey]?.Value);
                    if (tagged != null)
                        return Read(node, tagged, null);
                    var dict = new Dictionary<string, object>();
                    foreach (string key in node.Keys)
                    {
                        JSONNode child = node[key];
                        dict[key] = child == null || child.IsNull ? null : ReadAny(child);
                    }
                    return dict;
                default:
                    return null;
            }
        }

        internal static object KeyFromString(string text, Type keyType)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (keyType == typeof(string) || keyType == typeof(object))
                return text;
            if (keyType.IsEnum)
                return Enum.Parse(keyType, text, true);
            Type underlying = Nullable.GetUnderlyingType(keyType);
            if (underlying != null)
                return KeyFromString(text, underlying);
            if (JSONContract.IsScalar(keyType))
                return ReadScalar(new JSONString(text), keyType);
            // game types written with ToString and read back with their static Parse (e.g. PlayerId)
            MethodInfo parse = keyType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && parse.ReturnType == keyType)
                return Invoke(parse, null, text);
            TypeConverter converter = TypeDescriptor.GetConverter(keyType);
            if (converter != null && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(text);
            throw new FormatException("SimpleJSON: can't read a dictionary key of type " + keyType.Name);
        }

        static object Invoke(MethodInfo method, object target, params object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        // ---------- containers ----------

        static JSONArray ExpectArray(JSONNode node, Type type)
        {
            if (node is JSONArray array)
                return array;
            throw new FormatException("SimpleJSON: expected a JSON array for " + type.Name + ", got " + node.Tag);
        }

        static JSONObject ExpectObject(JSONNode node, Type type)
        {
            if (node is JSONObject obj)
                return obj;
            throw new FormatException("SimpleJSON: expected a JSON object for " + type.Name + ", got " + node.Tag);
        }

        object ReadArray(JSONNode node, JSONContract contract)
        {
            JSONArray array = ExpectArray(node, contract.Type);
            var items = new List<object>(array.Count);
            foreach (JSONNode child in array.Children)
            {
                object item;
                if (TryRead(child, contract.ElementType, null, out item))
                    items.Add(item);
            }
            Array result = Array.CreateInstance(contract.ElementType, items.Count);
            for (int i = 0; i < items.Count; i++)
                result.SetValue(items[i], i);
            return result;
        }

        object ReadCollection(JSONNode node, JSONContract contract, object existing)
        {
            JSONArray array = ExpectArray(node, contract.Type);
            object collection = NewContainer(contract, existing);
            Type collectionItf = typeof(ICollection<>).MakeGenericType(contract.ElementType);
            MethodInfo add = collectionItf.GetMethod("Add");
            if (ReferenceEquals(collection, existing))
                collectionItf.GetMethod("Clear").Invoke(collection, null);
            var args = new object[1];
            foreach (JSONNode child in array.Children)
            {
                object item;
                if (TryRead(child, contract.ElementType, null, out item))
                {
                    args[0] = item;
                    Invoke(add, collection, args);
                }
            }
            return collection;
        }

        object ReadDictionary(JSONNode node, JSONContract contract, object existing)
        {
            JSONObject obj = ExpectObject(node, contract.Type);
            object dictionary = NewContainer(contract, existing);
            Type dictItf = typeof(IDictionary<,>).MakeGenericType(contract.KeyType, contract.ElementType);
            PropertyInfo indexer = dictItf.GetProperty("Item");
            if (ReferenceEquals(dictionary, existing))
                typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(contract.KeyType, contract.ElementType))
                    .GetMethod("Clear").Invoke(dictionary, null);
            foreach (string keyText in obj.Keys)
            {
                object key;
                try
                {
                    key = KeyFromString(keyText, contract.KeyType);
                }
                catch (Exception e) when (m_lenient && !(e is OutOfMemoryException))
                {
                    continue;
                }
                if (key == null)
                    continue;
                object value;
                if (TryRead(obj[keyText], contract.ElementType, null, out value))
                    indexer.SetValue(dictionary, value, new[] { key });
            }
            return dictionary;
        }

        // A fresh collection unless the type can't be built, then the existing one is refilled.
        object NewContainer(JSONContract contract, object existing)
        {
            if (contract.CreateType != null)
            {
                try
                {
                    return Activator.CreateInstance(contract.CreateType);
                }
                catch (MissingMethodException)
                {
                }
            }
            if (existing != null)
                return existing;
            throw new InvalidOperationException("SimpleJSON: can't create a " + contract.Type.Name);
        }

        bool TryRead(JSONNode node, Type type, object existing, out object value)
        {
            if (m_lenient)
            {
                try
                {
                    value = Read(node, type, existing);
                    return true;
                }
                catch (Exception e) when (!(e is OutOfMemoryException) && !(e is StackOverflowException))
                {
                    value = null;
                    return false;
                }
            }
            value = Read(node, type, existing);
            return true;
        }

        // ---------- objects ----------

        object ReadObject(JSONNode node, Type declared, object existing)
        {
            JSONObject obj = ExpectObject(node, declared);
            Type actual = declared;
            JSONNode tag = obj[JSONWriter.TypeKey];
            if (tag != null)
            {
                Type tagged = JSONTypes.Resolve(tag.Value);
                if (tagged != null && declared.IsAssignableFrom(tagged))
                    actual = tagged;
            }
            else if (existing != null && (declared.IsAbstract || declared.IsInterface) && declared.IsInstanceOfType(existing))
            {
                actual = existing.GetType();
            }

            object target;
            if (!m_freshObjects && existing != null && existing.GetType() == actual)
                target = existing;
            else
                target = CreateInstance(actual);

            PopulateMembers(obj, target, JSONContract.Get(actual));
            return target;
        }

        internal static object CreateInstance(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException("SimpleJSON: can't create an instance of abstract type " + type.FullName);
            if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
                return UnityEngine.ScriptableObject.CreateInstance(type);
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                // no parameterless constructor: an empty object, filled from the JSON
                return RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        void PopulateMembers(JSONObject obj, object target, JSONContract contract)
        {
            foreach (string key in obj.Keys)
            {
                JSONMember member;
                if (!contract.MembersByName.TryGetValue(key, out member))
                    continue;
                JSONNode child = obj[key];
                JSONContract memberContract = JSONContract.Get(member.Type);

                // objects are filled in place; collections are refilled in place only when the member can't be set
                object current = null;
                bool wantsCurrent = (memberContract.Kind == JSONContractKind.Object && !m_freshObjects)
                    || (memberContract.Kind == JSONContractKind.Object && (member.Type.IsAbstract || member.Type.IsInterface))
                    || (!member.CanWrite && (memberContract.Kind == JSONContractKind.Collection || memberContract.Kind == JSONContractKind.Dictionary || memberContract.Kind == JSONContractKind.Object));
                if (wantsCurrent)
                {
                    try
                    {
                        current = member.GetValue(target);
                    }
                    catch (Exception)
                    {
                        current = null;
                    }
                }

                object value;
                try
                {
                    value = Read(child, member.Type, current);
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    if (m_lenient)
                        continue;
                    throw new FormatException("SimpleJSON: can't read " + contract.Type.Name + "." + member.Name + ": " + e.Message, e);
                }

                if (!member.CanWrite)
                    continue;
                // filled in place: nothing to assign
                if (current != null && !member.Type.IsValueType && ReferenceEquals(value, current))
                    continue;
                try
                {
                    member.SetValue(target, value);
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    // a setter with side effects that fail now (missing dependency) doesn't stop the rest
                    ReportSetterFailure(contract.Type, member, e);
                }
            }
        }

        static void ReportSetterFailure(Type type, JSONMember member, Exception e)
        {
            string id = type.FullName + "." + member.Name;
            lock (s_reportedSetters)
            {
                if (!s_reportedSetters.Add(id))
                    return;
            }
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            UnityEngine.Debug.LogWarning("SimpleJSON: setting " + id + " failed: " + inner.GetType().Name + ": " + inner.Message);
        }
    }
}
