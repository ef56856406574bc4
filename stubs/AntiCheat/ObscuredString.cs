// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredString keeps its characters XOR-ed with a random key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        char m_cryptoKey;
        char[] m_hiddenChars;

        ObscuredString(string value)
        {
            Hide(value);
        }

        void Hide(string value)
        {
            m_cryptoKey = (char)ObscuredKeys.NextKey();
            if (m_cryptoKey == '\0')
                m_cryptoKey = '\u5a5a';
            m_hiddenChars = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
                m_hiddenChars[i] = (char)(value[i] ^ m_cryptoKey);
        }

        string Decrypt()
        {
            var chars = new char[m_hiddenChars.Length];
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(m_hiddenChars[i] ^ m_cryptoKey);
            return new string(chars);
        }

        // Re-hides the current value under a fresh key.
        public void ApplyNewCryptoKey()
        {
            Hide(Decrypt());
        }

        public static implicit operator ObscuredString(string value)
        {
            return value == null ? null : new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return value?.Decrypt();
        }

        public static bool operator ==(ObscuredString a, ObscuredString b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return a.Decrypt() == b.Decrypt();
        }

        public static bool operator !=(ObscuredString a, ObscuredString b)
        {
            return !(a == b);
        }

        public bool Equals(ObscuredString other)
        {
            return !(other is null) && Decrypt() == other.Decrypt();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredString other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Decrypt().GetHashCode();
        }

        public override string ToString()
        {
            return Decrypt();
        }
    }
}
