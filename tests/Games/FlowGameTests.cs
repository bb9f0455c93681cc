/*
 * Plays one flow game level. The scene callback gives the controller a worm, a submarine and
 * inactive engine bubbles, and points the item factory and the trial behaviour at them. Each of
 * six trials checks the items' look and distance, then taps the target, after a wrong item on odd
 * trials. It then waits for the worm to reach and eat the target and compares the worm's progress.
 * Finally the level's progress is saved and read back from disk.
 */
using System.Linq;
using QuateVia.ingame;
using QuateVia.ingame.flowgame;
using QuateVia.player;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class FlowGameTests : TrialGameRun
    {
        // The items of a trial lie in a ring around the view, all of one look; the worm swims to each item clicked and
        // eats it; a trial right at the first try grows the worm; the level's progress is saved with the player.
        [Fact]
        public void TheWormEatsTheClickedItemsAndItsProgressIsSaved()
        {
            FlowGame game = null;
            Start("Games:FlowGame", scene => game = Controller<FlowGame>(g =>
            {
                g.worm = Object.Instantiate(Resources.Load<Worm>("ingame/flowgame/Worm"));
                g.submarine = new GameObject("Submarine");
                g.engineBubbles = new GameObject("EngineBubbles");
                g.engineBubbles.SetActive(false);
                var factory = g.GetComponent<FlowItemFactory>();
                factory.module = g;
                Serialized(factory, "itemPrefab", Resources.Load<FlowTrialObject>("ingame/flowgame/FlowItem"));
                var trials = g.GetComponent<FlowTrialBehaviour>();
                trials.worm = g.worm;
                trials.bubbleBurstPrefab = Resources.Load<GameObject>("ingame/flowgame/BubbleBurst");
                trials.murkyCloudBurstPrefab = Resources.Load<GameObject>("ingame/flowgame/MurkyCloudBurst");
            }, typeof(FlowItemFactory), typeof(FlowItemBehaviour), typeof(FlowTrialBehaviour)));
            Worm worm = game.worm;

            for (int trial = 0; trial < 6; trial++)
            {
                NextTrial(game);
                var items = game.trialItemFactory.activeTrialObjects.ToList();
                Assert.Single(items.Select(i => i.GetComponent<FlowItem>().selectedFlowItemIndex).Distinct());
                // Vector2.Distance drops z, so the ring is measured in the view's plane: every
                // item lies 0.4 to 1.2 units from the camera.
                Assert.All(items, i => Assert.InRange(Vector2.Distance(i.transform.position, Camera.main.transform.position), 0.4f, 1.2f));
                int progress = worm.Progress;
                if (trial % 2 == 1)
                {
                    BaseTrialObject wrong = game.trialBehaviour.GetTargetAnswerObject(false);
                    Tap(wrong.gameObject);
                    // Either the worm leaving IDLE or the wrong item going inactive counts as the
                    // reaction to the wrong tap.
                    Assert.True(RunUntil(() => worm.State != Worm.WormState.IDLE || !wrong.gameObject.activeSelf));
                }
                BaseTrialObject target = Target<BaseTrialObject>(game);
                Tap(target.gameObject);
                Assert.True(RunUntil(() => worm.EatingTarget == target), "the worm does not go for the item");
                Assert.True(RunUntil(() => worm.State == Worm.WormState.IDLE && !target.gameObject.activeSelf), "the worm does not eat the item");
                // Only first-try trials grow the worm: trials 0, 2 and 4 add one each, so the six
                // trials add three in all.
                Assert.Equal(progress + (trial % 2 == 0 ? 1 : 0), worm.Progress);
            }
            int levelProgress = game.levelProgress;
            AssertLevelPlayed(game, "Games:FlowGame", 3, 3);
            Assert.Equal(6, levelProgress);
            PlayerDataSaver.Instance.SaveToDisk();
            WaitForFileWrites();
            // The player is rebuilt from its id and loaded from local data, so the value compared
            // comes from the saved file, with 0 if the setting is absent.
            Player saved = new Player(PlayerHandler.CurrentPlayer.playerID);
            saved.LoadLocalData();
            Assert.Equal(levelProgress, saved.progress.GetSetting(ProgressID.flowGameProgress, 0));
        }
    }
}
