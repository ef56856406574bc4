// Stand-in for Facepunch.Steamworks (Steamworks.SteamRemoteStorage): the Steam Cloud is a local folder, steam_remote under Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        const int MaxFileNameLength = 260;

        static readonly object s_lock = new object();

        public static string Folder
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "steam_remote");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool FileWrite(string filename, byte[] data)
        {
            string path = PathOf(filename);
            if (path == null || data == null)
                return false;

            try
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    string temp = path + ".tmp";
                    File.WriteAllBytes(temp, data);
                    File.Move(temp, path, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Steamworks] FileWrite('{filename}') failed: {e.Message}");
                return false;
            }
        }

        // null when the file does not exist
        public static byte[] FileRead(string filename)
        {
            string path = PathOf(filename);
            if (path == null)
                return null;

            try
            {
                lock (s_lock)
                    return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Steamworks] FileRead('{filename}') failed: {e.Message}");
                return null;
            }
        }

        public static bool FileExists(string filename)
        {
            string path = PathOf(filename);
            if (path == null)
                return false;

            lock (s_lock)
                return File.Exists(path);
        }

        public static bool FileDelete(string filename)
        {
            string path = PathOf(filename);
            if (path == null)
                return false;

            try
            {
                lock (s_lock)
                {
                    if (!File.Exists(path))
                        return false;
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Steamworks] FileDelete('{filename}') failed: {e.Message}");
                return false;
            }
        }

        // 0 when the file does not exist
        public static int FileSize(string filename)
        {
            string path = PathOf(filename);
            if (path == null)
                return 0;

            lock (s_lock)
            {
                FileInfo info = new FileInfo(path);
                return info.Exists ? (int)Math.Min(info.Length, int.MaxValue) : 0;
            }
        }

        // last write time in UTC, whole seconds as Steam keeps it; the epoch when the file does not exist
        public static DateTime FileTime(string filename)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            string path = PathOf(filename);
            if (path == null)
                return epoch;

            lock (s_lock)
            {
                if (!File.Exists(path))
                    return epoch;
                DateTime time = File.GetLastWriteTimeUtc(path);
                return epoch.AddSeconds(Math.Floor((time - epoch).TotalSeconds));
            }
        }

        // the file's place in the folder; null for names Steam would refuse or that leave the folder
        static string PathOf(string filename)
        {
            if (string.IsNullOrEmpty(filename) || filename.Length > MaxFileNameLength || Path.IsPathRooted(filename))
                return null;

            string root = Path.GetFullPath(Folder);
            string path = Path.GetFullPath(Path.Combine(root, filename));
            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return null;

            return path;
        }
    }
}
