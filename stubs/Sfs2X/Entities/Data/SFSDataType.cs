// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Data): the typed-value wrapper and type codes of SFSObject/SFSArray.
using System;

namespace Sfs2X.Entities.Data
{
    public enum SFSDataType
    {
        NULL = 0,
        BOOL = 1,
        BYTE = 2,
        SHORT = 3,
        INT = 4,
        LONG = 5,
        FLOAT = 6,
        DOUBLE = 7,
        UTF_STRING = 8,
        BOOL_ARRAY = 9,
        BYTE_ARRAY = 10,
        SHORT_ARRAY = 11,
        INT_ARRAY = 12,
        LONG_ARRAY = 13,
        FLOAT_ARRAY = 14,
        DOUBLE_ARRAY = 15,
        UTF_STRING_ARRAY = 16,
        SFS_ARRAY = 17,
        SFS_OBJECT = 18,
        CLASS = 19,
        TEXT = 20
    }

    public class SFSDataWrapper
    {
        private readonly int m_type;
        private readonly object m_data;

        public SFSDataWrapper(int type, object data)
        {
            m_type = type;
            m_data = data;
        }

        public SFSDataWrapper(SFSDataType type, object data) : this((int)type, data)
        {
        }

        public int Type => m_type;

        public object Data => m_data;

        public override string ToString()
        {
            return m_data == null ? "null" : m_data.ToString();
        }
    }

    /// <summary>Typed access shared by SFSObject and SFSArray (lenient between numeric types).</summary>
    internal static class SFSDataValue
    {
        public static T As<T>(SFSDataWrapper wrapper)
        {
            if (wrapper == null || wrapper.Data == null)
            {
                return default(T);
            }
            object data = wrapper.Data;
            if (data is T direct)
            {
                return direct;
            }
            Type target = typeof(T);
            if (target.IsPrimitive && data is IConvertible)
            {
                return (T)Convert.ChangeType(data, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            return (T)data;
        }
    }
}
