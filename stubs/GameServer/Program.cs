// Stand-in for the game's server, which can't be had: the console program around GameServer.Server.
// "dotnet run --project stubs/GameServer [--Name value ...]" (any public Settings field, e.g. --Port 15150
// --BannedUdids a1b2c3d4e5f6g7 --MatchSeconds 60). Stops on Ctrl+C, SIGTERM, a "quit" line, or the end of a
// terminal's input.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new Settings { Log = Console.Out };
            settings.Apply(args);
            var server = new Server(settings);
            server.Start();

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        if (line.Trim() == "quit")
                            break;
                    }
                    if (line != null || !Console.IsInputRedirected)
                        stop.Set();
                }) { IsBackground = true }.Start();
                stop.Wait();
            }
            server.Stop();
            return 0;
        }
    }
}
