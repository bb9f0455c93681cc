using System;
using System.Linq;
using QuateVia.ingame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.imagetrial;
using QuateVia.ingame.karaoke;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    // The reading games: a text to read, then a question whose answers are UI buttons made from the answer prefab.
    public class ReadingGamesTests : TrialGameRun
    {
        // The scene's question panel: its text, and the container of the answers that its factory makes.
        static TMP_Text QuestionPanel(string name, UIItemFactory factory, string answerPrefab, out GameObject panel)
        {
            // The panel starts inactive; the tests tell from activeSelf when the game shows it.
            panel = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            panel.SetActive(false);
            CanvasGroup answers = SceneObjects.Add<CanvasGroup>(panel, "Answers");
            Serialized(factory, "itemsGroup", answers);
            Serialized(factory, "activeTrialItemsHolder", answers.transform);
            Serialized(factory, "itemPrefab", Resources.Load<UITrialObject>(answerPrefab));
            return SceneObjects.Add<TextMeshProUGUI>(panel, "Text");
        }

        // What the scenes of the games that show a text and then ask about it hold alike (the same fields): the dialog
        // and image question panels with their answers' factories, whose objects the game turns on by the trial type.
        static void QuestionPanels(BaseTrialGame game)
        {
            // Field names are built from the kind, as in "dialogTrials" and "imageTrials".
            foreach (var (kind, prefab) in new[] { ("dialog", "dialoguegame/DialogueAnswer"), ("image", "imagetrial/ImageAnswer") })
            {
                GameObject trials = new GameObject(kind + "Trials");
                // The factory's object starts off; the game turns it on by the trial type.
                trials.SetActive(false);
                UIItemFactory factory = trials.AddComponent<UIItemFactory>();
                Serialized(game, kind + "Trials", factory);
                // The text field names differ from the kind: "dialogueText" for dialog,
                // "imageText" for image.
                Serialized(game, kind == "dialog" ? "dialogueText" : "imageText", QuestionPanel(kind, factory, "ingame/" + prefab, out GameObject panel));
                Serialized(game, kind == "dialog" ? "dialogContainer" : "imageSelection", panel);
            }
        }

        // The text is shown (showing) for as long as the player's reading speed gives for it, then the question follows.
        static void ShownThenQuestion(Func<bool> showing, TMP_Text text, GameObject question, float questionDelay = 0f)
        {
            Assert.True(RunUntil(showing), "the text is not shown");
            Assert.False(question.activeSelf, "the question shows before the text");
            // When the text first showed; the shown time is measured from here.
            float shown = Time.time;
            // Fills textInfo now, so the character and word counts are current before the next
            // render.
            text.ForceMeshUpdate();
            // The show time that the reading speed gives for this text's character and word
            // counts.
            float expected = new ReadingSpeedAjuster().GetValue(text.textInfo.characterCount, text.textInfo.wordCount);
            Assert.True(RunUntil(() => question.activeSelf), "the question does not follow");
            Assert.False(showing());
            // Up to 0.1 s early, and up to questionDelay + 0.2 s late. With the flashlight's 0.3 s
            // delay, that is up to 0.5 s past expected.
            Assert.InRange(Time.time - shown, expected - 0.1f, expected + questionDelay + 0.2f);
        }

        // The two trials of a reading level: the text is shown, then the question is answered, the first right, the
        // second wrong (which ends the trial).
        void AnswerRightThenWrong(BaseTrialGame game, Action shown, string level, bool readingSpeed = true)
        {
            // Two trials: the first answered right, the second wrong.
            for (int trial = 0; trial < 2; trial++)
            {
                // The text and question checks run before NextTrial.
                shown();
                NextTrial(game);
                Assert.True(SimulatedInput.ClickUI(Answer(game, trial == 0).gameObject));
            }
            // One right and one wrong. The reading speed setting must then be 0.35 + 0.025 − 0.05
            // = 0.325, to three decimals.
            AssertLevelPlayed(game, level, 1, 1);
            // the reading speed went up after the right answer and down after the wrong one
            if (readingSpeed) Assert.Equal(0.35f + 0.025f - 0.05f, QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(QuateVia.player.ProgressID.AdaptiveReadingSpeed, 0f), 3);
        }

        static UITrialObject Answer(BaseTrialGame game, bool target) =>
            (UITrialObject)game.trialItemFactory.activeTrialObjects.First(o => o.Item.isTarget == target);

        // The flashing text: a 3-2-1 countdown, the text flashed for the time the player's reading speed gives, then the
        // question.
        [Fact]
        public void FlashingTextCountsDownAndFlashesTheText()
        {
            FlashingTextGame game = FlashingText("Reading:FlashingText", out TMP_Text text, out GameObject countdown);
            Assert.True(RunUntil(() => countdown.activeInHierarchy));
            // The countdown opens at "3" with the text still hidden, and runs down to "1".
            Assert.Equal("3", countdown.GetComponentInChildren<TMP_Text>().text);
            Assert.False(text.gameObject.activeSelf);
            Assert.True(RunUntil(() => countdown.GetComponentInChildren<TMP_Text>().text == "1"));
            // In this level the question is the dialog panel.
            AnswerRightThenWrong(game, () => ShownThenQuestion(() => text.gameObject.activeInHierarchy, text, (GameObject)Serialized(game, "dialogContainer")), "Reading:FlashingText");
        }

        // Image trials: the question's answers are pictures (the image answer prefab), chosen by a click.
        [Fact]
        public void ImageTrialsAnsweredByPicture()
        {
            FlashingTextGame game = FlashingText("Reading:FlashingTextImages", out _, out _);
            // Image levels ask their question in the image panel, not the dialog one.
            GameObject question = (GameObject)Serialized(game, "imageSelection");
            for (int trial = 0; trial < 2; trial++)
            {
                Assert.True(RunUntil(() => question.activeSelf));
                NextTrial(game);
                var answer = (ImageTrialObject)Answer(game, trial == 0);
                // The sprite is named after the last path segment of Image, so "a/b/cat" gives
                // "cat".
                Assert.Equal(answer.Item.Image.Substring(answer.Item.Image.LastIndexOf('/') + 1), answer.itemImage.sprite.name);
                // Picture answers hide their text.
                Assert.False(answer.text.gameObject.activeSelf);
                Assert.True(SimulatedInput.ClickUI(answer.gameObject));
                Assert.True(RunUntil(() => !question.activeSelf));
            }
            AssertLevelPlayed(game, "Reading:FlashingTextImages", 1, 1);
        }

        FlashingTextGame FlashingText(string level, out TMP_Text text, out GameObject countdown)
        {
            FlashingTextGame game = null;
            TMP_Text trialText = null;
            GameObject countdownPanel = null;
            Start(level, scene => game = Controller<FlashingTextGame>(g =>
            {
                InBackgroundScene(g);
                QuestionPanels(g);
                GameObject panel = new GameObject("TrialPanel", typeof(RectTransform));
                Serialized(g, "trialPanel", panel);
                Serialized(g, "trialText", trialText = SceneObjects.Add<TextMeshProUGUI>(panel, "Text"));
                Serialized(g, "countdownPanel", countdownPanel = SceneObjects.Child(panel, "Countdown"));
                Serialized(g, "countdownImage", countdownPanel.AddComponent<Image>());
                Serialized(g, "countDownText", SceneObjects.Add<TextMeshProUGUI>(countdownPanel, "Number"));
                // The trial panel starts off; the game shows it.
                panel.SetActive(false);
            }, typeof(DialogueItemBehaviour), typeof(BaseTrialBehaviour)));
            // An out parameter cannot be used inside a lambda, so the objects go through locals
            // and are copied out after Start.
            text = trialText;
            countdown = countdownPanel;
            return game;
        }

        // The flashlight: the spotlight sweeps the text on the wall at the player's reading speed, the camera and the
        // avatar with it; then the question.
        [Fact]
        public void FlashlightSweepsTheTextOnTheWall()
        {
            FlashlightGame game = null;
            TextMeshPro wall = null;
            Light spot = null;
            Start("Reading:Flashlight", scene => game = Controller<FlashlightGame>(g =>
            {
                QuestionPanels(g);
                wall = new GameObject("WallText").AddComponent<TextMeshPro>();
                wall.gameObject.AddComponent<TextContainer>();
                // The light target starts disabled.
                MoveLightTarget light = GameRun.SceneObject<MoveLightTarget>("LightTarget", t => t.enabled = false);
                // Adds a persistent listener so MovementFinished is called when the light target
                // finishes.
                UnityEditor.Events.UnityEventTools.AddPersistentListener(light.finishedListener, g.MovementFinished);
                spot = GameRun.SceneObject<Light>("Spotlight", l => l.enabled = false);
                GameObject avatar = new GameObject("Avatar", typeof(Rigidbody));
                SceneObjects.Child(avatar, "Model").AddComponent<Animator>();
                GameObject ground = new GameObject("Ground", typeof(MeshRenderer));
                // Stretched to 10 units wide.
                ground.transform.localScale = new Vector3(10f, 1f, 1f);
                // Empty objects; only their names are set.
                foreach (string name in new[] { "PlayerLookTarget", "Halo", "FlashlightIKPosition" }) new GameObject(name);
                Serialized(g, "wallText", wall);
                Serialized(g, "lightTarget", light);
                Serialized(g, "spotLight", spot);
                Serialized(g, "sceneAvatar", avatar.transform);
                Serialized(g, "ground", ground.transform);
                // Serialized hands back the value it set, typed, so its followTarget can be set in
                // the same line.
                Serialized(g, "playerFollow", avatar.AddComponent<AvatarMover>()).followTarget = light.transform;
                Serialized(g, "spotlightFollow", spot.gameObject.AddComponent<FollowTransform>()).followTarget = light.transform;
                Serialized(g, "cameraFollow", Camera.main.gameObject.AddComponent<FollowTransform>()).followTarget = light.transform;
            }, typeof(DialogueItemBehaviour), typeof(BaseTrialBehaviour)));
            // The flashlight may show its question up to 0.3 s later than the reading time, on top
            // of the usual margin.
            AnswerRightThenWrong(game, () => ShownThenQuestion(() => spot.enabled, wall, (GameObject)Serialized(game, "dialogContainer"), 0.3f), "Reading:Flashlight");
        }

        // Karaoke: the sentence is read aloud, each word highlighted from its pause time on, then the question.
        [Fact]
        public void KaraokeHighlightsEachWordAsTheAudioPassesIt()
        {
            Karaoke game = null;
            TMP_Text text = null;
            Start("Reading:Karaoke", scene => game = Controller<Karaoke>(g =>
            {
                InBackgroundScene(g);
                QuestionPanels(g);
                GameObject panel = new GameObject("TrialPanel", typeof(RectTransform));
                Serialized(g, "trialPanel", panel);
                Serialized(g, "trialText", text = SceneObjects.Add<TextMeshProUGUI>(panel, "Text"));
            }, typeof(DialogueItemBehaviour), typeof(BaseTrialBehaviour)));
            // the word lit, given by the colour of its first letter
            int Lit() => Enumerable.Range(0, text.textInfo.wordCount).SingleOrDefault(w =>
                text.textInfo.meshInfo[0].colors32[text.textInfo.characterInfo[text.textInfo.wordInfo[w].firstCharacterIndex].vertexIndex].Equals((Color32)game.highlightColor), -1);
            // Lit() is -1 when no word has the highlight colour, and it throws if more than one
            // has it.
            AnswerRightThenWrong(game, () =>
            {
                Assert.True(RunUntil(() => text.gameObject.activeInHierarchy && Lit() == 0), "the first word is not lit");
                Assert.False(((GameObject)Serialized(game, "dialogContainer")).activeSelf, "the question shows before the text");
                // The part of RichText after the first '|' holds the comma-separated pause times.
                // The invariant culture makes '.' the decimal point whatever the machine's locale.
                float[] pauses = game.activeTrial.Items[0].RichText.Split('|')[1].Split(',').Select(p => float.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                float start = Time.time;
                Assert.True(RunUntil(() => Lit() == 1));
                // The second word must light within 0.05 s before and 0.1 s after the first pause
                // time.
                Assert.InRange(Time.time - start, pauses[0] - 0.05f, pauses[0] + 0.1f);
                Assert.True(RunUntil(() => ((GameObject)Serialized(game, "dialogContainer")).activeSelf));
                Assert.False(text.gameObject.activeInHierarchy);
            }, "Reading:Karaoke", false);
        }

        // The dialogue game: a passage and its answers; an answer is chosen with its number key or a click. A wrong
        // answer turns red and is disabled, the right one turns green and ends the trial.
        [Fact]
        public void DialogueAnsweredByNumberKeyAndClick()
        {
            DialogueGame game = null;
            Start("Reading:DialogueGame", scene => game = Controller<DialogueGame>(g =>
            {
                InBackgroundScene(g);
                // The out argument sets g.dialogue straight to the new panel.
                g.dialogueText = QuestionPanel("Dialogue", g.GetComponent<UIItemFactory>(), "ingame/dialoguegame/DialogueAnswer", out g.dialogue);
            }, typeof(UIItemFactory), typeof(DialogueItemBehaviour), typeof(BaseTrialBehaviour)));

            for (int trial = 0; trial < 2; trial++)
            {
                NextTrial(game);
                Assert.True(game.dialogue.activeSelf);
                Assert.Equal(game.activeTrial.Items.Single(i => i.itemType == QuateVia.adaptation.ItemType.MODEL).RichText, game.dialogueText.text);
                UITrialObject right = Answer(game, true);
                if (trial == 1)
                {
                    UITrialObject wrong = Answer(game, false);
                    // Alpha1 + sibling index: the first answer is key 1, the third is key 3.
                    SimulatedInput.TapKey(KeyCode.Alpha1 + wrong.transform.GetSiblingIndex());
                    // Two frames let the key press be handled before the colour is checked.
                    PlayerLoop.Run(2);
                    Assert.Equal(Color.red, wrong.itemBackground.color);
                    Assert.True(RunUntil(() => right.selectable.IsInteractable()));
                }
                Assert.True(SimulatedInput.ClickUI(right.gameObject));
                Assert.Equal(Color.green, right.itemBackground.color);
            }
            AssertLevelPlayed(game, "Reading:DialogueGame", 1, 1);
        }
    }
}
