// Test helper: the game's servers for a test. It starts the server stand-in (stubs/Server) in-process on a free
// port and points the game's LaunchConfig at it through the game's own settings reading: a LaunchConfig.txt (the
// shipped one, its 127.0.0.1:8190 addresses moved to the stand-in's port, then the given KEY=value lines, which win)
// in a resource folder that Resources.Load searches first. Each start is also a fresh machine: a new, empty data
// folder (players, users, autologin, PlayerPrefs) and the users store read from it. Dispose stops the stand-in,
// shuts the game's server clients down and puts the shipped configuration and the data folder back.
//
//     using (var servers = new LocalServers())       // or new LocalServers("UPDATER_PUBLIC_KEY=...")
//     {
//         PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
//         new GameObject("Game").AddComponent<Ekapeli>();   // Game starts its server clients against the stand-in
//         ...                                              // servers.Server.ResetMails, servers.UpdateFolder ...
//         LocalServers.RunUntil(() => done);             // frames with real time passing, for the network threads
//     }
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using QuateVia.connection;
using QuateVia.user;
using ServerStandIn;
using UnityEngine;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    public sealed class LocalServers : IDisposable
    {
        const string CONFIG = "LaunchConfig";

        /// <summary>
        /// Each instance gets its own temp root, so two runs never share update, resource or data
        /// folders.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "qv-servers-" + Guid.NewGuid().ToString("N"));
        readonly string resources;
        /// <summary>
        /// This is read when the field is set up, before the constructor changes DataRoot, so
        /// Dispose can put back the folder in use before.
        /// </summary>
        readonly string previousDataRoot = Folders.DataRoot;

        /// <summary>The running stand-in: what it was sent (ResetMails, RobotReports, LicenceKeys).</summary>
        public StandInServer Server { get; private set; }

        /// <summary>The folder whose files the stand-in serves under http://127.0.0.1:port/files/.</summary>
        public string UpdateFolder { get; private set; }

        public string URL { get { return "http://127.0.0.1:" + Server.Port; } }

        public LocalServers(params string[] settings)
        {
            UpdateFolder = Directory.CreateDirectory(Path.Combine(root, "updates")).FullName;
            resources = Directory.CreateDirectory(Path.Combine(root, "resources")).FullName;
            Server = new StandInServer(FreePort(), UpdateFolder);

            // This loads the shipped config because the override root is only inserted below; the
            // same load after the insert would read this file itself.
            string config = Resources.Load<TextAsset>(CONFIG).text.Replace("127.0.0.1:8190", "127.0.0.1:" + Server.Port);
            File.WriteAllText(Path.Combine(resources, CONFIG + ".txt"), config + "\n" + string.Join("\n", settings) + "\n");
            // Index 0 makes Resources.Load search this folder before the shipped roots.
            Folders.ResourceRoots.Insert(0, resources);
            // This reload must follow the file write and the root insert, or the cached config
            // keeps the shipped addresses.
            ReloadLaunchConfig();

            Folders.DataRoot = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
            // The users store is created after DataRoot moves, so it reads the new, empty data
            // folder.
            UserHandler.CreateInstance();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // The game reads LaunchConfig once (LaunchConfig.Instance) and Resources caches what it loaded: both are let go.
        static void ReloadLaunchConfig()
        {
            Resources.UnloadAsset(Resources.Load<TextAsset>(CONFIG));
            // Clearing the static field makes the next LaunchConfig.Instance read the config
            // again.
            typeof(LaunchConfig).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Runs frames, with real time passing (the server clients answer on their own threads), until the condition
        /// holds; false after the timeout.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 15)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                // On a timeout, or when RunFrame returns false, the answer is the condition's last
                // check, so a condition met on the final frame still counts.
                if (clock.Elapsed.TotalSeconds > timeoutSeconds || !PlayerLoop.RunFrame())
                    return condition();
                // The short sleep lets real time pass for the clients' network threads between
                // frames.
                Thread.Sleep(2);
            }
            return true;
        }

        public void Dispose()
        {
            foreach (GraphoServerConnection connection in new GraphoServerConnection[] { AuthServer.Instance, GameServer.Instance, LogServer.Instance })
                if (connection != null)
                    connection.ShutDownAndWaitToFinish();
            Server.Dispose();
            Folders.ResourceRoots.Remove(resources);
            // After the root is removed, this reload makes the shipped config the one read again.
            ReloadLaunchConfig();
            Folders.DataRoot = previousDataRoot;
            // The users store is created again from the restored data root.
            UserHandler.CreateInstance();
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
                // a file still open by a finishing download; the temp folder is left
            }
        }
    }
}
