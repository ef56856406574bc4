// Stand-in for BestHTTP's bundled BouncyCastle utilities (BestHTTP.SecureProtocol.Org.BouncyCastle.Utilities):
// src only imports the namespace; the array helpers it holds compare and copy byte arrays.
using System;

namespace BestHTTP.SecureProtocol.Org.BouncyCastle.Utilities
{
    public static class Arrays
    {
        public static bool AreEqual(byte[] a, byte[] b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return a.AsSpan().SequenceEqual(b);
        }

        public static byte[] Clone(byte[] data)
        {
            return data == null ? null : (byte[])data.Clone();
        }
    }
}
