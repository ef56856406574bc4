// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredBool keeps its value XOR-ed with a random per-value key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        // default(ObscuredBool) has key 0 and hidden 0, which reads as false
        int m_cryptoKey;
        int m_hiddenValue;

        public ObscuredBool(bool value)
        {
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = (value ? 1 : 0) ^ m_cryptoKey;
        }

        bool Decrypt()
        {
            return (m_hiddenValue ^ m_cryptoKey) != 0;
        }

        // Re-hides the current value under a fresh key.
        public void ApplyNewCryptoKey()
        {
            bool value = Decrypt();
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = (value ? 1 : 0) ^ m_cryptoKey;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.Decrypt();
        }

        public bool Equals(ObscuredBool other)
        {
            return Decrypt() == other.Decrypt();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredBool other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Decrypt().GetHashCode();
        }

        public override string ToString()
        {
            return Decrypt().ToString();
        }
    }
}
