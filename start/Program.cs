// The program's start: stands in for the Unity player. It loads the first scene, then runs the player loop
// in real time until the game quits or standard input ends; each line typed goes to the game's console.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        var lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                lines.Enqueue(line);
            inputEnded = true;
        }) { IsBackground = true };
        reader.Start();

        Player.Boot();
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !PlayerLoop.hasQuit; frame++)
        {
            while (lines.TryDequeue(out string line))
            {
                // as the in-game console runs a command in a frame: what it throws is logged, the game goes on
                try
                {
                    GameConsole.UserCommand(line);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            Player.PrintConsole();
            if (inputEnded && lines.IsEmpty)
                Application.Quit();
            PlayerLoop.RunFrame();
            double wait = frame * PlayerLoop.frameTime - clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        return 0;
    }
}
