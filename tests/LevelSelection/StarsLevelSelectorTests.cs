/*
 * The stars level selector's scene is built by hand and then driven through its buttons.
 * LevelSelectorRun first selects a player, and Played records results in that player's played
 * levels. OpenLevelSelector then opens the STARS selector, CreateStarsScene adds its objects, and
 * one frame is run before anything is checked. CreateStarsScene fills non-public fields through
 * Serialized and loads button, row and animation prefabs from Resources. Results must be recorded
 * before the selector opens, since each test only reads what the built scene shows.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector.stars;
using QuateVia.player;
using QuateVia.statistics;
using QuateVia.treasure;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class StarsLevelSelectorTests : LevelSelectorRun
    {
        /// <summary>
        /// A new named object holding a T is parented under parent, so it is found among that
        /// component's children.
        /// </summary>
        static T Child<T>(Component parent, string name) where T : Component
        {
            return SceneObject<T>(name, null, parent.transform);
        }

        /// <summary>
        /// The chest's ChestClicked sits on a child "Lid", and the tests reach it through
        /// GetComponentInChildren&lt;ChestClicked&gt;.
        /// </summary>
        static TreasureChest Chest(string name)
        {
            TreasureChest chest = SceneObject<TreasureChest>(name);
            Child<ChestClicked>(chest, "Lid");
            return chest;
        }

        // What the stars level selector's scene holds.
        StarsLevelSelector CreateStarsScene()
        {
            // The selector is returned before any frame runs; each test runs one frame itself
            // before it checks the scene.
            return SceneObject<StarsLevelSelector>("StarsLevelSelector", selector =>
            {
                selector.tag = "GameController";
                selector.exitButton = new GameObject("ExitButton");
                // The three-argument Serialized sets a non-public field of the selector by its
                // name.
                Serialized(selector, "backButton", new GameObject("BackButton"));
                Serialized(selector, "playerNameText", SceneObject<TextMeshProUGUI>("PlayerName"));
                Serialized(selector, "streamStats", SceneObject<StreamStats>("StreamStats", stats =>
                {
                    stats.streamNameText = Child<TextMeshProUGUI>(stats, "Title");
                    stats.rowsHolder = Child<RectTransform>(stats, "Rows");
                    stats.rowPrefab = Resources.Load<TextMeshProUGUI>("levelselector/stars/StatsRow");
                }, null, false));
                // The two-argument Serialized returns the field's value, and the next calls set
                // fields on that nested object.
                object streams = Serialized(selector, "streamMembers");
                Serialized(streams, "streamViewObject", new GameObject("StreamView"));
                ScrollRect scroll = SceneObject<ScrollRect>("StreamsScroll");
                Serialized(streams, "streamsScroll", scroll);
                Serialized(streams, "streamsPanel", Child<HorizontalLayoutGroup>(scroll, "StreamsPanel").transform);
                Serialized(streams, "streamButtonPrefab", Resources.Load<StarsStreamButton>("levelselector/stars/StreamButton"));
                Serialized(streams, "streamsColor", new Gradient());
                Serialized(streams, "pulse", SceneObject<PulseAnimationSynched>("StreamPulse"));
                object levels = Serialized(selector, "levelMembers");
                Serialized(levels, "levelViewObject", new GameObject("LevelView"));
                Serialized(levels, "streamNameText", SceneObject<TextMeshProUGUI>("StreamName"));
                Serialized(levels, "levelButtonPrefab", Resources.Load<StarsLevelButton>("levelselector/stars/LevelButton"));
                Serialized(levels, "levelButtonsPanel", SceneObject<RectTransform>("LevelButtons"));
                Serialized(levels, "starsText", SceneObject<TextMeshProUGUI>("StarsText"));
                Serialized(levels, "starsAnimationPrefab", Resources.Load<LevelStarsAnimation>("levelselector/stars/StarsAnimation"));
                Serialized(levels, "starGlow", new GameObject("StarGlow"));
                Serialized(levels, "pulse", SceneObject<PulseAnimationSynched>("LevelPulse"));
                Serialized(levels, "bronzeChest", Chest("BronzeChest"));
                Serialized(levels, "goldChest", Chest("GoldChest"));
                Serialized(levels, "levelsCanvas", new GameObject("LevelsCanvas").transform);
                Serialized(levels, "cardsParent", new GameObject("Cards").transform);
                Serialized(levels, "statsButton", new GameObject("StatsButton"));
                Serialized(levels, "prevStreamButton", new GameObject("PrevStream"));
                // Pressing the Button added below calls next.OnClick through the persistent
                // listener; NextStreamButtonShowsTheNextStreamAndTheStatsButtonItsStats relies on
                // this.
                Serialized(levels, "nextStreamButton", SceneObject<StreamChangeButton>("NextStream", next =>
                {
                    next.buttonText = Child<TextMeshProUGUI>(next, "Text");
                    next.tutorialArrow = new GameObject("TutorialArrow");
                    UnityEditor.Events.UnityEventTools.AddPersistentListener(next.gameObject.AddComponent<Button>().onClick, next.OnClick);
                }).gameObject);
            });
        }

        /// <summary>
        /// LevelPlayed records the correct and wrong counts, and AddTimes marks the level as played
        /// once. In these tests 10 correct and 0 wrong give 3 stars, and 8 and 2 give 2.
        /// </summary>
        void Played(GameLevel level, short correct, short wrong)
        {
            player.playedLevels.LevelPlayed(level.FullName, correct, wrong, 0);
            player.playedLevels.AddTimes(level.FullName, 1, 1);
        }

        // Stars: the streams after the first unfinished one are locked; in a stream each level shows the stars
        // of its best result and the levels after the first unplayed one are locked; a finished stream's bronze chest
        // opens once and is remembered.
        [Fact]
        public void StarsFollowThePlayedResultsAndAFinishedStreamOpensItsChest()
        {
            // Only the first stream gets results below, so the second stream is the first
            // unfinished one.
            List<GameLevelStream> streams = GameLevels.Instance.GetStreamsCopy(false);
            List<GameLevel> first = streams[0].streamLevels;
            Played(first[0], 10, 0);
            Played(first[1], 8, 2);
            // Every level of the first stream gets a result, so that stream counts as passed even
            // at 5 right and 5 wrong.
            first.Skip(2).ToList().ForEach(level => Played(level, 5, 5));
            OpenLevelSelector(LevelSelectorType.STARS);
            StarsLevelSelector selector = CreateStarsScene();
            PlayerLoop.Run(1);

            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.StreamView, selector.State);
            // The stream buttons are found as the children of the panel that holds the latest
            // stream button.
            Transform streamsPanel = selector.latestStreamButton.transform.parent;
            StarsStreamButton[] streamButtons = streamsPanel.GetComponentsInChildren<StarsStreamButton>();
            Assert.Equal(streams.Count, streamButtons.Length);
            Assert.True(streamButtons[0].passedMark.activeSelf);
            Assert.False(streamButtons[1].lockImage.activeSelf);
            Assert.Same(streamButtons[1].button, selector.latestStreamButton);
            // The first stream shows its passed mark, the second is open and latest, and every
            // stream after it is locked.
            Assert.All(streamButtons.Skip(2), b => Assert.True(b.lockImage.activeSelf));

            streamButtons[0].button.Press();
            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.LevelView, selector.State);
            // Only buttons with a level are kept, and they are sorted by their shown number,
            // because the order FindObjectsOfType returns is not used.
            StarsLevelButton[] levelButtons = UnityEngine.Object.FindObjectsOfType<StarsLevelButton>().Where(b => b.level != null).OrderBy(b => int.Parse(b.levelNumber.text)).ToArray();
            Assert.Equal(first.Count, levelButtons.Length);
            Assert.Equal(new[] { 3, 2 }, levelButtons.Take(2).Select(b => b.levelStars.stars));
            // With 2 stars, the second star image is white and the third is gray.
            Assert.Equal(Color.white, levelButtons[1].starImages[1].color);
            Assert.Equal(Color.gray, levelButtons[1].starImages[2].color);
            Assert.True(selector.currentStreamPassed);
            Assert.True(selector.HasOpenableChests());

            TreasureChest bronze = UnityEngine.Object.FindObjectsOfType<TreasureChest>().Single(c => c.name == "BronzeChest");
            // Opening the bronze chest stores the stream's name with "_1" under treasureChest,
            // after which no chest is openable.
            bronze.GetComponentInChildren<ChestClicked>().OnClick();
            Assert.Contains(streams[0].streamName + "_1", player.progress.GetSetting<List<string>>(ProgressID.treasureChest));
            Assert.False(selector.HasOpenableChests());

            // ExitModule returns true when it steps back from the level view to the stream view.
            Assert.True(selector.ExitModule());
            Assert.Equal(StarsLevelSelector.StarsLevelSelectorState.StreamView, selector.State);
        }

        // In a finished stream the next-stream button names the next stream and shows its levels; a stream
        // button's stats button opens that stream's stats, a row per level.
        [Fact]
        public void NextStreamButtonShowsTheNextStreamAndTheStatsButtonItsStats()
        {
            List<GameLevelStream> streams = GameLevels.Instance.GetStreamsCopy(false);
            streams[0].streamLevels.ForEach(level => Played(level, 10, 0));
            OpenLevelSelector(LevelSelectorType.STARS);
            StarsLevelSelector selector = CreateStarsScene();
            PlayerLoop.Run(1);
            StarsStreamButton first = selector.latestStreamButton.transform.parent.GetComponentsInChildren<StarsStreamButton>()[0];

            first.button.Press();
            StreamChangeButton next = UnityEngine.Object.FindObjectOfType<StreamChangeButton>();
            // The first stream is passed, so the next-stream button names the second stream, and
            // pressing it makes that stream the static current one.
            Assert.Equal(streams[1].streamName, next.buttonText.text);
            next.GetComponent<Button>().Press();
            Assert.Equal(streams[1].streamName, StarsLevelSelector.currentStreamName);
            StarsLevelButton[] levelButtons = UnityEngine.Object.FindObjectsOfType<StarsLevelButton>();
            Assert.Equal(streams[1].streamLevels.Select(level => level.FullName), levelButtons.OrderBy(b => int.Parse(b.levelNumber.text)).Select(b => b.level.FullName));

            // The stats button is pressed from the stream view, which ExitModule returns to.
            Assert.True(selector.ExitModule());
            first.streamStatsButton.GetComponent<Button>().Press();
            StreamStats stats = UnityEngine.Object.FindObjectOfType<StreamStats>();
            Assert.Equal(streams[0].streamName, stats.streamNameText.text);
            // The stats list holds one row per level of the first stream.
            Assert.Equal(streams[0].streamLevels.Count, stats.rowsHolder.childCount);
        }
    }
}
