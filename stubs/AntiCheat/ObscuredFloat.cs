// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredFloat keeps the float's bits XOR-ed with a random per-value key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        // default(ObscuredFloat) has key 0 and hidden 0, which reads as 0f
        int m_cryptoKey;
        int m_hiddenValue;

        public ObscuredFloat(float value)
        {
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = BitConverter.SingleToInt32Bits(value) ^ m_cryptoKey;
        }

        public float Get()
        {
            return BitConverter.Int32BitsToSingle(m_hiddenValue ^ m_cryptoKey);
        }

        public void Set(float value)
        {
            m_cryptoKey = ObscuredKeys.NextKey();
            m_hiddenValue = BitConverter.SingleToInt32Bits(value) ^ m_cryptoKey;
        }

        public void Add(float amount)
        {
            Set(Get() + amount);
        }

        // Re-hides the current value under a fresh key.
        public void ApplyNewCryptoKey()
        {
            Set(Get());
        }

        public static implicit operator ObscuredFloat(float value)
        {
            return new ObscuredFloat(value);
        }

        public static implicit operator float(ObscuredFloat value)
        {
            return value.Get();
        }

        public static ObscuredFloat operator ++(ObscuredFloat value)
        {
            return new ObscuredFloat(value.Get() + 1f);
        }

        public static ObscuredFloat operator --(ObscuredFloat value)
        {
            return new ObscuredFloat(value.Get() - 1f);
        }

        public bool Equals(ObscuredFloat other)
        {
            return Get().Equals(other.Get());
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredFloat other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Get().GetHashCode();
        }

        public override string ToString()
        {
            return Get().ToString();
        }
    }
}
