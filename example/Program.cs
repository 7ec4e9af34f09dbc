using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start program: builds the scene, runs the frame loop and reads the user's input lines from
/// standard input until quit or end of input. Command-line arguments reach the program through
/// Environment.GetCommandLineArgs.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scene.Build();
        // The user sees the program only once its first frame has run.
        Host.Frame();
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();
        while (!PlayerLoopStandIn.QuitRequested)
        {
            if (lines.TryTake(out string line))
            {
                if (!Host.Do(line))
                {
                    break;
                }
            }
            else if (lines.IsCompleted)
            {
                break;
            }
            else
            {
                Host.Frame();
            }
        }
        PlayerLoopStandIn.Quit();
    }
}
