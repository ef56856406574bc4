/*
 * Writes grouped, filtered log lines to a text file beside the game data and echoes each one to
 * GameConsole. Each named group holds an alert threshold and a check mode; Print and Check look
 * the group up, filter, and pass the line to Add, which timestamps and writes it. The static
 * constructor configures groups and handles the previous file: it becomes an _old copy, or, when
 * it lacks the closing tab that Close writes, it moves into a logs folder as a crash report. It
 * then hooks Unity's log stream and engine shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

using UnityEngine;
using Debug = UnityEngine.Debug;


/// <summary>
/// Per-group filter shared by reference: Group returns the same instance, so SetupGroup changes
/// apply to all later Print and Check calls for that name.
/// </summary>
public class LogGroupSettings
{
    public AlertLevel alertLevel;
    public CheckLevel checkLevel;
}

public static class GameLog
{
    /// <summary>
    /// When true, Add flushes after each line so the file stays complete if the process dies.
    /// </summary>
    public static bool instantFlush = true;

    /// <summary>
    /// Set only once the file writer opens; while false, Add still echoes to GameConsole but skips
    /// the file.
    /// </summary>
    static bool m_Initiated = false;
    static System.IO.StreamWriter m_file;
    static string m_fileName;

    static Dictionary<string, LogGroupSettings> m_groupList = new Dictionary<string, LogGroupSettings>();
    /// <summary>
    /// When set, LogCallback ignores the next Unity message once and clears the flag.
    /// </summary>
    static bool m_skipSelfCallback = false;
    /// <summary>
    /// In the editor the log goes beside the project folder and more groups are opened; players log
    /// inside the data folder with only Debug raised. Outside play mode it stops after group and
    /// command setup and opens no file.
    /// </summary>
    static GameLog()
    {
        SetupGroup("System", AlertLevel.Notify, CheckLevel.Any);
        SetupGroup("Unity", AlertLevel.Notify, CheckLevel.Any);

        if (Application.isEditor)
        {
            m_fileName = Application.dataPath + "/../log.txt";

      
            SetupGroup("Debug", AlertLevel.Warning, CheckLevel.Fail);
            SetupGroup("Multiplayer", AlertLevel.Warning, CheckLevel.Fail);
            SetupGroup("GameSync", AlertLevel.Notify, CheckLevel.Any);
            SetupGroup("Top32", AlertLevel.Notify, CheckLevel.Any);
        }
        else
        {
            m_fileName = Application.dataPath + "/log.txt";
            SetupGroup("Debug", AlertLevel.Error, CheckLevel.Fail);
        }

        GameConsole.SetCmd("debug", DebugToggle, GameConsole.Flags.None);

        if (!Application.isPlaying)
            return;

        try
        {
            // Rotation errors are swallowed so a locked or unreadable old log does not stop a new
            // one from starting.
            try
            {
                if (File.Exists(m_fileName))
                {
                    string path = System.IO.Path.GetDirectoryName(m_fileName) + System.IO.Path.AltDirectorySeparatorChar;
                    string baseName = System.IO.Path.GetFileNameWithoutExtension(m_fileName);
                    string ext = System.IO.Path.GetExtension(m_fileName);
                    string oldName = path + baseName + "_old" + ext;
                    if (File.Exists(oldName))
                        File.Delete(oldName);

                    // A crashed log is moved into the logs folder by CheckForCrash, and any other
                    // log becomes the _old copy, so either branch moves the file away before the
                    // delete.
                    if (!CheckForCrash(m_fileName))
                        File.Move(m_fileName, oldName);

                    File.Delete(m_fileName);
                }
            }
            catch
            {
            }

            m_file = new System.IO.StreamWriter(m_fileName, false);
            m_Initiated = true;
            
            Print(AlertLevel.Notify, "System", string.Format("Log started: {0} Build: {1}", DateTime.Now, Application.buildGUID));

            Print(AlertLevel.Notify, "System", "Launch params: " + Environment.CommandLine);
            AddTextDelimiter();

            Application.logMessageReceived -= LogCallback;
            Application.logMessageReceived += LogCallback;
            GameEvents.OnGameEngineStop -= Close;
            GameEvents.OnGameEngineStop += Close;

        }
        catch
        {
            // A failed open leaves logging console-only instead of letting the exception escape
            // the type initializer.
            m_Initiated = false;
        }
    }

    /// <summary>
    /// Handles the debug console command, whose second argument lists space-separated group names
    /// or '*'. Each call first lifts every group below Error or Fail up to those levels and
    /// restores System and Unity to full output, so only the groups named in this call stay fully
    /// traced.
    /// </summary>
    static void DebugToggle()
    {
        if (GameConsole.cmdArgs.Length < 2)
        {
            GameConsole.Print("Debug group was not specified! Use name of group or '*' for all groups");
            ShowGroupStates();
            return;
        }
        
        foreach (var group in m_groupList.Values)
        {
            if (group.alertLevel < AlertLevel.Error)
                group.alertLevel = AlertLevel.Error;

            if (group.checkLevel < CheckLevel.Fail)
                group.checkLevel = CheckLevel.Fail;

        }
        SetupGroup("System", AlertLevel.Notify, CheckLevel.Any);
        SetupGroup("Unity", AlertLevel.Notify, CheckLevel.Any);

        string[] groups = GameConsole.cmdArgs[1].Split(' ');

        if (groups.Length == 1 && groups[0] == "*")
        {
            // SetupGroup only mutates existing settings objects here, so enumerating the keys is
            // not disturbed.
            foreach (var found in m_groupList.Keys)
            {

                SetupGroup(found, AlertLevel.Notify, CheckLevel.Any);
                GameConsole.Print("Trace for '" + found + "' AlertLevel.Notify CheckLevel.Any"); 
            }
        }
        else
        {
            for (int i=0;i< groups.Length; i++)
            {
                // Lowercased to match the keys Group stores; an unknown name is reported, not
                // registered.
                string name = groups[i].ToLower();

                if (m_groupList.ContainsKey(name))
                {
                    SetupGroup(name, AlertLevel.Notify, CheckLevel.Any);
                    GameConsole.Print("Trace for '" + name + "' AlertLevel.Notify CheckLevel.Any");
                }
                else
                    GameConsole.Print("Group '" + name + "' not found");
            }
        }            
    }

    static void ShowGroupStates()
    {
        GameConsole.Print("Group states:");
        foreach (var group in m_groupList)
        {
            GameConsole.Print(string.Format("Group:'{0,20}'       Alert:{1,10}       Check:{2,10}", group.Key, group.Value.alertLevel, group.Value.checkLevel));
        }
    }
    
    /// <summary>
    /// The Conditional attributes remove calls to Log unless DEBUG, DEV_BUILD or TEST_BUILD is
    /// defined where it is called; the warning and error variants below are always kept.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("DEV_BUILD")]
    [Conditional("TEST_BUILD")]
    public static void Log(string message, UnityEngine.Object obj = null)
    {
        Debug.Log(message, obj);
    }

    public static void LogWarning(string message, UnityEngine.Object obj = null)
    {
        Debug.LogWarning(message, obj);
    }

    public static void LogError(string message, UnityEngine.Object obj = null)
    {
        Debug.LogError(message, obj);
    }

    /// <summary>
    /// Only the exception message is forwarded; the stack trace is not logged.
    /// </summary>
    public static void LogException(Exception e)
    {
        Debug.LogError(e.Message);
    }
    
    static void LogCallback(string condition, string stackTrace, LogType type)
    {
        if (m_skipSelfCallback)
        {
            m_skipSelfCallback = false;
            return;
        }

        Print(type.ToAlertLevel(), "Unity", condition);

        m_skipSelfCallback = false;
    }

    /// <summary>
    /// Runs on engine stop. The tab written last is the clean-shutdown marker that CheckForCrash
    /// looks for at the next start.
    /// </summary>
    static void Close(GameEvents.EventInfo e)
    {
        if (m_Initiated)
        {
            AddTextDelimiter();
            Print(AlertLevel.Notify, "System", "Log ended: " + System.DateTime.Now.ToString());
            m_Initiated = false;

            m_file.Write('\t');
            m_file.Flush();
            m_file.Close();
            m_file = null;
        }
    }

    public static void AddTextDelimiter()
    {
        Add("------------------------------------------------------------", false);
    }

    /// <summary>
    /// Assert maps to Error and Exception to FatalError; an unlisted type falls back to Silence.
    /// </summary>
    public static AlertLevel ToAlertLevel(this LogType logType)
    {
        switch (logType)
        {
            case LogType.Log:
                return AlertLevel.Notify;
            case LogType.Warning:
                return AlertLevel.Warning;
            case LogType.Error:
                return AlertLevel.Error;
            case LogType.Exception:
                return AlertLevel.FatalError;
            case LogType.Assert:
                return AlertLevel.Error;
        }

        return AlertLevel.Silence;
    }

    /// <summary>
    /// Every label is padded to the same 14 characters so messages line up in the file.
    /// </summary>
    public static string GetName(this AlertLevel level)
    {
        switch (level)
        {
            case AlertLevel.Notify:
                return "[Notify]    : ";
            case AlertLevel.Warning:
                return "[Warning]   : ";
            case AlertLevel.Error:
                return "[Error]     : ";
            case AlertLevel.FatalError:
                return "[FatalError]: ";
        }

        return "[Silence]   : ";
    }

    public static string GetName(this CheckLevel level)
    {
        switch (level)
        {
            case CheckLevel.Any:
                return "<Any>";
            case CheckLevel.Fail:
                return "<Fail>";
            case CheckLevel.Success:
                return "<Success>";
        }

        return "<Silence>";
    }

    /// <summary>
    /// Matches lowercase names only; any other string, including differently cased ones, yields
    /// Silence.
    /// </summary>
    public static AlertLevel GetAlertByName(string name)
    {
        switch (name)
        {
            case "notify":
                return AlertLevel.Notify;
            case "warning":
                return AlertLevel.Warning;
            case "error":
                return AlertLevel.Error;
            case "fatalerror":
                return AlertLevel.FatalError;
        }

        return AlertLevel.Silence;
    }

    public static CheckLevel GetCheckByName(string name)
    {
        switch (name)
        {
            case "any":
                return CheckLevel.Any;
            case "fail":
                return CheckLevel.Fail;
            case "success":
                return CheckLevel.Success;
        }

        return CheckLevel.Silence;
    }

    /// <summary>
    /// Lowercases the name and silently creates an unknown group on first use, with RegisterGroup's
    /// Error/Fail defaults.
    /// </summary>
    public static LogGroupSettings Group(string name)
    {
        name = name.ToLower();
        LogGroupSettings res;
        if (!m_groupList.TryGetValue(name, out res))
        {
            res = RegisterGroup(name, true);
        }

        return res;
    }

    public static void SetupGroup(string name, AlertLevel alertLevel, CheckLevel checkLevel)
    {
        LogGroupSettings grp = Group(name);
        grp.alertLevel = alertLevel;
        grp.checkLevel = checkLevel;
    }

    /// <summary>
    /// Silence on the group suppresses everything; otherwise a message passes when its level is not
    /// below the group's threshold in enum order.
    /// </summary>
    public static void Print(AlertLevel alertLevel, string groupName, string text, UnityEngine.Object obj = null)
    {
        var gr = Group(groupName);

        if (gr.alertLevel == AlertLevel.Silence)
            return;

        if (gr.alertLevel <= alertLevel)
        {
            string lmsg = groupName + "> " + text;
            Add(alertLevel.GetName() + lmsg);
        }
    }

    /// <summary>
    /// Filters by alert level as Print does, then by outcome: Any writes both results, Success
    /// writes only passing checks and Fail only failing ones. Example: a group at Fail with val
    /// false writes 'text...FAIL'.
    /// </summary>
    public static void Check(AlertLevel alertLevel, string groupName, string text, bool val,
        UnityEngine.Object obj = null)
    {
        var gr = Group(groupName);

        if (gr.alertLevel == AlertLevel.Silence ||
            gr.checkLevel == CheckLevel.Silence)
            return;

        bool toWrite = false;

        if (gr.alertLevel <= alertLevel)
        {
            toWrite = (gr.checkLevel == CheckLevel.Any) ||
                      (val && (gr.checkLevel == CheckLevel.Success)) ||
                      (!val && (gr.checkLevel == CheckLevel.Fail));
        }

        if (toWrite)
        {
            string lmsg = groupName + "> " + text + (val ? "...OK" : "...FAIL");
            Add(alertLevel.GetName() + lmsg);
        }
    }

    [Conditional("DEBUG")]
    [Conditional("DEV_BUILD")]
    [Conditional("TEST_BUILD")]
    static void SendMessageToUnityLog(AlertLevel alertLevel, string message, UnityEngine.Object obj)
    {
        if (m_skipSelfCallback)
            return;

        m_skipSelfCallback = true;

        switch (alertLevel)
        {
            case AlertLevel.Notify:
                Debug.Log(message, obj);
                break;
            case AlertLevel.Warning:
                Debug.LogWarning(message, obj);
                break;
            case AlertLevel.Error:
                Debug.LogError(message, obj);
                break;
            case AlertLevel.FatalError:
                Debug.LogError(message, obj);
                break;
            default:
                Debug.Log(message, obj);
                break;
        }

        m_skipSelfCallback = false;
    }

    [Conditional("UNITY_PS4")]
    static void EchoLogToStdConsole(string message, AlertLevel alertLevel)
    {
        if (alertLevel == AlertLevel.Silence)
            return;

        if (alertLevel == AlertLevel.Error || alertLevel == AlertLevel.Warning)
            Console.Error.WriteLine(message);
        else
            Console.WriteLine(message);
    }
    
    /// <summary>
    /// Every line reaches GameConsole, even before the file opens or after Close; only the file
    /// copy gets the HH:mm:ss prefix.
    /// </summary>
    static void Add(string text, bool timeStampNeeded = true)
    {
        GameConsole.Print(text);

        if (!m_Initiated)
            return;

        if (timeStampNeeded)
            text = System.DateTime.Now.ToString("HH:mm:ss") + ":" + text;

        m_file.WriteLine(text);

        if (instantFlush)
            m_file.Flush();
    }

    /// <summary>
    /// New groups start at Error and Fail. Dictionary.Add throws on a duplicate name, so callers go
    /// through Group, which checks first.
    /// </summary>
    static LogGroupSettings RegisterGroup(string name, bool silent = false)
    {
        var gr = new LogGroupSettings();
        gr.alertLevel = AlertLevel.Error;
        gr.checkLevel = CheckLevel.Fail;

        m_groupList.Add(name, gr);

        if (!silent)
            Print(AlertLevel.Warning, "System", "New group '" + name + "' registered.");

        return gr;
    }

    /// <summary>
    /// Reads the last character of the previous log. Anything but a tab (code 9), the marker Close
    /// writes, means that run ended without Close, so the file is moved into logs under a
    /// date-and-time crash name and true is returned.
    /// </summary>
    static bool CheckForCrash(string fileName)
    {
        if (File.Exists(fileName))
        {
            string path = Path.GetDirectoryName(fileName) + Path.AltDirectorySeparatorChar;
            // Pruning runs before the move, so up to nine older crash files plus the new one
            // remain.
            RemoveOldCrashes(path + "logs\\");

            StreamReader file = new StreamReader(fileName);
            file.BaseStream.Seek(-1, System.IO.SeekOrigin.End);

            int last = file.Read();

            file.Close();

            if (last != 9)
            {
                DateTime now = System.DateTime.Now;
                string name = now.ToString("dd_MM_yy") + "_crash_" + now.ToString("HH_mm_ss");

                File.Move(fileName, path + "logs\\" + name + ".txt");

                return true;
            }
        }

        return false;
    }

    class FileInfo
    {
        public long date;
        public string name;
    }

    /// <summary>
    /// Creates the folder if needed and keeps only the nine newest files by creation time. Example:
    /// with 12 files, sorting newest first puts the oldest three at indices 9 to 11, which are
    /// deleted.
    /// </summary>
    static void RemoveOldCrashes(string path)
    {
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        var files = Directory.GetFiles(path).Map(n => new FileInfo { name = n, date = File.GetCreationTime(n).Ticks });

        if (files.Count > 9)
        {
            files.Sort((lhs, rhs) => (lhs.date > rhs.date) ? -1 : ((lhs.date < rhs.date) ? 1 : 0));

            for (int i = 9; i < files.Count; ++i)
                File.Delete(files[i].name);
        }
    }
}
