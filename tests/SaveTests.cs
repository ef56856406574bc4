using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DI;
using GameOverlay;
using PrefsModels;
using UnityEngine;
using Xunit;

public class SaveTests
{
    // the model's save file, in the player's folder of the save cache
    static string SaveFile(BasePrefsModel model)
    {
        return Path.Combine(Application.persistentDataPath, "Cache", Overlay.playerId.uid.ToString(), model.modelName + ".sav");
    }

    // a changed model is written some frames later, not at once, and loads again after a restart
    [Fact]
    public void ChangedModelIsSavedLaterAndLoadedAfterARestart()
    {
        string folder = GameSession.NewDataFolder();
        GameSession.Boot(folder);
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        string file = SaveFile(prefs.money);
        int coins = prefs.money.coins + 321;

        prefs.money.coins = coins;
        PlayerLoop.RunFrames(1);
        Assert.False(File.Exists(file));
        Assert.True(GameSession.RunUntil(() => File.Exists(file)));

        GameSession.Boot(folder);
        Assert.Equal(coins, DependencyInjector.Resolve<GamePrefs>().money.coins);
    }

    // an unreadable save file fails the load, which drops the profile and its sync key: the backend's copy comes back
    [Fact]
    public void UnreadableSaveFileTakesTheBackendCopy()
    {
        string folder = GameSession.NewDataFolder();
        GameSession.Boot(folder);
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int coins = prefs.money.coins + 321;
        prefs.money.coins = coins;
        GameSession.Boot(folder);
        File.WriteAllBytes(SaveFile(prefs.money), new byte[] { 1, 2, 3 });
        GameSession.Boot(folder);

        Assert.Contains(GameConsole.display, l => l.Contains("GamePrefs load failed"));
        Assert.Equal(coins, DependencyInjector.Resolve<GamePrefs>().money.coins);
    }

    // the backups made from the console are listed, and restoring one by its name brings back the values it holds;
    // the console keeps the restore at quit, and the next start of the game restores that backup again
    [Fact]
    public void ConsoleBackupRestoresItsValues()
    {
        string folder = GameSession.NewDataFolder();
        GameSession.Boot(folder);
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        int coins = prefs.money.coins + 100;
        prefs.money.coins = coins;
        GameConsole.UserCommand("MakeBackup before");
        prefs.money.coins = coins + 400;
        GameConsole.UserCommand("MakeBackup after");
        prefs.money.coins = coins + 900;
        Assert.True(GameSession.RunUntil(() => File.Exists(SaveFile(prefs.money))));
        GameConsole.Clear();

        GameConsole.UserCommand("GetBackups");
        GameConsole.UserCommand("RestoreBackup before");

        Assert.Contains("before", GameConsole.display);
        Assert.Contains("after", GameConsole.display);
        Assert.Equal(coins, prefs.money.coins);
        GameConsole.UserCommand("RestoreBackup after");
        Assert.Equal(coins + 400, prefs.money.coins);

        GameConsole.UserCommand("Quit");
        PlayerLoop.RunFrames(1);
        StartGameProcess(folder);
        GameSession.Boot(folder);
        Assert.Equal(coins + 400, DependencyInjector.Resolve<GamePrefs>().money.coins);
    }

    // the game started again as a new process on the data folder, as the player starts it; its input ends (it quits)
    // once it has started, when the console's saved commands have run
    static void StartGameProcess(string folder)
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        info.Environment["GAME_DATA_DIR"] = folder;
        using Process game = Process.Start(info);
        string line;
        while ((line = game.StandardOutput.ReadLine()) != null && !line.Contains("Game data:"))
        {
        }
        game.StandardInput.Close();
        game.StandardOutput.ReadToEnd();
        Assert.True(game.WaitForExit(60000));
    }
}
