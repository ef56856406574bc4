// Boots the game as the start does, on a data folder of the test's own, and runs its frames.
using System;
using System.IO;
using System.Reflection;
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
        // what a new process starts without: a hotkey pause of the earlier run's clock, its input binds, the assist
        // parameters it gave the car simulator, a start screen fade it left unfinished (a new start screen waits for that one)
        HotkeyManager.Sleep(0f);
        GameInput.InputManager.settings = new GameInput.InputSettings();
        foreach (string values in new[] { "s_floatValues", "s_intValues" })
            ((System.Collections.IDictionary)typeof(PelvaLix.Simulator).GetField(values, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        typeof(UIStartScreen).GetField("m_fading", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        EndMultiplayerRun();
        Player.Boot();
        Assert.True(RunUntil(() => States.current is GarageGUIState && owner.topContext is UIMainMenuContext), "the main menu did not open");
    }

    // a boot after another in the same process starts as a new process would: the multiplayer session of the
    // earlier one is closed, as at its exit, and the static fields that hold a run's session start empty
    static void EndMultiplayerRun()
    {
        SyncMultiplayer.NetworkGame game = SyncMultiplayer.NetworkController.InstanceGame;
        if (game == null)
            return;
        game.Disconnect();
        foreach (Type type in new[] { typeof(SyncMultiplayer.NetworkController), typeof(SyncMultiplayer.MasterPacketsHandlerSystem) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            type.TypeInitializer?.Invoke(null, null);
        }
    }

    // the start screen fades out once the garage car has loaded, and the input is locked until it has gone: a player
    // presses no key before
    public static void WaitForStartScreen()
    {
        Assert.True(RunUntil(() => !UIStartScreen.IsShown), "the start screen did not go");
    }

    public static ContextOwner owner => ((BaseGameState)States.current).contextOwner;

    public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        return PlayerLoop.RunUntil(condition, maxFrames);
    }
}
