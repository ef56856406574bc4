// Stand-in for Facepunch.Steamworks (Steamworks.SteamApps): no DLC is owned or installed and the DLC list is empty; only SetDlcInstalledForTest (called by a test) can mark a DLC installed.
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamApps
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<uint, string> s_installedDlc = new Dictionary<uint, string>();

        public static bool IsDlcInstalled(AppId appid)
        {
            if (!SteamClient.IsValid)
                return false;

            lock (s_lock)
                return s_installedDlc.ContainsKey(appid.Value);
        }

        // the DLCs the stand-in knows of: those a test marked installed
        public static IEnumerable<DlcInformation> DlcInformation()
        {
            List<DlcInformation> list = new List<DlcInformation>();

            if (!SteamClient.IsValid)
                return list;

            lock (s_lock)
            {
                foreach (KeyValuePair<uint, string> pair in s_installedDlc)
                    list.Add(new DlcInformation { AppId = pair.Key, Name = pair.Value, Available = true });
            }

            return list;
        }

        // stand-in call for tests only
        public static void SetDlcInstalledForTest(AppId appid, bool installed, string name = null)
        {
            lock (s_lock)
            {
                if (installed)
                    s_installedDlc[appid.Value] = string.IsNullOrEmpty(name) ? $"DLC {appid.Value}" : name;
                else
                    s_installedDlc.Remove(appid.Value);
            }
        }
    }
}
