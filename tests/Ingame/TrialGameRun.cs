using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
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
    /// as the player does and wait until the game takes the next answer.
    /// </summary>
    public abstract class TrialGameRun : GameRun
    {
        protected BaseTrialGame game;
        SceneName gameScene;
        private protected readonly LoggedErrors errors = new LoggedErrors();

        protected TrialGameRun()
        {
            Answer = ItemAnswer;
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
            game = null;
            T started = null;
            StartLevel(level, scene =>
            {
                SceneObjects.MainCamera().orthographicSize = 1f;
                Canvas canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                GameObject exit = CornerButton(canvas, "LevelExitButton", new Vector2(0f, 1f));
                UnityEditor.Events.UnityEventTools.AddPersistentListener(exit.GetComponent<Button>().onClick, exit.AddComponent<LevelExitScript>().OnClick);
                CornerButton(canvas, "ReplayButton", new Vector2(1f, 0f));

                GameObject controller = new GameObject("GameController") { tag = "GameController" };
                controller.SetActive(false);
                TFactory factory = controller.AddComponent<TFactory>();
                if (factory is SpriteItemFactory sprites)
                {
                    sprites.baseSprite = Resources.Load<Sprite>("graphics/ItemBase");
                    sprites.correctSprite = Resources.Load<Sprite>("graphics/ItemCorrect");
                    sprites.wrongSprite = Resources.Load<Sprite>("graphics/ItemWrong");
                }
                holds?.Invoke(controller);
                started = controller.AddOrGetComponent<T>();
                controller.SetActive(true);
            }, module);
            Assert.True(RunUntil(() => started != null));
            game = started;
            gameScene = Game.Instance.CurrentSceneName;
            Assert.True(RunUntil(WaitsForAnswer), "the first trial does not start");
            return started;
        }

        static GameObject CornerButton(Canvas canvas, string name, Vector2 corner)
        {
            GameObject button = SceneObjects.Child(canvas.gameObject, name);
            RectTransform rect = (RectTransform)button.transform;
            rect.anchorMin = rect.anchorMax = corner;
            rect.anchoredPosition = Vector2.Scale(new Vector2(1f, 1f) - 2f * corner, new Vector2(60f, 60f));
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            return button;
        }

        /// <summary>The trial waits for the player: active, its items clickable, no animation playing.</summary>
        protected bool WaitsForAnswer()
        {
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
                Assert.True(trials.Count < 50, "the level does not end");
                bool correct = answers[Math.Min(trials.Count, answers.Length - 1)];
                Trial trial = Click(correct);
                while (!correct && !game.levelEnded && game.activeTrial == trial)
                    Click(true); // forced to the correct answer
                trials.Add(trial);
            }
            return trials;
        }

        /// <summary>Runs until the game has left the level (the reward, or the next module, has started).</summary>
        protected void RunUntilLevelLeft()
        {
            Assert.True(RunUntil(() => Game.Instance.CurrentSceneName != gameScene), "the level is not left");
        }
    }
}
