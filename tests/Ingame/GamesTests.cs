using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityTest;
using Xunit;

namespace QuateVia.Tests
{
    // The games of the ingame folder, each played through a right and a wrong answer to its level's end (the classic
    // game's levels are played in TrialGameTests).
    public class GamesTests : TrialGameRun
    {
        static void AssertPlayed(string levelName, int correct, int wrong)
        {
            // Results add up over plays of the same level, so only the last one is checked; the
            // tuple reports both counts in one failure.
            ProtoPlayedLevelResult result = PlayerHandler.CurrentPlayer.playedLevels.GetLevelResults(levelName).Last();
            Assert.Equal((correct, wrong), (result.correct, result.wrong));
        }

        // The letter-sound test shows all its letters and asks for each in turn; a wrong answer ends the trial showing
        // the right one. The grouped form asks from each group; the integration-test assertions that a test scene
        // holds check every frame of it.
        [Fact]
        public void LetterSoundTestsAskEachLetterOnce()
        {
            Play<LetterSoundTest>("Letters:LetterSounds");
            Assert.Equal(4, game.trialItemFactory.activeTrialObjects.Count);
            // The first trial is answered wrong, then forced right, and the rest are answered
            // right: 3 right and 1 wrong over the four letters.
            List<Trial> trials = PlayToEnd(false, true);
            RunUntilLevelLeft();
            // The order of asking is not fixed, so the names are sorted before comparing.
            Assert.Equal(new[] { "a", "i", "o", "s" }, trials.Select(t => t.firstTarget.name).OrderBy(n => n));
            AssertPlayed("Letters:LetterSounds", 3, 1);

            // The scene of the grouped test holds the integration assertion components, which
            // check every frame of the level.
            Play<LetterSoundTest>("Letters:LetterSoundsGrouped", controller =>
            {
                new GameObject("AssertTrialStateChanging").AddComponent<AssertTrialStateChanging>();
                new GameObject("AssertItemsClickability").AddComponent<AssertItemsClickability>();
                new GameObject("AssertClickableEvents").AddComponent<AssertClickableEvents>();
                new GameObject("AssertTrialItemCount").AddComponent<AssertTrialItemCount>();
                new GameObject("AssertLevelTrialCount").AddComponent<AssertLevelTrialCount>();
                new GameObject("AssertItemsVisibility").AddComponent<AssertItemsVisibility>();
            }, IngameModule.LetterSoundTestGrouped);
            // The first trial is answered right and the other two wrong, giving 1 right and 2
            // wrong.
            trials = PlayToEnd(true, false);
            RunUntilLevelLeft();
            Assert.Equal(3, trials.Count);
            AssertPlayed("Letters:LetterSoundsGrouped", 1, 2);
            Assert.Empty(errors);
        }

        // The phonology test plays the model and each item's sound before its items take an answer; its large form
        // shows four items a trial.
        [Fact]
        public void PhonologyTestsPlayTheirItemsBeforeTheAnswer()
        {
            // The phonology games need their trial and item behaviours in the scene.
            Play<PhonologyTest>("Tests:PhonologyTest", PhonologyScene);
            Assert.Equal(3, game.trialItemFactory.activeTrialObjects.Count);
            PlayToEnd(true, false);
            RunUntilLevelLeft();
            AssertPlayed("Tests:PhonologyTest", 1, 1);

            Play<PhonologyTestLarge>("Tests:PhonologyTestLarge", PhonologyScene);
            Assert.Equal(4, game.trialItemFactory.activeTrialObjects.Count);
            PlayToEnd(false, true);
            RunUntilLevelLeft();
            AssertPlayed("Tests:PhonologyTestLarge", 1, 1);
            Assert.Empty(errors);
        }

        static void PhonologyScene(GameObject controller)
        {
            controller.AddComponent<PhonologyTestTrialBehaviour>();
            controller.AddComponent<PhonologyTestItemBehaviour>();
        }

