using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ingame.froggame;
using QuateVia.ingame.scorebar;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class FrogGameTests : TrialGameRun
    {
        // Each trial's flowers come in from the right while the last trial's float away; the frog eats the bee of the
        // flower picked. Every trial shows its target flower with its bee, to the level's end. The level's radial score
        // bar (BaseScoreBar.Create) fills with the trials right at the first try, its red part with the wrong ones.
        [Fact]
        public void FlowersOfEachTrialComeInAndTheFrogEatsTheBee()
        {
            FrogGame game = null;
            Start("Games:FrogGame", scene =>
            {
                // The frog is only a SpriteRenderer, set into the game's "frog" field.
                var frog = new GameObject("Frog").AddComponent<SpriteRenderer>();
                new GameObject("Ground").AddComponent<ScriptGround>();
                game = Controller<FrogGame>(g =>
                {
                    Serialized(g, "frog", frog);
                    Serialized(g.GetComponent<SpriteItemFactory>(), "itemPrefab", Resources.Load<SpriteTrialObject>("ingame/froggame/Flower"));
                }, typeof(SpriteItemFactory), typeof(FrogGameItemBehaviour), typeof(FrogGameTrialBehaviour));
            });

            for (int trial = 0; trial < 6; trial++)
            {
                NextTrial(game);
                BaseTrialObject target = game.trialBehaviour.GetTargetAnswerObject();
                Assert.True(target != null && target.gameObject.activeInHierarchy, "no target flower at trial " + (trial + 1));
                Transform bee = target.transform.Find("Bee");
                Assert.True(bee.gameObject.activeSelf);
                if (trial % 2 == 1)
                    Tap(game.trialBehaviour.GetTargetAnswerObject(false).gameObject); // a wrong flower first: its bee escapes
                // After a wrong tap, the target may stay unclickable for a while, so tapping waits
                // for it.
                RunUntil(() => target.gameObject.IsClickable());
                Tap(target.gameObject);
                Assert.True(RunUntil(() => !bee.gameObject.activeSelf), "the frog does not eat the bee");
            }
            ScoreBarRadial bar = GameObject.Find("ScoreBar").GetComponentInChildren<ScoreBarRadial>();
            // A score of 3 means three trials were right at the first try.
            Assert.True(RunUntil(() => bar.GetScore() == 3));
            // 3 of 6 trials each way: the filler and the red filler are each 3 / 6 = 0.5 full.
            Assert.Equal((0.5f, 0.5f), (bar.filler.fillAmount, bar.redFiller.fillAmount));
            AssertLevelPlayed(game, "Games:FrogGame", 3, 3);
        }
    }
}
