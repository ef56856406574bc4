// The player's part: the start-up methods, the first scene, then the player loop a frame at a time.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Player
{
    // what Unity does before and after the first scene loads
    public static void Boot()
    {
        RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
        FirstScene.Load();
        RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    static int s_consoleGeneration;
    static string s_lastConsoleLine;

    // what the game's console shows, as the screen would: the lines added since the last frame
    public static void PrintConsole()
    {
        if (GameConsole.displayGeneration == s_consoleGeneration)
            return;
        s_consoleGeneration = GameConsole.displayGeneration;
        var display = GameConsole.display;
        int from = s_lastConsoleLine == null ? 0 : display.LastIndexOf(s_lastConsoleLine) + 1;
        for (int i = from; i < display.Count; i++)
            Console.Out.WriteLine(display[i]);
        s_lastConsoleLine = display.Count > 0 ? display[display.Count - 1] : null;
    }

    static void RunInitializers(RuntimeInitializeLoadType loadType)
    {
        Assembly game = typeof(FixCultureRuntime).Assembly;
        foreach (MethodInfo method in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
            if (attribute == null || attribute.loadType != loadType)
                continue;
            try
            {
                method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
