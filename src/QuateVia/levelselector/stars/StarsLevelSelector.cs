/*
 * Drives a two-screen level picker: a row of stream buttons, and for a chosen stream a panel of
 * level buttons plus reward chests. Start opens the stream row unless the static currentStreamName
 * still holds a stream from an earlier visit, in which case it reopens that stream's levels. Both
 * views reuse existing child buttons under their panels, instantiate prefabs only for extra items
 * and hide surplus children. Levels unlock in order: the first level never passed stays playable
 * but locks every later one and becomes latestLevelButton. Star totals gathered while building
 * buttons decide which chests can open, and opened chests are saved as "stream_level" strings in
 * the player's progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.encryption;
using QuateVia.player;
using QuateVia.Analysis;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.treasure;
using QuateVia.game;
using QuateVia.statistics;
using QuateVia.Protobuf.Player;

namespace QuateVia.levelselector.stars
{
    /**
     * Class controlling the Stars level selector. This class keeps track of the shown UI view: whether
     * to show the stream view or the level view, which levels correspond to which streams, and so on.
     */
    public class StarsLevelSelector : BaseLevelSelector
    {
        /** StreamView/LevelView switcher */
        [SerializeField, Header("StarsLevelSelector")]
        private GameObject backButton = null;
        /// <summary>
        /// ExitModule closes this panel first, before any view change, whenever it is active in the
        /// hierarchy.
        /// </summary>
        [SerializeField] StreamStats streamStats = null;

        /* Stream view GameObjects and members */

        [SerializeField] private StreamMembersHolder streamMembers;
        /* Level view GameObjects and members */

        [SerializeField] private LevelMembersHolder levelMembers;
        [SerializeField] private Material greyOutMaterial = null;
        [SerializeField] TextMeshProUGUI playerNameText = null;

        /// <summary>
        /// When true nothing is shown locked, and InitStreamView never marks a first unpassed
        /// stream, so latestStreamButton falls back to a random stream.
        /// </summary>
        public bool showAllLevels = false;

        /// <summary>
        /// Recreated in AddLevelButtons with a seed from EncryptionTool.GetRandomSeed on the stream
        /// name, then handed to the generic module chooser.
        /// </summary>
        private System.Random random;
        private GameLevels levels;
        private StarsLevelSelectorState _state;
        /// <summary>
        /// Taken once in Start; InitStreamView builds every stream button from this list, also when
        /// coming back from the level view.
        /// </summary>
        private List<GameLevelStream> streamsCopy;
        private List<StarsLevelButton> levelButtons;

        public StarsLevelSelectorState State { get { return _state; } }
        /// <summary>
        /// Static, so it outlives this component: Start reopens this stream's level view when it is
        /// not null, InitStreamView resets it to null, and chest identifiers are built from it.
        /// </summary>
        public static string currentStreamName { get; private set; }

        /// <summary>
        /// Stream the robot clicks in stream view: the first stream not yet passed, or a random
        /// stream when there is none.
        /// </summary>
        public Button latestStreamButton { get; private set; }
        /// <summary>
        /// Level the robot clicks: the first unpassed level, else the first level missing stars,
        /// else a random level.
        /// </summary>
        public Button latestLevelButton { get; private set; }
        /// <summary>
        /// Recomputed by AddLevelButtons; true only when no active level in the stream is unpassed.
        /// It gates every chest and the next-stream button.
        /// </summary>
        public bool currentStreamPassed { get; private set; }

        protected override IGenericModuleChooser genericModuleChooser
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new StarsGenericModuleChooser();
                }
                return _genericModuleChooser;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Underscores in the stored player name are shown as spaces.
            playerNameText.text = PlayerHandler.CurrentPlayer.playerName.Replace('_', ' ');

            levels = GameLevels.Instance;
            streamsCopy = levels.GetStreamsCopy(false);
            // A null static name means no stream was open, so the stream row is shown.
            if (currentStreamName == null)
                InitStreamView();
            else
            {
                GameLevelStream stream = levels.GetStream(currentStreamName);
                InitLevelView(stream);
            }
        }

        private void InitStreamView()
        {
            _state = StarsLevelSelectorState.StreamView;
            // Cleared so a later Start opens the stream row again instead of the last stream.
            currentStreamName = null;

            backButton.SetActive(false);
            exitButton.SetActive(true);

            // Also destroys cards and hides and detaches any chests from the level view.
            ClearLevelsView();

            // The row is hidden while buttons are rebuilt and shown again once they are filled.
            streamMembers.streamViewObject.SetActive(false);

            // Pulse targets are cleared because SetStream adds each perfect stream's glow again.
            streamMembers.pulse.Clear();

            bool streamLocked = false;
            int streamsCount = streamsCopy.Count;
            int childCount = streamMembers.streamsPanel.childCount;

            // scrollPos holds the index of the first unpassed stream; marginSum holds the first
            // button's preferred width, later used as padding.
            float scrollPos = 0f;
            float marginSum = 0f;
            latestStreamButton = null;
            latestLevelButton = null;

            for (int i = 0; i < streamsCount; ++i)
            {
                GameLevelStream stream = streamsCopy[i];

                StarsStreamButton streamButton;
                if (i < childCount)
                {
                    streamButton = streamMembers.streamsPanel.GetChild(i).GetComponent<StarsStreamButton>();
                }
                else
                {
                    streamButton = Instantiate(streamMembers.streamButtonPrefab);
                    streamButton.transform.SetParent(streamMembers.streamsPanel, false);
                }
                // Read only while marginSum is not positive, so normally just the first button's
                // LayoutElement width is used.
                if (marginSum <= 0)
                    marginSum = streamButton.GetComponent<LayoutElement>().preferredWidth;
                // Gradient position is i / (count - 1): with 5 streams, button 2 gets 0.5 and the
                // last gets 1; Max(1, ...) keeps a single stream at 0 instead of dividing by zero.
                streamButton.image.color = streamMembers.streamsColor.Evaluate((float)i / Mathf.Max(1, streamsCount - 1));

                bool streamPassed;
                streamButton.SetStream(stream, streamLocked, streamMembers.pulse, out streamPassed);
                // The first unpassed stream stays unlocked, but from then on streamLocked is
                // passed as true, so every later stream is locked; that stream also becomes the
                // scroll target and latestStreamButton.
                if (!streamLocked && !streamPassed && !showAllLevels)
                {
                    streamLocked = true;
                    scrollPos = i;
                    latestStreamButton = streamButton.button;
                }
            }

            // Surplus buttons are hidden, not destroyed, so a later rebuild can reuse them.
            for (int i = streamsCount; i < childCount; ++i)
                streamMembers.streamsPanel.GetChild(i).gameObject.SetActive(false);

            // Reached when every stream is passed or showAllLevels is set; Random.Range with ints
            // excludes the upper bound, so one of the first streamsCount buttons is picked.
            if (latestStreamButton == null)
                latestStreamButton = streamMembers.streamsPanel.GetChild(UnityEngine.Random.Range(0, streamsCount)).GetComponent<StarsStreamButton>().button;

            streamMembers.streamViewObject.SetActive(true);

            HorizontalLayoutGroup horizGroup = streamMembers.streamsPanel.GetComponent<HorizontalLayoutGroup>();
            // The first button's width is passed to the layout group's SetAutoPadding.
            horizGroup.SetAutoPadding(marginSum);

            // Scrolls to the first unpassed stream: index 3 of 7 streams gives 3 / 6 = 0.5; with
            // all passed scrollPos stays 0, the left end.
            streamMembers.streamsScroll.horizontalNormalizedPosition = scrollPos / Mathf.Max(1, streamsCount - 1);
        }

        private void InitLevelView(GameLevelStream stream)
        {
            ClearLevelsView();
            // Reset so AddLevelButtons can tell whether any level button claimed the latest slot.
            latestStreamButton = null;
            latestLevelButton = null;

            backButton.SetActive(true);
            exitButton.SetActive(false);

            levelMembers.currentStream = stream;
            // Must be set before LoadTreasureChests, which builds chest identifiers from this
            // name.
            currentStreamName = stream.streamName;
            _state = StarsLevelSelectorState.LevelView;

            streamMembers.streamViewObject.SetActive(false);
            levelMembers.levelViewObject.SetActive(true);

            levelMembers.statsButton.SetActive(true);
            levelMembers.streamNameText.text = stream.streamName;

            // AddLevelButtons has to run before the chests and the next-stream check, because it
            // computes currentStreamPassed and the star totals they read.
            AddLevelButtons(stream);
            LoadTreasureChests();

            levelMembers.prevStreamButton.SetActive(true);
            // The previous-stream button is always enabled and the next one only for a passed
            // stream; each button may still hide itself in its own OnEnable.
            if (currentStreamPassed)
                levelMembers.nextStreamButton.SetActive(true);
        }

        private void ClearLevelsView()
        {
            levelMembers.statsButton.SetActive(false);
            levelMembers.levelViewObject.SetActive(false);
            levelMembers.pulse.Clear();
            levelMembers.prevStreamButton.SetActive(false);
            levelMembers.nextStreamButton.SetActive(false);
            ResetChest(levelMembers.bronzeChest);
            ResetChest(levelMembers.silverChest);
            ResetChest(levelMembers.goldChest);

            // Every card under cardsParent is destroyed; the loop counts down from the last child.
            for (int i = levelMembers.cardsParent.childCount - 1; i >= 0; --i)
            {
                Destroy(levelMembers.cardsParent.GetChild(i).gameObject);
            }
        }

        private void ResetChest(TreasureChest treasureChest)
        {
            // Only active chests are reset: their open listeners are removed, since LoadChest adds
            // a new one on each load and they would otherwise pile up, and they are moved back
            // under levelsCanvas keeping world position.
            if (treasureChest != null && treasureChest.gameObject.activeSelf)
            {
                treasureChest.ClearOpenListeners();
                treasureChest.gameObject.SetActive(false);
                treasureChest.transform.SetParent(levelMembers.levelsCanvas, true);
            }
        }

        private void LoadTreasureChests()
        {
            // Only the bronze and gold chests are loaded; the silver chest is not shown in the
            // level view.
            LoadChest(levelMembers.bronzeChest, ChestLevel.bronze);
            LoadChest(levelMembers.goldChest, ChestLevel.gold);
        }

        private void LoadChest(TreasureChest treasureChest, ChestLevel chestLevel)
        {
            bool alreadyOpened = IsChestOpened(chestLevel);
            // Moved under the level buttons panel, keeping its world position, and shown.
            treasureChest.transform.SetParent(levelMembers.levelButtonsPanel, true);
            treasureChest.gameObject.SetActive(true);

            // An unopened chest shows as closed; an open listener is attached only when
            // CanOpenChest allows it.
            if (!alreadyOpened)
            {
                bool chestCanBeOpened = CanOpenChest(chestLevel);
                treasureChest.SetAlreadyOpened(false, chestCanBeOpened);
                if (chestCanBeOpened)
                    treasureChest.openListener += delegate
                    {
                        // Identifier uses the enum's byte value: stream "Intro" with gold gives
                        // "Intro_3". The name is read when the chest is opened, not when it is
                        // loaded.
                        string identifier = currentStreamName + "_" + (byte)chestLevel;
                        ChestOpened(identifier);
                    };
            }
            else
            {
                treasureChest.SetAlreadyOpened(true, false);
            }
        }

        /// <summary>
        /// The byte values none=0, bronze=1, silver=2, gold=3 are part of saved chest identifiers,
        /// so renumbering would stop stored entries from matching.
        /// </summary>
        private enum ChestLevel : byte
        {
            none = 0, bronze, silver, gold
        }

        /// <summary>
        /// Every chest requires the stream to be passed; silver and gold also need star totals from
        /// the last AddLevelButtons run.
        /// </summary>
        private bool CanOpenChest(ChestLevel chestLevel)
        {
            switch (chestLevel)
            {
                case ChestLevel.bronze:
                    return currentStreamPassed;

                case ChestLevel.silver:
                    int minStars = levelMembers.currentStream.streamLevels.Count;
                    // Halfway from one star per level to the maximum, with integer division: 10
                    // levels and 30 max stars give 10 + 20 / 2 = 20.
                    int midStars = minStars + (levelMembers.maxStars - minStars) / 2;
                    return currentStreamPassed && levelMembers.starsCount >= midStars;

                case ChestLevel.gold:
                    return currentStreamPassed && levelMembers.starsCount >= levelMembers.maxStars;
                default:
                    return false;
            }
        }

        public bool HasOpenableChests()
        {
            // && binds tighter than ||, so this is true when bronze or gold is openable and not
            // yet opened; silver is not checked.
            return CanOpenChest(ChestLevel.bronze) && !IsChestOpened(ChestLevel.bronze) ||
                CanOpenChest(ChestLevel.gold) && !IsChestOpened(ChestLevel.gold);
        }

        private bool IsChestOpened(ChestLevel chestLevel)
        {
            List<string> chestID = new List<string>();
            // The empty list is passed as the default, so with nothing stored the chest counts as
            // unopened.
            chestID = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.treasureChest, chestID);
            string chestIdentifier = currentStreamName + "_" + (byte)chestLevel;
            bool alreadyOpened = chestID.Contains(chestIdentifier);
            return alreadyOpened;
        }

        private void ChestOpened(string chestIdentifier)
        {
            // Read with a null default and replaced by a new list when absent; the identifier is
            // appended without a duplicate check and the whole list is saved back.
            List<string> chestList = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.treasureChest, null);
            if (chestList == null)
                chestList = new List<string>();

            chestList.Add(chestIdentifier);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.treasureChest, chestList, DataChangeImportance.Normal);
        }
        private void ShowStarsAnim(StarsLevelButton levelButton, LevelStars levelStars)
        {
            // A new animation instance is created from the prefab on each call.
            LevelStarsAnimation starsAnim = Instantiate(levelMembers.starsAnimationPrefab);
            starsAnim.ShowStarsAnimation(levelButton, levelStars);
        }

        private void AddLevelButtons(GameLevelStream stream)
        {
            // Levels marked inactive are skipped, and the rest go through DeepCopy before module
            // choice, so indexes and numbering count active levels only.
            List<GameLevel> streamLevels = new List<GameLevel>(stream.streamLevels.Count);
            for (int i = 0; i < stream.streamLevels.Count; i++)
                if (!stream.streamLevels[i].settings.inactive)
                    streamLevels.Add(stream.streamLevels[i].DeepCopy());

            int count = streamLevels.Count;
            // Starts false; set true below only when no level claimed latestLevelButton.
            currentStreamPassed = false;

            random = new System.Random(EncryptionTool.GetRandomSeed(stream.streamName));

            genericModuleChooser.ChooseGenericModules(streamLevels, random);

            // Both totals are reset here and added to by CreateLevelButton for each level.
            levelMembers.maxStars = 0;
            levelMembers.starsCount = 0;

            // Tells CreateLevelButton which level was just finished, so only that button plays the
            // star animation.
            LastFinishedLevelInfo lastLevelInfo = GameHandler.Instance.UseLastFinishedLevelInfo();

            levelButtons = new List<StarsLevelButton>();
            // Passed by ref: CreateLevelButton sets it at the first unpassed level, and every
            // later call then returns a locked button.
            bool locked = false;
            for (int i = 0; i < count; ++i)
            {
                GameLevel level = streamLevels[i];

                levelButtons.Add(CreateLevelButton(level, i, ref locked, levelMembers.levelButtonPrefab, lastLevelInfo));
            }

            // Deactivate the rest, if any
            for (int i = count; i < levelMembers.levelButtonsPanel.childCount; ++i)
                levelMembers.levelButtonsPanel.GetChild(i).gameObject.SetActive(false);

            // Still null means every active level is passed: the first level missing stars becomes
            // latest, else a random one. With no active levels the stream counts as passed and no
            // button is chosen.
            if (latestLevelButton == null)
            {
                currentStreamPassed = true;
                for (int i = 0; i < levelButtons.Count; ++i)
                {
                    StarsLevelButton levelButton = levelButtons[i];
                    if (levelButton.levelStars.stars < levelButton.levelStars.maxStars)
                    {
                        latestLevelButton = levelButton.button;
                        break;
                    }
                }

                if (!latestLevelButton && levelButtons.Count > 0)
                    latestLevelButton = levelButtons[UnityEngine.Random.Range(0, levelButtons.Count)].button;
            }

            levelMembers.starsText.text = string.Format("{0} / {1}", levelMembers.starsCount, levelMembers.maxStars);
            // Totals of 0 / 0 also count as complete and show the glow.
            if (levelMembers.starsCount >= levelMembers.maxStars)
            {
                levelMembers.starGlow.SetActive(true);
                levelMembers.pulse.AddTarget(levelMembers.starGlow.transform);
            }
        }

        private StarsLevelButton CreateLevelButton(GameLevel level, int levelIndex, ref bool locked, StarsLevelButton levelButtonPrefab, LastFinishedLevelInfo lastLevelInfo)
        {
            StarsLevelButton levelButton;
            // A child at this index is reused and reactivated; otherwise a new button is
            // instantiated under the panel.
            if (levelIndex < levelMembers.levelButtonsPanel.childCount)
            {
                levelButton = levelMembers.levelButtonsPanel.GetChild(levelIndex).GetComponent<StarsLevelButton>();
                levelButton.gameObject.SetActive(true);
            }
            else
            {
                levelButton = Instantiate(levelButtonPrefab);
                levelButton.transform.SetParent(levelMembers.levelButtonsPanel, false);
            }
            levelButton.name = "LevelButton " + level.LevelName;

            levelButton.level = level;
            levelButton.levelNumber.text = (levelIndex + 1).ToString();

            Sprite sprite = level.GetLevelPicture()[0];
            levelButton.levelIcon.sprite = sprite;

            ProtoPlayedLevelResult bestResult = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName);
            LevelStars levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, bestResult);
            // Max stars are added for every level, locked or not, so the total covers the whole
            // stream; earned stars are added only for passed levels below.
            levelMembers.maxStars += levelStars.maxStars;

            // Locked buttons are greyed out with no stars and return early, before pass counts are
            // read.
            if (locked && !showAllLevels)
            {
                levelButton.button.interactable = false;
                levelButton.levelIcon.material = greyOutMaterial;
                levelButton.lockIcon.SetActive(true);
                levelButton.starsPanel.SetActive(false);
                levelButton.levelNumber.color = Color.gray;
                return levelButton;
            }
            else
            {
                levelButton.button.interactable = true;
                levelButton.levelIcon.material = null;
                levelButton.lockIcon.SetActive(false);
                levelButton.levelNumber.color = Color.white;
            }
            int timesPassed = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName);

            if (timesPassed > 0)
            {
                if (levelStars.maxStars > 0)
                {
                    levelButton.starsPanel.SetActive(true);
                    // Animation plays only for the level just finished whose best percentage rose:
                    // previous best 60 and now 80 animates; a missing previous best counts as 0.
                    float beforePlayedLevelPercentage = lastLevelInfo != null && lastLevelInfo.previousBestResult != null ? lastLevelInfo.previousBestResult.Percentage : 0;
                    float afterPlayedLevelPercentage = bestResult != null ? bestResult.Percentage : 0;
                    if (lastLevelInfo != null && level.FullName == lastLevelInfo.levelName && afterPlayedLevelPercentage > beforePlayedLevelPercentage)
                    {
                        levelButton.levelStars = levelStars;

                        ShowStarsAnim(levelButton, levelStars);
                    }
                    else
                    {
                        levelButton.levelStars = levelStars;
                        levelButton.ShowStars(levelStars);
                    }
                    // Only stars of passed levels with a star maximum add to the earned total.
                    levelMembers.starsCount += levelStars.stars;
                }
                else
                {
                    levelButton.starsPanel.SetActive(false);
                }
            }
            else
            {
                // First level never passed: it stays playable, becomes latestLevelButton, and sets
                // locked so all later levels lock.
                latestLevelButton = levelButton.button;
                levelButton.ShowStars(levelStars);
                locked = true;
            }

            levelButton.timesPlayedText.text = string.Format("x{0}", timesPassed);
            return levelButton;
        }

        protected internal override void ProcessLevelCheat()
        {
            // Switches to the final level selector module.
            Game.Instance.ActivateModule(SceneName.FinalLevelSelector);
        }

        public override void StartLevel(GameLevel level)
        {
            LevelStars levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, null);
            // When all stars are already earned, the reward type on this level's settings is set
            // to None before the base class starts it.
            if (levelStars.stars >= levelStars.maxStars)
            {
                level.settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
            }
            base.StartLevel(level);
        }

        public override bool ExitModule()
        {
            // Order matters: an open stats panel is closed first (false), then level view returns
            // to the stream row (true), and only from the stream row does the base exit run.
            if (streamStats.gameObject.activeInHierarchy)
            {
                streamStats.gameObject.SetActive(false);
                return false;
            }
            else if (_state == StarsLevelSelectorState.LevelView)
            {
                InitStreamView();
                return true;
            }
            return base.ExitModule();
        }

        public void ShowStreamLevels(GameLevelStream streamCopy)
        {
            InitLevelView(streamCopy);
        }

        public void ShowCurrentStreamStats()
        {
            ShowStreamStats(levels.GetStream(currentStreamName));
        }

        public void ShowStreamStats(GameLevelStream stream)
        {
            if (stream != null)
            {
                this.streamStats.gameObject.SetActive(true);
                this.streamStats.SetStream(stream);
            }
        }

        internal void SkipStream()
        {
            // Only acts in level view, for a stream not yet passed, with cheats enabled.
            if (State == StarsLevelSelectorState.LevelView && !currentStreamPassed && Ekapeli.CheatsEnabled)
            {
                GameLevelStream stream = levels.GetStream(currentStreamName);
                PlayedLevels playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
                // Each level with no passes, including inactive ones, gets one pass recorded, then
                // the view is rebuilt so unlocks, stars and chests refresh.
                foreach (GameLevel gamelevel in stream.streamLevels)
                {
                    int timesPassed = playedLevels.GetTimesPassed(gamelevel.FullName);
                    if (timesPassed <= 0)
                    {
                        playedLevels.AddTimes(gamelevel.FullName, 1, 1);
                    }
                }

                InitLevelView(stream);
            }
        }

        public enum StarsLevelSelectorState
        {
            StreamView,
            LevelView
        }

        [Serializable]
        private class StreamMembersHolder
        {
            public GameObject streamViewObject;
            public Transform streamsPanel;
            public StarsStreamButton streamButtonPrefab;
            public ScrollRect streamsScroll;
            public Gradient streamsColor;
            public PulseAnimationSynched pulse;
        }

        [Serializable]
        private class LevelMembersHolder
        {
            public GameObject levelViewObject;
            public TextMeshProUGUI streamNameText;
            public TextMeshProUGUI streamDescriptionText;
            public StarsLevelButton levelButtonPrefab;
            public RectTransform levelButtonsPanel;
            public TextMeshProUGUI starsText;
            public ShopButton shopButtonPrefab;
            public LevelStarsAnimation starsAnimationPrefab;
            public GameObject starGlow;
            public PulseAnimationSynched pulse;
            // Stream reward chests
            public TreasureChest bronzeChest;
            public TreasureChest silverChest;
            public TreasureChest goldChest;
            public Transform levelsCanvas;
            public Transform cardsParent;
            public GameObject statsButton;
            public GameObject prevStreamButton;
            public GameObject nextStreamButton;
            /// <summary>
            /// Runtime star totals for the open stream, filled by AddLevelButtons and hidden from
            /// the inspector.
            /// </summary>
            [HideInInspector]
            public int starsCount, maxStars;

            /// <summary>
            /// Set by InitLevelView; the silver chest rule reads its level count.
            /// </summary>
            public GameLevelStream currentStream;
        }
    }
}
