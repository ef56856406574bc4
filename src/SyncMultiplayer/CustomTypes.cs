/*
 * Converts multiplayer data to and from byte arrays. Player id lists and per-car control and
 * physics frames use a fixed binary layout written low byte first. Subroom, car profile and visual
 * settings objects are turned into JSON text and then gzip-compressed. The binary writers all
 * append into one shared MemoryStream that is emptied on each use, so each serializer copies its
 * result out with ToArray before returning. Readers pick values with BitConverter at fixed offsets
 * and read the trailing sections of a car frame only when the array is long enough.
 */
using System;
using System.IO;
using UnityEngine;
using BestHTTP.Decompression.Zlib;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using GameOverlay;
using SimpleJSON;
using System.Runtime.InteropServices;

namespace SyncMultiplayer
{
    public static class CustomTypes
    {
        #region MEMORY STREAM WRITE EXTENSIONS
        /// <summary>
        /// Writes the least significant byte first, so 0x01020304 becomes 04 03 02 01; the readers'
        /// offsets assume four bytes per int.
        /// </summary>
        private static void WriteInt(this MemoryStream stream, int value)
        {
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)((value >> 0x08) & 0xFF));
            stream.WriteByte((byte)((value >> 0x10) & 0xFF));
            stream.WriteByte((byte)((value >> 0x18) & 0xFF));
        }

        /// <summary>
        /// Overlaps an int and a float at offset 0, so a float's bit pattern can be written as an
        /// int without any numeric conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct BytetoFloatConverter
        {
            [FieldOffset(0)] public int Int;
            [FieldOffset(0)] public float Float;
        }

        private static void WriteFloat(this MemoryStream stream, float value)
        { 
            BytetoFloatConverter conv =  new BytetoFloatConverter(); 
            conv.Float = value; 
            stream.WriteInt(conv.Int); 
        }

        /// <summary>
        /// The low 32 bits go first, then the high 32 bits, giving eight bytes in the same byte
        /// order as WriteInt.
        /// </summary>
        private static void WriteULong(this MemoryStream stream, ulong value)
        {
            stream.WriteInt((int)(value & 0xFFFF_FFFF));
            stream.WriteInt((int)((value >> 32) & 0xFFFF_FFFF));
        }

        private static void WriteInt16(this MemoryStream stream, short value)
        {
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)((value >> 0x08) & 0xFF));
        }

        #endregion

        #region DATA SERIALIZATION

        /// <summary>
        /// Shared by every binary serializer; GetMemoryStream truncates it to zero length and
        /// returns it, so its contents are valid only until the next call.
        /// </summary>
        private static MemoryStream m_cachedMemoryStream = new MemoryStream(10 * 1024);
        private static MemoryStream GetMemoryStream(int capacity)
        {
            m_cachedMemoryStream.SetLength(0);
            return m_cachedMemoryStream;
        }

        /// <summary>
        /// Layout is a four-byte count followed by twelve bytes per id: platform as an int, then
        /// uid as a ulong; three ids give 4 + 36 = 40 bytes.
        /// </summary>
        public static byte[] SerializePlayerIdList(List<PlayerId> vo)
        {
            var ms = GetMemoryStream(12 * vo.Count + 4);
            ms.WriteInt(vo.Count);
            foreach (var item in vo)
            {
                ms.WriteInt((int)item.platform);
                ms.WriteULong(item.uid);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the layout written by SerializePlayerIdList; entry i starts at 4 + 12 * i, so
        /// entry 2 has its platform at byte 28 and its uid at byte 32.
        /// </summary>
        public static List<PlayerId> DeserializePlayerIdList(byte[] bytes)
        {
            var count = BitConverter.ToInt32(bytes, 0);
            // A count below zero or above 1000 is treated as zero, which yields an empty list
            // without reading any entries.
            if (count > 1000 || count < 0)
                count = 0;

            var result = new List<PlayerId>(count);

            for (var i = 0; i < count; i++)
            {
                var platformInt = BitConverter.ToInt32(bytes, 4 + i * 12);
                var uid = BitConverter.ToUInt64(bytes, 4 + i * 12 + 4);
                result.Add(new PlayerId((UserPlatform.Id)platformInt, uid));
            }

            return result;
        }
        #endregion

        #region PELVALIX DATA SERIALIZATION

        /// <summary>
        /// The base frame is four control axes as shorts scaled by 10000, then gear and flare
        /// bytes, position, rotation, velocity and angular velocity: 62 bytes. A real car appends
        /// accelerations, engine start state, clutch, rpm and a clutch flag byte, ending at 85
        /// bytes.
        /// </summary>
        public static byte[] SerializePelvalixInputControls(RaceCar car)
        {
            var ms = GetMemoryStream(61);

            // Without a car, only the 62-byte base is written, zeroed and with an identity
            // rotation, so the reader skips every optional section.
            if (car == null)
            {
                ms.WriteInt16(0);
                ms.WriteInt16(0);
                ms.WriteInt16(0);
                ms.WriteInt16(0);
                ms.WriteByte(0);
                ms.WriteByte(0);

                SerializeVector3(Vector3.zero, ms);
                SerializeQuaternion(Quaternion.identity, ms);
                SerializeVector3(Vector3.zero, ms);
                SerializeVector3(Vector3.zero, ms);
            }
            else
            {
                var pelvaLix = car.pelvaLix;
                var rb = car.getRigidbody;

                // Scaling by 10000 keeps four decimals, so 0.75 is sent as 7500; only values
                // within about ±3.2767 fit in a short, and the cast truncates any further digits.
                ms.WriteInt16((short)(pelvaLix.accelerate * 10000));
                ms.WriteInt16((short)(pelvaLix.GetSteer() * 10000));
                ms.WriteInt16((short)(pelvaLix.brake * 10000));
                ms.WriteInt16((short)(pelvaLix.handbrake * 10000));
                ms.WriteByte((byte)pelvaLix.gear);
                ms.WriteByte(car.flares != null && car.flares.flares.activeSelf ? (byte)1 : (byte)0);
                SerializeVector3(rb.position, ms);
                SerializeQuaternion(rb.rotation, ms);
                SerializeVector3(rb.velocity, ms);
                SerializeVector3(rb.angularVelocity, ms);

                ms.WriteFloat(pelvaLix.longAccel);
                ms.WriteFloat(pelvaLix.sideAccel);
                ms.WriteFloat(pelvaLix.angAccel);

                // Bytes 74 to 83 carry ignition, starter, start time, clutch and rpm; rpm is cast
                // to a short, so its fractional part is dropped.
                ms.WriteByte((byte)(car.engineController.isIgnitionOn ? 1 : 0));
                ms.WriteByte((byte)(car.engineController.isStarterOn ? 1 : 0));
                ms.WriteFloat(car.engineController.engineStartTime);

                ms.WriteInt16((short)(car.raceCarClutchInputVal * 10000));
                ms.WriteInt16((short)pelvaLix.rpm);
                ms.WriteByte(GetClutchState(pelvaLix.autoClutch, car.isClutchKick));
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the layout of SerializePelvalixInputControls; the array must hold at least the
        /// 62-byte base, and each later section is read only when the array is long enough,
        /// otherwise its fields keep their default values.
        /// </summary>
        public static PosDataFrame DeserializePelvalixInputControls(byte[] bytes)
        {
            PosDataFrame result = new PosDataFrame();
            // Model time, generation and flags are not part of the bytes, so they start at zero
            // and None.
            result.modelTime = 0;
            result.posGeneration = 0;
            result.flags = DataFrameFlags.None;
            result.accelerate = BitConverter.ToInt16(bytes, 0) / 10000f;
            result.steer = BitConverter.ToInt16(bytes, 2) / 10000f;
            result.brake = BitConverter.ToInt16(bytes, 4) / 10000f;
            result.handbrake = BitConverter.ToInt16(bytes, 6) / 10000f;
            result.gear = bytes[8];
            result.flares = TryFindDataByIndex(bytes, 9);
            result.position = DeserializeVector3(bytes, 10);
            result.rotation = DeserializeQuaternion(bytes, 22);
            result.velocity = DeserializeVector3(bytes, 38);
            result.angularVelocity = DeserializeVector3(bytes, 50);

            // The accelerations occupy bytes 62 to 73, so any array longer than the 62-byte base
            // is taken to contain all three.
            if (bytes.Length > 62)
            {
                result.longAccel = BitConverter.ToSingle(bytes, 62);
                result.sideAccel = BitConverter.ToSingle(bytes, 66);
                result.angAccel = BitConverter.ToSingle(bytes, 70);
            }

            // processEngineStart records whether the engine section was present; an array of 74
            // bytes or fewer leaves it false.
            if (bytes.Length > 74)
            {
                result.processEngineStart = true;
                result.ignitionEnabled = TryFindDataByIndex(bytes, 74);
                result.starterEnabled = TryFindDataByIndex(bytes, 75);
                result.engineStartTime = BitConverter.ToSingle(bytes, 76);

                result.clutch = BitConverter.ToInt16(bytes, 80) / 10000f;
                result.rpm = BitConverter.ToInt16(bytes, 82);
                // These are the defaults used when byte 84 is absent: auto clutch on and no clutch
                // kick.
                result.autoClutch = true;
                result.clutchKick = false;

            }
            else
            {
                result.processEngineStart = false;
            }

            // An 85-byte frame carries the clutch flag byte, which replaces the defaults set
            // above.
            if (bytes.Length > 84)
            {
                ParseClutchState(bytes[84], out result.autoClutch, out result.clutchKick);
            }

            return result;
        }
        #region CLUTCH
        /// <summary>
        /// Bit values stored in the clutch state byte: auto clutch alone gives 1, clutch kick alone
        /// gives 2, and both give 3.
        /// </summary>
        [Flags]
        private enum ClutchFlag
        {
            None = 0,
            AutoClutch = 1,
            ClutchKick = 1 << 1,
        }

        private static byte GetClutchState(bool autoClutch, bool clutchKick)
        {
            var state = ClutchFlag.None;
            if (autoClutch)
                state |= ClutchFlag.AutoClutch;

            if (clutchKick)
                state |= ClutchFlag.ClutchKick;

            return (byte)state;
        }

        private static void ParseClutchState(byte state, out bool autoClutch, out bool clutchKick)
        {
            autoClutch = false;
            clutchKick = false;

            var flag = (ClutchFlag)state;

            if (flag.HasFlag(ClutchFlag.AutoClutch))
                autoClutch = true;

            if (flag.HasFlag(ClutchFlag.ClutchKick))
                clutchKick = true;
        }
        #endregion

        /// <summary>
        /// An index outside the array counts as false instead of throwing, and any nonzero byte
        /// counts as true.
        /// </summary>
        private static bool TryFindDataByIndex(byte[] bytes, int infoIdx)
        {
            if (infoIdx < 0 || infoIdx >= bytes.Length)
                return false;

            return bytes[infoIdx] != 0;
        }

        #endregion

        #region SMARTFOX2 SERIALIZATION

        /// <summary>
        /// The object's local times are replaced with model times only for the JSON step and then
        /// restored, so the caller's instance keeps its local times; a launch time of 0 stays 0 in
        /// both directions.
        /// </summary>
        public static byte[] SerializeSubroom(NetGameSyncTimeSystem syncTime, SubroomInfo customobject)
        {
            var createTime = customobject.createTime;
            var launchTime = customobject.launchTime;
            customobject.createTime = syncTime.ConvertToModel(createTime);
            customobject.launchTime = launchTime == 0 ? 0 : syncTime.ConvertToModel(launchTime);
            var result =  SerializeByJSON<SubroomInfo>(customobject);
            customobject.createTime = createTime;
            customobject.launchTime = launchTime;

            return result;
        }

        /// <summary>
        /// Returns null if decompression, parsing or time conversion throws, so callers must check
        /// for null.
        /// </summary>
        public static SubroomInfo DeserializeSubroom(NetGameSyncTimeSystem syncTime, byte[] bytes)
        {
            try
            {
                SubroomInfo prop = null;

                // With this console switch on, one literal string in the unzipped JSON text is
                // replaced by another before parsing; otherwise the normal JSON path is used.
                if (GameConsole.Bool["sv_crazyNetworkChallenges"])
                {
                    prop = JSON.Parse<SubroomInfo>(Unzip(bytes).Replace("TandemXDS", "BlaZazaTor"));
                }
                else
                {
                    prop = DeserializeByJSON<SubroomInfo>(bytes);
                }

                prop.createTime = syncTime.ConvertToLocal(prop.createTime);
                prop.launchTime = prop.launchTime == 0 ? 0 : syncTime.ConvertToLocal(prop.launchTime);
                return prop;
            }
            catch
            {
                return null;
            }
        }

        public static byte[] SerializeCarProfile(ProfilesInfo.Profile customobject)
        {
            return SerializeByJSON<ProfilesInfo.Profile>(customobject);
        }

        public static ProfilesInfo.Profile DeserializeCarProfile(byte[] bytes)
        {
            return DeserializeByJSON<ProfilesInfo.Profile>(bytes);
        }

        public static byte[] SerializeCarVS(CarVisualManager.VisualSettings customobject)
        {
            return SerializeByJSON<CarVisualManager.VisualSettings>(customobject);
        }

        public static CarVisualManager.VisualSettings DeserializeCarVS(byte[] bytes)
        {
            return DeserializeByJSON<CarVisualManager.VisualSettings>(bytes);
        }

        #endregion

        #region VECTOR3 SERIALIZATION

        public static void SerializeVector3(Vector3 vo, MemoryStream ms)
        {
            ms.WriteFloat(vo.x);
            ms.WriteFloat(vo.y);
            ms.WriteFloat(vo.z);
        }

        public static Vector3 DeserializeVector3(byte[] bytes, int offset = 0)
        {
            return new Vector3
            {
                x = BitConverter.ToSingle(bytes, offset),
                y = BitConverter.ToSingle(bytes, offset + 4),
                z = BitConverter.ToSingle(bytes, offset + 8),
            };
        }

        /// <summary>
        /// Sixteen bytes, w first and then x, y and z; DeserializeQuaternion reads them in the same
        /// order.
        /// </summary>
        public static void SerializeQuaternion(Quaternion o, MemoryStream ms)
        {
            ms.WriteFloat(o.w);
            ms.WriteFloat(o.x);
            ms.WriteFloat(o.y);
            ms.WriteFloat(o.z);
        }

        public static Quaternion DeserializeQuaternion(byte[] bytes, int offset = 0)
        {
            return new Quaternion
            {
                w = BitConverter.ToSingle(bytes, offset),
                x = BitConverter.ToSingle(bytes, offset + 4),
                y = BitConverter.ToSingle(bytes, offset + 8),
                z = BitConverter.ToSingle(bytes, offset + 12),
            };
        }
        #endregion

        #region JSON SERIALIZATION

        /// <summary>
        /// The object is cast to T with as, serialized to JSON text and compressed with Zip.
        /// </summary>
        public static byte[] SerializeByJSON<T>(object customobject) 
            where T : class
        {
            return Zip(JSON.Serialize(customobject as T));
        }

        public static T DeserializeByJSON<T>(byte[] bytes) 
            where T : class
        {
            return JSON.Parse<T>(Unzip(bytes));
        }
        #endregion

        #region COMMOM

        /// <summary>
        /// Copies until Read returns 0, using the shared 4096-byte buffer m_bytes, so calls must
        /// not overlap.
        /// </summary>
        public static void CopyTo(Stream src, Stream dest)
        {
            int len;
            while ((len = src.Read(m_bytes, 0, m_bytes.Length)) != 0)
                dest.Write(m_bytes, 0, len);
        }
        private static byte[] m_bytes = new byte[4096];
        /// <summary>
        /// Compresses the raw UTF-16 code units of the string, two bytes per char rather than a
        /// UTF-8 encoding; Unzip reverses this.
        /// </summary>
        public static byte[] Zip(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZip stream is closed before ToArray so that all of its compressed output
                // has been written into mso.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Decompresses, then reads every two bytes as one char, the reverse of Zip.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                bytes = mso.ToArray();

                char[] chars = new char[bytes.Length / 2];

                System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);

                return new string(chars);
            }
        }
        #endregion
    }
}
