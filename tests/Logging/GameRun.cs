using System;
using System.IO;
using System.Reflection;
using QuateVia.game.Logging;
using QuateVia.player;
using UnityEngine;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    // A run of the game as the host starts it (the first scene's object holding Ekapeli), in a data folder of its own,
    // with a local player created and chosen as the player selector does. The parts that start once a run (module time,
    // logger, player data saver) start again with it, as in a new run of the program.
    sealed class GameRun : IDisposable
    {
        public readonly Ekapeli game;
        public readonly Player player;
        readonly string oldRoot = Folders.DataRoot;
        readonly string root = Path.Combine(Path.GetTempPath(), "qv-run-" + Guid.NewGuid().ToString("N"));

        public GameRun(SceneName scene = SceneName.PlayerSelector, bool choosePlayer = true)
        {
            Folders.DataRoot = root;
            PlayerLoop.Reset(scene.ToString());
            PlayerHandler.PlayerChangedEvent = null;
            StartAgain(typeof(ModuleTime), "instance", null);
            StartAgain(typeof(GameLogger), "instance", null);
            StartAgain(typeof(PlayerDataSaver), "Instance", null);
            StartAgain(typeof(EkapeliInitializer), "initialized", false);
            game = new GameObject("Game").AddComponent<Ekapeli>();
            PlayerLoop.RunFrame();
            if (choosePlayer)
            {
                player = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Aino" };
                PlayerHandler.RegisterNewPlayer(player, (result, registered, oldID, newID) => { });
                PlayerHandler.CurrentPlayer = player;
            }
        }

        static void StartAgain(Type type, string name, object value)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null) property.SetValue(null, value);
            else type.GetField(name, flags).SetValue(null, value);
        }

        // The game switches to the module, one frame on.
        public void Switch(SceneName scene)
        {
            game.ActivateModule(scene);
            PlayerLoop.RunFrame();
        }

        public DirectoryInfo UnsynchedLogs { get { return QuateVia.files.DataStorage.Instance.GetUnsynchedLogsDir(player.playerID); } }

        public void Dispose()
        {
            PlayerHandler.PlayerChangedEvent = null;
            if (PlayerHandler.CurrentPlayer != null) PlayerHandler.ExitPlayer();
            PlayerLoop.Reset();
            Folders.DataRoot = oldRoot;
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
