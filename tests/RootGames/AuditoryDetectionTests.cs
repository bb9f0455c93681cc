/*
 * Builds a small UI scene for the auditory detection game with two answer buttons, starts a test
 * level and answers eight trials by simulated UI clicks. The scene builder passed to StartLevel
 * assigns `game`, and the trial loop reads it. Before each click, the loop records the
 * adaptation's stimulus level. Afterwards the test checks the adaptive sequence, the count of
 * correct trials and that the player's record marks the level as passed.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class AuditoryDetectionTests : GameRun
    {
        // One of the scene's two answer buttons, with its audio icon.
        static AuditoryDetectionTrialObject AnswerButton(string name, Transform canvas)
        {
            Button button = RootGameScenes.AnswerButton(canvas, name);
            var item = button.gameObject.AddComponent<AuditoryDetectionTrialObject>();
            Serialized(item, "button", button);
            Serialized(item, "audioIcon", SceneObjects.Add<Image>(button.gameObject, "AudioIcon"));
            button.gameObject.SetActive(true);
            return item;
        }

        [Fact]
        public void AdaptiveTestFollowsTheAnswersToItsEnd()
        {
            var player = ChooseNewPlayer();
            // `game` stays null until the scene builder runs, which is why the first wait checks
            // for null.
            AuditoryDetection game = null;
            var stimulusLevels = new List<int>();
            using (var errors = new LoggedErrors())
            {
                StartLevel(Level("Tests:AuditoryDetection"), scene =>
                {
                    SceneObjects.MainCamera();
                    var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                    var controller = new GameObject("GameController") { tag = "GameController" };
                    controller.SetActive(false);
                    controller.AddComponent<AuditoryDetectionTrialBehaviour>(); // wakes before the game
                    controller.AddComponent<AuditoryDetectionItemBehaviour>();
                    controller.AddComponent<DummyItemFactory>();
                    game = controller.AddComponent<AuditoryDetection>();
                    game.item1 = AnswerButton("Item1", canvas.transform);
                    game.item2 = AnswerButton("Item2", canvas.transform);
                    controller.SetActive(true);
                });
                // five right answers, then three wrong: the buttons take clicks once both have played their sound
                for (int trial = 0; trial < 8; trial++)
                {
                    Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active
                        && game.item1.gameObject.IsClickable() && game.item2.gameObject.IsClickable()));
                    // This is read before the click, so each entry is the level at which that
                    // trial was presented.
                    stimulusLevels.Add(((AuditoryDetectionAdaptation)game.adaptation).stimulusLevel);
                    // `trial < 5` asks for the right answer object on trials 0 to 4 and a wrong
                    // one on trials 5 to 7.
                    Assert.True(SimulatedInput.ClickUI(game.trialBehaviour.GetTargetAnswerObject(trial < 5).gameObject));
                    // The test waits for the trial to leave Active so that the next pass waits for
                    // a fresh trial.
                    Assert.True(RunUntil(() => game.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active));
                }
                Assert.True(RunUntil(() => game.levelEnded));
                Assert.Empty(errors);
            }
            // the fixed start, then the Psi model's choice: each wrong answer raises the stimulus level
            Assert.Equal(new[] { 100, 100, 90, 75, 50 }, stimulusLevels.GetRange(0, 5));
            // The levels of the three wrong-answer trials (indexes 5, 6 and 7) must rise strictly.
            Assert.True(stimulusLevels[5] < stimulusLevels[6] && stimulusLevels[6] < stimulusLevels[7]);
            Assert.Equal(5, game.correctTrialsInLevel);
            Assert.True(player.playedLevels.IsPassed("Tests:AuditoryDetection"));
        }
    }
}
