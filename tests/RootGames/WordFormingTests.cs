using System.Linq;
using QuateVia.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class WordFormingTests : GameRun
    {
        // The scene's letter block prefab (its 2D parts) and answer slot prefab.
        static WordFormingItem BlockPrefab()
        {
            GameObject block = RootGameScenes.Prefab("Block", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(SpringJoint2D), typeof(BoxCollider2D));
            block.GetComponent<SpriteRenderer>().sprite = RootGameScenes.Art;
            RootGameScenes.Part(block, "Text", typeof(MeshRenderer), typeof(TextMeshPro));
            var item = block.AddComponent<WordFormingItem>();
            item.rb2D = block.GetComponent<Rigidbody2D>();
            item.joint2D = block.GetComponent<SpringJoint2D>();
            item.coll2D = block.GetComponent<BoxCollider2D>();
            return item;
        }

        static GameObject SlotPrefab()
        {
            GameObject slot = RootGameScenes.Prefab("EmptySlot", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Slot));
            slot.GetComponent<SpriteRenderer>().sprite = RootGameScenes.Art;
            return slot;
        }

        [Fact]
        public void LettersClickedIntoSlotsFormTheWord()
        {
            var player = ChooseNewPlayer();
            BaseWritingGame game = null;
            StartLevel(Level("Words:WordForming1"), scene =>
            {
                SceneObjects.MainCamera();
                var controller = new GameObject("GameController") { tag = "GameController" };
                controller.SetActive(false);
                controller.AddComponent<WordFormingTrialBehaviour>();
                controller.AddComponent<WordFormingItemBehaviour>();
                var factory = controller.AddComponent<SpriteItemFactory>();
                Serialized(factory, "itemPrefab", BlockPrefab());
                factory.baseSprite = RootGameScenes.Art;
                game = controller.AddComponent<BaseWritingGame>();
                game.emptySlotPrefab = SlotPrefab();
                RootGameScenes.WithBackgroundScene(game, BackgroundScene.Park);
                controller.SetActive(true);
            });
            Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.AllowInteraction));
            WordFormingItem Block(string text) => game.trialItemFactory.activeTrialObjects.OfType<WordFormingItem>().Single(b => b.Item.PlainText == text);
            string word = game.activeTrial.firstTarget.PlainText;
            string first = word.Substring(0, 2), second = word.Substring(2);

            // a click (down and up in place) puts the block in the first free slot, where its spring joint holds it
            WordFormingItem block = Block(second);
            Click(block.gameObject);
            Assert.True(RunUntil(() => game.answer[0] == block, 10));
            Assert.True(block.joint2D.enabled);
            Assert.Equal((Vector2)game.answerSlots[0].transform.position, block.joint2D.connectedAnchor);

            // a block dragged onto a slot drops in it; the word is wrong, and the wrong parts go back home
            block = Block(first);
            SimulatedInput.MousePosition = Camera.main.WorldToScreenPoint(block.transform.position);
            SimulatedInput.PressMouse();
            PlayerLoop.Run(2);
            Assert.True(block.joint2D.enabled); // the joint follows the pointer
            block.transform.position = game.answerSlots[1].transform.position; // where the joint pulls the block
            SimulatedInput.MousePosition = Camera.main.WorldToScreenPoint(block.transform.position);
            PlayerLoop.Run(2);
            SimulatedInput.ReleaseMouse();
            Assert.True(RunUntil(() => game.trialResult == TrialResult.Wrong, 10));
            Assert.True(RunUntil(() => game.AllowInteraction && game.answer.All(a => a == null)));

            // right, then the next word
            while (!game.levelEnded)
            {
                Assert.True(RunUntil(() => game.levelEnded || game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.AllowInteraction));
                if (game.levelEnded) break;
                Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);
                PlayerLoop.Run(3);
            }
            Assert.Equal(1, game.correctTrialsInLevel);
            Assert.Equal(1, game.wrongTrialsInLevel);
            Assert.True(player.playedLevels.IsPassed("Words:WordForming1"));
        }
    }
}
