// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredInt keeps its value XOR-ed with a random per-value key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        // default(ObscuredInt) has key 0 and hidden 0, which reads as 0
        int m_cryptoKey;
        int m_hiddenValue;

        public ObscuredInt(int value)
        {
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = value ^ m_cryptoKey;
        }

        int Decrypt()
        {
            return m_hiddenValue ^ m_cryptoKey;
        }

        // Re-hides the current value under a fresh key.
        public void ApplyNewCryptoKey()
        {
            int value = Decrypt();
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = value ^ m_cryptoKey;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Decrypt();
        }

        public static ObscuredInt operator ++(ObscuredInt value)
        {
            return new ObscuredInt(value.Decrypt() + 1);
        }

        public static ObscuredInt operator --(ObscuredInt value)
        {
            return new ObscuredInt(value.Decrypt() - 1);
        }

        public bool Equals(ObscuredInt other)
        {
            return Decrypt() == other.Decrypt();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt other && Equals(other);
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
