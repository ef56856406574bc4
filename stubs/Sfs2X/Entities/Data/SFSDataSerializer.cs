// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Protocol.Serialization): the binary form of SFSObject/SFSArray, used for ToBinary and for every copy that crosses between clients.
using System;
using System.Globalization;
using System.Text;
using Sfs2X.Exceptions;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    internal static class SFSDataSerializer
    {
        public static ByteArray ObjectToBinary(ISFSObject obj)
        {
            ByteArray ba = new ByteArray();
            WriteObject(ba, obj);
            ba.Position = 0;
            return ba;
        }

        public static ByteArray ArrayToBinary(ISFSArray arr)
        {
            ByteArray ba = new ByteArray();
            WriteArray(ba, arr);
            ba.Position = 0;
            return ba;
        }

        public static SFSObject ObjectFromBinary(ByteArray ba)
        {
            if (ba == null)
            {
                return null;
            }
            ByteArray reader = new ByteArray(ba.Bytes);
            byte type = reader.ReadByte();
            if (type != (byte)SFSDataType.SFS_OBJECT)
            {
                throw new SFSCodecError("Invalid SFSDataType. Expected: " + SFSDataType.SFS_OBJECT + ", found: " + type);
            }
            return ReadObjectBody(reader);
        }

        public static SFSArray ArrayFromBinary(ByteArray ba)
        {
            if (ba == null)
            {
                return null;
            }
            ByteArray reader = new ByteArray(ba.Bytes);
            byte type = reader.ReadByte();
            if (type != (byte)SFSDataType.SFS_ARRAY)
            {
                throw new SFSCodecError("Invalid SFSDataType. Expected: " + SFSDataType.SFS_ARRAY + ", found: " + type);
            }
            return ReadArrayBody(reader);
        }

        private static void WriteObject(ByteArray ba, ISFSObject obj)
        {
            string[] keys = obj.GetKeys();
            if (keys.Length > short.MaxValue)
            {
                throw new SFSCodecError("SFSObject too large: " + keys.Length + " keys");
            }
            ba.WriteByte((byte)SFSDataType.SFS_OBJECT);
            ba.WriteShort((short)keys.Length);
            foreach (string key in keys)
            {
                ba.WriteUTF(key);
                WriteValue(ba, obj.GetData(key));
            }
        }

        private static void WriteArray(ByteArray ba, ISFSArray arr)
        {
            int size = arr.Size();
            if (size > short.MaxValue)
            {
                throw new SFSCodecError("SFSArray too large: " + size + " elements");
            }
            ba.WriteByte((byte)SFSDataType.SFS_ARRAY);
            ba.WriteShort((short)size);
            for (int i = 0; i < size; i++)
            {
                WriteValue(ba, arr.GetWrappedElementAt(i));
            }
        }

        private static void WriteValue(ByteArray ba, SFSDataWrapper w)
        {
            if (w == null || w.Data == null || w.Type == (int)SFSDataType.NULL)
            {
                ba.WriteByte((byte)SFSDataType.NULL);
                return;
            }
            object d = w.Data;
            SFSDataType type = (SFSDataType)w.Type;
            switch (type)
            {
                case SFSDataType.BOOL:
                    ba.WriteByte((byte)type);
                    ba.WriteBool(Convert.ToBoolean(d));
                    break;
                case SFSDataType.BYTE:
                    ba.WriteByte((byte)type);
                    ba.WriteByte(Convert.ToByte(d));
                    break;
                case SFSDataType.SHORT:
                    ba.WriteByte((byte)type);
                    ba.WriteShort(Convert.ToInt16(d));
                    break;
                case SFSDataType.INT:
                    ba.WriteByte((byte)type);
                    ba.WriteInt(Convert.ToInt32(d));
                    break;
                case SFSDataType.LONG:
                    ba.WriteByte((byte)type);
                    ba.WriteLong(Convert.ToInt64(d));
                    break;
                case SFSDataType.FLOAT:
                    ba.WriteByte((byte)type);
                    ba.WriteFloat(Convert.ToSingle(d));
                    break;
                case SFSDataType.DOUBLE:
                    ba.WriteByte((byte)type);
                    ba.WriteDouble(Convert.ToDouble(d));
                    break;
                case SFSDataType.UTF_STRING:
                {
                    string s = (string)d;
                    if (Encoding.UTF8.GetByteCount(s) > ushort.MaxValue)
                    {
                        // Too long for the short form: carried as TEXT, which reads back the same.
                        ba.WriteByte((byte)SFSDataType.TEXT);
                        ba.WriteText(s);
                    }
                    else
                    {
                        ba.WriteByte((byte)type);
                        ba.WriteUTF(s);
                    }
                    break;
                }
                case SFSDataType.TEXT:
                    ba.WriteByte((byte)type);
                    ba.WriteText((string)d);
                    break;
                case SFSDataType.BOOL_ARRAY:
                {
                    bool[] a = (bool[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (bool v in a)
                    {
                        ba.WriteBool(v);
                    }
                    break;
                }
                case SFSDataType.BYTE_ARRAY:
                {
                    byte[] a = ((ByteArray)d).Bytes;
                    ba.WriteByte((byte)type);
                    ba.WriteInt(a.Length);
                    ba.WriteBytes(a);
                    break;
                }
                case SFSDataType.SHORT_ARRAY:
                {
                    short[] a = (short[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (short v in a)
                    {
                        ba.WriteShort(v);
                    }
                    break;
                }
                case SFSDataType.INT_ARRAY:
                {
                    int[] a = (int[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (int v in a)
                    {
                        ba.WriteInt(v);
                    }
                    break;
                }
                case SFSDataType.LONG_ARRAY:
                {
                    long[] a = (long[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (long v in a)
                    {
                        ba.WriteLong(v);
                    }
                    break;
                }
                case SFSDataType.FLOAT_ARRAY:
                {
                    float[] a = (float[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (float v in a)
                    {
                        ba.WriteFloat(v);
                    }
                    break;
                }
                case SFSDataType.DOUBLE_ARRAY:
                {
                    double[] a = (double[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (double v in a)
                    {
                        ba.WriteDouble(v);
                    }
                    break;
                }
                case SFSDataType.UTF_STRING_ARRAY:
                {
                    string[] a = (string[])d;
                    ba.WriteByte((byte)type);
                    ba.WriteShort(CheckedCount(a.Length));
                    foreach (string v in a)
                    {
                        ba.WriteUTF(v);
                    }
                    break;
                }
                case SFSDataType.SFS_ARRAY:
                    WriteArray(ba, (ISFSArray)d);
                    break;
                case SFSDataType.SFS_OBJECT:
                    WriteObject(ba, (ISFSObject)d);
                    break;
                default:
                    throw new SFSCodecError("Unsupported SFSDataType: " + type);
            }
        }

        private static short CheckedCount(int count)
        {
            if (count > short.MaxValue)
            {
                throw new SFSCodecError("Array too large: " + count + " elements");
            }
            return (short)count;
        }

        private static SFSObject ReadObjectBody(ByteArray ba)
        {
            SFSObject obj = new SFSObject();
            int count = ba.ReadShort();
            for (int i = 0; i < count; i++)
            {
                string key = ba.ReadUTF();
                obj.Put(key, ReadValue(ba));
            }
            return obj;
        }

        private static SFSArray ReadArrayBody(ByteArray ba)
        {
            SFSArray arr = new SFSArray();
            int count = ba.ReadShort();
            for (int i = 0; i < count; i++)
            {
                arr.Add(ReadValue(ba));
            }
            return arr;
        }

        private static SFSDataWrapper ReadValue(ByteArray ba)
        {
            SFSDataType type = (SFSDataType)ba.ReadByte();
            switch (type)
            {
                case SFSDataType.NULL:
                    return new SFSDataWrapper(type, null);
                case SFSDataType.BOOL:
                    return new SFSDataWrapper(type, ba.ReadBool());
                case SFSDataType.BYTE:
                    return new SFSDataWrapper(type, ba.ReadByte());
                case SFSDataType.SHORT:
                    return new SFSDataWrapper(type, ba.ReadShort());
                case SFSDataType.INT:
                    return new SFSDataWrapper(type, ba.ReadInt());
                case SFSDataType.LONG:
                    return new SFSDataWrapper(type, ba.ReadLong());
                case SFSDataType.FLOAT:
                    return new SFSDataWrapper(type, ba.ReadFloat());
                case SFSDataType.DOUBLE:
                    return new SFSDataWrapper(type, ba.ReadDouble());
                case SFSDataType.UTF_STRING:
                    return new SFSDataWrapper(type, ba.ReadUTF());
                case SFSDataType.TEXT:
                    return new SFSDataWrapper(type, ba.ReadText());
                case SFSDataType.BOOL_ARRAY:
                {
                    bool[] a = new bool[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadBool();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.BYTE_ARRAY:
                    return new SFSDataWrapper(type, new ByteArray(ba.ReadBytes(ba.ReadInt())));
                case SFSDataType.SHORT_ARRAY:
                {
                    short[] a = new short[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadShort();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.INT_ARRAY:
                {
                    int[] a = new int[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadInt();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.LONG_ARRAY:
                {
                    long[] a = new long[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadLong();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.FLOAT_ARRAY:
                {
                    float[] a = new float[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadFloat();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.DOUBLE_ARRAY:
                {
                    double[] a = new double[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadDouble();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.UTF_STRING_ARRAY:
                {
                    string[] a = new string[ba.ReadShort()];
                    for (int i = 0; i < a.Length; i++)
                    {
                        a[i] = ba.ReadUTF();
                    }
                    return new SFSDataWrapper(type, a);
                }
                case SFSDataType.SFS_ARRAY:
                    return new SFSDataWrapper(type, ReadArrayBody(ba));
                case SFSDataType.SFS_OBJECT:
                    return new SFSDataWrapper(type, ReadObjectBody(ba));
                default:
                    throw new SFSCodecError("Unknown SFSDataType in binary data: " + (int)type);
            }
        }

        public static string HexDump(ByteArray ba)
        {
            byte[] bytes = ba.Bytes;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
                sb.Append((i % 16 == 15) ? '\n' : ' ');
            }
            return sb.ToString();
        }

        public static string Dump(object data, bool format)
        {
            StringBuilder sb = new StringBuilder();
            DumpValue(sb, data, format, 0);
            return sb.ToString();
        }

        private static void DumpValue(StringBuilder sb, object data, bool format, int indent)
        {
            string nl = format ? "\n" : " ";
            string pad = format ? new string('\t', indent + 1) : string.Empty;
            string closePad = format ? new string('\t', indent) : string.Empty;
            if (data is ISFSObject obj)
            {
                sb.Append("{").Append(nl);
                foreach (string key in obj.GetKeys())
                {
                    SFSDataWrapper w = obj.GetData(key);
                    sb.Append(pad).Append("(").Append(((SFSDataType)w.Type).ToString().ToLowerInvariant()).Append(") ").Append(key).Append(": ");
                    DumpValue(sb, w.Data, format, indent + 1);
                    sb.Append(nl);
                }
                sb.Append(closePad).Append("}");
            }
            else if (data is ISFSArray arr)
            {
                sb.Append("[").Append(nl);
                for (int i = 0; i < arr.Size(); i++)
                {
                    SFSDataWrapper w = arr.GetWrappedElementAt(i);
                    sb.Append(pad).Append("(").Append(((SFSDataType)w.Type).ToString().ToLowerInvariant()).Append(") ");
                    DumpValue(sb, w.Data, format, indent + 1);
                    sb.Append(nl);
                }
                sb.Append(closePad).Append("]");
            }
            else if (data is ByteArray bytes)
            {
                sb.Append("Byte[").Append(bytes.Length).Append("]");
            }
            else if (data is Array plain)
            {
                sb.Append("[");
                bool first = true;
                foreach (object item in plain)
                {
                    if (!first)
                    {
                        sb.Append(", ");
                    }
                    first = false;
                    sb.Append(Convert.ToString(item, CultureInfo.InvariantCulture));
                }
                sb.Append("]");
            }
            else
            {
                sb.Append(data == null ? "null" : Convert.ToString(data, CultureInfo.InvariantCulture));
            }
        }

        public static string ToJson(object data)
        {
            StringBuilder sb = new StringBuilder();
            JsonValue(sb, data);
            return sb.ToString();
        }

        private static void JsonValue(StringBuilder sb, object data)
        {
            if (data == null)
            {
                sb.Append("null");
            }
            else if (data is ISFSObject obj)
            {
                sb.Append('{');
                bool first = true;
                foreach (string key in obj.GetKeys())
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    JsonString(sb, key);
                    sb.Append(':');
                    JsonValue(sb, obj.GetData(key).Data);
                }
                sb.Append('}');
            }
            else if (data is ISFSArray arr)
            {
                sb.Append('[');
                for (int i = 0; i < arr.Size(); i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    JsonValue(sb, arr.GetElementAt(i));
                }
                sb.Append(']');
            }
            else if (data is ByteArray bytes)
            {
                JsonValue(sb, bytes.Bytes);
            }
            else if (data is string s)
            {
                JsonString(sb, s);
            }
            else if (data is bool b)
            {
                sb.Append(b ? "true" : "false");
            }
            else if (data is Array plain)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in plain)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    JsonValue(sb, item);
                }
                sb.Append(']');
            }
            else
            {
                sb.Append(Convert.ToString(data, CultureInfo.InvariantCulture));
            }
        }

        private static void JsonString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
