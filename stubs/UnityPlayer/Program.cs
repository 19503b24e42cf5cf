// Stands in for the Unity player: loads the scene (Scene.Build), runs the frame loop in real time and takes
// one command a line from standard input (see Commands). EOF, `quit` or Application.Quit end it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Scene.Build();
        Commands.Step();   // the first frame (GameManager.Start) comes before the first command
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            lines.Enqueue(null);
        });
        reader.IsBackground = true;
        reader.Start();
        while (!Commands.Quit && !Engine.QuitRequested)
        {
            string line;
            if (lines.TryDequeue(out line))
            {
                if (line == null)
                    break;
                Console.Out.Write(Commands.Run(line));
                Console.Out.Flush();
            }
            Commands.Step();
        }
        if (!Commands.Quit)
            Engine.ApplicationQuit();
        return 0;
    }
}
