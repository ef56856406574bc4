// Stand-in for the Unity engine (UnityEngine): Application. Its folders live under GAME_DATA_DIR
// (default: a data/ folder beside the program), so that saves survive a restart.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_root;

        public static event LogCallback logMessageReceived;

        static string Root
        {
            get
            {
                if (s_root == null)
                {
                    string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    s_root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "data") : dir);
                }
                return s_root;
            }
        }

        static string Folder(string name)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string dataPath => Folder("Game_Data");
        public static string persistentDataPath => Folder("persistent");
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string buildGUID => "00000000000000000000000000000000";
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            PlayerLoop.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine($"OpenURL: {url}");
        }

        // true when someone took the message
        internal static bool RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null)
                return false;
            logMessageReceived(condition, stackTrace, type);
            return true;
        }

        // the data root; tests point it at a folder of their own
        public static void SetDataRoot(string path)
        {
            s_root = Path.GetFullPath(path);
            PlayerPrefs.Reload();
        }
    }
}
