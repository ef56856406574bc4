// Stand-in for the SimpleJSON plug-in (SimpleJSON): the reflective writer behind JSON.Serialize (objects to compact JSON text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    internal sealed class JSONWriter
    {
        internal const string TypeKey = "$type";
        const int k_maxDepth = 128;

        readonly StringBuilder m_sb = new StringBuilder(256);
        readonly HashSet<object> m_visiting = new HashSet<object>(ReferenceEqualityComparer.Instance);
        int m_depth;

        public static string Write(object value)
        {
            var writer = new JSONWriter();
            writer.WriteValue(value, value == null ? typeof(object) : value.GetType());
            return writer.m_sb.ToString();
        }

        void WriteValue(object value, Type declared)
        {
            if (value == null)
            {
                m_sb.Append("null");
                return;
            }

            Type runtime = value.GetType();
            JSONContract contract = JSONContract.Get(runtime);
            switch (contract.Kind)
            {
                case JSONContractKind.Scalar:
                    WriteScalar(value);
                    return;
                case JSONContractKind.Enum:
                    JSONNode.WriteString(m_sb, value.ToString());
                    return;
                case JSONContractKind.Implicit:
                    WriteValue(contract.ToPlain.Invoke(null, new[] { value }), contract.ElementType);
                    return;
                case JSONContractKind.Node:
                    ((JSONNode)value).WriteTo(m_sb);
                    return;
                case JSONContractKind.Unsupported:
                case JSONContractKind.Any:
                    m_sb.Append("null");
                    return;
            }

            // containers: guard against cycles and runaway depth
            bool tracked = !runtime.IsValueType;
            if ((tracked && m_visiting.Contains(value)) || m_depth >= k_maxDepth)
            {
                m_sb.Append("null");
                return;
            }
            if (tracked)
                m_visiting.Add(value);
            m_depth++;
            try
            {
                switch (contract.Kind)
                {
                    case JSONContractKind.Array:
                    case JSONContractKind.Collection:
                        WriteCollection((IEnumerable)value, contract.ElementType);
                        break;
                    case JSONContractKind.Dictionary:
                        WriteDictionary((IEnumerable)value, contract);
                        break;
                    default:
                        WriteObject(value, contract, runtime != declared && !IsNullableOf(declared, runtime));
                        break;
                }
            }
            finally
            {
                m_depth--;
                if (tracked)
                    m_visiting.Remove(value);
            }
        }

        static bool IsNullableOf(Type declared, Type runtime)
        {
            return Nullable.GetUnderlyingType(declared) == runtime;
        }

        void WriteScalar(object value)
        {
            switch (value)
            {
                case string s:
                    JSONNode.WriteString(m_sb, s);
                    break;
                case bool b:
                    m_sb.Append(b ? "true" : "false");
                    break;
                case char ch:
                    JSONNode.WriteString(m_sb, ch.ToString());
                    break;
                case float f:
                    if (float.IsNaN(f) || float.IsInfinity(f))
                        JSONNode.WriteString(m_sb, f.ToString(CultureInfo.InvariantCulture));
                    else
                        m_sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d))
                        JSONNode.WriteString(m_sb, d.ToString(CultureInfo.InvariantCulture));
                    else
                        m_sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case DateTime dt:
                    JSONNode.WriteString(m_sb, dt.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case DateTimeOffset dto:
                    JSONNode.WriteString(m_sb, dto.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case TimeSpan ts:
                    JSONNode.WriteString(m_sb, ts.ToString("c", CultureInfo.InvariantCulture));
                    break;
                case Guid g:
                    JSONNode.WriteString(m_sb, g.ToString("D"));
                    break;
                default:
                    // integers and decimal
                    m_sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
                    break;
            }
        }

        void WriteCollection(IEnumerable items, Type elementType)
        {
            m_sb.Append('[');
            bool first = true;
            foreach (object item in items)
            {
                if (!first)
                    m_sb.Append(',');
                first = false;
                WriteValue(item, elementType);
            }
            m_sb.Append(']');
        }

        void WriteDictionary(IEnumerable pairs, JSONContract contract)
        {
            m_sb.Append('{');
            bool first = true;
            Type pairType = null;
            System.Reflection.PropertyInfo keyProp = null;
            System.Reflection.PropertyInfo valueProp = null;
            foreach (object pair in pairs)
            {
                object key;
                object value;
                if (pair is DictionaryEntry entry)
                {
                    key = entry.Key;
                    value = entry.Value;
                }
                else
                {
                    if (pairType != pair.GetType())
                    {
                        pairType = pair.GetType();
                        keyProp = pairType.GetProperty("Key");
                        valueProp = pairType.GetProperty("Value");
                    }
                    key = keyProp.GetValue(pair);
                    value = valueProp.GetValue(pair);
                }
                if (!first)
                    m_sb.Append(',');
                first = false;
                JSONNode.WriteString(m_sb, KeyToString(key));
                m_sb.Append(':');
                WriteValue(value, contract.ElementType);
            }
            m_sb.Append('}');
        }

        internal static string KeyToString(object key)
        {
            switch (key)
            {
                case null:
                    return string.Empty;
                case string s:
                    return s;
                case Enum e:
                    return e.ToString();
                case DateTime dt:
                    return dt.ToString("o", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return key.ToString();
            }
        }

        void WriteObject(object value, JSONContract contract, bool writeType)
        {
            m_sb.Append('{');
            bool first = true;
            if (writeType)
            {
                JSONNode.WriteString(m_sb, TypeKey);
                m_sb.Append(':');
                JSONNode.WriteString(m_sb, JSONTypes.NameOf(contract.Type));
                first = false;
            }
            foreach (JSONMember member in contract.Members)
            {
                object memberValue;
                try
                {
                    memberValue = member.GetValue(value);
                }
                catch (Exception)
                {
                    // a getter that can't answer now (missing dependency) leaves its member out
                    continue;
                }
                int mark = m_sb.Length;
                try
                {
                    if (!first)
                        m_sb.Append(',');
                    JSONNode.WriteString(m_sb, member.Name);
                    m_sb.Append(':');
                    WriteValue(memberValue, member.Type);
                    first = false;
                }
                catch (Exception)
                {
                    m_sb.Length = mark;
                }
            }
            m_sb.Append('}');
        }
    }
}
