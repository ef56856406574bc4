// Stand-in for BestHTTP's helper extensions (BestHTTP.Extensions): src only imports the namespace.

namespace BestHTTP.Extensions
{
    public static class Extensions
    {
    }
}
