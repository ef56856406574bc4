// Stand-in for BestHTTP's helper extensions (BestHTTP.Extensions): src only imports the namespace; the
// helpers it holds turn ASCII text into bytes and back.
using System.Text;

namespace BestHTTP.Extensions
{
    public static class Extensions
    {
        public static string AsciiToString(this byte[] bytes)
        {
            return bytes == null ? null : Encoding.ASCII.GetString(bytes);
        }

        public static byte[] GetASCIIBytes(this string str)
        {
            return str == null ? null : Encoding.ASCII.GetBytes(str);
        }
    }
}
