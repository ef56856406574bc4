// Boots the game as the start does, on a data folder of the test's own, and runs its frames.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public static class GameSession
{
    public static string NewDataFolder()
    {
        return Path.Combine(Path.GetTempPath(), "drift-tests", Guid.NewGuid().ToString("N"));
    }

    // boots (or restarts) the game on a data folder, with an empty console, and waits for the main menu over the garage
    public static void Boot(string dataFolder)
    {
        Application.SetDataRoot(dataFolder);
        PlayerLoop.Reset();
        GameConsole.Clear();
        Player.Boot();
        Assert.True(RunUntil(() => States.current is GarageGUIState && owner.topContext is UIMainMenuContext), "the main menu did not open");
    }

    public static ContextOwner owner => ((BaseGameState)States.current).contextOwner;

    public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        return PlayerLoop.RunUntil(condition, maxFrames);
    }
}
