// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Data.SFSObject): keeps typed values by key; binary round trip for copies.
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, SFSDataWrapper> m_data = new Dictionary<string, SFSDataWrapper>();
        private readonly List<string> m_order = new List<string>();

        public SFSObject()
        {
        }

        public static ISFSObject NewFromBinaryData(ByteArray ba)
        {
            return SFSDataSerializer.ObjectFromBinary(ba);
        }

        public bool IsNull(string key)
        {
            SFSDataWrapper w;
            return !m_data.TryGetValue(key, out w) || w.Type == (int)SFSDataType.NULL || w.Data == null;
        }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public void RemoveElement(string key)
        {
            if (m_data.Remove(key))
            {
                m_order.Remove(key);
            }
        }

        public string[] GetKeys()
        {
            return m_order.ToArray();
        }

        public int Size()
        {
            return m_data.Count;
        }

        public ByteArray ToBinary()
        {
            return SFSDataSerializer.ObjectToBinary(this);
        }

        public string ToJson()
        {
            return SFSDataSerializer.ToJson(this);
        }

        public string GetDump()
        {
            return GetDump(true);
        }

        public string GetDump(bool format)
        {
            return SFSDataSerializer.Dump(this, format);
        }

        public string GetHexDump()
        {
            return SFSDataSerializer.HexDump(ToBinary());
        }

        public SFSDataWrapper GetData(string key)
        {
            SFSDataWrapper w;
            m_data.TryGetValue(key, out w);
            return w;
        }

        private T Get<T>(string key)
        {
            return SFSDataValue.As<T>(GetData(key));
        }

        public bool GetBool(string key) { return Get<bool>(key); }
        public byte GetByte(string key) { return Get<byte>(key); }
        public short GetShort(string key) { return Get<short>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public long GetLong(string key) { return Get<long>(key); }
        public float GetFloat(string key) { return Get<float>(key); }
        public double GetDouble(string key) { return Get<double>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public string GetText(string key) { return Get<string>(key); }
        public bool[] GetBoolArray(string key) { return Get<bool[]>(key); }
        public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
        public short[] GetShortArray(string key) { return Get<short[]>(key); }
        public int[] GetIntArray(string key) { return Get<int[]>(key); }
        public long[] GetLongArray(string key) { return Get<long[]>(key); }
        public float[] GetFloatArray(string key) { return Get<float[]>(key); }
        public double[] GetDoubleArray(string key) { return Get<double[]>(key); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }

        public void Put(string key, SFSDataWrapper val)
        {
            if (key == null)
            {
                throw new System.ArgumentNullException("key", "SFSObject keys can't be null");
            }
            if (!m_data.ContainsKey(key))
            {
                m_order.Add(key);
            }
            m_data[key] = val ?? new SFSDataWrapper(SFSDataType.NULL, null);
        }

        private void PutTyped(string key, SFSDataType type, object val)
        {
            Put(key, val == null ? new SFSDataWrapper(SFSDataType.NULL, null) : new SFSDataWrapper(type, val));
        }

        public void PutNull(string key) { PutTyped(key, SFSDataType.NULL, null); }
        public void PutBool(string key, bool val) { PutTyped(key, SFSDataType.BOOL, val); }
        public void PutByte(string key, byte val) { PutTyped(key, SFSDataType.BYTE, val); }
        public void PutShort(string key, short val) { PutTyped(key, SFSDataType.SHORT, val); }
        public void PutInt(string key, int val) { PutTyped(key, SFSDataType.INT, val); }
        public void PutLong(string key, long val) { PutTyped(key, SFSDataType.LONG, val); }
        public void PutFloat(string key, float val) { PutTyped(key, SFSDataType.FLOAT, val); }
        public void PutDouble(string key, double val) { PutTyped(key, SFSDataType.DOUBLE, val); }
        public void PutUtfString(string key, string val) { PutTyped(key, SFSDataType.UTF_STRING, val); }
        public void PutText(string key, string val) { PutTyped(key, SFSDataType.TEXT, val); }
        public void PutBoolArray(string key, bool[] val) { PutTyped(key, SFSDataType.BOOL_ARRAY, val); }
        public void PutByteArray(string key, ByteArray val) { PutTyped(key, SFSDataType.BYTE_ARRAY, val); }
        public void PutShortArray(string key, short[] val) { PutTyped(key, SFSDataType.SHORT_ARRAY, val); }
        public void PutIntArray(string key, int[] val) { PutTyped(key, SFSDataType.INT_ARRAY, val); }
        public void PutLongArray(string key, long[] val) { PutTyped(key, SFSDataType.LONG_ARRAY, val); }
        public void PutFloatArray(string key, float[] val) { PutTyped(key, SFSDataType.FLOAT_ARRAY, val); }
        public void PutDoubleArray(string key, double[] val) { PutTyped(key, SFSDataType.DOUBLE_ARRAY, val); }
        public void PutUtfStringArray(string key, string[] val) { PutTyped(key, SFSDataType.UTF_STRING_ARRAY, val); }
        public void PutSFSArray(string key, ISFSArray val) { PutTyped(key, SFSDataType.SFS_ARRAY, val); }
        public void PutSFSObject(string key, ISFSObject val) { PutTyped(key, SFSDataType.SFS_OBJECT, val); }

        public override string ToString()
        {
            return "[SFSObject, size: " + Size() + "]";
        }
    }
}
