using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// A run of the game in which a player plays trial-game levels, started as the level selector starts them
    /// (GameHandler.StartLevel). When the module's scene loads, it holds what a trial scene holds: the orthographic main
    /// camera (the logical height of 2 that item placement uses), a canvas with the level exit button (wired to
    /// LevelExitScript) and the replay button in its corners, and the GameController with its item factory (sprites
    /// set) and game component; a test adds the rest of the scene with <c>holds</c>. Play, Click and PlayToEnd answer
    /// as the player does and wait until the game takes the next answer. Games whose scene holds more build it with
    /// Start and Controller (InBackgroundScene for a game's background scene), and answer with Tap, NextTrial and Target.
    /// </summary>
    public abstract class TrialGameRun : GameRun
    {
        protected BaseTrialGame game;
        SceneName gameScene;
        /// <summary>
        /// Errors logged during the run are collected here for the tests to check.
        /// </summary>
        internal readonly LoggedErrors errors = new LoggedErrors();

        protected TrialGameRun()
        {
            // This is the default answer; a test can assign its own, as the join demo does.
            Answer = ItemAnswer;
            // A player is chosen first, so played-level results have somewhere to be saved.
            ChooseNewPlayer();
        }

        public override void Dispose()
        {
            errors.Dispose();
            base.Dispose();
        }

        protected T Play<T>(string levelName, Action<GameObject> holds = null, IngameModule? module = null) where T : BaseTrialGame
        {
            return Play<T, SpriteItemFactory>(Level(levelName), holds, module);
        }

        protected T Play<T, TFactory>(GameLevel level, Action<GameObject> holds = null, IngameModule? module = null)
            where T : BaseTrialGame where TFactory : BaseItemFactory
        {
            // The game is cleared so nothing uses the one from a previous Play while the new level
            // loads.
            game = null;
            T started = null;
            StartLevel(level, scene =>
            {
                // An orthographic size of 1 makes the view 2 units high, the logical height item
                // placement uses.
                SceneObjects.MainCamera().orthographicSize = 1f;
                Canvas canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                GameObject exit = CornerButton(canvas, "LevelExitButton", new Vector2(0f, 1f));
                UnityEditor.Events.UnityEventTools.AddPersistentListener(exit.GetComponent<Button>().onClick, exit.AddComponent<LevelExitScript>().OnClick);
                CornerButton(canvas, "ReplayButton", new Vector2(1f, 0f));

                GameObject controller = new GameObject("GameController") { tag = "GameController" };
                // While the controller is inactive, Unity defers its components' Awake and
                // OnEnable until SetActive(true), after holds and the sprites are set.
                controller.SetActive(false);
                TFactory factory = controller.AddComponent<TFactory>();
                if (factory is SpriteItemFactory sprites)
                {
                    sprites.baseSprite = Resources.Load<Sprite>("graphics/ItemBase");
                    sprites.correctSprite = Resources.Load<Sprite>("graphics/ItemCorrect");
                    sprites.wrongSprite = Resources.Load<Sprite>("graphics/ItemWrong");
                }
                holds?.Invoke(controller);
                // AddOrGetComponent is used because holds may already add the game component, as
                // the picture matching test does.
                started = controller.AddOrGetComponent<T>();
                controller.SetActive(true);
            }, module);
            Assert.True(RunUntil(() => started != null));
            game = started;
            // The scene is recorded so RunUntilLevelLeft can tell when the game has moved on.
            gameScene = Game.Instance.CurrentSceneName;
            Assert.True(RunUntil(WaitsForAnswer), "the first trial does not start");
            return started;
        }

        static GameObject CornerButton(Canvas canvas, string name, Vector2 corner)
        {
            GameObject button = SceneObjects.Child(canvas.gameObject, name);
            RectTransform rect = (RectTransform)button.transform;
            rect.anchorMin = rect.anchorMax = corner;
            // For corner (0,1): (1,1) − (0,2) = (1,−1), times 60 gives (60,−60), 60 px in from the
            // top-left; corner (1,0) gives (−60,60).
            rect.anchoredPosition = Vector2.Scale(new Vector2(1f, 1f) - 2f * corner, new Vector2(60f, 60f));
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            return button;
        }

        /// <summary>The trial waits for the player: active, its items clickable, no animation playing.</summary>
        protected bool WaitsForAnswer()
        {
            // && binds tighter than ||, so an ended level counts as waiting by itself; otherwise a
            // target must also be clickable.
            return game.levelEnded || game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active
                && !game.trialBehaviour.trialAnimPlaying && !game.levelAnimPlaying && Answer(true) != null;
        }

        /// <summary>
        /// What the player clicks to answer right (or wrong), null while nothing takes the answer: by default a target
        /// (or distractor) of the trial, a world item or a UI button.
        /// </summary>
        protected Func<bool, GameObject> Answer;

        GameObject ItemAnswer(bool correct)
        {
            foreach (BaseTrialObject item in game.trialItemFactory.activeTrialObjects)
            {
                Button button = item.GetComponent<Button>();
                // Button items must be interactable; world items must pass the game's clickability
                // check.
                if (item.Item != null && item.Item.isTarget == correct && item.gameObject.activeInHierarchy
                    && (button != null ? button.IsInteractable() : item.gameObject.IsClickable()))
                    return item.gameObject;
            }
            return null;
        }

        /// <summary>
        /// The player clicks the target (or a distractor); runs until the game waits for the next click, in this trial
        /// or the next, or the level has ended. Returns the trial answered.
        /// </summary>
        protected Trial Click(bool correct)
        {
            Trial trial = game.activeTrial;
            GameObject item = Answer(correct);
            Assert.NotNull(item);
            if (item.GetComponent<Button>() != null) SimulatedInput.ClickUI(item);
            else GameRun.Click(item);
            // The frames run first, so the wait below does not pass on the state from before the
            // click took effect.
            PlayerLoop.Run(3);
            Assert.True(RunUntil(WaitsForAnswer), "the game does not take the next answer");
            return trial;
        }

        /// <summary>Answers trials (right for true) until the level ends; the last answer repeats. Returns the trials played.</summary>
        protected List<Trial> PlayToEnd(params bool[] answers)
        {
            var trials = new List<Trial>();
            while (!game.levelEnded)
            {
                // A cap of 50 trials turns a level that never ends into a failure instead of a
                // hang.
                Assert.True(trials.Count < 50, "the level does not end");
                // The index is clamped to the last answer: with (false, true), trial 0 is answered
                // wrong and trial 2 uses Math.Min(2, 1) = 1, so right. An empty array throws.
                bool correct = answers[Math.Min(trials.Count, answers.Length - 1)];
                Trial trial = Click(correct);
                // After a wrong answer the game asks again until it is right, so right answers are
                // clicked while the same trial stays.
                while (!correct && !game.levelEnded && game.activeTrial == trial)
                    Click(true); // forced to the correct answer
                trials.Add(trial);
            }
            return trials;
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
            // The flag is set only after holds has built the scene.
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
            // The Farm scene gets a camera position for the game to use.
            WhenSceneLoads("Farm", scene => new GameObject("Positions").AddComponent<ScenePositions>().cameraPos = new GameObject("CameraPosition").transform);
        }

        // A player's click on a world object, through the game's input, and the two frames it takes.
        protected static void Tap(GameObject worldObject)
        {
            GameRun.Click(worldObject);
            UnityEngine.StandIn.PlayerLoop.Run(2);
        }

        protected static bool TrialActive(BaseTrialGame game) =>
            game != null && game.trialBehaviour != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;

        QuateVia.adaptation.Trial lastTrial;

        // Waits for the next trial to be active (the trial after the one this waited for last).
        protected void NextTrial(BaseTrialGame game)
        {
            // The trial must differ from the last one waited for, so each call moves on by a
            // trial.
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
            // Unity's == null holds once the game's object is destroyed, when the level is left;
            // the timeout is 6000 s.
            Assert.True(RunUntil(() => game == null, 6000), "the level does not end");
            // Single() also checks that the level was saved exactly once.
            var result = PlayerHandler.CurrentPlayer.playedLevels.GetLevelResults(levelName).Single();
            Assert.Equal((correct, wrong), (result.correct, result.wrong));
            // Missing-sound errors are let through; any other logged error fails the test.
            Assert.Empty(errors.Where(e => !e.StartsWith("No sound found")));
        }

        /// <summary>Runs until the game has left the level (the reward, or the next module, has started).</summary>
        protected void RunUntilLevelLeft()
        {
            Assert.True(RunUntil(() => Game.Instance.CurrentSceneName != gameScene), "the level is not left");
        }
    }
}
