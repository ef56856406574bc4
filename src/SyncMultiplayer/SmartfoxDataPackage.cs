/*
 * Wraps a SmartFox ISFSObject as a keyed message whose packet type is a byte under key "0", with
 * typed Add methods writing fields and getters reading Unity vectors and rotations from byte
 * arrays. One constructor starts an outgoing packet; the other wraps a received object.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine;
using System.Collections.Generic;

namespace SyncMultiplayer{
    public struct SmartfoxDataPackage
    {
        
        /// <summary>
        /// Callers must not use "0" as a field key, since Add would overwrite the packet id.
        /// </summary>
        private const string PACKET_ID_KEY = "0";

        /// <summary>
        /// Copies of this struct share this reference, so Add on a copy changes the original's data
        /// too.
        /// </summary>
        private ISFSObject m_data;

        public PacketId PacketIdValue { get => (PacketId)m_data?.GetByte(PACKET_ID_KEY); }
        public ISFSObject Data => m_data;

        public SmartfoxDataPackage(PacketId packetId)
        {
            m_data = new SFSObject();
            m_data.PutByte(PACKET_ID_KEY, (byte)packetId);
        }

        public SmartfoxDataPackage(Sfs2X.Entities.Data.ISFSObject data)
        {
            m_data = data;
        }

        public ISFSObject ToDataPackage()
        {
            return m_data;
        }

        public void Add(string key, byte value)
        {
            m_data.PutByte(key, value);
        }

        public Vector3 GetVector3(string key)
        {
            // The field must hold a byte array in CustomTypes layout, read from offset 0.
            return CustomTypes.DeserializeVector3(m_data.GetByteArray(key).Bytes, 0);
        }
        
        public Quaternion GetQuaternion(string key)
        {
            return CustomTypes.DeserializeQuaternion(m_data.GetByteArray(key).Bytes, 0);
        }

        public void Add(string key, byte[] value)
        {
            m_data.PutByteArray(key, new ByteArray(value));
        }

        public void Add(string key, int value)
        {
            m_data.PutInt(key, value);
        }
        
        public void Add(string key, string value)
        {
            m_data.PutText(key, value);
        }

        public void Add(string key, ulong value)
        {
            // Values above long.MaxValue keep their bits but read back negative, so ulong.MaxValue
            // becomes -1 until cast back.
            m_data.PutLong(key, (long)value);
        }

        public void Add(string key, float value)
        {
            m_data.PutFloat(key, value);
        }

        public void Add(string key, bool value)
        {
            m_data.PutBool(key, value);
        }

        public void AddLongArray(string key, List<ulong> positions)
        {
            // Each element is cast to long the same way as the single ulong Add.
            m_data.PutLongArray(key, positions.Map(val => (long)val).ToArray());
        }
        public void AddSFSArray(string key, SFSArray array)
        {
            m_data.PutSFSArray(key, array);
        }
    }
}
