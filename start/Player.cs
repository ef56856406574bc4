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
