using System.Linq;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class WordFormingTests : GameRun
    {
        // What the word-forming scene holds: the game with its item factory (the shipped letter block) and the shipped
        // slot prefab, and the background scene it names.
        internal static BaseWritingGame WordFormingScene()
        {
            SceneObjects.MainCamera();
            var controller = new GameObject("GameController") { tag = "GameController" };
            // The object stays inactive while its components are added and filled in, so their
            // Awake and OnEnable run only at SetActive(true), after every field is set.
            controller.SetActive(false);
            controller.AddComponent<WordFormingTrialBehaviour>();
            controller.AddComponent<WordFormingItemBehaviour>();
            var factory = controller.AddComponent<SpriteItemFactory>();
            Serialized(factory, "itemPrefab", Resources.Load<WordFormingItem>("ingame/wordforming/LetterBlock"));
            factory.baseSprite = RootGameScenes.Art;
            BaseWritingGame game = controller.AddComponent<BaseWritingGame>();
            game.emptySlotPrefab = Resources.Load<GameObject>("ingame/wordforming/EmptySlot");
            RootGameScenes.WithBackgroundScene(game, BackgroundScene.Park);
            controller.SetActive(true);
            return game;
        }

        [Fact]
        public void LettersClickedIntoSlotsFormTheWord()
        {
            var player = ChooseNewPlayer();
            BaseWritingGame game = null;
            StartLevel(Level("Words:WordForming1"), scene => game = WordFormingScene());
            Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.AllowInteraction));
            WordFormingItem Block(string text) => game.trialItemFactory.activeTrialObjects.OfType<WordFormingItem>().Single(b => b.Item.PlainText == text);
            string word = game.activeTrial.firstTarget.PlainText;
            // The level's words need at least two letters, since Substring(2) throws on fewer.
            // Each part must also be a block of its own, because Block throws unless exactly one
            // block shows the text. A word "abcd" gives "ab" and "cd".
            string first = word.Substring(0, 2), second = word.Substring(2);

            // a click (down and up in place) puts the block in the first free slot, where its spring joint holds it
            WordFormingItem block = Block(second);
            Click(block.gameObject);
            Assert.True(RunUntil(() => game.answer[0] == block, 10));
            Assert.True(block.joint2D.enabled);
            // The anchor is the slot's world position, taken in 2D.
            Assert.Equal((Vector2)game.answerSlots[0].transform.position, block.joint2D.connectedAnchor);

            // a block dragged onto a slot drops in it; the word is wrong, and the wrong parts go back home
            block = Block(first);
            SimulatedInput.MousePosition = Camera.main.WorldToScreenPoint(block.transform.position);
            SimulatedInput.PressMouse();
            // Two frames with the button held let the press register and the drag start before the
            // pointer moves.
            PlayerLoop.Run(2);
            Assert.True(block.joint2D.enabled); // the joint follows the pointer
            // The block is placed by hand so the drop finds it over the slot without waiting for
            // the physics to pull it there.
            block.transform.position = game.answerSlots[1].transform.position; // where the joint pulls the block
            SimulatedInput.MousePosition = Camera.main.WorldToScreenPoint(block.transform.position);
            PlayerLoop.Run(2);
            SimulatedInput.ReleaseMouse();
            Assert.True(RunUntil(() => game.trialResult == TrialResult.Wrong, 10));
            Assert.True(RunUntil(() => game.AllowInteraction && game.answer.All(a => a == null)));

            // right, then the next word
            while (!game.levelEnded)
            {
                // The level end is checked first: after the last trial no trial becomes active
                // again, and the wait would time out.
                Assert.True(RunUntil(() => game.levelEnded || game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.AllowInteraction));
                if (game.levelEnded) break;
                Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);
                PlayerLoop.Run(3);
            }
            // The wrong answer above and one right answer are all this level takes to be passed.
            Assert.Equal(1, game.correctTrialsInLevel);
            Assert.Equal(1, game.wrongTrialsInLevel);
            Assert.True(player.playedLevels.IsPassed("Words:WordForming1"));
        }

        // The worm swims to the item it is told to eat, eats it, and grows a tail part for a right item; a wrong one
        // gives no progress. While idle it follows the pointer.
        [Fact]
        public void WormEatsItemsAndGrows()
        {
            Camera camera = SceneObjects.MainCamera();
            camera.orthographicSize = 1;
            Worm worm = Object.Instantiate(Resources.Load<Worm>("ingame/flowgame/Worm"));
            var states = new System.Collections.Generic.List<Worm.WormState>();
            // Every state entered is recorded, so the order of states can be checked and not only
            // the last one.
            worm.stateHandler += (w, from, to) => states.Add(to);

            BaseTrialObject Food(float x)
            {
                GameObject food = new GameObject("Food", typeof(SpriteRenderer));
                food.SetLogicalPosition(x, 0.4f);
                return food.AddComponent<SpriteTrialObject>();
            }
            worm.EatItem(Food(0.6f), true, Worm.WORM_GROWTH_RATE);
            Assert.True(RunUntil(() => worm.State == Worm.WormState.IDLE, 600));
            Assert.Equal(new[] { Worm.WormState.EATING, Worm.WormState.EATEN, Worm.WormState.IDLE }, states);
            // A right item adds the growth rate given to EatItem to the progress, and adds one
            // tail part.
            Assert.Equal(Worm.WORM_GROWTH_RATE, worm.Progress);
            Assert.Equal(1, worm.TailLength);

            // A wrong item with zero growth leaves the progress at one growth rate.
            worm.EatItem(Food(-0.6f), false, 0);
            // Waiting for EATEN first shows that the wrong item is eaten too before the worm goes
            // idle.
            Assert.True(RunUntil(() => worm.State == Worm.WormState.EATEN, 600));
            Assert.True(RunUntil(() => worm.State == Worm.WormState.IDLE, 600));
            Assert.Equal(Worm.WORM_GROWTH_RATE, worm.Progress);

            // idle, it heads for the pointer
            SimulatedInput.MousePosition = new Vector2(Screen.width, Screen.height * 0.5f);
            float before = worm.gameObject.GetLogicalPositionX();
            PlayerLoop.RunSeconds(2);
            Assert.True(worm.gameObject.GetLogicalPositionX() > before + 0.2f);
        }

        // A draggable UI button follows the pointer while dragged and tells when it is dropped; a drag is no click,
        // a press and release in place is.
        [Fact]
        public void DraggableButtonFollowsThePointer()
        {
            Camera camera = SceneObjects.MainCamera();
            Object.Instantiate(Resources.Load<GameObject>("GUI/EventSystem"));
            Canvas canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.GraphicRaycaster)).GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera; // the sticker book's canvas, seen by the main camera
            canvas.worldCamera = camera;
            GameObject button = SceneObjects.Child(canvas.gameObject, "Sticker");
            button.AddComponent<UnityEngine.UI.Image>();
            var draggable = button.AddComponent<uGUIDraggableButton>();
            int clicks = 0, drops = 0, begins = 0;
            draggable.onClick.AddListener(() => clicks++);
            draggable.OnDragBegin.AddListener(() => begins++);
            draggable.OnDrop.AddListener(() => drops++);
            PlayerLoop.Run(1);

            Vector2 start = RectTransformUtility.WorldToScreenPoint(camera, button.transform.position);
            SimulatedInput.MousePosition = start;
            SimulatedInput.PressMouse();
            // One frame with the button down before moving, so the press is taken at the button's
            // own place.
            PlayerLoop.Run(1);
            foreach (Vector2 pointer in new[] { new Vector2(20, 20), new Vector2(50, 40), new Vector2(80, 60) })
            {
                SimulatedInput.MousePosition = start + pointer;
                PlayerLoop.Run(1);
            }
            SimulatedInput.ReleaseMouse();
            PlayerLoop.Run(2);
            // The drag began once and dropped once, and the release after a drag counted as no
            // click.
            Assert.Equal((1, 1, 0), (begins, drops, clicks));
            // it kept its place under the pointer from where the drag began (20, 20)
            Vector2 moved = RectTransformUtility.WorldToScreenPoint(camera, button.transform.position) - start;
            // The button moved with the pointer from (20, 20) to (80, 60): (80, 60) − (20, 20) =
            // (60, 40), within 0.01 pixels.
            Assert.True((moved - new Vector2(60, 40)).magnitude < 0.01f);

            // A press and release in place, where the button now is, counts as its first click.
            SimulatedInput.ClickMouse(start + moved);
            PlayerLoop.Run(3);
            Assert.Equal((1, 1, 1), (begins, drops, clicks));
        }
    }
}
