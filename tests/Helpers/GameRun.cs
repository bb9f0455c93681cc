// Shared test helper: runs the game as the program does, for tests of modules and games.
// Boot() starts the first scene's object as host/ does; ChooseNewPlayer() creates an offline player through the game's
// own classes and picks it as the player selector does; Level() reads a level from the shipped catalogue;
// StartLevel() starts it through GameHandler.StartLevel and calls the test's sceneHolds hook when the module's scene
// loads, so the test can create what that scene would hold; RunUntil() runs frames until a condition holds.
using System;
using QuateVia.connection;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    public static class GameRun
    {
        // A fresh world with the game's root object in the first scene, run until it has started.
        public static Ekapeli Boot()
        {
            PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
            Game.SetPaused(false);
            var game = new GameObject("Game").AddComponent<Ekapeli>();
            PlayerLoop.Run(2);
            return game;
        }

        // A new offline player, registered and then chosen as the player selector does, in the player selector's module.
        public static Player ChooseNewPlayer(string name = "Tester")
        {
            Game.Instance.ActivateModule(SceneName.PlayerSelector);
            PlayerLoop.Run(2);
            var player = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = name };
            bool registered = false;
            PlayerHandler.RegisterNewPlayer(player, (result, p, oldID, newID) => registered = result == GraphoStatusCode.OK);
            if (!PlayerLoop.RunUntil(() => registered, 10)) throw new InvalidOperationException("player not registered");
            PlayerHandler.CurrentPlayer = player;
            player.LoadLocalData();
            levelselector.BaseLevelSelector.StartLevelSelector();
            PlayerLoop.Run(2);
            return player;
        }

        // A level of the shipped catalogue (levels/levels.txt), by its full name ("Stream:Level").
        public static GameLevel Level(string fullName)
        {
            GameLevels.CreateInstance();
            return GameLevels.Instance.GetLevel(fullName);
        }

        // Starts the level as a level selector does; when the module's scene loads, sceneHolds creates what it would hold.
        public static void StartLevel(GameLevel level, Action<Scene> sceneHolds)
        {
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) => { SceneManager.sceneLoaded -= loaded; sceneHolds(scene); };
            SceneManager.sceneLoaded += loaded;
            ingame.GameHandler.Instance.StartLevel(level);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000) => PlayerLoop.RunUntil(condition, maxFrames);
    }
}
