// Stand-in for BestHTTP's bundled BouncyCastle (BestHTTP.SecureProtocol.Org.BouncyCastle.Math.BigInteger):
// an arbitrary-precision integer handed on to System.Numerics.BigInteger, with BouncyCastle's word bit count.
using System;
using System.Globalization;
using System.Numerics;

namespace BestHTTP.SecureProtocol.Org.BouncyCastle.Math
{
    public class BigInteger
    {
        readonly System.Numerics.BigInteger m_value;

        public BigInteger(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            m_value = System.Numerics.BigInteger.Parse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        // the number of set bits of a 32-bit word
        public static int BitCnt(int i)
        {
            return BitOperations.PopCount((uint)i);
        }

        public override string ToString()
        {
            return m_value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
