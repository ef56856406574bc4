// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Data.SFSArray): keeps an ordered list of typed values; enumerates the plain values.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> m_data = new List<SFSDataWrapper>();

        public SFSArray()
        {
        }

        public static ISFSArray NewFromBinaryData(ByteArray ba)
        {
            return SFSDataSerializer.ArrayFromBinary(ba);
        }

        public int Count => m_data.Count;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public void CopyTo(Array array, int index)
        {
            foreach (SFSDataWrapper w in m_data)
            {
                array.SetValue(w.Data, index++);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (SFSDataWrapper w in m_data)
            {
                yield return w.Data;
            }
        }

        public bool Contains(object obj)
        {
            if (obj is ISFSArray || obj is ISFSObject)
            {
                throw new Exception("ISFSArray and ISFSObject are not supported by this method.");
            }
            foreach (SFSDataWrapper w in m_data)
            {
                if (Equals(w.Data, obj))
                {
                    return true;
                }
            }
            return false;
        }

        public object GetElementAt(int index)
        {
            return m_data[index].Data;
        }

        public SFSDataWrapper GetWrappedElementAt(int index)
        {
            return m_data[index];
        }

        public object RemoveElementAt(int index)
        {
            if (index < 0 || index >= m_data.Count)
            {
                return null;
            }
            SFSDataWrapper w = m_data[index];
            m_data.RemoveAt(index);
            return w.Data;
        }

        public bool IsNull(int index)
        {
            if (index < 0 || index >= m_data.Count)
            {
                return true;
            }
            SFSDataWrapper w = m_data[index];
            return w.Type == (int)SFSDataType.NULL || w.Data == null;
        }

        public int Size()
        {
            return m_data.Count;
        }

        public ByteArray ToBinary()
        {
            return SFSDataSerializer.ArrayToBinary(this);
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

        public void Add(SFSDataWrapper val)
        {
            m_data.Add(val ?? new SFSDataWrapper(SFSDataType.NULL, null));
        }

        private void AddTyped(SFSDataType type, object val)
        {
            Add(val == null ? new SFSDataWrapper(SFSDataType.NULL, null) : new SFSDataWrapper(type, val));
        }

        public void AddNull() { AddTyped(SFSDataType.NULL, null); }
        public void AddBool(bool val) { AddTyped(SFSDataType.BOOL, val); }
        public void AddByte(byte val) { AddTyped(SFSDataType.BYTE, val); }
        public void AddShort(short val) { AddTyped(SFSDataType.SHORT, val); }
        public void AddInt(int val) { AddTyped(SFSDataType.INT, val); }
        public void AddLong(long val) { AddTyped(SFSDataType.LONG, val); }
        public void AddFloat(float val) { AddTyped(SFSDataType.FLOAT, val); }
        public void AddDouble(double val) { AddTyped(SFSDataType.DOUBLE, val); }
        public void AddUtfString(string val) { AddTyped(SFSDataType.UTF_STRING, val); }
        public void AddText(string val) { AddTyped(SFSDataType.TEXT, val); }
        public void AddBoolArray(bool[] val) { AddTyped(SFSDataType.BOOL_ARRAY, val); }
        public void AddByteArray(ByteArray val) { AddTyped(SFSDataType.BYTE_ARRAY, val); }
        public void AddShortArray(short[] val) { AddTyped(SFSDataType.SHORT_ARRAY, val); }
        public void AddIntArray(int[] val) { AddTyped(SFSDataType.INT_ARRAY, val); }
        public void AddLongArray(long[] val) { AddTyped(SFSDataType.LONG_ARRAY, val); }
        public void AddFloatArray(float[] val) { AddTyped(SFSDataType.FLOAT_ARRAY, val); }
        public void AddDoubleArray(double[] val) { AddTyped(SFSDataType.DOUBLE_ARRAY, val); }
        public void AddUtfStringArray(string[] val) { AddTyped(SFSDataType.UTF_STRING_ARRAY, val); }
        public void AddSFSArray(ISFSArray val) { AddTyped(SFSDataType.SFS_ARRAY, val); }
        public void AddSFSObject(ISFSObject val) { AddTyped(SFSDataType.SFS_OBJECT, val); }

        private T Get<T>(int index)
        {
            return SFSDataValue.As<T>(m_data[index]);
        }

        public bool GetBool(int index) { return Get<bool>(index); }
        public byte GetByte(int index) { return Get<byte>(index); }
        public short GetShort(int index) { return Get<short>(index); }
        public int GetInt(int index) { return Get<int>(index); }
        public long GetLong(int index) { return Get<long>(index); }
        public float GetFloat(int index) { return Get<float>(index); }
        public double GetDouble(int index) { return Get<double>(index); }
        public string GetUtfString(int index) { return Get<string>(index); }
        public string GetText(int index) { return Get<string>(index); }
        public bool[] GetBoolArray(int index) { return Get<bool[]>(index); }
        public ByteArray GetByteArray(int index) { return Get<ByteArray>(index); }
        public short[] GetShortArray(int index) { return Get<short[]>(index); }
        public int[] GetIntArray(int index) { return Get<int[]>(index); }
        public long[] GetLongArray(int index) { return Get<long[]>(index); }
        public float[] GetFloatArray(int index) { return Get<float[]>(index); }
        public double[] GetDoubleArray(int index) { return Get<double[]>(index); }
        public string[] GetUtfStringArray(int index) { return Get<string[]>(index); }
        public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }

        public override string ToString()
        {
            return "[SFSArray, size: " + Size() + "]";
        }
    }
}
