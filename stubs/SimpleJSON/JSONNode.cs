// Stand-in for the SimpleJSON plug-in (SimpleJSON): the JSON node tree that JSON.Parse builds and the reflective reader walks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public enum JSONNodeType
    {
        Array = 1,
        Object = 2,
        String = 3,
        Number = 4,
        NullValue = 5,
        Boolean = 6,
    }

    public abstract class JSONNode
    {
        static readonly JSONNode[] s_noChildren = new JSONNode[0];
        static readonly string[] s_noKeys = new string[0];

        public abstract JSONNodeType Tag { get; }

        public bool IsArray => Tag == JSONNodeType.Array;
        public bool IsNull => Tag == JSONNodeType.NullValue;

        public virtual int Count => 0;

        public virtual JSONNode this[int index]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { }
        }

        // The text of a value node ("" for containers).
        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual IEnumerable<JSONNode> Children => s_noChildren;

        public virtual IEnumerable<string> Keys => s_noKeys;

        public virtual bool HasKey(string key)
        {
            return false;
        }

        public virtual void Add(string key, JSONNode item)
        {
        }

        public void Add(JSONNode item)
        {
            Add(null, item);
        }

        public virtual JSONNode Remove(string key)
        {
            return null;
        }

        public virtual int AsInt => (int)AsDouble;

        public virtual long AsLong
        {
            get
            {
                long result;
                if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    return result;
                return (long)AsDouble;
            }
        }

        public virtual float AsFloat => (float)AsDouble;

        public virtual double AsDouble
        {
            get
            {
                double result;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    return result;
                return 0.0;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool result;
                if (bool.TryParse(Value, out result))
                    return result;
                return !string.IsNullOrEmpty(Value) && AsDouble != 0.0;
            }
        }

        // Compact JSON text.
        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

        internal static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string value)
        {
            return value == null ? (JSONNode)new JSONNull() : new JSONString(value);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(long value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(double value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONBool(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null || node.IsNull ? null : node.Value;
        }

        public static implicit operator int(JSONNode node)
        {
            return node == null ? 0 : node.AsInt;
        }

        public static implicit operator long(JSONNode node)
        {
            return node == null ? 0L : node.AsLong;
        }

        public static implicit operator float(JSONNode node)
        {
            return node == null ? 0f : node.AsFloat;
        }

        public static implicit operator double(JSONNode node)
        {
            return node == null ? 0.0 : node.AsDouble;
        }

        public static implicit operator bool(JSONNode node)
        {
            return node != null && node.AsBool;
        }
    }

    public class JSONObject : JSONNode
    {
        readonly List<string> m_order = new List<string>();
        readonly Dictionary<string, JSONNode> m_items = new Dictionary<string, JSONNode>();

        public override JSONNodeType Tag => JSONNodeType.Object;

        public override int Count => m_order.Count;

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return key != null && m_items.TryGetValue(key, out node) ? node : null;
            }
            set { Add(key, value); }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < m_order.Count ? m_items[m_order[index]] : null; }
            set
            {
                if (index >= 0 && index < m_order.Count)
                    m_items[m_order[index]] = value ?? new JSONNull();
            }
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (string key in m_order)
                    yield return m_items[key];
            }
        }

        public override IEnumerable<string> Keys => m_order;

        public override bool HasKey(string key)
        {
            return key != null && m_items.ContainsKey(key);
        }

        // A null key gets a fresh unique one; an existing key is overwritten in place.
        public override void Add(string key, JSONNode item)
        {
            if (key == null)
                key = Guid.NewGuid().ToString();
            if (!m_items.ContainsKey(key))
                m_order.Add(key);
            m_items[key] = item ?? new JSONNull();
        }

        public override JSONNode Remove(string key)
        {
            JSONNode node;
            if (key == null || !m_items.TryGetValue(key, out node))
                return null;
            m_items.Remove(key);
            m_order.Remove(key);
            return node;
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_order.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                WriteString(sb, m_order[i]);
                sb.Append(':');
                m_items[m_order[i]].WriteTo(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_list = new List<JSONNode>();

        public override JSONNodeType Tag => JSONNodeType.Array;

        public override int Count => m_list.Count;

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < m_list.Count ? m_list[index] : null; }
            set
            {
                if (index >= 0 && index < m_list.Count)
                    m_list[index] = value ?? new JSONNull();
                else
                    m_list.Add(value ?? new JSONNull());
            }
        }

        public override JSONNode this[string key]
        {
            get { return null; }
            set { m_list.Add(value ?? new JSONNull()); }
        }

        public override IEnumerable<JSONNode> Children => m_list;

        public override void Add(string key, JSONNode item)
        {
            m_list.Add(item ?? new JSONNull());
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_list.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                m_list[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        string m_data;

        public JSONString(string data)
        {
            m_data = data ?? string.Empty;
        }

        public override JSONNodeType Tag => JSONNodeType.String;

        public override string Value
        {
            get { return m_data; }
            set { m_data = value ?? string.Empty; }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            WriteString(sb, m_data);
        }
    }

    // Keeps the number's text as written, so 64-bit integers and floats are read back without loss.
    public class JSONNumber : JSONNode
    {
        string m_text;

        public JSONNumber(double value)
        {
            m_text = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public JSONNumber(float value)
        {
            m_text = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public JSONNumber(long value)
        {
            m_text = value.ToString(CultureInfo.InvariantCulture);
        }

        public JSONNumber(string text)
        {
            m_text = text;
        }

        public override JSONNodeType Tag => JSONNodeType.Number;

        public override string Value
        {
            get { return m_text; }
            set { m_text = value; }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            double d;
            if (double.TryParse(m_text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && !double.IsNaN(d) && !double.IsInfinity(d))
                sb.Append(m_text);
            else
                WriteString(sb, m_text);
        }
    }

    public class JSONBool : JSONNode
    {
        bool m_data;

        public JSONBool(bool data)
        {
            m_data = data;
        }

        public override JSONNodeType Tag => JSONNodeType.Boolean;

        public override string Value
        {
            get { return m_data ? "true" : "false"; }
            set
            {
                bool parsed;
                if (bool.TryParse(value, out parsed))
                    m_data = parsed;
            }
        }

        public override bool AsBool => m_data;

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append(m_data ? "true" : "false");
        }
    }

    public class JSONNull : JSONNode
    {
        public override JSONNodeType Tag => JSONNodeType.NullValue;

        public override string Value => "null";

        public override bool AsBool => false;

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