        // Picture matching shows its items as buttons in the level canvas's grid, marks the chosen one, and asks again
        // for an item answered wrong.
        [Fact]
        public void PictureMatchingPlaysInItsGrid()
        {
            GridLayoutGroup grid = null;
            // The UI item factory replaces the sprite factory, so its items are buttons in the
            // grid.
            Play<PictureMatchingGame, UIItemFactory>(Level("Words:PictureMatching"), controller =>
            {
                GameObject canvas = new GameObject("LevelCanvas", typeof(RectTransform), typeof(Canvas));
                // The canvas starts inactive; the assert below shows the game activating its level
                // canvas.
                canvas.SetActive(false);
                grid = SceneObjects.Add<GridLayoutGroup>(canvas, "ContentGrid");
                UIItemFactory factory = controller.GetComponent<UIItemFactory>();
                Serialized(factory, "itemsGroup", grid.gameObject.AddComponent<CanvasGroup>());
                Serialized(factory, "itemPrefab", Resources.Load<UITrialObject>("ingame/picturematching/PictureItem"));
                Serialized(factory, "activeTrialItemsHolder", grid.transform);
                Serialized(controller.AddComponent<PictureMatchingItemBehaviour>(), "itemGrid", grid);
                PictureMatchingGame matching = controller.AddComponent<PictureMatchingGame>();
                matching.contentGrid = (RectTransform)grid.transform;
                Serialized(matching, "levelCanvas", canvas);
            });
            Assert.True(grid.gameObject.activeInHierarchy);
            Assert.Equal(4, grid.GetComponentsInChildren<UITrialObject>().Length);

            Trial trial = game.activeTrial;
            // A wrong answer disables that button and keeps the trial; with no other distractor
            // clickable, Answer(false) then gives null.
            GameObject wrong = Answer(false);
            Click(false);
            Assert.False(wrong.GetComponent<Button>().IsInteractable());
            Assert.Same(trial, game.activeTrial);
            Assert.Null(Answer(false));
            // The trial answered wrong above is finished here and counted, making 5 trials: 4
            // right and 1 wrong.
            List<Trial> trials = PlayToEnd(true);
            RunUntilLevelLeft();
            Assert.Equal(5, trials.Count);
            AssertPlayed("Words:PictureMatching", 4, 1);
            Assert.Empty(errors);
        }

        // The join demo shows the parts of a word one by one with their sounds, joins them into the word, then asks
        // with its buttons whether to see it again or go on.
        [Fact]
        public void JoinDemoJoinsThePartsAndGoesOnWhenAsked()
        {
            GameObject replay = null, next = null;
            JoinDemo demo = null;
            // The demo is answered with its buttons once they show: Next for right, Replay for
            // wrong, nothing before that.
            Answer = correct => demo != null && demo.buttons.activeSelf ? (correct ? next : replay) : null;
            Play<JoinDemo>("Demos:JoinDemo", controller =>
            {
                controller.AddComponent<JoinDemoTrialBehaviour>();
                demo = controller.AddComponent<JoinDemo>();
                demo.appearEffect = new GameObject("AppearEffect");
                demo.appearEffect.SetActive(false);
                demo.buttons = SceneObjects.Child(GameObject.Find("Canvas"), "Buttons");
                demo.buttons.SetActive(false);
                replay = SceneObjects.Child(demo.buttons, "Replay");
                UnityEventTools.AddPersistentListener(replay.AddComponent<Button>().onClick, demo.ReplayTrial);
                next = SceneObjects.Child(demo.buttons, "Next");
                UnityEventTools.AddPersistentListener(next.AddComponent<Button>().onClick, demo.NextTrial);
            });
            List<BaseTrialObject> items = game.trialItemFactory.activeTrialObjects;
            Assert.Equal(new[] { "kala", "ka", "la" }, items.Select(i => i.Item.name));
            // The parts start at the word's position, within 0.01.
            Assert.All(items.Skip(1), part => Assert.True(Vector3.Distance(items[0].transform.position, part.transform.position) < 0.01f));

            // Replay shows the same trial again.
            Trial first = Click(false);
            Assert.Same(first, game.activeTrial); // shown again
            List<Trial> trials = PlayToEnd(true);
            Assert.Equal(new[] { "kala", "talo" }, trials.Select(t => t.firstTarget.name));
            RunUntilLevelLeft();
            // Once the demo is over, the game goes back to the Game scene.
            Assert.Equal(SceneName.Game, Game.Instance.CurrentSceneName);
            Assert.Empty(errors);
        }

        // The selection demo asks to pick the word; a wrong pick leaves only the right one to be picked.
        [Fact]
        public void SelectionDemoLeadsToTheRightWord()
        {
            Play<SelectionDemo>("Demos:SelectionDemo");
            // The one trial is answered wrong, then forced right, which gives 0 right and 1 wrong.
            List<Trial> trials = PlayToEnd(false);
            Assert.Equal("kala", trials.Single().firstTarget.name);
            RunUntilLevelLeft();
            AssertPlayed("Demos:SelectionDemo", 0, 1);
            Assert.Empty(errors);
        }
    }
}
