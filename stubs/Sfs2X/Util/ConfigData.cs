// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Util): connection settings and disconnection reasons.
namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host { get; set; } = "localhost";
        public int Port { get; set; } = 9933;
        public string UdpHost { get; set; } = "localhost";
        public int UdpPort { get; set; } = 9933;
        public string Zone { get; set; }
        public bool Debug { get; set; }
        public int HttpsPort { get; set; } = 8443;
    }

    public static class ClientDisconnectionReason
    {
        public const string KICK = "kick";
        public const string BAN = "ban";
        public const string MANUAL = "manual";
        public const string UNKNOWN = "unknown";
    }
}
