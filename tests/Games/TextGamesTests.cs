using System.Linq;
using QuateVia.ingame;
using QuateVia.ingame.sectionpicking;
using QuateVia.ingame.segmentation;
using QuateVia.ingame.sentenceforming;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static UnityEditor.Events.UnityEventTools;

namespace QuateVia.Tests
{
    // The games played on a sentence on the GUI canvas: words picked, pins placed between letters, words put in order.
    public class TextGamesTests : TrialGameRun
    {
        // What these scenes hold alike: the GUI camera and the level's canvas, with the sentence's text on it.
        static TextMeshProUGUI Sentence(out Canvas canvas)
        {
            // Tagged so the game can find this as its GUI camera; WordPosition and SentencePanel
            // use Game.GetGUICamera() to get it.
            GameObject gui = new GameObject("GUICamera") { tag = "GUICamera" };
            gui.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = gui.AddComponent<Camera>();
            camera.orthographic = true;
            canvas = new GameObject("LevelCanvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            // With the camera at z = -10, a plane distance of 10 puts the canvas at z = 0.
            canvas.planeDistance = 10f;
            // where the camera's canvas lies: the screen in pixels, scaled to the camera's view
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            canvas.transform.position = gui.transform.position + Vector3.forward * canvas.planeDistance;
            // One canvas pixel becomes 2 * orthographicSize / Screen.height world units, so the
            // canvas is exactly as tall as the camera's view. For example, size 5 and a 1000-pixel
            // screen give 0.01, and 1000 pixels span 10 units.
            canvas.transform.localScale = Vector3.one * (2f * camera.orthographicSize / Screen.height);
            TextMeshProUGUI text = SceneObjects.Add<TextMeshProUGUI>(canvas.gameObject, "Sentence");
            // The text box is in canvas pixels and is wide enough to keep a sentence on one or two
            // lines.
            text.rectTransform.sizeDelta = new Vector2(1000f, 200f);
            return text;
        }

        // A button of the scene, with its wiring.
        static Button SceneButton(GameObject parent, string name, UnityAction onClick)
        {
            Button button = SceneObjects.Add<Button>(parent, name);
            // Marks the button so the test robot may click it.
            button.gameObject.AddComponent<TestRobotClickable>();
            // A persistent listener, as the scene's serialized wiring would hold it, not one added
            // at run time.
            AddPersistentListener(button.onClick, onClick);
            return button;
        }

        static ParticleSystem Particles(string name) => new GameObject(name).AddComponent<ParticleSystem>();

        // A player's click on a point of the text, as the event system hands it on.
        static void ClickText(TMP_Text text, Vector2 screenPosition) =>
            ExecuteEvents.Execute(text.gameObject, new PointerEventData(EventSystem.current) { position = screenPosition }, ExecuteEvents.pointerClickHandler);

        // The screen position of a word of the text.
        static Vector2 WordPosition(TMP_Text text, int word)
        {
            // This takes the word's first character, so the point falls inside the word. The
            // text's textInfo must already be generated, and word must be below its word count.
            TMP_CharacterInfo first = text.textInfo.characterInfo[text.textInfo.wordInfo[word].firstCharacterIndex];
            // Character bounds are in the text's local space: first to world space, then to the
            // screen through the GUI camera.
            return Game.GetGUICamera().WorldToScreenPoint(text.transform.TransformPoint((first.bottomLeft + first.topRight) / 2f));
        }

        // Segmentation: the sentence without its spaces; a pin is put between two letters by a click; applied, wrong
        // pins fly back, and right pins everywhere end the trial, showing the sentence until the continue button.
        [Fact]
        public void SegmentationPinsTheSpaces()
        {
            SegmentationTask game = null;
            Start("Reading:Segmentation", scene => game = Controller<SegmentationTask>(g =>
            {
                InBackgroundScene(g);
                g.trialText = Sentence(out g.levelCanvas);
                Pin pin = Resources.Load<Pin>("ingame/segmentation/Pin");
                // The pin container is created under the canvas, with its fields set before it
                // wakes.
                g.pinContainer = GameRun.SceneObject<PinContainer>("PinContainer", c =>
                {
                    c.pinPrefab = pin;
                    c.segmentationModule = g;
                    c.particles = Particles("PinParticles");
                }, g.levelCanvas.transform).transform;
                g.wordClickListener = g.trialText.gameObject.AddComponent<WordClickListener>();
                g.wordClickListener.segmentationModule = g;
                g.wordClickListener.pinContainer = g.pinContainer.GetComponent<PinContainer>();
                g.wordClickListener.pinPrefab = pin;
                g.applyButton = SceneButton(g.levelCanvas.gameObject, "Apply", g.ApplyPins);
                // The continue button starts hidden; the trial's end shows it, and the test waits
                // for that.
                Serialized(g, "continueFinishingButton", SceneButton(g.levelCanvas.gameObject, "Continue", g.ContinueFinishingTrial)).gameObject.SetActive(false);
                g.highlightParticles = Particles("Highlight");
                g.smokeParticles = Particles("Smoke");
            }, typeof(SentenceItemBehaviour), typeof(SegmentationTrialBehaviour)));

            // Two trials: the second first tries a wrong pin, then places the right ones.
            for (int trial = 0; trial < 2; trial++)
            {
                NextTrial(game);
                string sentence = game.activeTrial.Items[0].RichText;
                Assert.Equal(sentence.Replace(" ", ""), game.trialText.text);
                if (trial == 1)
                {
                    // a pin inside the first word
                    TMP_CharacterInfo letter = game.trialText.textInfo.characterInfo[1];
                    ClickText(game.trialText, Game.GetGUICamera().WorldToScreenPoint(game.trialText.transform.TransformPoint(new Vector3(letter.topRight.x, (letter.bottomLeft.y + letter.topRight.y) / 2f, 0f))));
                    // The click placed exactly one pin.
                    Pin wrong = game.pins.Single();
                    // As after the right pins below, one frame so the apply button can take the
                    // click.
                    PlayerLoop.RunFrame();
                    Assert.True(SimulatedInput.ClickUI(game.applyButton.gameObject));
                    // Applying removes the wrong pin from the list at once; its object is
                    // destroyed only after it has flown back.
                    Assert.Empty(game.pins);
                    // Once the pin's object is destroyed, Unity's == reports it as null.
                    Assert.True(RunUntil(() => wrong == null), "the wrong pin does not fly back");
                }
                // the pins where the spaces were, at the points the game's test robot finds
                for (int pin = 0; pin < 5 && game.GetRobotClickPosition(out GameObject text, out Vector3 point) && text == game.trialText.gameObject; pin++)
                    ClickText(game.trialText, point);
                // One pin for each space of the sentence.
                Assert.Equal(sentence.Count(c => c == ' '), game.pins.Count);
                PlayerLoop.RunFrame(); // the apply button turns on
                Assert.True(SimulatedInput.ClickUI(game.applyButton.gameObject));
                // With no value, Serialized reads the private field back.
                GameObject next = ((Button)Serialized(game, "continueFinishingButton")).gameObject;
                Assert.True(RunUntil(() => next.activeSelf), "no continue button");
                // Once the pins are right, the spaces come back.
                Assert.Equal(sentence, game.trialText.text);
                Assert.True(SimulatedInput.ClickUI(next));
            }
            AssertLevelPlayed(game, "Reading:Segmentation", 1, 1);
        }

        // Sentence forming: the word cards are clicked into the sentence's holders, then the sentence applied; wrong
        // words turn red and go back, and a sentence got wrong is given again.
        [Fact]
        public void SentenceFormedFromWordCards()
        {
            SentenceForming game = null;
            Start("Reading:SentenceForming", scene => game = Controller<SentenceForming>(g =>
            {
                InBackgroundScene(g);
                Sentence(out Canvas canvas);
                GameObject panelObject = new GameObject("SentencePanel", typeof(RectTransform));
                // The panel stays inactive while its private fields are set, so it wakes with them
                // when it is turned on below.
                panelObject.SetActive(false);
                panelObject.transform.SetParent(canvas.transform, false);
                SentencePanel panel = panelObject.AddComponent<SentencePanel>();
                Serialized(panel, "guiCam", Game.GetGUICamera());
                Serialized(panel, "thoughtBubbles", new[] { SceneObjects.Add<Image>(panelObject, "Bubble").gameObject });
                Serialized(panel, "speechBubbleArrow", SceneObjects.Child(panelObject, "Arrow"));
                Serialized(panel, "whooshSource", panelObject.AddComponent<AudioSource>());
                panel.sentenceLayout = SceneObjects.Add<UnityEngine.UI.Extensions.FlowLayoutGroup>(panelObject, "Sentence");
                panel.itemsHolder = (RectTransform)SceneObjects.Child(panelObject, "Words").transform;
                panelObject.SetActive(true);
                var cards = g.GetComponent<SentenceItemFactory>();
                cards.sentencePanel = panel;
                cards.wordHoldersPool = new GameObject("WordHolders").transform;
                Serialized(cards, "wordHolderPrefab", Resources.Load<GameObject>("ingame/sentenceforming/WordHolder"));
                Serialized(cards, "itemsCamera", Game.GetGUICamera());
                Serialized(cards, "itemsGroup", panel.itemsHolder.gameObject.AddComponent<CanvasGroup>());
                Serialized(cards, "activeTrialItemsHolder", panel.itemsHolder);
                Serialized(cards, "itemPrefab", Resources.Load<UITrialObject>("ingame/sentenceforming/WordCard"));
                Serialized(g.GetComponent<SentenceTrialBehaviour>(), "sentencePanel", panel);
                Serialized(g, "sentencePanel", panel);
                g.forwardButton = SceneButton(canvas.gameObject, "Forward", g.ApplySentence).gameObject;
            }, typeof(SentenceItemFactory), typeof(SentenceItemBehaviour), typeof(SentenceTrialBehaviour)));
            // Every applied sentence, as its words and whether it was right.
            var sentences = new System.Collections.Generic.List<(string, bool)>();
            game.itemBehaviour.itemEvents.TrialSelectedEvent += (words, correct) => sentences.Add((words, correct));

            for (int trial = 0; trial < 3; trial++)
            {
                NextTrial(game);
                string model = game.activeTrial.Items.Single(i => i.itemType == QuateVia.adaptation.ItemType.MODEL).PlainText;
                if (trial == 1)
                {
                    // Clicking a distractor first makes this trial's sentence wrong once Fill adds
                    // the right words around it.
                    var distractor = game.trialItemFactory.activeTrialObjects.First(o => o.Item.itemType == QuateVia.adaptation.ItemType.DISTRACTOR);
                    Assert.True(SimulatedInput.ClickUI(distractor.gameObject));
                    Fill(game);
                    Assert.False(sentences.Last().Item2);
                    // The wrong card's text no longer sits in its holder.
                    Assert.True(RunUntil(() => !((SentenceTrialObject)distractor).draggableText.InPlace), "the wrong word does not go back");
                }
                Fill(game);
                Assert.Equal((model, true), sentences.Last());
            }
            AssertLevelPlayed(game, "Reading:SentenceForming", 1, 1); // the sentence given again is a second try, not counted
        }

        // The right card for each free holder of the sentence, then the forward button.
        static void Fill(BaseTrialGame game)
        {
            // GetTargetAnswerObject gives null once no holder is free; each click fills one
            // holder.
            for (BaseTrialObject card; (card = game.trialBehaviour.GetTargetAnswerObject()) != null; )
                Assert.True(SimulatedInput.ClickUI(card.gameObject));
            // The forward button turns on only once the sentence is full.
            Assert.True(RunUntil(() => game.forwardButton.activeSelf), "no forward button");
            Assert.True(SimulatedInput.ClickUI(game.forwardButton));
        }

        // What the section picking scene holds: the game, the sentence with its pick handler, the shipped word cross, the
        // apply and continue buttons (which the test robot may click) and the test robot that the scene names.
        internal static SectionPicking SectionPickingScene() => Controller<SectionPicking>(g =>
        {
            InBackgroundScene(g);
            g.trialText = Sentence(out g.levelCanvas);
            // Clicks on the sentence reach the game's OnClick through the handler's persistent
            // event.
            SectionPickHandler picks = g.trialText.gameObject.AddComponent<SectionPickHandler>();
            AddPersistentListener(picks.clickEvent, g.OnClick);
            Serialized(g, "sectionPickHandler", picks);
            g.wordCrossPrefab = Resources.Load<Image>("ingame/sectionpicking/WordCross");
            g.applyButton = SceneButton(g.levelCanvas.gameObject, "Apply", g.ApplySentence);
            Serialized(g, "continueFinishingButton", SceneButton(g.levelCanvas.gameObject, "Continue", g.ContinueFinishingTrial)).gameObject.SetActive(false);
            g.highlightParticles = Particles("Highlight");
            Serialized(g, "smoke", Particles("Smoke"));
            Serialized(g, "testRobotPrefab", Resources.Load<TextClickingRobot>("ingame/sectionpicking/TextClickingRobot"));
        }, typeof(SentenceItemBehaviour), typeof(TextClickingTrialBehaviour));

        // Section picking: the marked words are picked from the sentence and applied; a wrong pick is cleared, and the
        // trial ends with the sentence shown without the marked words until the continue button.
        [Fact]
        public void SectionPickingMarksTheWords()
        {
            SectionPicking game = null;
            Start("Reading:SectionPicking", scene => game = SectionPickingScene());
            var selections = new System.Collections.Generic.List<(string, bool)>();

            for (int trial = 0; trial < 2; trial++)
            {
                NextTrial(game);
                // Subscribed only once; adding the handler on every trial would record each
                // selection twice.
                if (trial == 0) game.itemBehaviour.itemEvents.TrialSelectedEvent += (words, correct) => selections.Add((words, correct));
                // Words split on single spaces; the marked ones carry '*'.
                string[] words = game.activeTrial.Items[0].RichText.Split(' ');
                // The shown sentence is the item's text without the stars.
                Assert.Equal(string.Join(" ", words).Replace("*", ""), game.trialText.text);
                if (trial == 1)
                {
                    // The first word is clicked as a wrong pick, and it is reported unmarked.
                    ClickText(game.trialText, WordPosition(game.trialText, 0));
                    Assert.True(SimulatedInput.ClickUI(game.applyButton.gameObject));
                    Assert.Equal((words[0], false), selections.Last());
                }
                // WordPosition counts words as TextMeshPro does, so this only hits the marked
                // words if that numbering matches the space split.
                var marked = Enumerable.Range(0, words.Length).Where(w => words[w].Contains("*")).ToList();
                foreach (int word in marked)
                    ClickText(game.trialText, WordPosition(game.trialText, word));
                Assert.True(SimulatedInput.ClickUI(game.applyButton.gameObject));
                // The marked words joined by '|', with stars, commas and periods trimmed. For
                // example, "a *cat*, *sat*." gives "cat|sat".
                Assert.Equal((string.Join("|", marked.Select(w => words[w].Trim('*', ',', '.'))), true), selections.Last());
                GameObject next = ((Button)Serialized(game, "continueFinishingButton")).gameObject;
                Assert.True(RunUntil(() => next.activeSelf), "no continue button");
                // Once the trial ends, the first marked word is gone from the shown text.
                Assert.DoesNotContain(words[marked[0]].Trim('*', ',', '.'), game.trialText.text.Split(' ', ',', '.'));
                Assert.True(SimulatedInput.ClickUI(next));
            }
            AssertLevelPlayed(game, "Reading:SectionPicking", 1, 1);
        }
    }
}
