using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ingame.memorytaskcolours;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class MemoryTaskColoursTests : TrialGameRun
    {
        // The memory span test: the lit blocks are clicked in their order, then the flower ends the trial; the order
        // clicked is logged. Two wrong trials in a row end the level.
        [Fact]
        public void BlocksClickedInOrderThenTheFlower()
        {
            MemoryTaskColours game = null;
            GameObject flower = null;
            Start("Tests:MemorySpan", scene =>
            {
                flower = new GameObject("Flower");
                // The collider of radius 0.5 at (0.8, -0.8) gives the taps something to hit.
                flower.transform.position = new Vector3(0.8f, -0.8f, 0f);
                flower.AddComponent<CircleCollider2D>().radius = 0.5f;
                game = Controller<MemoryTaskColours>(g =>
                {
                    g.flowerButton = flower;
                    Serialized(g.GetComponent<SpriteItemFactory>(), "itemPrefab", Resources.Load<TrialColorObject>("ingame/memorytaskcolours/ColorBlock"));
                }, typeof(SpriteItemFactory), typeof(MemoryTaskItemBehaviour), typeof(MemoryTaskTrialBehaviour));
            });
            var selections = new List<(string, bool)>();
            NextTrial(game);
            // Each entry is the order logged for a trial and whether it was right.
            game.itemBehaviour.itemEvents.TrialSelectedEvent += (order, correct) => selections.Add((order, correct));

            // the lit blocks in their order, once the instruction has played them, then the flower
            RunUntil(() => !((MemoryTaskTrialBehaviour)game.trialBehaviour).IsPlayingInstruction);
            // Items with a correctOrder below 0 are not lit. The rest are tapped in ascending
            // order.
            var lit = game.activeTrial.Items.Cast<TrialItemWithOrder>().Where(i => i.correctOrder >= 0).OrderBy(i => i.correctOrder).ToList();
            foreach (TrialItemWithOrder item in lit)
                Tap(Block(game, item));
            Tap(flower);
            NextTrial(game);
            // The logged order is the lit items' logging names joined by "|", marked right.
            Assert.Equal((string.Join("|", lit.Select(i => i.loggingName)), true), selections.Single());

            // then three trials ended with the flower before a block: wrong; the second wrong in a row ends the level
            for (int trial = 0; trial < 3; trial++)
            {
                RunUntil(() => !((MemoryTaskTrialBehaviour)game.trialBehaviour).IsPlayingInstruction);
                Tap(flower);
                // No NextTrial after the third wrong trial: the second wrong in a row has ended
                // the level.
                if (trial < 2) NextTrial(game);
            }
            // A trial ended with the flower before any block logs an empty order, marked wrong.
            Assert.Equal((string.Empty, false), selections.Last());
            // One right trial and three wrong ones.
            AssertLevelPlayed(game, "Tests:MemorySpan", 1, 3);
        }

        static GameObject Block(BaseTrialGame game, TrialItem item) =>
            game.trialItemFactory.activeTrialObjects.Single(o => o.Item == item).gameObject;
    }
}
