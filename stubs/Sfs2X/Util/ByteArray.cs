// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Util.ByteArray): a growable big-endian byte buffer with a read/write position.
using System;
using System.Text;

namespace Sfs2X.Util
{
    public class ByteArray
    {
        private byte[] m_buffer;
        private int m_length;
        private int m_position;
        private bool m_compressed;

        public ByteArray()
        {
            m_buffer = new byte[0];
        }

        public ByteArray(byte[] buf)
        {
            m_buffer = buf ?? new byte[0];
            m_length = m_buffer.Length;
        }

        /// <summary>The content, exactly Length bytes long.</summary>
        public byte[] Bytes
        {
            get
            {
                if (m_buffer.Length != m_length)
                {
                    byte[] exact = new byte[m_length];
                    Buffer.BlockCopy(m_buffer, 0, exact, 0, m_length);
                    m_buffer = exact;
                }
                return m_buffer;
            }
            set
            {
                m_buffer = value ?? new byte[0];
                m_length = m_buffer.Length;
                m_compressed = false;
            }
        }

        public int Length => m_length;

        public int Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        private void Ensure(int extra)
        {
            int needed = m_position + extra;
            if (needed > m_buffer.Length)
            {
                int size = Math.Max(needed, Math.Max(16, m_buffer.Length * 2));
                byte[] grown = new byte[size];
                Buffer.BlockCopy(m_buffer, 0, grown, 0, m_length);
                m_buffer = grown;
            }
        }

        private void Advance(int count)
        {
            m_position += count;
            if (m_position > m_length)
            {
                m_length = m_position;
            }
        }

        private void CheckRead(int count)
        {
            if (m_position + count > m_length)
            {
                throw new IndexOutOfRangeException("ByteArray: not enough bytes to read " + count + " at position " + m_position);
            }
        }

        public void WriteByte(byte b)
        {
            Ensure(1);
            m_buffer[m_position] = b;
            Advance(1);
        }

        public void WriteBytes(byte[] data)
        {
            WriteBytes(data, 0, data.Length);
        }

        public void WriteBytes(byte[] data, int offset, int count)
        {
            Ensure(count);
            Buffer.BlockCopy(data, offset, m_buffer, m_position, count);
            Advance(count);
        }

        public void WriteBool(bool b)
        {
            WriteByte(b ? (byte)1 : (byte)0);
        }

        private void WriteBigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            WriteBytes(bytes);
        }

        public void WriteShort(short s)
        {
            WriteBigEndian(BitConverter.GetBytes(s));
        }

        public void WriteUShort(ushort s)
        {
            WriteBigEndian(BitConverter.GetBytes(s));
        }

        public void WriteInt(int i)
        {
            WriteBigEndian(BitConverter.GetBytes(i));
        }

        public void WriteLong(long l)
        {
            WriteBigEndian(BitConverter.GetBytes(l));
        }

        public void WriteFloat(float f)
        {
            WriteBigEndian(BitConverter.GetBytes(f));
        }

        public void WriteDouble(double d)
        {
            WriteBigEndian(BitConverter.GetBytes(d));
        }

        /// <summary>UTF-8 string prefixed by an unsigned 16-bit length.</summary>
        public void WriteUTF(string str)
        {
            byte[] utf = Encoding.UTF8.GetBytes(str ?? string.Empty);
            if (utf.Length > ushort.MaxValue)
            {
                throw new ArgumentException("ByteArray.WriteUTF: string too long (" + utf.Length + " bytes)");
            }
            WriteUShort((ushort)utf.Length);
            WriteBytes(utf);
        }

        /// <summary>UTF-8 string prefixed by a 32-bit length.</summary>
        public void WriteText(string str)
        {
            byte[] utf = Encoding.UTF8.GetBytes(str ?? string.Empty);
            WriteInt(utf.Length);
            WriteBytes(utf);
        }

        public byte ReadByte()
        {
            CheckRead(1);
            return m_buffer[m_position++];
        }

        public byte[] ReadBytes(int count)
        {
            CheckRead(count);
            byte[] res = new byte[count];
            Buffer.BlockCopy(m_buffer, m_position, res, 0, count);
            m_position += count;
            return res;
        }

        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        private byte[] ReadBigEndian(int count)
        {
            byte[] bytes = ReadBytes(count);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public short ReadShort()
        {
            return BitConverter.ToInt16(ReadBigEndian(2), 0);
        }

        public ushort ReadUShort()
        {
            return BitConverter.ToUInt16(ReadBigEndian(2), 0);
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(ReadBigEndian(4), 0);
        }

        public long ReadLong()
        {
            return BitConverter.ToInt64(ReadBigEndian(8), 0);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(ReadBigEndian(4), 0);
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(ReadBigEndian(8), 0);
        }

        public string ReadUTF()
        {
            int len = ReadUShort();
            return Encoding.UTF8.GetString(ReadBytes(len));
        }

        public string ReadText()
        {
            int len = ReadInt();
            return Encoding.UTF8.GetString(ReadBytes(len));
        }

        public override string ToString()
        {
            return "[ByteArray: " + m_length + " bytes]";
        }
    }
}
