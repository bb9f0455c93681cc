using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.Modules;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    // The screens that are modules of their own: the known letters, the reading-speed feedback, the info screen; and the
    // module base they stand on.
    public class ModuleScreenTests : GameRun
    {
        /// <summary>
        /// A trial counts as correct only when its answer equals its target; the time is stored as
        /// the trial's selectable time.
        /// </summary>
        static void SaveMiniLog(Player player, string level, params (string target, string answer, float time)[] trials)
        {
            ProtoMiniLog log = new ProtoMiniLog { levelName = level };
            foreach (var trial in trials)
                log.trials.Add(new ProtoMiniLogTrial { target = trial.target, answer = trial.answer, answerWasCorrect = trial.target == trial.answer, trialSelectableTime = trial.time });
            player.MiniLogs.SaveMiniLog(log);
        }

        // What the known-letters scene holds: the letter grid, the shipped letter prefab and its learned effect, the background button.
        static LearnedLettersScreen OpenKnownLetters()
        {
            LearnedLettersScreen screen = null;
            // The hook fills the scene as it loads, before the module looks for its parts.
            WhenSceneLoads(SceneName.KnownLetters.ToString(), scene =>
            {
                screen = SceneObject<LearnedLettersScreen>("KnownLetters", s =>
                {
                    s.tag = "GameController";
                    s.letterPrefab = Resources.Load<GameObject>("learnedletters/Letter");
                    s.learnedLetterEffectPrefab = Resources.Load<GameObject>("learnedletters/LearnedLetterEffect");
                    s.LettersList = SceneObject<RectTransform>("Letters", r => r.sizeDelta = new Vector2(1000f, 600f)).gameObject;
                    s.backgroundButton = SceneObject<Button>("Background").gameObject;
                });
            });
            new GameObject("KnownLettersButton").AddComponent<KnownLettersMenuButton>().OpenLettersScreen();
            PlayerLoop.Run(2);
            return screen;
        }

        static LearnedLetter Letter(LearnedLettersScreen screen, string letter)
        {
            // Single needs exactly one letter with this text, and the text is matched with its
            // case, so "A" and "a" differ.
            return screen.LettersList.GetComponentsInChildren<LearnedLetter>().Single(l => l.item.RichText == letter);
        }

        // The known-letters screen shows every letter: the known ones marked, a letter often answered wrong with a warning,
        // a letter just learned marked after its effect (the letters wait for it). A click on a letter tints the letters
        // mistaken for it; the case button shows the other case; leaving goes on to the next module.
        [Fact]
        public void KnownLettersScreenMarksKnownProblematicAndNewLetters()
        {
            Player player = ChooseNewPlayer();
            SceneName levelSelector = game.CurrentSceneName;
            // Enough knowledge of A for it to be shown as known, with no warning.
            PlayerKnowledge.ChangeKnowledge("A", 5f);
            // B is answered as D in five trials of ten, so B gets the warning; D, never a target,
            // gets none.
            SaveMiniLog(player, "Letters:Letters1", Enumerable.Range(0, 10).Select(i => ("B", i < 5 ? "D" : "B", 1f)).ToArray());
            // This is a static list: S was just learned and is marked only after its effect has
            // played.
            LearnedLettersScreen.newLetters.Add("S");
            LearnedLettersScreen screen = OpenKnownLetters();

            Assert.Equal(QuateVia.game.GameSettings.LetterScreenLetters.Length, screen.LettersList.transform.childCount);
            Assert.True(Letter(screen, "A").knownHighlight.gameObject.activeSelf);
            Assert.False(Letter(screen, "A").warningSign.activeSelf);
            Assert.False(Letter(screen, "C").knownHighlight.gameObject.activeSelf);
            Assert.True(Letter(screen, "B").warningSign.activeSelf);
            Assert.False(Letter(screen, "D").warningSign.activeSelf);
            Assert.False(Letter(screen, "S").knownHighlight.gameObject.activeSelf);
            // The background button stays off while the letters wait for the effect, and is on
            // again after 2.5 seconds.
            Assert.False(screen.backgroundButton.GetComponent<Button>().enabled);
            PlayerLoop.RunSeconds(2.5f);
            Assert.True(Letter(screen, "S").knownHighlight.gameObject.activeSelf);
            Assert.True(screen.backgroundButton.GetComponent<Button>().enabled);

            Letter(screen, "B").GetComponent<Button>().Press(); // its sound (a placeholder), then LetterClicked
            // B was answered as D, so D is tinted; only the green channel is compared, to three
            // decimals.
            Assert.Equal(LearnedLetter.warningColor.g, Letter(screen, "D").targetColor.g, 3); // mistaken for B: in warning red
            Assert.Equal(LearnedLetter.normalColor, Letter(screen, "C").targetColor);
            screen.ChangeCase();
            PlayerLoop.RunFrame();
            // After the case change the first letter is lower case.
            Assert.Equal("a", screen.LettersList.GetComponentsInChildren<LearnedLetter>().First().item.RichText);

            Assert.True(screen.ExitModule());
            PlayerLoop.RunFrame();
            Assert.Equal(levelSelector, game.CurrentSceneName);
        }

        // After a fluency level, the reading-speed feedback shows one graph per word read right at least twice: the
        // speeds (1 / answer time) of its latest readings, drawn when scrolled into view. With fewer than four readings of
        // any word there is nothing to show.
        [Fact]
        public void ReadingSpeedFeedbackShowsAGraphPerWord()
        {
            Player player = ChooseNewPlayer();
            // After this log kala has three right readings and talo one, fewer than four of any
            // word, so there is nothing to show.
            SaveMiniLog(player, "Fluency:Speed1", ("kala", "kala", 2f), ("kala", "kala", 1f), ("talo", "talo", 1f), ("kala", "kala", 0.5f));
            Assert.False(SpeedFeedbackScreen.CanShow());
            // Here kala is read right five more times (the answer "sika" is wrong), talo once
            // more, and sika once.
            SaveMiniLog(player, "Fluency:Speed2", ("kala", "kala", 0.4f), ("kala", "sika", 0.4f), ("kala", "kala", 0.1f), ("talo", "talo", 0.8f),
                ("sika", "sika", 1f), ("kala", "kala", 0.25f));
            // These four right readings of sika come from a Words level; below, sika still gets no
            // graph.
            SaveMiniLog(player, "Words:WordReading", ("sika", "sika", 1f), ("sika", "sika", 1f), ("sika", "sika", 1f), ("sika", "sika", 1f));
            Assert.True(SpeedFeedbackScreen.CanShow());

            SpeedFeedbackScreen screen = null;
            WhenSceneLoads(SceneName.SpeedFeedbackScreen.ToString(), scene =>
            {
                ScrollRect scroll = SceneObject<ScrollRect>("Scroll", r => ((RectTransform)r.transform).sizeDelta = new Vector2(1200f, 600f));
                scroll.horizontalScrollbar = Add<Scrollbar>(scroll.gameObject, "Scrollbar");
                GameObject graphs = Child(scroll.gameObject, "Graphs");
                graphs.AddComponent<GridLayoutGroup>();
                ((RectTransform)graphs.transform).sizeDelta = new Vector2(1200f, 600f);
                screen = SceneObject<SpeedFeedbackScreen>("SpeedFeedback", s =>
                {
                    s.tag = "GameController";
                    s.panelPrefab = Resources.Load<GameObject>("speedfeedback/GraphPanel");
                    s.graphs = graphs;
                    s.scrollRect = scroll;
                    // Any texture will do for the line, so a 4 × 4 one is used.
                    s.lineTexture = new Texture2D(4, 4);
                });
            });
            game.ActivateModule(SceneName.SpeedFeedbackScreen);
            PlayerLoop.Run(3);

            SpeedFeedbackGraph[] graphs = screen.graphs.GetComponentsInChildren<SpeedFeedbackGraph>();
            Assert.Equal(new[] { "kala", "talo" }, graphs.Select(g => g.word).OrderBy(w => w));
            SpeedFeedbackGraph kala = graphs.Single(g => g.word == "kala");
            // Speed is 1 / answer time, in reading order: 2 s → 0.5, 1 s → 1, 0.5 s → 2, 0.4 s →
            // 2.5, 0.25 s → 4. The wrong reading and the 0.1 s reading are not in the data, so the
            // highest value is 4.
            Assert.Equal(new[] { 0.5f, 1f, 2f, 2.5f, 4f }, kala.datapoint.data);
            Assert.Equal(4f, kala.maxValue);
            Assert.False(screen.scrollRect.horizontalScrollbar.gameObject.activeSelf);
            Assert.Equal("kala", kala.GetComponentInChildren<TextMeshProUGUI>().text, ignoreCase: true);
            Assert.Equal("VectorLine", kala.transform.Find("LineArea/Line").GetChild(0).name);

            Assert.True(screen.ExitModule());
            PlayerLoop.RunFrame();
            Assert.NotEqual(SceneName.SpeedFeedbackScreen, game.CurrentSceneName);
        }

        // The notices come from the info address of the launch configuration; on the player selector the notice whose
        // dates hold today opens the info screen, with its text and "read more" link; continuing goes to the module the
        // notice names.
        [Fact]
        public void InfoScreenShowsTodaysNoticeAndGoesOn()
        {
            string notices = Path.Combine(Application.temporaryCachePath, "info.xml");
            string day = "dd.MM.yyyy";
            // Every date is a day or more away from today, so a local date that differs from the
            // UTC one still falls inside the second entry's dates and outside the first's.
            System.DateTime today = System.DateTime.UtcNow;
            // The second entry's content and link have spaces around them; below they come out
            // trimmed.
            File.WriteAllText(notices, "<infoData>"
                + "<entry><startDate>" + today.AddDays(-9).ToString(day) + "</startDate><endDate>" + today.AddDays(-2).ToString(day) + "</endDate><content>Vanha</content></entry>"
                + "<entry><startDate>" + today.AddDays(-1).ToString(day) + "</startDate><endDate>" + today.AddDays(2).ToString(day) + "</endDate>"
                + "<content> Uusia tehtäviä! </content><link> https://example.org/uutiset </link><nextModule>Stickerbook</nextModule></entry></infoData>");
            // Kept and put back in the finally block, since LaunchConfig.Instance outlives this
            // test.
            string infoURL = LaunchConfig.Instance.infoURL;
            // The notices file, given as a file URI, becomes the info address.
            Serialized(LaunchConfig.Instance, "infoURL", new System.Uri(notices).AbsoluteUri);
            try
            {
                InfoScreen screen = null;
                WhenSceneLoads(SceneName.InfoScreen.ToString(), scene => screen = SceneObject<InfoScreen>("InfoScreen", s =>
                {
                    s.continueButton = SceneObject<Button>("Continue").gameObject;
                    s.readMoreButton = SceneObject<Button>("ReadMore").gameObject;
                    s.text = SceneObject<TextMeshProUGUI>("Text");
                }));
                game.ActivateModule(SceneName.PlayerSelector);
                PlayerLoop.Run(2);
                InfoLookup.FindInfo();
                // Up to 500 waits of 10 ms, five seconds in all, with a frame run after each so
                // the scene can load once the notices are in.
                for (int wait = 0; wait < 500 && screen == null; wait++) // the notices are read in the background
                {
                    System.Threading.Thread.Sleep(10);
                    PlayerLoop.RunFrame();
                }
                Assert.NotNull(screen);
                PlayerLoop.RunFrame();
                Assert.Equal("Uusia tehtäviä!", screen.text.text);
                Assert.True(screen.readMoreButton.activeSelf);
                Assert.Equal("https://example.org/uutiset", InfoLookup.lookup.link);
                screen.StartNextModule();
                PlayerLoop.RunFrame();
                Assert.Equal(SceneName.Stickerbook, game.CurrentSceneName);
            }
            finally
            {
                Serialized(LaunchConfig.Instance, "infoURL", infoURL);
                // The lookup is destroyed and its static field cleared, so the next test starts
                // without a notice.
                if (InfoLookup.lookup != null) Object.Destroy(InfoLookup.lookup.gameObject);
                InfoLookup.lookup = null;
            }
        }

        // A module is found on the scene's GameController, and the test robot's switch reaches the module's robots. The
        // exit button (or Escape, unless a menu is open) leaves through the module's own exit, or opens the module named
        // on the button.
        [Fact]
        public void ModuleIsFoundAndLeftThroughItsExit()
        {
            ChooseNewPlayer();
            SceneName levelSelector = game.CurrentSceneName;
            LearnedLettersScreen screen = OpenKnownLetters();
            // The module is found on the scene's object tagged GameController.
            Assert.Same(screen, GameModule.FindModule());
            Assert.Null(GameModule.FindModule<QuateVia.ingame.BaseTrialGame>());
            Robot robot = SceneObject<Robot>("Robot");
            // The module's robot is off until the test robot is switched on, and off again with
            // it.
            Assert.False(robot.enabled);
            game.SetTestRobotActive(true);
            Assert.True(robot.enabled);
            game.SetTestRobotActive(false);
            Assert.False(robot.enabled);

            SceneObject<ExitModule>("ExitButton");
            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            Child(menus, "Sound Menu").AddComponent<BaseMenu>();
            // With the sound menu open, Escape leaves the module alone.
            menus.AddComponent<MenuManager>().SwitchMenu("Sound Menu");
            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.KnownLetters, game.CurrentSceneName);
            MenuManager.Instance.BackToPreviousMenu();
            // With the menu closed, Escape leaves through the module's exit to the level selector.
            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            Assert.Equal(levelSelector, game.CurrentSceneName);

            // A scene named on the button is opened instead of returning to the level selector.
            SceneObject<ExitModule>("PlayersButton", e => e.SceneToStart = SceneName.PlayerSelector).OnClick();
            PlayerLoop.RunFrame();
            Assert.Equal(SceneName.PlayerSelector, game.CurrentSceneName);
        }
    }
}
