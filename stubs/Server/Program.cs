// Starts the server stand-in by hand: dotnet run --project stubs/Server [-- --port N] [--updates DIR]
// Without --port it listens on the port that the game's LaunchConfig.txt names for its servers (8190);
// update files are served from DIR (default: the folder "updates" in the current directory). Ctrl+C stops it.
using System;
using System.IO;
using System.Threading;

namespace ServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            string updates = Path.Combine(Directory.GetCurrentDirectory(), "updates");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--updates") updates = Path.GetFullPath(args[i + 1]);
            }
            if (port == 0)
                port = PortOfLaunchConfig(Path.Combine(AppContext.BaseDirectory, "LaunchConfig.txt"));

            using (var server = new StandInServer(port, updates))
            {
                Console.WriteLine("[server] auth, game, log, update and licence stand-in on http://127.0.0.1:" + port + "/ (update files from " + updates + "); Ctrl+C stops it");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        // The port of the AUTH_SERVER address in the launch configuration (KEY=value lines).
        static int PortOfLaunchConfig(string file)
        {
            foreach (string line in File.ReadAllLines(file))
                if (line.StartsWith("AUTH_SERVER="))
                    return new Uri(line.Substring("AUTH_SERVER=".Length).Trim()).Port;
            throw new InvalidOperationException("No AUTH_SERVER in " + file);
        }
    }
}
