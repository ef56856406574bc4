// Stand-in for Facepunch.Steamworks (Steamworks): SteamId and AppId, thin wrappers over the numeric ids.
using System;

namespace Steamworks
{
    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;

        public bool IsValid => Value != 0;

        public static implicit operator SteamId(ulong value)
        {
            return new SteamId { Value = value };
        }

        public static implicit operator ulong(SteamId value)
        {
            return value.Value;
        }

        public bool Equals(SteamId other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is SteamId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct AppId : IEquatable<AppId>
    {
        public uint Value;

        public static implicit operator AppId(uint value)
        {
            return new AppId { Value = value };
        }

        public static implicit operator uint(AppId value)
        {
            return value.Value;
        }

        public bool Equals(AppId other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is AppId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
