// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Variables): user and room variables (name, typed value, flags).
using System;
using System.Globalization;
using Sfs2X.Entities.Data;
using Sfs2X.Exceptions;

namespace Sfs2X.Entities.Variables
{
    public enum VariableType
    {
        NULL = 0,
        BOOL = 1,
        INT = 2,
        DOUBLE = 3,
        STRING = 4,
        OBJECT = 5,
        ARRAY = 6
    }

    public interface Variable
    {
        string Name { get; }
        VariableType Type { get; }
        object Value { get; }
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
        bool IsNull();
        ISFSArray ToSFSArray();
    }

    public interface UserVariable : Variable
    {
        bool IsPrivate { get; set; }
    }

    public interface RoomVariable : Variable
    {
        bool IsPrivate { get; set; }
        bool IsPersistent { get; set; }
    }

    public abstract class BaseVariable : Variable
    {
        protected string name;
        protected VariableType type;
        protected object val;

        protected BaseVariable(string name, object val, int type)
        {
            this.name = name;
            if (type > -1)
            {
                this.val = val;
                this.type = (VariableType)type;
            }
            else
            {
                SetValue(val);
            }
        }

        protected BaseVariable(string name, object val) : this(name, val, -1)
        {
        }

        public string Name => name;

        public VariableType Type => type;

        public object Value => val;

        protected void SetValue(object value)
        {
            if (value == null)
            {
                type = VariableType.NULL;
                val = null;
            }
            else if (value is bool)
            {
                type = VariableType.BOOL;
                val = value;
            }
            else if (value is int || value is short || value is byte || value is sbyte || value is ushort)
            {
                type = VariableType.INT;
                val = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            else if (value is double || value is float || value is decimal || value is long || value is uint || value is ulong)
            {
                type = VariableType.DOUBLE;
                val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else if (value is string)
            {
                type = VariableType.STRING;
                val = value;
            }
            else if (value is ISFSObject)
            {
                type = VariableType.OBJECT;
                val = value;
            }
            else if (value is ISFSArray)
            {
                type = VariableType.ARRAY;
                val = value;
            }
            else
            {
                throw new SFSError("Unsupported Variable type: " + value.GetType().Name);
            }
        }

        public bool GetBoolValue()
        {
            return val is IConvertible ? Convert.ToBoolean(val, CultureInfo.InvariantCulture) : false;
        }

        public int GetIntValue()
        {
            return val is IConvertible ? Convert.ToInt32(val, CultureInfo.InvariantCulture) : 0;
        }

        public double GetDoubleValue()
        {
            return val is IConvertible ? Convert.ToDouble(val, CultureInfo.InvariantCulture) : 0.0;
        }

        public string GetStringValue()
        {
            if (val == null)
            {
                return null;
            }
            return val as string ?? Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public ISFSObject GetSFSObjectValue()
        {
            return val as ISFSObject;
        }

        public ISFSArray GetSFSArrayValue()
        {
            return val as ISFSArray;
        }

        public bool IsNull()
        {
            return type == VariableType.NULL;
        }

        public virtual ISFSArray ToSFSArray()
        {
            SFSArray arr = new SFSArray();
            arr.AddUtfString(name);
            arr.AddByte((byte)type);
            VariableCodec.AddValue(arr, type, val);
            return arr;
        }

        public override string ToString()
        {
            return "[" + GetType().Name + ": " + name + ", type: " + type + ", value: " + val + "]";
        }
    }

    public class SFSUserVariable : BaseVariable, UserVariable
    {
        private bool m_isPrivate;

        public SFSUserVariable(string name, object val) : base(name, val)
        {
        }

        public SFSUserVariable(string name, object val, int type) : base(name, val, type)
        {
        }

        public bool IsPrivate
        {
            get { return m_isPrivate; }
            set { m_isPrivate = value; }
        }

        public override ISFSArray ToSFSArray()
        {
            ISFSArray arr = base.ToSFSArray();
            arr.AddBool(m_isPrivate);
            return arr;
        }
    }

    public class SFSRoomVariable : BaseVariable, RoomVariable
    {
        private bool m_isPrivate;
        private bool m_isPersistent;

        public SFSRoomVariable(string name, object val) : base(name, val)
        {
        }

        public SFSRoomVariable(string name, object val, int type) : base(name, val, type)
        {
        }

        public bool IsPrivate
        {
            get { return m_isPrivate; }
            set { m_isPrivate = value; }
        }

        public bool IsPersistent
        {
            get { return m_isPersistent; }
            set { m_isPersistent = value; }
        }

        public override ISFSArray ToSFSArray()
        {
            ISFSArray arr = base.ToSFSArray();
            arr.AddBool(m_isPrivate);
            arr.AddBool(m_isPersistent);
            return arr;
        }
    }

    /// <summary>Wire form of variables: [name, type, value, isPrivate, isPersistent] (works for any Variable implementation).</summary>
    internal static class VariableCodec
    {
        public static void AddValue(ISFSArray arr, VariableType type, object value)
        {
            switch (type)
            {
                case VariableType.NULL:
                    arr.AddNull();
                    break;
                case VariableType.BOOL:
                    arr.AddBool(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                    break;
                case VariableType.INT:
                    arr.AddInt(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case VariableType.DOUBLE:
                    arr.AddDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case VariableType.STRING:
                    arr.AddUtfString(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                case VariableType.OBJECT:
                    arr.AddSFSObject((ISFSObject)value);
                    break;
                case VariableType.ARRAY:
                    arr.AddSFSArray((ISFSArray)value);
                    break;
                default:
                    throw new SFSError("Unsupported Variable type: " + type);
            }
        }

        public static ISFSArray Encode(Variable variable, bool isPrivate, bool isPersistent)
        {
            SFSArray arr = new SFSArray();
            arr.AddUtfString(variable.Name);
            arr.AddByte((byte)variable.Type);
            AddValue(arr, variable.Type, variable.Value);
            arr.AddBool(isPrivate);
            arr.AddBool(isPersistent);
            return arr;
        }

        public static ISFSArray Encode(UserVariable variable)
        {
            return Encode(variable, variable.IsPrivate, false);
        }

        public static ISFSArray Encode(RoomVariable variable)
        {
            return Encode(variable, variable.IsPrivate, variable.IsPersistent);
        }

        public static SFSUserVariable DecodeUserVariable(ISFSArray arr)
        {
            SFSUserVariable variable = new SFSUserVariable(arr.GetUtfString(0), arr.GetElementAt(2), arr.GetByte(1));
            variable.IsPrivate = arr.Size() > 3 && arr.GetBool(3);
            return variable;
        }

        public static SFSRoomVariable DecodeRoomVariable(ISFSArray arr)
        {
            SFSRoomVariable variable = new SFSRoomVariable(arr.GetUtfString(0), arr.GetElementAt(2), arr.GetByte(1));
            variable.IsPrivate = arr.Size() > 3 && arr.GetBool(3);
            variable.IsPersistent = arr.Size() > 4 && arr.GetBool(4);
            return variable;
        }
    }
}
