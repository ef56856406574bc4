using System;
using System.IO;
using System.Text;
using UnityEngine;

// Console commands that share a piece of the player's car settings as a file: "<prefix>_export <name>"
// writes it to <data folder>/Sharing/<prefix>/<name>.<ext>, "<prefix>_import <name>" reads one back and
// "<prefix>_list" lists the files. A screen registers the commands while it is shown.
public abstract class BaseSharingConsole
{
    private bool m_registered;

    // the first word of the commands and the folder of the files
    protected abstract string commandsPrefix { get; }

    protected abstract string fileExtension { get; }

    protected abstract void Export(string name);

    protected abstract void Import(string name);

    public static T Create<T>() where T : BaseSharingConsole, new()
    {
        return new T();
    }

    protected string folder => Path.Combine(Application.persistentDataPath, "Sharing", commandsPrefix);

    public void RegisterConsoleCommands()
    {
        if (m_registered)
        {
            return;
        }
        m_registered = true;
        GameConsole.SetCmd(commandsPrefix + "_export", () => RunWithName(Export));
        GameConsole.SetCmd(commandsPrefix + "_import", () => RunWithName(Import));
        GameConsole.SetCmd(commandsPrefix + "_list", ListFiles);
    }

    public void UnregisterConsoleCommands()
    {
        if (!m_registered)
        {
            return;
        }
        m_registered = false;
        GameConsole.RemoveCmd(commandsPrefix + "_export");
        GameConsole.RemoveCmd(commandsPrefix + "_import");
        GameConsole.RemoveCmd(commandsPrefix + "_list");
    }

    // the shared form of the data (UTF-8 JSON), as written to a file, at the start of the stream
    public MemoryStream GetSaveMemoryStream(object data)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(SimpleJSON.JSON.Serialize(data));
        var stream = new MemoryStream();
        stream.Write(bytes, 0, bytes.Length);
        stream.Position = 0;
        return stream;
    }

    protected string GetFilePath(string name)
    {
        return Path.Combine(folder, name + "." + fileExtension);
    }

    protected void WriteFile(string name, object data)
    {
        Directory.CreateDirectory(folder);
        string path = GetFilePath(name);
        using (MemoryStream stream = GetSaveMemoryStream(data))
        {
            File.WriteAllBytes(path, stream.ToArray());
        }
        GameConsole.Print("Saved " + path);
    }

    // the data of a shared file, or default when there is none or it cannot be read
    protected T ReadFile<T>(string name)
    {
        string path = GetFilePath(name);
        if (!File.Exists(path))
        {
            GameConsole.Print("No such file: " + path);
            return default(T);
        }
        try
        {
            return SimpleJSON.JSON.Parse<T>(File.ReadAllText(path, Encoding.UTF8), false);
        }
        catch (Exception ex)
        {
            GameConsole.Print("Could not read " + path + ": " + ex.Message);
            return default(T);
        }
    }

    private void RunWithName(Action<string> action)
    {
        string[] args = GameConsole.cmdArgs;
        string name = args != null && args.Length > 1 ? args[1] : null;
        if (!IsValidName(name))
        {
            GameConsole.Print("Usage: " + (args != null && args.Length > 0 ? args[0] : commandsPrefix) + " <name> (letters, digits, '-' and '_')");
            return;
        }
        try
        {
            action(name);
        }
        catch (Exception ex)
        {
            GameConsole.Print(commandsPrefix + ": " + ex.Message);
            GameLog.Print(AlertLevel.Error, "Sharing", ex.ToString());
        }
    }

    private void ListFiles()
    {
        if (!Directory.Exists(folder))
        {
            GameConsole.Print("No shared files in " + folder);
            return;
        }
        string[] files = Directory.GetFiles(folder, "*." + fileExtension);
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        GameConsole.Print(files.Length + " file(s) in " + folder);
        foreach (string file in files)
        {
            GameConsole.Print("  " + Path.GetFileNameWithoutExtension(file));
        }
    }

    private static bool IsValidName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Length > 64)
        {
            return false;
        }
        foreach (char c in name)
        {
            if (!char.IsLetterOrDigit(c) && c != '-' && c != '_')
            {
                return false;
            }
        }
        return true;
    }
}
