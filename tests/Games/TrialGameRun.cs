using System;
using System.Linq;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    // A run of a trial game as the program starts it (GameRun), with a player chosen, and what the game scenes share:
    // the game controller object, an answer through the game's input, and the level's end.
    public abstract class TrialGameRun : GameRun
    {
        internal readonly LoggedErrors errors = new LoggedErrors();

        protected TrialGameRun()
        {
            ChooseNewPlayer();
        }

        // The scene's main camera and its game controller with its components (game, factory, behaviours); the game
        // wakes when the scene is set up: set sets the fields the scene sets.
        protected static T Controller<T>(Action<T> set, params Type[] components) where T : BaseTrialGame
        {
            SceneObjects.MainCamera().orthographicSize = 1f; // the games' logical coordinates: the screen is 2 high
            GameObject controller = new GameObject("GameController") { tag = "GameController" };
            controller.SetActive(false);
            T game = controller.AddComponent<T>();
            foreach (Type type in components) controller.AddComponent(type);
            set?.Invoke(game);
            controller.SetActive(true);
            return game;
        }

        // Starts the level as GameRun.StartLevel does, and runs until its scene has loaded and holds what holds creates.
        protected static void Start(string level, Action<UnityEngine.SceneManagement.Scene> holds)
        {
            bool loaded = false;
            StartLevel(Level(level), scene => { holds(scene); loaded = true; });
            Assert.True(RunUntil(() => loaded), "the level's scene does not load");
        }

        // A field the scene sets (GameRun.Serialized), giving back the value set.
        protected static T Serialized<T>(object target, string field, T value)
        {
            GameRun.Serialized(target, field, value);
            return value;
        }

        // The game's background scene, as its scene sets it (the Farm flag); when that scene loads beside the module,
        // it holds a camera position.
        protected static void InBackgroundScene(BaseTrialGame game)
        {
            Serialized(game, "backgroundScenes", BackgroundScene.Farm);
            WhenSceneLoads("Farm", scene => new GameObject("Positions").AddComponent<ScenePositions>().cameraPos = new GameObject("CameraPosition").transform);
        }

        // A player's click on a world object, through the game's input, and the two frames it takes.
        protected static void Tap(GameObject worldObject)
        {
            Click(worldObject);
            UnityEngine.StandIn.PlayerLoop.Run(2);
        }

        protected static bool TrialActive(BaseTrialGame game) =>
            game != null && game.trialBehaviour != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;

        QuateVia.adaptation.Trial lastTrial;

        // Waits for the next trial to be active (the trial after the one this waited for last).
        protected void NextTrial(BaseTrialGame game)
        {
            Assert.True(RunUntil(() => TrialActive(game) && game.activeTrial != lastTrial), "no active trial");
            lastTrial = game.activeTrial;
        }

        // The trial's target, once the player may click it.
        protected static T Target<T>(BaseTrialGame game) where T : BaseTrialObject
        {
            T target = null;
            Assert.True(RunUntil(() => (target = (T)game.trialBehaviour.GetTargetAnswerObject()) != null), "no target to click");
            return target;
        }

        // The level has ended, its result is saved with the player, and the game has moved on to the next module.
        protected void AssertLevelPlayed(BaseTrialGame game, string levelName, int correct, int wrong)
        {
            Assert.True(RunUntil(() => game == null, 6000), "the level does not end");
            var result = PlayerHandler.CurrentPlayer.playedLevels.GetLevelResults(levelName).Single();
            Assert.Equal((correct, wrong), (result.correct, result.wrong));
            Assert.Empty(errors.Where(e => !e.StartsWith("No sound found")));
        }

        public override void Dispose()
        {
            errors.Dispose();
            base.Dispose();
        }
    }
}
