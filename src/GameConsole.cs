/*
 * Implements a static in-game console. Named string variables and named commands live in two
 * lowercase-keyed dictionaries, typed or file-read lines are parsed, and output goes to a bounded
 * scrollback. UserCommand splits a line into the shared cmdArgs array, shows or updates a matching
 * variable first, and then runs the same-named command, whose callback reads its arguments from
 * cmdArgs. Save writes variables that differ from their defaults to game.cfg under the data path.
 * PreLoad replays that file to restore values without running commands. The engine-start handler
 * replays it again with variable writes off so the attached commands fire, then runs gauto.cfg in
 * full.
 */
using System.Linq;
using GameLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GameConsole
{
    /// <summary>
    /// Maximum number of distinct lines kept in the scrollback; Print drops the oldest lines past
    /// this count from both display lists together.
    /// </summary>
    public const int DISPLAY_LIMIT = 80;

    /// <summary>
    /// Bumped by every Print call that passes the echo and empty-text checks and by Clear, so a
    /// viewer can compare it with the value it last drew and redraw only when it changed.
    /// </summary>
    static int m_displayGeneration = 0;
    /// <summary>
    /// Index into m_history for Up/Down browsing; ranges from 0 to m_history.Count, where Count
    /// means "past the newest entry" and yields an empty input line.
    /// </summary>
    static int m_historyPointer = 0;
    static List<String> m_history = new List<string>();
    /// <summary>
    /// m_display and m_displayLineCounter are parallel lists: entry i of the counter holds how many
    /// extra times line i was printed back to back.
    /// </summary>
    static List<String> m_display = new List<String>();
    static List<int> m_displayLineCounter = new List<int>();

    public static int displayGeneration { get { return m_displayGeneration; } }
    public static List<string> display { get { return m_display; } }
    public static List<int> displayLineCounter { get { return m_displayLineCounter; } }

    /// <summary>
    /// Arguments of the line currently being run, split on single spaces with the name in slot 0;
    /// command callbacks take their parameters from here, so it only describes the current call
    /// while UserCommand is running.
    /// </summary>
    public static string[] cmdArgs = new string[] { };
    /// <summary>
    /// When false, Print discards everything; ToggleBool clears it for the length of its own
    /// UserCommand call.
    /// </summary>
    public static bool echo = true;

    /// <summary>
    /// Both dictionaries use lowercase keys, since SetVar, SetContextVar, SetCmd and the lookups
    /// all lower the name first; a variable and a command may share a name, and UserCommand then
    /// handles both in turn.
    /// </summary>
    static Dictionary<string, Var> m_vars = new Dictionary<string, Var>();
    static Dictionary<string, Cmd> m_cmds = new Dictionary<string, Cmd>();

    /// <summary>
    /// Both config file names are resolved against m_dataPath when read or written.
    /// </summary>
    static String m_fileName = "game.cfg";
    static String m_autoName = "gauto.cfg";
    static String m_dataPath = "";
    static bool m_IsEditor = false;
    /// <summary>
    /// While set, UserCommand updates variables but runs no command and records no history; it is
    /// set only during PreLoad.
    /// </summary>
    static bool m_ignoreCommands = false;
    /// <summary>
    /// While set, UserCommand leaves variables untouched but still runs commands; it is set only
    /// while the engine-start handler replays the main config.
    /// </summary>
    static bool m_ignoreVars = false;

    private static bool m_clearPrefsBtnEnabled = true;

    /// <summary>
    /// Indexers for reading variables as typed values and for writing them; each returns a neutral
    /// value (0, false or empty) when the variable is missing or does not parse.
    /// </summary>
    public static IntVarGetter Int = new IntVarGetter();
    public static FloatVarGetter Float = new FloatVarGetter();
    public static BoolVarGetter Bool = new BoolVarGetter();
    public static StringVarGetter String = new StringVarGetter();

    static GameConsole()
    {
        // Application.dataPath is the Assets folder in the editor, so the parent folder is used
        // there; in a player build the data folder itself holds the config files.
        m_IsEditor = Application.isEditor;
        if (m_IsEditor)
            m_dataPath = Application.dataPath + "/../";
        else
            m_dataPath = Application.dataPath + "/";

        // Defaults must be registered before any config line is replayed, because replayed lines
        // only set variables that already exist or that the file rules allow to be created.
        InitCommandsAndVars();
        // Subscribed with OneCall, so the replay below runs once, on the first engine start.
        GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, (e) =>
        {
            // Replaying the main config with variable writes disabled only re-runs the commands
            // tied to the saved names, letting them apply values already loaded; the finally block
            // restores writes even if the replay throws.
            m_ignoreVars = true;
            try
            {
                LaunchFrom(m_fileName);
            }
            finally
            {
                m_ignoreVars = false;
            }

            // The auto file runs with both variable writes and commands enabled, so its lines
            // override values from the main config.
            LaunchFrom(m_autoName);
        });
    }

    /// <summary>
    /// Restores saved variable values from the main config without running any command or recording
    /// history; the engine-start replay later fires the attached commands for those values.
    /// </summary>
    public static void PreLoad()
    {
        m_ignoreCommands = true;
        try
        {
            LaunchFrom(m_fileName);
        }
        finally
        {
            m_ignoreCommands = false;
        }
    }

    /// <summary>
    /// Debug-only variables and commands are usable only when running in the editor.
    /// </summary>
    static bool IsDebugBuild()
    {
        return m_IsEditor;
    }

    /// <summary>
    /// Only variables whose value differs from their default are written, one "name value" line
    /// each. Example: r_fov set to 75 with default 60 gives the line "r_fov 75", while an untouched
    /// r_fov writes nothing.
    /// </summary>
    public static void Save()
    {
        try
        {
            List<string> lines = new List<string>();
            foreach (var v in m_vars)
            {
                if (v.Value.value != v.Value.defaultValue)
                {
                    // Context variables get a leading "!" so that, when the file is replayed,
                    // UserCommand can recreate them with the ContextVar flag even if nothing has
                    // registered them yet.
                    if ((v.Value.flags & Flags.ContextVar) > 0)
                        lines.Add("!" + v.Key + " " + v.Value.value);
                    else
                        lines.Add(v.Key + " " + v.Value.value);
                }
            }
            WriteLines(m_fileName, lines);
        }
        catch (Exception e)
        {
            GameLog.Print(AlertLevel.Error, "System", "Console save failed: " + e.Message);
        }
    }

    /// <summary>
    /// Runs each line of the file through UserCommand with file rules on, where a leading "!" or
    /// "#" lets unknown variables be created; a missing file gives no lines and does nothing.
    /// </summary>
    static void LaunchFrom(string fileName)
    {
        // An exception from any line, including one thrown by a command callback, stops the
        // remaining lines of that file and is logged instead of propagating to the caller.
        try
        {
            foreach (var line in ReadLines(fileName))
                UserCommand(line, true);
        }
        catch (Exception e)
        {
            GameLog.Print(AlertLevel.Error, "System", "Console load failed: " + e.Message);
        }
    }

    static void WriteLines(string fileName, List<string> lines)
    {
        WriteLines_File(m_fileName, lines);
    }

    static void WriteLines_File(string fileName, List<string> lines)
    {
        System.IO.File.WriteAllLines(m_dataPath + m_fileName, lines);
    }

    /// <summary>
    /// Stores all lines as one string joined with newlines under a per-file key;
    /// ReadLines_FromPlayerPrefs splits on the same character to get them back.
    /// </summary>
    static void WriteLines_PlayerPrefs(string fileName, List<string> lines)
    {
        string fullText = string.Join("\n", lines);
        PlayerPrefs.SetString(GetPrefsKey(fileName), fullText);
    }

    /// <summary>
    /// Example: "game.cfg" maps to the key "GameConsole_game.cfg".
    /// </summary>
    static string GetPrefsKey(string fileName)
    {
        return "GameConsole_" + fileName;
    }

    static string[] ReadLines(string fileName)
    {
        return ReadLines_FromFile(fileName);
    }

    /// <summary>
    /// A missing file is treated as empty rather than as an error.
    /// </summary>
    static string[] ReadLines_FromFile(string fileName)
    {
        if (System.IO.File.Exists(m_dataPath + fileName))
            return System.IO.File.ReadAllLines(m_dataPath + fileName);
        else
            return new string[0];
    }

    /// <summary>
    /// An absent key or empty stored text yields no lines; otherwise the text is split back on
    /// newlines.
    /// </summary>
    static string[] ReadLines_FromPlayerPrefs(string fileName)
    {
        string key = GetPrefsKey(fileName);
        if (PlayerPrefs.HasKey(key))
        {
            string fullText = PlayerPrefs.GetString(key);
            if (!string.IsNullOrEmpty(fullText))
                return fullText.Split('\n');
        }
        return new string[0];
    }

    /// <summary>
    /// Lists every visible name sorted: Debug entries appear only in the editor, Hidden entries
    /// never do, and a command sharing a variable's name (case-insensitively) is listed once.
    /// </summary>
    static void CmdList()
    {

        Print("--- Cmd List ---");
        List<string> cmds = new List<string>();
        foreach (KeyValuePair<string, Var> v in m_vars)
        {
            if (IsDebugBuild() || (v.Value.flags & Flags.Debug) <= 0)
                if ((v.Value.flags & Flags.Hidden) <= 0)
                    cmds.Add(v.Key);
        }

        foreach (KeyValuePair<string, Cmd> v in m_cmds)
        {
            if (IsDebugBuild() || (v.Value.flags & Flags.Debug) <= 0)
            {
                if ((v.Value.flags & Flags.Hidden) <= 0)
                {
                    bool add = true;
                    foreach (KeyValuePair<string, Var> t in m_vars)
                    {
                        if (string.Compare(v.Key, t.Key, true) == 0)
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                        cmds.Add(v.Key);
                }
            }
        }

        // Default string sort, so the list is alphabetical regardless of whether a name came from
        // a variable or a command.
        cmds.Sort();
        foreach (string s in cmds)
            Print(s);
        Print("--- end of Cmd List ---");
    }

    /// <summary>
    /// Moves one entry back toward the oldest line, stopping at index 0; with an empty history it
    /// returns an empty string.
    /// </summary>
    public static string UpPressed()
    {
        m_historyPointer--;
        if (m_historyPointer < 0) m_historyPointer = 0;

        if (m_historyPointer >= m_history.Count) return "";

        return m_history[m_historyPointer];
    }

    /// <summary>
    /// Moves one entry forward; stepping past the newest entry parks the pointer at Count and
    /// returns an empty string, clearing the input.
    /// </summary>
    public static string DownPressed()
    {
        m_historyPointer++;
        if (m_historyPointer > m_history.Count) m_historyPointer = m_history.Count;

        if (m_historyPointer >= m_history.Count) return "";

        return m_history[m_historyPointer];
    }

    /// <summary>
    /// Completes a partial name case-insensitively against visible variables and commands. One
    /// match returns the full name plus a space; several matches are printed and their longest
    /// common prefix is returned; no match returns the input unchanged.
    /// </summary>
    public static string TabPressed(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        List<string> cmdList = new List<string>();
        int len = input.Length;
        // Length of the shortest candidate, which bounds the common-prefix scan so no candidate is
        // indexed past its end.
        int minLen = int.MaxValue;
        foreach (KeyValuePair<string, Var> v in m_vars)
        {
            string key = v.Key;
            Var var = v.Value;
            if (IsDebugBuild() || (var.flags & Flags.Debug) <= 0)
            {
                if ((var.flags & Flags.Hidden) <= 0 && key.Length >= len && string.Compare(key.Substring(0, len), input, true) == 0)
                {
                    cmdList.Add(key);
                    if (key.Length < minLen)
                        minLen = key.Length;
                }
            }
        }

        // Commands need no Debug check here, because SetCmd never registers Debug commands outside
        // the editor.
        foreach (KeyValuePair<string, Cmd> v in m_cmds)
        {
            string key = v.Key;
            if ((v.Value.flags & Flags.Hidden) <= 0 && key.Length >= len && string.Compare(key.Substring(0, len), input, true) == 0)
            {
                bool add = true;

                // A command with the same name as a variable was already offered through the
                // variable loop, so it is not added twice.
                foreach (var var in m_vars.Keys)
                {
                    if (string.Compare(var, key, true) == 0)
                        add = false;
                }

                if (add)
                {
                    cmdList.Add(key);
                    if (key.Length < minLen)
                        minLen = key.Length;
                }
            }
        }

        if (cmdList.Count > 0)
        {
            if (cmdList.Count == 1) return cmdList[0] + " ";
            else
            {
                Print("List:");
                foreach (string s in cmdList)
                {
                    Print(s);
                }
                // Walks character positions until one candidate differs or the shortest length is
                // reached. Example: input "r_f" matches "r_fov" and "r_fov_cockpit"; positions 0
                // to 4 agree, charId reaches minLen 5, and "r_fov" is returned.
                int charId = 0;
                char c = cmdList[0][charId];
                while (true)
                {
                    for (int i = 0; i < cmdList.Count; i++)
                    {
                        // Candidates are dictionary keys, already lowercase, so the returned
                        // prefix is lowercase even if the typed input was not.
                        if (c != cmdList[i][charId])
                            return cmdList[i].Substring(0, charId);
                    }
                    charId++;
                    if (charId >= minLen) break;
                    c = cmdList[0][charId];
                }

                return cmdList[0].Substring(0, charId);
            }
        }

        return input;
    }

    /// <summary>
    /// Appends a line to the scrollback, folding a repeat of the last line into its counter instead
    /// of adding a new entry. Example: printing "x" twice gives display ["x"] with counter [1].
    /// </summary>
    public static void Print(string text)
    {
        if (!echo) return;
        if (string.IsNullOrEmpty(text)) return;
        m_displayGeneration++;

        if (m_display.Count == 0 || !m_display.Last().Equals(text))
        {
            m_display.Add(text);
            m_displayLineCounter.Add(0);
        }
        else
        {
            var idx = m_displayLineCounter.Count - 1;
            if (idx >= 0)
                ++m_displayLineCounter[idx];
        }

        if (m_display.Count > DISPLAY_LIMIT)
        {
            // Both lists were extended in step, so trimming the same count from each keeps them
            // aligned; the newest DISPLAY_LIMIT lines survive.
            m_display.RemoveRange(0, m_display.Count - DISPLAY_LIMIT);
            m_displayLineCounter.RemoveRange(0, m_displayLineCounter.Count - DISPLAY_LIMIT);
        }
    }

    /// <summary>
    /// Registers or updates a variable marked ContextVar, optionally with a same-named command. For
    /// an existing variable only the default and flags change, so a value already loaded from the
    /// config is kept; a new variable starts at the given value. Outside the editor an existing
    /// Debug variable is left as it is.
    /// </summary>
    public static Var SetContextVar(string name, string value, Flags flags = Flags.None, Action attachedCmd = null)
    {
        if (attachedCmd != null)
            SetCmd(name, attachedCmd);

        name = name.ToLower();
        Var var;

        if (m_vars.TryGetValue(name, out var))
        {
            if (IsDebugBuild() || (var.flags & Flags.Debug) == 0)
            {
                var.defaultValue = value;
                var.flags = flags | Flags.ContextVar;
            }
        }
        else
        {
            var = new Var();
            var.flags = flags | Flags.ContextVar;
            var.defaultValue = value;
            var.value = value;
            m_vars.Add(name, var);
        }
        return var;
    }


    /// <summary>
    /// Creates a variable or changes the value of an existing one. For an existing variable the
    /// flags and default passed here are ignored, and outside the editor a Debug variable is not
    /// changed at all.
    /// </summary>
    public static Var SetVar(string name, string value, Flags flags = Flags.None)
    {
        name = name.ToLower();
        Var var;

        if (m_vars.TryGetValue(name, out var))
        {
            if (IsDebugBuild() || (var.flags & Flags.Debug) == 0)
            {
                var.value = value;
            }
        }
        else
        {
            var = new Var();
            // VoidDefault marks a variable created from a config line or a typed getter: it is
            // hidden and its default is empty, so Save keeps writing it as long as its value is
            // not empty.
            if ((flags & Flags.VoidDefault) == 0)
            {
                var.flags = flags;
                var.defaultValue = value;
            }
            else
            {
                var.flags = flags | Flags.Hidden;
                var.defaultValue = "";
            }

            var.value = value;
            m_vars.Add(name, var);
        }
        return var;
    }

    /// <summary>
    /// Returns null when no variable has this name; callers check for that.
    /// </summary>
    public static Var GetVar(string name)
    {
        name = name.ToLower();
        Var var = null;
        m_vars.TryGetValue(name, out var);
        return var;
    }

    /// <summary>
    /// Adds a command named "crxf_" plus the parameter name. With only a steering mode it prints
    /// the description with the current and built-in values; with a mode and a number it overrides
    /// the parameter and prints the result; with no valid mode it prints usage.
    /// </summary>
    public static void RegisterPelvaLixParamFloat(PelvaLix.ParamFloat param, string description)
    {
        string cmd = "crxf_" + param;
        SetCmd(cmd, () =>
        {
            SteeringMode defaultSteerMode = SteeringMode.Buttons;
            // float.MaxValue marks "no value given", since TryParse leaves it untouched unless a
            // third argument parses.
            float val = float.MaxValue;
            if (!TryParse(ref defaultSteerMode, ref val))
            {
                Print(description);
                Print("use: " + cmd + " " + GetSteerModes() + " param");
                return;
            }

            float defaultPelvaLixValFloat = ScriptableSingleton<ControlsSetup>.instance.GetBuildInParamFloat(defaultSteerMode, param);
            if (val == float.MaxValue)
            {
                Print(description);
                var current = ScriptableSingleton<ControlsSetup>.instance.GetCurrentFloat(defaultSteerMode, param);
                Print($"{cmd}[{defaultSteerMode}] is {current} (default {defaultPelvaLixValFloat})");
                return;
            }
            ScriptableSingleton<ControlsSetup>.instance.OverrideParamFloat(defaultSteerMode, param, val);
            var changedPelvaLixValFloat = ScriptableSingleton<ControlsSetup>.instance.GetCurrentFloat(defaultSteerMode, param);
            Print($"{cmd}[{defaultSteerMode}] set {changedPelvaLixValFloat} (default {defaultPelvaLixValFloat})");
        });
    }

    /// <summary>
    /// Succeeds when the first argument names a SteeringMode, case-insensitively; the value is
    /// taken only when exactly one more argument follows and parses as a float. Example: arguments
    /// "buttons 0.8" give mode Buttons and 0.8, while "buttons" alone leaves the value unchanged.
    /// </summary>
    private static bool TryParse(ref SteeringMode steerMode, ref float param)
    {
        if (cmdArgs.Length >= 2 && Enum.TryParse(cmdArgs[1], true, out steerMode))
        {
            if (cmdArgs.Length == 3 && float.TryParse(cmdArgs[2], out float val))
                param = val;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds the mode list for the usage line by joining the enum names with "|".
    /// </summary>
    private static string GetSteerModes()
    {
        return string.Join("|", Enum.GetNames(typeof(SteeringMode)));
    }

    /// <summary>
    /// Same flow as the float version under the "crxi_" prefix, parsing the value as a float and
    /// casting it to int before storing.
    /// </summary>
    public static void RegisterPelvaLixParamInt(PelvaLix.ParamInt param, string description)
    {
        string cmd = "crxi_" + param;

        SetCmd(cmd, () =>
        {
            SteeringMode defaultSteerMode = SteeringMode.Buttons;
            float val = float.MaxValue;
            if (!TryParse(ref defaultSteerMode, ref val))
            {
                Print(description);
                Print("use: " + cmd + " " + GetSteerModes() + " param");
                return;
            }
            int defaultPelvaLixValInt = ScriptableSingleton<ControlsSetup>.instance.GetBuiltInParamInt(defaultSteerMode, param);
            if (val == float.MaxValue)
            {
                Print(description);
                var current = ScriptableSingleton<ControlsSetup>.instance.GetCurrentInt(defaultSteerMode, param);
                Print($"{cmd}[{defaultSteerMode}] is {current} (default {defaultPelvaLixValInt})");
                return;
            }
            // The cast drops the fraction toward zero, so an argument of 2.7 stores 2.
            ScriptableSingleton<ControlsSetup>.instance.OverrideParamInt(defaultSteerMode, param, (int)val);
            var changedPelvaLixValInt = ScriptableSingleton<ControlsSetup>.instance.GetCurrentInt(defaultSteerMode, param);
            Print($"{cmd}[{defaultSteerMode}] set {changedPelvaLixValInt} (default {defaultPelvaLixValInt})");
        });
    }

    /// <summary>
    /// Registers or replaces the callback and flags for a name. Debug commands are skipped entirely
    /// outside the editor, so there they do not exist for lookup, listing or completion.
    /// </summary>
    public static void SetCmd(string name, Action callback, Flags flags = Flags.None)
    {
        if (!IsDebugBuild() && (flags & Flags.Debug) != 0) return;

        name = name.ToLower();
        Cmd cmd;
        if (!m_cmds.TryGetValue(name, out cmd))
        {
            cmd = new Cmd();
            m_cmds.Add(name, cmd);
        }
        cmd.command = callback;
        cmd.flags = flags;
    }

    /// <summary>
    /// Names that are not registered are ignored, as Dictionary.Remove returns false without
    /// throwing.
    /// </summary>
    public static void RemoveCmd(string name)
    {
        name = name.ToLower();
        m_cmds.Remove(name);
    }

    /// <summary>
    /// Records a line for Up/Down browsing, skipping lines replayed during PreLoad and, outside the
    /// editor, lines starting with "#". An identical earlier entry is removed so the line appears
    /// once, as the newest.
    /// </summary>
    static void AddToHistory(string cmd)
    {
        if (m_ignoreCommands) return;
        if (!IsDebugBuild() && cmd[0] == '#') return;
        cmd = cmd.Trim();
        // Trimming to ten happens before the add, so the list can hold eleven entries right after
        // it.
        if (m_history.Count > 10)
            m_history.RemoveRange(0, m_history.Count - 10);
        m_history.RemoveAll((e) => { return string.Compare(e, cmd) == 0; });
        m_history.Add(cmd);
        // Resets browsing to just past the newest entry, so the next Up returns this line.
        m_historyPointer = m_history.Count;
    }

    /// <summary>
    /// Flips a boolean variable by running "name 0" or "name 1" through UserCommand with output
    /// muted, so its same-named command also runs. Any exception is swallowed and echo is turned
    /// back on.
    /// </summary>
    public static void ToggleBool(string var)
    {
        echo = false;
        try
        {
            bool currentValue = Bool[var];
            UserCommand(var + (currentValue ? " 0" : " 1"), false);
        }
        catch { };
        echo = true;
    }

    /// <summary>
    /// Runs one console line: a matching variable is shown or set first, then a same-named command
    /// runs and can read the new value through the getters. useVoidFlag is true for config-file
    /// lines and lets them create unknown variables.
    /// </summary>
    public static void UserCommand(string cmd, bool useVoidFlag = false)
    {
        // Splitting on single spaces means repeated spaces yield empty arguments: "r_fov  75"
        // gives an empty second element and "75" as the third.
        cmdArgs = cmd.Split(' ');

        if (cmdArgs.Length == 0) return;
        if (string.IsNullOrEmpty(cmdArgs[0]))  return;

        bool contextFlagPresent = false;
        if (useVoidFlag && cmdArgs[0].StartsWith("!"))
        {
            contextFlagPresent = true;
            cmdArgs[0] = cmdArgs[0].Substring(1);
        }
        if (string.IsNullOrEmpty(cmdArgs[0])) return;
        // A file line may create an unknown variable only with a "!" prefix or a name beginning
        // with "#". Example: "!foo 5" creates foo with flags VoidDefault, Hidden and ContextVar,
        // default "" and value "5".
        useVoidFlag = useVoidFlag && (contextFlagPresent || cmdArgs[0].StartsWith("#"));


        Var var = GetVar(cmdArgs[0]);
        if (!m_ignoreVars)
        {
            if (var != null)
            {
                // Hidden variables, such as the "#" state values, are kept out of history.
                if ((var.flags & Flags.Hidden) == 0) AddToHistory(cmd);

                if (cmdArgs.Length == 1)
                    Print(cmdArgs[0] + " is " + var.value);
                else
                if ((var.flags & Flags.ReadOnly) > 0)
                    Print(cmdArgs[0] + " is write protected!");
                else
                {
                    // The old value is captured before SetVar so the message can show both; the
                    // message reads var.value after the call, so it shows whatever value the
                    // variable holds afterwards.
                    string oldValue = var.value;
                    SetVar(cmdArgs[0], cmdArgs[1], Flags.None);
                    Print(cmdArgs[0] + " is set to " + var.value + " (old: " + oldValue + ")");
                }
            }

            else if (useVoidFlag && cmdArgs.Length > 1)
            {
                // The created variable is marked VoidDefault (hidden, empty default) and, if "!"
                // was present, ContextVar, matching how Save writes it back.
                Flags flags = Flags.VoidDefault;
                if (contextFlagPresent)
                    flags |= Flags.ContextVar;
                SetVar(cmdArgs[0], cmdArgs[1], flags);
                Print(cmdArgs[0] + " is set to " + cmdArgs[1]);
            }
        }

        // Commands still run for read-only variables and after declined writes; only PreLoad stops
        // them here.
        if (m_ignoreCommands) return;


        Cmd command;
        if (m_cmds.TryGetValue(cmdArgs[0].ToLower(), out command))
        {
            // When a variable was matched, history was already handled above (or skipped for
            // hidden variables), so a same-named command does not add a second entry.
            if (var == null)
            {
                if ((command.flags & Flags.Hidden) == 0) AddToHistory(cmd);
            }
            command.command();
        }
        else
        {
            // Unknown names are still recorded in history so a mistyped line can be recalled and
            // edited.
            if (var == null) AddToHistory(cmd);
        }
    }

    /// <summary>
    /// Registers all built-in variables and commands. Several pairs share a name so the command
    /// applies the variable's new value, because UserCommand sets the variable before invoking the
    /// command.
    /// </summary>
    static void InitCommandsAndVars()
    {
        // Debug variables exist in every build, but outside the editor they cannot be changed,
        // listed or completed.
        SetVar("cl_allowselfchallenge", "0", Flags.Debug);
        SetVar("cl_debug", "0", Flags.Debug);
        SetVar("sv_maxplayers", "16");


        SetVar("cl_fastAssistance", "0");
        // Reads the variable back through Bool, so it sees the value UserCommand stored just
        // before; does nothing without a player car controller.
        SetCmd("cl_fastAssistance", () =>
        {
            if (PlayerCarControl.instance)
                PlayerCarControl.instance.fastSteering = Bool["cl_fastAssistance"];
        });

        SetVar("r_fovMirrorBase", "60");
        SetVar("r_fov", "60");
        // r_fov and r_fov_cockpit both reapply the global prefs; r_fovMirrorBase has no command of
        // its own.
        SetCmd("r_fov", UpdateFOV);

        SetVar("r_fov_cockpit", "60");
        SetCmd("r_fov_cockpit", UpdateFOV);

        // These camera commands have no backing variable; each handler prints or writes its value
        // in the dynamic camera prefs directly.
        SetCmd("cockpit_mode", SetCockpitCameraMode);
        SetCmd("cockpit_max_speed", SetCockpitCameraSpeed);
        SetCmd("cockpit_smooth", SetCockpitCameraSmooth);
        SetCmd("cockpit_max_angle", SetCockpitCameraMaxAngle);
        SetCmd("cockpit_vector_scale", SetCockpitCameraVector);
        SetCmd("cockpit_use_vel", SetCockpitCameraUseVel);
        SetCmd("cockpit_use_accel", SetCockpitCameraUseAccel);
        SetCmd("cockpit_accel_smooth", SetCockpitCameraAccelSmooth);
        SetCmd("cockpit_cam_deadzone", SetCockpitCamDeadzone);

        SetVar("dinput", "0");
        // Both force-feedback settings defer their update to the next engine-start event.
        SetCmd("dinput", UpdateDInputFeedbackSettings);
        SetVar("ffb_force", "0");
        SetCmd("ffb_force", UpdateDInputFeedbackSettings);

        SetVar("r_points", "1");
        SetCmd("r_points", UpdatePoints);

        SetVar("r_input", "0");
        // These two commands toggle a pref on each call and ignore any argument.
        SetCmd("r_hideDriver", SwitchDriverShowing);
        SetCmd("r_hideWheel", SwitchWheelShowing);

        SetVar("ChampionshipMode", "0");
        // Hidden commands can be run by typing them but never appear in CmdList or completion.
        SetCmd("ResetHalloween", () =>
        {
            var prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            // Null-conditional access means a missing prefs object or events data skips the reset,
            // but the stat is still cleared.
            prefs?.eventsData?.Reset();
            StatsManager.SetStat(StatsManager.EStats.HalloweenWin, 0);
        }, Flags.Hidden);
        // Sets the pumpkin count to the configured maximum, marks the event complete and writes 1
        // for every eligible track in the lock map, adding entries that are missing.
        SetCmd("WinHalloween", () =>
        {
            EventSettings hallEventSettings = ResourcesWrapper.Load<EventSettings>("HalloweenEventSettings");
            var prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            prefs.eventsData.pumpkinsCount = hallEventSettings.maxCountPumpkins;
            prefs.eventsData.halloweenComplete = true;
            var dbModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
            var tracks = dbModel.QueryAll<DB.Meta.Track>();
            foreach (var track in tracks)
            {
                // Eligible tracks are enabled, not hidden, use the "Default" configuration and
                // have a Halloween event config in the layout data.
                if (track.configuration != "Default" || !track.enabled || track.hidden || !TrackLayout.Data.TrackMetaDB.HaveConfig(track.scene, RaceMode.HalloweenEvent))
                    continue;
                if (prefs.eventsData.halloweenLocksTracks.ContainsKey(track.id))
                    prefs.eventsData.halloweenLocksTracks[track.id] = 1;
                else
                    prefs.eventsData.halloweenLocksTracks.Add(track.id, 1);
            }
        }, Flags.Hidden);

        // These hidden "#" variables reach game.cfg through Save whenever they differ from their
        // defaults, and a replayed "#" line may recreate them.
        SetVar("#network_lobby_sorter", "", Flags.Hidden);
        SetVar("#network_lobby_lastname", "", Flags.Hidden);
        SetVar("#network_lobby_lastlocked", "0", Flags.Hidden);
        SetVar("#network_lobby_lastsettings", "-1", Flags.Hidden);
        SetVar("#network_lobby_lasttrack", "-1", Flags.Hidden);
        SetVar("#network_lobby_lastnightmode", "0", Flags.Hidden);
        SetVar("#mainmenu_category", "0", Flags.Hidden);
        SetVar("#mainmenu_singleplayer_ticket", "0", Flags.Hidden);
        SetVar("#mainmenu_multiplayer_ticket", "0", Flags.Hidden);
        SetVar("#restdata", "0", Flags.Debug);

        // Toggles a static flag on each call and prints the enabled state, which is the inverse of
        // that flag.
        SetCmd("additionalWheelFX", () =>
        {
            WheelForceFeedbackSupport.disableWheelFX = !WheelForceFeedbackSupport.disableWheelFX;
            Print($"additionalWheelFX now : {!WheelForceFeedbackSupport.disableWheelFX}");
        });

        SetVar("sv_crazyNetworkTracks", "0", Flags.Debug);
        SetVar("sv_crazyNetworkCars", "0", Flags.Debug);
        SetVar("sv_crazyNetworkCarVisual", "0", Flags.Debug);
        SetVar("sv_crazyNetworkChallenges", "0", Flags.Debug);
        SetVar("sv_crazyNetworkCarVinyls", "0", Flags.Debug);
        SetVar("sv_crazyNetworkNoVinyls", "0", Flags.Debug);

        SetVar("#fake_steam", "0", Flags.Debug);

        // Reads the first argument straight from cmdArgs; being Debug, this command exists only in
        // the editor.
        SetCmd("invite", () =>
        {
            SyncMultiplayer.NetworkController.SaveInvitation(cmdArgs[1]);
        }, Flags.Debug);

        // These commands are Debug and therefore registered only in the editor.
        SetCmd("GiveAll", GiveAll, Flags.Debug);
        SetCmd("GiveLevel", GiveLevel, Flags.Debug);
        SetCmd("LostLevel", LostLevel, Flags.Debug);
        SetCmd("GiveMoney", GiveMoney, Flags.Debug);
        SetCmd("TakeAll", TakeAll, Flags.Debug);

        // Both print tuning values for a network player and take an optional network id.
        SetCmd("out_tires", OutTires);
        SetCmd("out_engine", OutEngine);

        SetCmd("Clear", Clear);
        SetCmd("ClearVar", ClearVar);
        SetCmd("ClearCars", ClearCars);
        SetCmd("CmdList", CmdList);
        SetCmd("Exec", Execute);
        // Application.Quit has no effect when running in the editor.
        SetCmd("Quit", Application.Quit);
        SetCmd("ConnectionStats", () =>
        {
            GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            foreach (string s in prefs.stats.serversStats.Keys)
            {
                GameLog.Print(AlertLevel.Notify, "Debug", $"{s}: {prefs.stats.serversStats[s].ToString()}");
            }
        });

        SetVar("r_maxfps", "0");
        // Takes the argument from cmdArgs rather than from the r_maxfps variable; a saved
        // "r_maxfps 60" line is applied when the engine-start replay re-runs it.
        SetCmd("r_maxfps", () =>
        {
            if (cmdArgs.Length == 2)
            {
                if (int.TryParse(cmdArgs[1], out int value))
                    Application.targetFrameRate = value;
            }
        });

        // Clears earlier overrides so the crx commands start from built-in values.
        ScriptableSingleton<ControlsSetup>.instance.ResetOverrides();
        RegisterPelvaLixParamFloat(PelvaLix.ParamFloat.kAssistDegreeEnhance, "множитель для предсказания инпута, множитель угловой скорости при фиксированном угле кузова, рулит проще если в районе 1");
        RegisterPelvaLixParamFloat(PelvaLix.ParamFloat.kDesiredAngularVelocity, "множитель для предсказания инпута, желаемая угловая скорость кузова при максимальном повороте руля");
        RegisterPelvaLixParamFloat(PelvaLix.ParamFloat.kAssistTurningAngleAddition, "угол в градусах, на который можно довернуть колеса дополнительно к границам угла колес, которые ограничивает помощник");
        RegisterPelvaLixParamInt(PelvaLix.ParamInt.kAlgorithmType, "0 - старая версия, 1 - новая на старой, 2 - новая с параметрами");
        RegisterPelvaLixParamInt(PelvaLix.ParamInt.kAssistBuildMethod, "0 - сглаженное управление, 1 - резкое");

        // Drops every override set through the crxf_ and crxi_ commands.
        SetCmd("crx_clear", () =>
        {
            ScriptableSingleton<ControlsSetup>.instance.ResetOverrides();
            Print("All crx* overrides cleared");
        });

        SetCmd("resetmap", () =>
        {
            if (States.current is BaseRaceState brs)
            {
                brs.ResetMap();
            }
        });

        // The variable holds the raw number; the command maps it through GetSteerAssistFromArg and
        // saves it into the global prefs.
        SetVar("cl_changeAssist_wheel", "0", Flags.Debug);
        SetCmd("cl_changeAssist_wheel", () =>
        {
            GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            var steerAssist = GetSteerAssistFromArg("cl_changeAssist_wheel");
            prefs.globals.steeringAssistentWheel = steerAssist;
            prefs.globals.Save();

            GameLog.Print(AlertLevel.Notify, "System", $"Wheel assist changed to {prefs.globals.steeringAssistentWheel}");
        }, Flags.Debug);

        SetVar("cl_changeAssist_gamepad", "2", Flags.Debug);
        SetCmd("cl_changeAssist_gamepad", () =>
        {
            GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            var steerAssist = GetSteerAssistFromArg("cl_changeAssist_gamepad");
            prefs.globals.steeringAssistentGamepad = steerAssist;
            prefs.globals.Save();

            GameLog.Print(AlertLevel.Notify, "System", $"Gamepad assist changed to {prefs.globals.steeringAssistentGamepad}");
        }, Flags.Debug);


        SetCmd("ResetInfoVersion", () =>
           {
               GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
               prefs.globals.newsInfoVersion = 0;
           }, Flags.Debug);

        Tayx.Graphy.GraphyManager.maxPresetsLimit = 1;

        SetCmd("Graphy", () => Tayx.Graphy.GraphyManager.Instance.ToggleActive());
        SetVar("GraphyMode", "0");
        // Runs after UserCommand stores GraphyMode, so the cast reads the freshly set integer.
        SetCmd("GraphyMode", () =>
        {
            Tayx.Graphy.GraphyManager.Instance.GraphyMode = (Tayx.Graphy.GraphyManager.Mode)Int["GraphyMode"];
        });

        // With an argument, any integer above zero enables spline-only respawn and saves prefs; a
        // non-integer is reported and nothing else happens; otherwise the current setting is
        // printed.
        SetCmd("sv_splineRespawn", () =>
        {
            GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            if (cmdArgs.Length > 1)
            {
                int respawnState = 0;
                string value = cmdArgs[1];
                if (!Int32.TryParse(value, out respawnState))
                {
                    GameConsole.Print("Invalid argument: " + value);
                    return;
                }
                prefs.globals.respawnCarOnlyOnSpline = respawnState > 0;

                prefs.globals.Save();
            }
            GameConsole.Print($"sv_splineRespawn is set to {prefs.globals.respawnCarOnlyOnSpline}");
        });

        // Sets interpolation on the player car from the variable, switches the tick manager mode
        // to match, then shows a short on-screen message for the outcome.
        SetVar("SetInterpolate", "1", Flags.Hidden);
        SetCmd("SetInterpolate", () =>
        {
            PlayerCarControl.instance.car.pelvaLix.interpolation = Bool["SetInterpolate"];
            if (Bool["SetInterpolate"])
                TickManager.ActivateInterpolateMode();
            else
                TickManager.ActivateWithoutInterpolateMode();

            GUICommonGodVoice.ShowText((PlayerCarControl.instance.car.pelvaLix.interpolation && TickManager.isInterpolate) ? "Включён интерполятор" : "Интерполятор выключен", 3);
        }, Flags.Hidden);

        // Every garage entry turns off collisions between cars.
        GameEvents.OnGarageEnter += (e) =>
        {
            SetCollisions(false);
        };
    }


    /// <summary>
    /// Reads the variable as an int and clamps it to 0..2 before swapping 1 and 2. Example: 5
    /// clamps to 2 and becomes 1; 0 stays 0.
    /// </summary>
    static PrefsModels.GlobalModel.SteeringAssist GetSteerAssistFromArg(string command)
    {
        int arg = Int[command];
        arg = Mathf.Clamp(arg, 0, 2);

        //acrsid : 1 - original, 2 - new
        //globals: 0 - new, 1 - original
        if (arg == 1)
            arg = 2;
        else if (arg == 2)
            arg = 1;

        return (PrefsModels.GlobalModel.SteeringAssist)arg;
    }

    /// <summary>
    /// Queues the force-feedback refresh for the next engine start rather than running it now.
    /// </summary>
    public static void UpdateDInputFeedbackSettings()
    {
        GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, (e) =>
        {
            DI.DependencyInjector.Resolve<WheelForceFeedbackSupport>().OnUpdateDInputFeedbackSettings();
        });
    }

    /// <summary>
    /// Bumps the generation so viewers notice the emptied scrollback.
    /// </summary>
    public static void Clear()
    {
        m_displayGeneration++;
        m_display.Clear();
        m_displayLineCounter.Clear();
    }

    /// <summary>
    /// Finishes only when the current state is a race state; otherwise nothing happens.
    /// </summary>
    static void FinishRace()
    {
        if (States.current is BaseRaceState race)
            race.ForceFinishRace();
    }

    /// <summary>
    /// Runs another config file from the data path with file rules; needs exactly one argument.
    /// </summary>
    static void Execute()
    {
        if (cmdArgs.Length == 2)
        {
            LaunchFrom(cmdArgs[1]);
        }
    }

    /// <summary>
    /// Reapplies all global prefs rather than only the FOV values.
    /// </summary>
    public static void UpdateFOV()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.globals.Apply();
    }

    /// <summary>
    /// Without an argument prints the current mode; otherwise accepts only 0 or 1.
    /// </summary>
    public static void SetCockpitCameraMode()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            int mode = (int)prefs.globals.dynamicCamParams.cockpitCamMode;
            GameConsole.Print($"{cmdArgs[0]} is set to {mode}");
            return;
        }

        if (Int32.TryParse(cmdArgs[1], out int value) && value >= 0 && value <= 1)
        {
            prefs.globals.dynamicCamParams.cockpitCamMode = (PrefsModels.GlobalModel.DynamicCockpitCamMode)value;
        }
        else
            GameConsole.Print("Invalid argument. Should be 0 - default, 1 - new mode");
    }

    /// <summary>
    /// Parses an integer, so a fractional speed such as 90.5 is rejected; whole values from 0 to
    /// 360 are accepted.
    /// </summary>
    public static void SetCockpitCameraSpeed()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.maxRotSpeed;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (Int32.TryParse(cmdArgs[1], out int value) && value >= 0 && value <= 360)
        {
            prefs.globals.dynamicCamParams.maxRotSpeed = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be in range from 0 to 360 (deg/sec)");
    }

    /// <summary>
    /// Any non-negative float is accepted; there is no upper bound.
    /// </summary>
    public static void SetCockpitCameraSmooth()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.cameraSmooth;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (float.TryParse(cmdArgs[1], out float value) && value >= 0.0f)
        {
            prefs.globals.dynamicCamParams.cameraSmooth = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be greater or equal to 0");
    }

    /// <summary>
    /// Accepts 0 to 90 inclusive.
    /// </summary>
    public static void SetCockpitCameraMaxAngle()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.maxRotAngle;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (float.TryParse(cmdArgs[1], out float value) && value >= 0 && value <= 90)
        {
            prefs.globals.dynamicCamParams.maxRotAngle = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be in range from 0 to 90 (degrees)");
    }

    /// <summary>
    /// Accepts 0 to 1 inclusive.
    /// </summary>
    public static void SetCockpitCameraVector()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.velocityScale;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (float.TryParse(cmdArgs[1], out float value) && value >= 0.0f && value <= 1.0f)
        {
            prefs.globals.dynamicCamParams.velocityScale = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be in range 0-1");
    }

    /// <summary>
    /// Prints 1 when the aim mode is Velocity and 0 otherwise; a new value of 0 or 1 is cast
    /// straight to the aim mode enum.
    /// </summary>
    public static void SetCockpitCameraUseVel()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            int res = prefs.globals.dynamicCamParams.camAimMode == DynamicCamParameters.AimMode.Velocity ? 1 : 0;
            GameConsole.Print($"{cmdArgs[0]} is set to {res}");
            return;
        }

        if (Int32.TryParse(cmdArgs[1], out int value))
        {
            if (value == 1 || value == 0)
            {
                prefs.globals.dynamicCamParams.camAimMode = (DynamicCamParameters.AimMode)value;
                return;
            }
        }

        GameConsole.Print($"Invalid argument. Should be 1 or 0");
    }

    /// <summary>
    /// Accepts only 0 or 1, stored as a boolean.
    /// </summary>
    public static void SetCockpitCameraUseAccel()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            int res = prefs.globals.dynamicCamParams.moveWithAccel ? 1 : 0;
            GameConsole.Print($"{cmdArgs[0]} is set to {res}");
            return;
        }

        if (Int32.TryParse(cmdArgs[1], out int value))
        {
            if (value == 1 || value == 0)
            {
                prefs.globals.dynamicCamParams.moveWithAccel = value == 1;
                return;
            }
        }

        GameConsole.Print($"Invalid argument. Should be 1 or 0");
    }

    /// <summary>
    /// Any non-negative float is accepted.
    /// </summary>
    public static void SetCockpitCameraAccelSmooth()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.accelSmooth;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (float.TryParse(cmdArgs[1], out float value) && value >= 0.0f)
        {
            prefs.globals.dynamicCamParams.accelSmooth = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be greater or equal to 0");
    }

    /// <summary>
    /// Accepts 0 to 1 inclusive.
    /// </summary>
    public static void SetCockpitCamDeadzone()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (cmdArgs.Length < 2)
        {
            float speed = prefs.globals.dynamicCamParams.dynamicCamDeadZone;
            GameConsole.Print($"{cmdArgs[0]} is set to {speed}");
            return;
        }

        if (float.TryParse(cmdArgs[1], out float value) && value >= 0.0f && value <= 1.0f)
        {
            prefs.globals.dynamicCamParams.dynamicCamDeadZone = value;
        }
        else
            GameConsole.Print("Invalid argument. Should be in range [0; 1]");
    }

    /// <summary>
    /// The variable is inverted: r_points 1 leaves point events unsilenced.
    /// </summary>
    public static void UpdatePoints()
    {
        UIDriftEventsContext.silenceByPointsOptions = !GameConsole.Bool["r_points"];
    }

    /// <summary>
    /// Returns quietly when there is no player car controller or no car.
    /// </summary>
    public static void UpdateDriverVisibility()
    {
        if (!PlayerCarControl.instance)
            return;
        RaceCar car = PlayerCarControl.instance.car;
        if (!car)
            return;

        car.UpdateDriverVisibility();
    }

    /// <summary>
    /// Toggles the pref, applies prefs, then refreshes the visible car at once.
    /// </summary>
    static public void SwitchWheelShowing()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.globals.hideWheel = !prefs.globals.hideWheel;
        prefs.globals.Apply();
        UpdateDriverVisibility();
    }

    static public void SwitchDriverShowing()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.globals.hideDriver = !prefs.globals.hideDriver;
        prefs.globals.Apply();
        UpdateDriverVisibility();
    }

    /// <summary>
    /// The argument means "collide"; it is inverted because IgnoreLayerCollision takes true to
    /// ignore. Covers car with car, car with local car, and local car with local car.
    /// </summary>
    static public void SetCollisions(bool value)
    {
        int carLayer = LayerMask.NameToLayer("Car");
        int localCarLayer = LayerMask.NameToLayer("LocalCar");
        value = !value;
        Physics.IgnoreLayerCollision(carLayer, carLayer, value);
        Physics.IgnoreLayerCollision(carLayer, localCarLayer, value);
        Physics.IgnoreLayerCollision(localCarLayer, localCarLayer, value);
    }

    /// <summary>
    /// Sets experience and coins to fixed large values and unlocks everything.
    /// </summary>
    public static void GiveAll()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.playerProfile.exp = 999999;
        prefs.money.coins = 99999999;
        prefs.locks.UnlockAll();
    }

    /// <summary>
    /// Toggles coins between 99999999 and 0.
    /// </summary>
    public static void GiveMoney()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (prefs.money.coins != 99999999)
            prefs.money.coins = 99999999;
        else
            prefs.money.coins = 0;
    }

    /// <summary>
    /// Sets experience to the next level threshold; level features unlock at once only outside
    /// race-mode states.
    /// </summary>
    public static void GiveLevel()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.playerProfile.exp = prefs.playerProfile.nextLevelExp;
        if (!(States.mainCurrent is BaseRaceModeState))
            prefs.playerProfile.UnlockNewLevelFeatures();
    }

    /// <summary>
    /// Sets experience one below the previous level threshold, with the same race-state rule for
    /// features.
    /// </summary>
    public static void LostLevel()
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        prefs.playerProfile.exp = prefs.playerProfile.prevLevelExp - 1;
        if (!(States.mainCurrent is BaseRaceModeState))
            prefs.playerProfile.UnlockNewLevelFeatures();
    }

    /// <summary>
    /// With no argument prints every player as "nick(id)"; with an id prints that player's car
    /// profile name and engine parameters converted by EvaluateOriginalValue with two decimals. A
    /// non-numeric id becomes -1.
    /// </summary>
    public static void OutEngine()
    {
        SyncMultiplayer.NetworkGame game = SyncMultiplayer.NetworkController.InstanceGame;
        if (game == null)
        {
            GameConsole.Print("Network not initalized!");
            return;
        }
        if(cmdArgs.Length == 1)
        {
            string ids = "";
            foreach (var p in game.Players)
            {
                ids += p.FilteredNickName + "(" + p.NetworkID.ToString() + ") ";
            }
            GameConsole.Print(ids);
        }
        else if (cmdArgs.Length == 2)
        {
            DB.BaseModel dbModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
            int networkID;
            if(!int.TryParse(cmdArgs[1], out networkID))
                networkID = -1;
            foreach (var p in game.Players)
            {
                if (p.NetworkID == networkID)
                {
                    int carId = p.PlayerProperties.CarId;
                    ProfilesInfo.Profile profile = p.PlayerProperties.Profile;
                    var profileID = p.PlayerProperties.Profile.id;
                    var carProfile = dbModel.QueryRecordsByColumnValue<DB.Meta.PlayerCarProfile>("carId", carId,
                        x => x.carId == carId).Find(x => x.id == profileID);

                    GameConsole.Print( p.FilteredNickName + " => " + carProfile.name);
                    foreach (var c in carProfile.dynoInfo.controllers)
                    {
                        float value;
                        bool set = true;
                        // A controller absent from the player's profile falls back to its single
                        // changer's evaluated default; with several changers it is skipped.
                        if (!profile.controllers.TryGetValue(c.name, out value))
                        {
                            if (c.changers.Count == 1)
                            {
                                var changer = c.changers[0];
                                value = changer.EvaluatePhase(changer.defaultValue);
                            } else set = false;
                        }
                        if (set && c.changers.Count != 0)
                        {
                            // for ACRS we use only first controller value because others values should be auto-calculated
                            var changer = c.changers[0];
                            DB.Meta.CarProfile.CarProfileParameterMeta parameter = dbModel.GetById<DB.Meta.CarProfile.CarProfileParameterMeta>(changer.parameterId);
                            // Only engine parameter types print; all other types fall through
                            // without output.
                            switch (parameter.type)
                            {
                                // engine params
                                case DB.Meta.CarProfile.CarProfileParameterType.IdleRPMTarget:
                                case DB.Meta.CarProfile.CarProfileParameterType.FinRPMTarget:
                                case DB.Meta.CarProfile.CarProfileParameterType.MaxRPMTarget:
                                case DB.Meta.CarProfile.CarProfileParameterType.Idle100C:
                                case DB.Meta.CarProfile.CarProfileParameterType.Fin100C:
                                case DB.Meta.CarProfile.CarProfileParameterType.Max100C:
                                case DB.Meta.CarProfile.CarProfileParameterType.IdleTorq:
                                case DB.Meta.CarProfile.CarProfileParameterType.FinalValTorq:
                                case DB.Meta.CarProfile.CarProfileParameterType.MaxRpMTorq:
                                    {
                                        float outVal = changer.EvaluateOriginalValue(value);
                                        GameConsole.Print(c.name + " : " + outVal.ToString("0.00"));
                                    }
                                    break;
                            }
                        }
                    }
                    GameConsole.Print("-----------------------------------");
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OutEngine, printing tyre and brake disc parameters instead of engine ones.
    /// </summary>
    public static void OutTires()
    {
        SyncMultiplayer.NetworkGame game = SyncMultiplayer.NetworkController.InstanceGame;
        if (game == null)
        {
            GameConsole.Print("Network not initalized!");
            return;
        }

        if (cmdArgs.Length == 1)
        {
            string ids = "";
            foreach (var p in game.Players)
            {
                ids += p.FilteredNickName + "(" + p.NetworkID.ToString() + ") ";
            }
            GameConsole.Print(ids);
        }
        else if (cmdArgs.Length == 2)
        {
            DB.BaseModel dbModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
            int networkID;
            if (!int.TryParse(cmdArgs[1], out networkID))
                networkID = -1;
            foreach (var p in game.Players)
            {
                if (p.NetworkID == networkID)
                {
                    GameConsole.Print(p.FilteredNickName + " =>");
                    int carId = p.PlayerProperties.CarId;
                    ProfilesInfo.Profile profile = p.PlayerProperties.Profile;
                    var profileID = p.PlayerProperties.Profile.id;
                    var carProfile = dbModel.QueryRecordsByColumnValue<DB.Meta.PlayerCarProfile>("carId", carId,
                        x => x.carId == carId).Find(x => x.id == profileID);

                    foreach (var c in carProfile.dynoInfo.controllers)
                    {
                        float value;
                        bool set = true;
                        if (!profile.controllers.TryGetValue(c.name, out value))
                        {
                            if (c.changers.Count == 1)
                            {
                                var changer = c.changers[0];
                                value = changer.EvaluatePhase(changer.defaultValue);
                            }
                            else set = false;
                        }
                        if (set && c.changers.Count != 0)
                        {
                            // for ACRS we use only first controller value because others values should be auto-calculated
                            var changer = c.changers[0];
                            DB.Meta.CarProfile.CarProfileParameterMeta parameter = dbModel.GetById<DB.Meta.CarProfile.CarProfileParameterMeta>(changer.parameterId);
                            // Only tyre and disc parameter types print.
                            switch (parameter.type)
                            {
                                // tire
                                case DB.Meta.CarProfile.CarProfileParameterType.FrontDiscDiam:
                                case DB.Meta.CarProfile.CarProfileParameterType.FrontTyreWidth:
                                case DB.Meta.CarProfile.CarProfileParameterType.RearDiscDiam:
                                case DB.Meta.CarProfile.CarProfileParameterType.RearTyreWidth:
                                case DB.Meta.CarProfile.CarProfileParameterType.FrontTireType:
                                case DB.Meta.CarProfile.CarProfileParameterType.RearTireType:
                                case DB.Meta.CarProfile.CarProfileParameterType.FrontTyreProfile:
                                case DB.Meta.CarProfile.CarProfileParameterType.RearTyreProfile:
                                    {
                                        float outVal = changer.EvaluateOriginalValue(value);
                                        GameConsole.Print(c.name + " : " + outVal.ToString("0.00"));
                                    }
                                    break;
                            }
                        }
                    }
                    GameConsole.Print("-----------------------------------");
                }
            }
        }
    }

    /// <summary>
    /// Refuses to start while a clear is running; the coroutine runs on the keep-alive manager.
    /// </summary>
    public static void TakeAll()
    {
        if (!m_clearPrefsBtnEnabled)
        {
            Print("Clear in progress... please wait!");
            return;
        }

        KeepAliveManager.instance.StartCoroutine(ClearPrefs());
    }

    /// <summary>
    /// The flag is cleared before waiting on GameSync.Clear and set again once it completes.
    /// </summary>
    static IEnumerator ClearPrefs()
    {
        m_clearPrefsBtnEnabled = false;
        yield return GameSync.Clear();
        m_clearPrefsBtnEnabled = true;
        Print("Clear complete!");
    }

    /// <summary>
    /// Requires exactly one argument naming an existing variable; the reset goes through SetVar, so
    /// outside the editor a Debug variable keeps its value.
    /// </summary>
    public static void ClearVar()
    {
        if (cmdArgs.Length == 2)
        {
            Var var = GetVar(cmdArgs[1]);
            if (var != null)
            {
                SetVar(cmdArgs[1], var.defaultValue);
                Print("Var " + cmdArgs[1] + " is set to " + var.defaultValue);
            }
        }
    }

    public static void ClearCars()
    {
        CarPartExternalLoader.CleanUp();
    }

    /// <summary>
    /// A console variable; values are strings and are parsed by the typed getters on each read.
    /// </summary>
    public class Var
    {
        public string value;
        public string defaultValue;
        public Flags flags;
    }

    /// <summary>
    /// A registered callback and its flags; arguments reach it through cmdArgs.
    /// </summary>
    public class Cmd
    {
        public Action command;
        public Flags flags;
    }

    /// <summary>
    /// Bit flags combined with |; the code tests them with &amp; against zero.
    /// </summary>
    [Flags]
    public enum Flags : byte
    {
        None = 0,
        /// <summary>
        /// Usable only in the editor.
        /// </summary>
        Debug = 1,
        /// <summary>
        /// Shown, but writes are refused by UserCommand.
        /// </summary>
        ReadOnly = 2,
        /// <summary>
        /// Left out of listing, completion and history.
        /// </summary>
        Hidden = 4,
        /// <summary>
        /// Creates the variable hidden with an empty default; has no effect when the variable
        /// exists.
        /// </summary>
        VoidDefault = 8,
        /// <summary>
        /// Saved with a "!" prefix and restored with this flag.
        /// </summary>
        ContextVar = 16,
    }

    /// <summary>
    /// Missing variables read as an empty string; writes create a VoidDefault variable when none
    /// exists.
    /// </summary>
    public class StringVarGetter
    {
        public String this[string key]
        {
            get
            {
                Var var = GameConsole.GetVar(key);
                if (var != null) return var.value;
                else return "";
            }
            set { GameConsole.SetVar(key, value, Flags.VoidDefault); }
        }
    }

    /// <summary>
    /// Missing or unparsable values read as 0; writes store the ToString text.
    /// </summary>
    public class FloatVarGetter
    {
        public float this[string key]
        {
            get
            {
                Var var = GameConsole.GetVar(key);
                if (var == null) return 0;
                float value;
                if (float.TryParse(var.value, out value))
                    return value;
                else
                    return 0;
            }
            set { GameConsole.SetVar(key, value.ToString(), Flags.VoidDefault); }
        }
    }

    /// <summary>
    /// Example: value "7" reads 7, while "7.5" or a missing variable reads 0.
    /// </summary>
    public class IntVarGetter
    {
        public int this[string key]
        {
            get
            {
                Var var = GameConsole.GetVar(key);
                if (var == null) return 0;
                int value;
                if (int.TryParse(var.value, out value))
                    return value;
                else
                    return 0;
            }
            set { GameConsole.SetVar(key, value.ToString(), Flags.VoidDefault); }
        }
    }

    /// <summary>
    /// True only for an integer above zero: "1" and "2" read true, "0", "-1" and "true" read false.
    /// Writes store "1" or "0".
    /// </summary>
    public class BoolVarGetter
    {
        public bool this[string key]
        {
            get
            {
                Var var = GameConsole.GetVar(key);
                if (var == null) return false;
                int value;
                return int.TryParse(var.value, out value) && value > 0;
            }
            set { GameConsole.SetVar(key, value ? "1" : "0", Flags.VoidDefault); }
        }
    }

}
