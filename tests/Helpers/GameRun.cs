// Shared test helper: runs the game as the program does, for the tests of modules and games.
//   Boot()                 a fresh world with the first scene's object (QuateVia.Ekapeli), as host/ starts it;
//   ChooseNewPlayer()      an offline player created through the game's own classes, chosen in the player selector,
//                          which then opens the level selector, as the program does;
//   Level("Stream:Name")   a level of the shipped catalogue (levels/levels.txt);
//   StartLevel(level, holds[, module])  starts it through GameHandler.StartLevel (a Generic level takes the module
//                          the player picks, as the list level selector sets it); when the module's scene loads,
//                          holds(scene) creates what that scene would hold;
//   WhenSceneLoads(name, holds)  the same for a scene loaded later or additively (a game's background scene);
//   Click(obj)             a player's click on a world object, through the game's input (TouchHandler);
//   RunUntil(condition)    runs frames until the condition holds.
// Example:
//   GameRun.Boot();
//   GameRun.ChooseNewPlayer();
//   ClassicGame game = null;
//   GameRun.StartLevel(GameRun.Level("Letters:Letters2"), scene => {
//       var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>(); ...
//       var controller = new GameObject("GameController") { tag = "GameController" };
//       controller.AddComponent<SpriteItemFactory>();
//       game = controller.AddComponent<ClassicGame>();
//   });
//   GameRun.RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active);
//   GameRun.Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);
using System;
using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    public static class GameRun
    {
        public static Ekapeli Boot()
        {
            PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
            Game.SetPaused(false);
            var game = new GameObject("Game").AddComponent<Ekapeli>();
            PlayerLoop.Run(2);
            return game;
        }

        public static Player ChooseNewPlayer(string name = "Tester")
        {
            Game.Instance.ActivateModule(SceneName.PlayerSelector);
            PlayerLoop.Run(2);
            var player = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = name };
            bool registered = false;
            PlayerHandler.RegisterNewPlayer(player, (result, p, oldID, newID) => registered = result == GraphoStatusCode.OK);
            if (!PlayerLoop.RunUntil(() => registered, 10)) throw new InvalidOperationException("The player was not registered");
            PlayerHandler.CurrentPlayer = player;
            player.LoadLocalData();
            BaseLevelSelector.StartLevelSelector();
            PlayerLoop.Run(2);
            return player;
        }

        public static GameLevel Level(string fullName)
        {
            GameLevels.CreateInstance();
            return GameLevels.Instance.GetLevel(fullName);
        }

        public static void StartLevel(GameLevel level, Action<Scene> holds, IngameModule? module = null)
        {
            if (module.HasValue) level.settings.SetBaseSettings(module.Value);
            WhenSceneLoads(null, holds);
            GameHandler.Instance.StartLevel(level);
        }

        // holds runs once, when the named scene (or, for null, the next module's scene) has loaded.
        public static void WhenSceneLoads(string sceneName, Action<Scene> holds)
        {
            UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                if (sceneName == null ? mode != LoadSceneMode.Single : scene.name != sceneName) return;
                SceneManager.sceneLoaded -= loaded;
                holds(scene);
            };
            SceneManager.sceneLoaded += loaded;
        }

        public static void Click(GameObject worldObject) =>
            SimulatedInput.ClickMouse(Camera.main.WorldToScreenPoint(worldObject.transform.position));

        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000) => PlayerLoop.RunUntil(condition, maxFrames);
    }
}
