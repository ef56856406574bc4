// Stand-in for Facepunch.Steamworks (Steamworks.SteamApps): Steam lists every DLC of the app, owned or not; the list (app id and name a
// line) is the stand-in's dlc.txt. No DLC is owned or installed; only SetDlcInstalledForTest (called by a test) can mark one installed.
using System.Collections.Generic;
using System.IO;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamApps
    {
        static readonly object s_lock = new object();
        static readonly HashSet<uint> s_installedDlc = new HashSet<uint>();

        public static bool IsDlcInstalled(AppId appid)
        {
            if (!SteamClient.IsValid)
                return false;

            lock (s_lock)
                return s_installedDlc.Contains(appid.Value);
        }

        // every DLC of the app, available in the store
        public static IEnumerable<DlcInformation> DlcInformation()
        {
            List<DlcInformation> list = new List<DlcInformation>();

            if (!SteamClient.IsValid)
                return list;

            using (StreamReader reader = new StreamReader(typeof(SteamApps).Assembly.GetManifestResourceStream("Steamworks.dlc.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ', 2);
                    list.Add(new DlcInformation { AppId = uint.Parse(parts[0]), Name = parts[1], Available = true });
                }
            }

            return list;
        }

        // stand-in call for tests only
        public static void SetDlcInstalledForTest(AppId appid, bool installed)
        {
            lock (s_lock)
            {
                if (installed)
                    s_installedDlc.Add(appid.Value);
                else
                    s_installedDlc.Remove(appid.Value);
            }
        }
    }
}
