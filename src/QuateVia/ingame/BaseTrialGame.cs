/*
 * Runs one level of a trial-based mini-game as a Unity component. Awake pulls the current level
 * and its adaptation from GameHandler, builds the trial sound engine, trial counter and trial/item
 * behaviours, then either loads a random additive background scene or waits one frame before
 * StartLevel re-enables the component. Start builds the score bar, hourglass, replay and exit
 * buttons and card panel. Level instructions then lead into the first trial, and trial-behaviour
 * events feed results back into adaptation, the score bar and the time-out bookkeeping. Derived
 * games report answers through CorrectClicked, WrongClicked, UpdateTrialResult and
 * UpdateTrialCounters, and a private LevelState machine orders the level from None through Running
 * and Ending to StartingReward, or into Aborted without any reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quatevia.levels;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.levels;
using QuateVia.game.Logging;
using QuateVia.ingame.scorebar;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.Analysis;
using QuateVia.Protobuf.Player;

namespace QuateVia.ingame
{
    /// <summary>
    /// Derived classes must supply GenerateTrial and GetLevelForTesting. DisallowMultipleComponent
    /// keeps one instance per GameObject, which matters because InitLevel and Start look up sibling
    /// components such as BaseTrialBehaviour, BaseItemBehaviour and BaseItemFactory with
    /// GetComponent and would otherwise bind to whichever one Unity returns first.
    /// </summary>
    [DisallowMultipleComponent]
    /** The base class for a trial game playable by the player. Scenes derived from "Trial" are meant to access this class. */
    public abstract class BaseTrialGame : GameModule
    {
        /// <summary>
        /// LevelResultEvent listeners receive the final LevelResult together with the same
        /// levelResultParams list that the ending code fills with LogEventParameter entries
        /// describing the end type, pass type, pass parameter and pass value.
        /// </summary>
        public delegate void LevelResultDelegate(LevelResult result, List<LogEventParameter> levelResultParams);

        /// <summary>
        /// Backing delegates for the three custom events. Subscriptions go through
        /// DelegateHelper.RegisterEvent in the add accessors, and each delegate is invoked only
        /// after a null check.
        /// </summary>
        private LevelResultDelegate _levelResultEvent;
        private DefaultDelegate _levelEndedEvent;
        private DefaultDelegate _levelTimeOutEvent;

        [Header("Behaviours")]
        public BaseItemFactory trialItemFactory;

        [SerializeField]
        // Game object for the trial engine behaviour
        protected BaseTrialBehaviour _trialBehaviour;
        [SerializeField]
        // Game object for the item engine behaviour
        protected BaseItemBehaviour _itemBehaviour; 

        [Header("ExtraScene")]
        [SerializeField]
        protected Camera sceneCam;
        [SerializeField]
        protected Transform sceneAvatar;
        [SerializeField, BitMask]
        protected BackgroundScene backgroundScenes;

        [SerializeField]
        protected bool ignoreScenePositions;
         
        [Header("Level")]
        // Sounds for the level, like various feedback sounds.
        public LevelSounds levelSounds;
        public LevelCards levelCards;

        // Wisp that guides player during the game. Turned on/off from the trial info setting.
        public GameObject wispPrefab;
        /// <summary>
        /// Instance created from wispPrefab the first time trial info is shown. After that,
        /// ToggleTrialInfo only activates or deactivates it, and WispInstance reads its Wisp
        /// component lazily.
        /// </summary>
        protected GameObject trialInfoWisp;

        /// <summary>
        /// Cached Wisp component of trialInfoWisp, filled on the first WispInstance read after the
        /// wisp exists.
        /// </summary>
        private Wisp _wisp;

        [SerializeField]
        private HighlightPool highlightPool;

        /// <summary>
        /// Either assigned in the inspector or instantiated from Resources in Start.
        /// CreateItemHighlightParticles activates and enables it on every emit.
        /// </summary>
        public ItemParticles itemParticles;

        [Tooltip("This object shows the instruction text for the current level.")]
        public GameObject levelInstructionsText;

        // Trial Info text, for debugging purposes.
        protected GameObject trialInfo;

        // The game's current level.
        protected internal GameLevel currentLevel;

        /** The ScoreMeter type of the current level. Can be overridden by level settings. */
        protected internal ScoreMeterType scoreMeterType;

        /// <summary>
        /// Static, so the bubble prefab loaded by PlayLevelInstructions is shared by every instance
        /// and reused by later levels instead of being loaded again.
        /// </summary>
        private static GameObject levelInstructionsTextPrefab;

        [SerializeField]
        protected TestRobot testRobotPrefab;
        /// <summary>
        /// Created on the first SetTestRobotActive(true) and only enabled or disabled after that.
        /// </summary>
        protected TestRobot testRobotInstance;

        /// <summary>
        /// Backing field of trialResult. Only ResetTrialValues writes it directly, so that the
        /// reset does not shift the old value into trialResultBefore.
        /// </summary>
        private TrialResult _trialResult;

        /** The scorebar "container" prefab, e.g CoinContainer **/
        protected internal GameObject scoreBarObj;
        /** The scorebar script, e.g PlantBar */
        protected internal ScoreBarSystem scoreBar;

        protected bool scoreBarIgnoresPracticeTrials;

        private bool showTrialInfo;

        /// <summary>
        /// Set once HandleAutomatedRepeat has replayed the instruction. It blocks further automatic
        /// replays in the same trial until ResetTrialValues clears it.
        /// </summary>
        protected internal bool replayedStimuli;
        /// <summary>
        /// Set by SkipLevel and cleared in StartLevel. ProcessLevelEnding takes its Cheated path
        /// when it is set, and DoLevelSkip ignores repeated skip requests while it is set.
        /// </summary>
        protected bool levelWasSkipped;
        private bool trainingEnabled;
        /// <summary>
        /// Counts of non-practice trials judged by UpdateTrialCounters, stored as short. They feed
        /// IsLevelPassed, LevelPlayed, the reward screen and the level summary stars.
        /// </summary>
        protected internal short correctTrialsInLevel;
        protected internal short wrongTrialsInLevel;
        /// <summary>
        /// Non-practice trial count captured in Start from trialCountBehaviour. IsLevelPassed uses
        /// it as the denominator of the correct percentage and, when it is 0, replaces it with the
        /// number of trials actually judged.
        /// </summary>
        private int maxTrials;
        /// <summary>
        /// Written only through the levelState property, which checks the order of transitions. The
        /// levelStarted and levelEnded properties read this field directly.
        /// </summary>
        private LevelState _levelState;
        /// <summary>
        /// Manual replays made during the current trial. ReplayStimuli compares it with
        /// allowedSoundReplays, and ResetTrialValues sets it back to 0.
        /// </summary>
        protected int replayedStimuliWithRightButtonCount;
        /// <summary>
        /// Coins earned by first-answer correct clicks in Coins and StickerBook modes.
        /// CalculateCoinScore treats a value of 0 as no reward.
        /// </summary>
        protected internal int coinsGiven;

        /// <summary>
        /// Per-trial click counters, cleared by ResetTrialValues. The correct count is passed to
        /// adaptation.TrialFinished when the trial ends.
        /// </summary>
        protected internal int correctAnswerClickedTimesOnTrial;
        protected internal int wrongAnswerClickedTimesOnTrial;

        protected internal short correctAnswersInLevel;
        protected internal short wrongAnswersInLevel;

        /// <summary>
        /// Scaled seconds since the trial became active, accumulated by HandleAutomatedRepeat and
        /// cleared by ResetTrialValues.
        /// </summary>
        protected float autoRepeatTimer;

        /// <summary>
        /// Replay control for the trial instruction. Start may point it at the score bar object,
        /// find a scene object named ReplayButton, or instantiate one from Resources.
        /// </summary>
        public GameObject replayButton;

        /// <summary>
        /// Keys for per-level module parameters, read with GetModuleParam. Each Template attribute
        /// names the value type a level is expected to supply for that key, and every caller passes
        /// a default value of that same type.
        /// </summary>
        public enum BaseModuleParams
        {
            [Template(typeof(TrialWrongFeedback))]
            TrialWrongFeedback,
            [Template(typeof(TrialCorrectFeedback))]
            TrialCorrectFeedBack,
            [Template(typeof(bool))]
            RepeatSoundAfterWrong,
            [Template(typeof(float))]
            TrialTimeOut,
            [Template(typeof(float))]
            TrialSkipButtonTime,
            [Template(typeof(int))]
            WrongAnswerCountLimitDuringForceCorrect,
            [Template(typeof(string))]
            ItemClickedSound,
            [Template(typeof(string))]
            CorrectItemSound,
            [Template(typeof(string))]
            CorrectOnFirstItemSound,
            [Template(typeof(string))]
            WrongItemSound,
            [Template(typeof(string))]
            AudioIndicatorResourcePath,
            [Template(typeof(bool))]
            EnableAudioIndicatorInteraction,
            [Template(typeof(bool))]
            ScoreBarIgnoresPracticeTrials,
            [Template(typeof(string))]
            DimensionLimit
        }

        [SerializeField]
        protected bool useBgroundExtraProps = true;
        [SerializeField]
        protected bool useBGSceneBackgroundObject = true;
        /// <summary>
        /// Mistake count per target loggingName, filled by RecordItemMistake. The MaxMistakes pass
        /// rule compares each count with maxMistakesPerItem.
        /// </summary>
        protected internal Dictionary<string, int> itemMistakes = new Dictionary<string, int>();

        /// <summary>
        /// Starts as Failed. ProcessLevelEnding, AbortLevel and the skip path overwrite it before
        /// CallLevelEndedEvent hands it to listeners together with levelResultParams.
        /// </summary>
        private LevelResult levelResult = LevelResult.Failed;
        private List<LogEventParameter> levelResultParams = new List<LogEventParameter>();

        /// <summary>
        /// Gap in seconds between queued instruction clips in PlayTrialInstruction.
        /// </summary>
        protected internal float timeBetweenItemSounds = 0.5f;

        protected internal bool showExitButton = true;
        /// <summary>
        /// Default Resources path of the audio indicator shown during spoken level instructions.
        /// The AudioIndicatorResourcePath module param can replace it, and an empty value disables
        /// the indicator.
        /// </summary>
        private string audioIndicatorResourcePath = "GUI/Pelican";
        protected bool enableAudioIndicatorInteraction = true;

        private PlayerAvatar currentPlayerAvatar;
        /// <summary>
        /// Becomes true after the first playerAvatar lookup, whether or not an avatar was found, so
        /// the tag search runs once per level.
        /// </summary>
        private bool lookedForPlayer;

        private AvatarExpressions playerAvatarExpressions;

        /// <summary>
        /// Seconds counted toward the level time-out, advanced by Update and read through
        /// TimeOutTime.
        /// </summary>
        private float timeOutTimePrivate = 0.0f;

        protected GameObject audioIndicatorObject;

        /// <summary>
        /// Pass decision stored by ProcessLevelEnding. EndLevelInternal, ForceLevelEnd and
        /// ShowLevelSummary read it later instead of evaluating the rules again.
        /// </summary>
        private bool passedLevel;

        /// <summary>
        /// TimeOutTime as it stood when the previous trial ended. TrialEndingListener uses it to
        /// cap how much one very slow trial can add to the level timer.
        /// </summary>
        private float previousTimeOutTime;
        /// <summary>
        /// Real time at StartLevel, used only for the duration message logged when the level ends.
        /// </summary>
        private float levelStartedTime;

        /// <summary>
        /// Created in StartLevel only for MiniLogs logging with a selected player outside DEMO
        /// levels; otherwise it stays null.
        /// </summary>
        private MiniLogger minilogger;
        private bool _cinematicPlaying;

        [SerializeField]
        protected GameObject fullScreenLoadAnimPrefab;
        private FullScreenLoadAnim loadAnim;

        /// <summary>
        /// Supplies a level for Awake to initialise when the scene is opened without GameHandler
        /// having a current level.
        /// </summary>
        public abstract GameLevel GetLevelForTesting();

        private bool playingLevelInstructions;

        /// <summary>
        /// Builds the item list of one trial; derived games decide the content.
        /// </summary>
        protected internal abstract List<TrialItem> GenerateTrial();

        ///<summary> the time which this script reaches timeout </summary>
        public float TimeOutTime
        {
            get { return timeOutTimePrivate; }
            // Negative values clamp to 0. For example, setting -2.5 leaves the level timer at 0
            // rather than crediting extra time.
            set
            {
                timeOutTimePrivate = value;
                if (timeOutTimePrivate < 0)
                {
                    timeOutTimePrivate = 0;
                }
            }
        }

        /// <summary>
        /// Set when the trial pause limit was exceeded while CanCancelTrial was false. Update then
        /// retries CancelTrial every frame and clears the flag once the trial reports Ending or
        /// Finished.
        /// </summary>
        private bool delayedAutoTrialCancel = false;

        #region Attributes

        /// <summary>
        /// Raised by CallLevelEndedEvent after LevelResultEvent, on the normal end, skip and abort
        /// paths alike.
        /// </summary>
        public event DefaultDelegate LevelEndedEvent
        {
            add { _levelEndedEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelEndedEvent, value); }
            remove { _levelEndedEvent -= value; }
        }

        public event LevelResultDelegate LevelResultEvent
        {
            add { _levelResultEvent = (LevelResultDelegate)DelegateHelper.RegisterEvent(_levelResultEvent, value); }
            remove { _levelResultEvent -= value; }
        }

        /// <summary>
        /// Raised by CheckLevelTimeOut once TimeOutTime exceeds levelTimeOut. Start subscribes
        /// LevelTimeOut here when the level has a time-out.
        /// </summary>
        public event DefaultDelegate LevelTimeOutEvent
        {
            add { _levelTimeOutEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelTimeOutEvent, value); }
            remove { _levelTimeOutEvent -= value; }
        }


        ///<summary>Reference to behaviour controlling the trial flow from beginning to end.</summary>
        public BaseTrialBehaviour trialBehaviour
        {
            get { return _trialBehaviour; }
        }

        /// <summary>
        /// A reference to the item behaviour controlling the items in the scene.
        /// </summary>
        public BaseItemBehaviour itemBehaviour
        {
            get { return _itemBehaviour; }
        }

        /// <summary>
        /// Added to or fetched from this GameObject and initialised in InitLevel. It supplies the
        /// trial counts used for maxTrials, the predicted count, the score bar length and
        /// CheckToEndLevel.
        /// </summary>
        public TrialCountBehaviour trialCountBehaviour { get; private set; }


        /// <summary>
        /// Returns null until trial info has been shown at least once with a wisp prefab, because
        /// only then does trialInfoWisp exist.
        /// </summary>
        public Wisp WispInstance
        {
            get
            {
                if (_wisp == null && trialInfoWisp != null)
                {
                    _wisp = trialInfoWisp.GetComponent<Wisp>();
                }
                return _wisp;
            }
        }

        /// <summary>
        /// Real-time adaptation e.g. whether child does well or bad. If this is null at the end of the level, it is assumed the child passes it.
        /// </summary>
        public AdaptationBase adaptation { get; private set; }

        /// <summary>
        /// Currently active trial.
        /// </summary>
        public Trial activeTrial { get; set; }


        /// <summary>
        /// Holds the value trialResult had before its latest assignment. The click handlers and
        /// RecordItemMistake use it to tell a first answer from one given after a mistake.
        /// </summary>
        public TrialResult trialResultBefore { get; set; }

        public TrialResult trialResult
        {
            get { return _trialResult; }
            // Every assignment moves the old value into trialResultBefore, so two writes in one
            // trial lose the earlier history. For example, Undetermined then Wrong then Wrong
            // leaves trialResultBefore at Wrong.
            set
            {
                trialResultBefore = _trialResult;
                _trialResult = value;
            }
        }

        /// <summary>
        /// While true, Update stops advancing TimeOutTime. PlayLevelInstructionsAndStartTrial sets
        /// it during level instructions and clears it just before the first trial starts.
        /// </summary>
        public bool pauseTimeOutTimer { get; set; }

        /// <summary>
        /// Incremented in TrialFinishedListener after each finished trial.
        /// </summary>
        internal short trialNumber { get; set; }

        #endregion

        private LevelState levelState
        {
            get { return _levelState; }
            // Each transition is checked against its expected predecessor: Running after None,
            // Ending after Running, StartingReward after Ending. A wrong order is only logged and
            // the new value is still stored. Any assignment made after Aborted throws
            // InvalidOperationException, so code that may run after AbortLevel must read the state
            // before writing it.
            set
            {
                if (_levelState == LevelState.Aborted)
                {
                    throw new InvalidOperationException("Cannot change state after abort");
                }
                switch (value)
                {
                    case LevelState.None:
                        break;
                    case LevelState.Running:
                        if (_levelState != LevelState.None)
                        {
                            Debug.LogError("Running must be called after None");
                        }
                        break;
                    case LevelState.Ending:
                        if (_levelState != LevelState.Running)
                        {
                            Debug.LogError("Ending must be called after Running");
                        }
                        break;
                    case LevelState.StartingReward:
                        if (_levelState != LevelState.Ending)
                        {
                            Debug.LogError(string.Format("StartingReward must be called after Ending. Current state: {0}", _levelState));
                        }
                        break;
                    case LevelState.Aborted:
                        break;
                }
                _levelState = value;
                Debug.Log("Level state: " + _levelState);
            }
        }

        /// <summary>
        /// levelStarted is false only in None, and levelEnded covers Ending, StartingReward and
        /// Aborted, so both are false until StartLevel runs.
        /// </summary>
        public bool levelStarted { get { return _levelState != LevelState.None; } }
        public bool levelEnded { get { return levelStarted && _levelState != LevelState.Running; } }

        /// <summary>
        /// Created in Start only when the level has a time-out and hourglassVisible is set. It
        /// starts hidden, and Update feeds it TimeOutTime every frame.
        /// </summary>
        public HourGlass hourGlass { get; private set; }

        /// <summary>
        /// Extra coins added to the coin bar value in CalculateCoinScore. StartReward resets it to
        /// 0 once coins have been banked.
        /// </summary>
        protected internal int BonusCoins { get; set; }
        /// <summary>
        /// Created in InitLevel and disposed in OnDestroy. It supplies the pause and selectable
        /// times used by the pause limits, the slow-trial cap and the analysis data.
        /// </summary>
        public TrialTimeCounter trialTimeCounter { get; private set; }

        /** A cinematic is playing, and the level can't be ended at the moment. */
        internal virtual bool levelAnimPlaying
        {
            get { return _cinematicPlaying; }
            set
            {
                _cinematicPlaying = value;
            }
        }

        public BaseSoundEngine trialSoundEngine { get; private set; }

        public int ReplayedStimuliCountWithButtonClicks
        {
            get { return replayedStimuliWithRightButtonCount; }
        }

        #region Init

        /// <summary>
        /// Reports false while the trial sound engine is playing, which blocks automatic pausing
        /// during instructions and stimuli.
        /// </summary>
        public override bool CanAutoPause
        {
            get
            {
                return !trialSoundEngine.IsPlaying();
            }
        }

        protected virtual void Awake()
        {
            // Opening a trial scene directly leaves GameHandler without a level, so a test level
            // from the derived class is registered before InitLevel reads CurrentLevel.
            if (GameHandler.Instance.CurrentLevel == null)
            {
                Debug.Log("No current level, starting level with test values");
                GameHandler.Instance.InitLevel(GetLevelForTesting());
            }
            InitLevel();
        }

        protected void InitLevel()
        {
            enabled = false; // Prevent Update() from being called too soon
            this.currentLevel = GameHandler.Instance.CurrentLevel;
            // The adaptation object comes from GameHandler and is used throughout without null
            // checks, for score meter type, level settings, reward type and pass decisions.
            this.adaptation = GameHandler.Instance.adaptation;

            // A separate TrialSoundEngine is instantiated for every level, apart from the global
            // SoundEngine.Instance; the stop calls in the skip, abort and force-end paths address
            // both.
            var trialSoundEnginePrefab = Resources.Load("TrialSoundEngine") as GameObject;
            var trialSoundEngineInstance = (GameObject)Instantiate(trialSoundEnginePrefab);
            this.trialSoundEngine = trialSoundEngineInstance.GetComponent<BaseSoundEngine>();

            trialCountBehaviour = gameObject.AddOrGetComponent<TrialCountBehaviour>();
            trialCountBehaviour.Initialize();

            #region Init factories
            InitItemFactory();

            #endregion

            #region Init behaviours

            // SetTrialBehaviour needs currentLevel set above, because it passes the level's module
            // settings to Initialize and then subscribes the trial listeners.
            SetTrialBehaviour();
            SetItemBehaviour();

            #endregion

            trialTimeCounter = new TrialTimeCounter();

            // The loading animation is created before LoadBackgroundScene so that both start paths
            // can fade it out.
            loadAnim = CreateLoadingAnimation();

            // LoadBackgroundScene returns true whenever it has taken over startup, either by
            // starting the load coroutine or by aborting the level, so DelayedEnable runs only
            // when no background scene is configured.
            if (!LoadBackgroundScene())
                StartCoroutine(DelayedEnable());
        }

        /// <summary>
        /// Virtual so derived games can build their own factory. The base version only fills an
        /// empty field from this GameObject.
        /// </summary>
        protected virtual void InitItemFactory()
        {
            if (trialItemFactory == null)
            {
                trialItemFactory = GetComponent<BaseItemFactory>();
            }
        }

        private IEnumerator DelayedEnable()
        {
            // Wait one frame so that all objects will have Awake() and Start() called, since it depends on the order it's called
            yield return null;

            // Because InitLevel disabled the component, Unity defers Start until enabled becomes
            // true here, so Start runs after StartLevel has set the state and
            // adaptation.predictedTrialCount. This path fades the loading screen, but unlike the
            // background-scene path it does not call BackgroundSceneLoaded.
            StartLevel();
            enabled = true;

            if (loadAnim != null)
                loadAnim.FadeOut();
        }

        private FullScreenLoadAnim CreateLoadingAnimation()
        {
            // Without a prefab, both start paths skip the fade and the background path calls
            // BackgroundSceneLoaded directly.
            if (fullScreenLoadAnimPrefab != null)
            {
                var obj = Instantiate<GameObject>(fullScreenLoadAnimPrefab);
                return obj.GetComponent<FullScreenLoadAnim>();
            }
            return null;
        }

        protected virtual void OnDestroy()
        {
            // Skipped when the game is exiting or has no Game instance. The unsubscribe repeats
            // the exact condition StartLevel used to subscribe CheckPauseLimits, so the two
            // conditions must change together. The final SetPaused(false) keeps the next module
            // from inheriting a paused game.
            if (!Game.Exited && Game.Instance != null)
            {
                if (trialTimeCounter != null)
                {
                    trialTimeCounter.Dispose();
                    trialTimeCounter = null;
                }
                if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0)
                {
                    Game.Instance.PauseEvent -= CheckPauseLimits;
                }

                Game.SetPaused(false);
            }
        }

        /// <summary>
        /// An empty path leaves the inspector-assigned clip untouched.
        /// </summary>
        private void SetItemSound(string soundPath, ref AudioClip targetClip)
        {
            if (!string.IsNullOrEmpty(soundPath))
            {
                targetClip = BaseSoundEngine.LoadClip(soundPath);
            }
        }
        /// <summary>
        /// Wraps the single clip in a newly created one-element SoundSet, replacing any assigned
        /// set, because wrongItemSound is a SoundSet while the module param names only one sound
        /// path.
        /// </summary>
        private void SetItemSound(string soundPath, ref SoundSet targetClip)
        {
            if (!string.IsNullOrEmpty(soundPath))
            {
                targetClip = ScriptableObject.CreateInstance<SoundSet>();
                targetClip.sounds = new AudioClip[1];
                targetClip.sounds[0] = BaseSoundEngine.LoadClip(soundPath);
            }
        }

        protected virtual void StartLevel()
        {
            // The true argument is passed here and in HandleKeyboardInput, while the skip, abort
            // and force-end paths pass false; the exact meaning of the flag belongs to the sound
            // engine.
            SoundEngine.Instance.StopAllSounds(true);

            Debug.Log("Started level " + currentLevel.FullName);
            levelStartedTime = Time.realtimeSinceStartup;

            // MiniLogger starts only when mini-logging is enabled, a player is selected and the
            // level is not a DEMO. It is initialised with the module start time from ModuleTime.
            if (GameSettings.CheckLoggingLevel(LoggingLevel.MiniLogs)
                && PlayerHandler.IsPlayerSelected()
                && currentLevel.analysisSettings.levelIntention != LevelIntention.DEMO)
            {
                minilogger = new MiniLogger();
                minilogger.Initialize(ModuleTime.instance.currentModuleStartTime);
            }

            levelWasSkipped = false;

            // Must follow None. If StartLevel runs a second time, the setter only logs an error
            // and stores Running again.
            levelState = LevelState.Running;

            string levelNameRevert = currentLevel.settings.trainingLevels;
            // Training starts out enabled when the level names any training levels, and is then
            // disabled again if the player has already passed this level. NeedTrainingLevel reads
            // the resulting flag.
            trainingEnabled = false;

            if (levelNameRevert != null && levelNameRevert.Length > 0)
            {
                trainingEnabled = true;
            }
            if (PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel))
            {
                trainingEnabled = false;
            }
            activeTrial = null;

            // Uses the true argument, in contrast to the false used for maxTrials in Start, whose
            // comment marks false as excluding practice trials.
            adaptation.predictedTrialCount = trialCountBehaviour.GetTrialsLeft(true);

            LightmapManager lightmapManager = FindObjectOfType<LightmapManager>();
            if (lightmapManager != null)
            {
                if (lightmapManager.sampleSceneLighting)
                {
                    lightmapManager.GrabSceneLighting(true);
                }
                if (lightmapManager.chooseRandomLighting)
                {
                    // Random.Range with int bounds excludes the upper bound, so the index ranges
                    // from 0 to lightingSetups.Count - 1.
                    lightmapManager.ActiveLightingIndex = UnityEngine.Random.Range(0, lightmapManager.lightingSetups.Count);
                }

            }

            // CheckPauseLimits is subscribed only when a level or trial pause limit is set, and
            // OnDestroy removes it under the same test.
            if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0)
            {
                Game.Instance.PauseEvent += CheckPauseLimits;
            }
        }

        protected virtual void CancelTrial()
        {
            // Called from CheckPauseLimits or from Update's deferred cancel once the trial's
            // accumulated pause time has exceeded trialPauseTimeout.
            Debug.Log(string.Format("Aborting trial automatically, pause time {0} is greater than limit of {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                var pauseTimeParam = new LogEventParameter("pauseTime", string.Format("{0} > {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));
                GameLogger.instance.LogTrialEvent(GameLogEventType.AutoAbort, pauseTimeParam);
            }

            // Canceled is stored before EndTrial runs, so anything EndTrial triggers sees the
            // cancelled result rather than the result of the last click.
            trialResult = TrialResult.Canceled;

            trialBehaviour.EndTrial();
        }

        private void CheckPauseLimits(bool value, PauseCause cause)
        {
            bool cancelTrial = false;
            bool cancelLevel = false;
            // Only notifications whose value is false are acted on, and each limit is checked only
            // when its timeout is positive and the level has not ended.
            bool isTrialActive = trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;

            // Example: with trialPauseTimeout 30 and an accumulated trial pause of 45 seconds
            // during an active trial, cancelTrial becomes true.
            if (currentLevel.settings.passSettings.trialPauseTimeout > 0 && value == false && !levelEnded && isTrialActive)
            {
                if (trialTimeCounter.pauseTime.TotalSeconds > currentLevel.settings.passSettings.trialPauseTimeout)
                {
                    cancelTrial = true;
                }
            }
            if (currentLevel.settings.passSettings.levelPauseTimeout > 0 && !levelEnded && value == false)
            {
                if (ModuleTime.instance.latestPauseTime.TotalSeconds > currentLevel.settings.passSettings.levelPauseTimeout)
                {
                    Debug.Log(string.Format("Aborting level automatically, pause time {0} is greater than limit of {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));
                    if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                    {
                        var pauseTimeParam = new LogEventParameter("pauseTime", string.Format("{0} > {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));
                        GameLogger.instance.LogLevelEvent(GameLogEventType.AutoAbort, pauseTimeParam);
                    }
                    cancelLevel = true;
                }
            }

            // The level limit takes priority: when both limits are exceeded, only AbortLevel runs
            // and the trial is not cancelled separately.
            if (cancelLevel)
            {
                AbortLevel();
            }
            else if (cancelTrial)
            {
                // A trial that is animating or not Active cannot be cancelled now, so the cancel
                // is deferred to Update through delayedAutoTrialCancel.
                if (CanCancelTrial())
                {
                    CancelTrial();
                }
                else
                {
                    delayedAutoTrialCancel = true;
                }
            }
        }

        #endregion

        protected virtual void BackgroundSceneLoaded()
        {
            // Starts level instructions 0.2 seconds after the background is ready; the first trial
            // follows once the instructions finish.
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        /// <summary>
        /// Loads randomly chosen scene from background scenes. Scene is async loaded as an independent scene and placed in the level so that the background is visible. 
        /// Query available background instances from the root element of the scene using FindObjectsOfType.
        /// </summary>
        private bool LoadBackgroundScene()
        {
            // Returning false sends InitLevel to DelayedEnable, the start path without a
            // background scene.
            if (backgroundScenes == 0)
                return false;

            var scenes = backgroundScenes.GetFlaggedScenes();
            if (scenes.Count <= 0)
                return false;

            string sceneName = null;
            // Draws random flagged scenes and drops each one that is not in the build, until one
            // is loadable or the list runs out. With three flags of which one is missing, at most
            // one error is logged before a valid pick.
            while (scenes.Count > 0)
            {
                var n = UnityEngine.Random.Range(0, scenes.Count);
                var scn = scenes[n];
                sceneName = scn.ToString();

                if (Application.CanStreamedLevelBeLoaded(sceneName))
                    break;

                // Shouldn't happen
                Debug.LogError("Background scene " + sceneName + " not included!");
                scenes.RemoveAt(n);
                sceneName = null;
            }

            // With no loadable scene the level is aborted, and true is still returned so that
            // InitLevel does not also start DelayedEnable.
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogError("Could not load any background scene!");
                AbortLevel();
                return true;
            }


            if (Game.IsDebugBuild)
                Debug.Log("Load background scene " + sceneName);
            StartCoroutine(LoadBackgroundSceneRoutine(sceneName));
            return true;
        }

        private IEnumerator LoadBackgroundSceneRoutine(string sceneName)
        {
            // Additive loading keeps the trial scene alive; the coroutine resumes only after the
            // load has finished.
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return async;

            Scene bgScene = SceneManager.GetSceneByName(sceneName);
            // Making the background scene active means objects instantiated afterwards, including
            // those created in Start, are placed in that scene rather than the trial scene.
            SceneManager.SetActiveScene(bgScene);

            // This finds ScenePositions objects in all loaded scenes, not only the new background
            // scene.
            ScenePositions[] scenePositions = FindObjectsOfType<ScenePositions>();

            List<ScenePositions> applicablePositions = new List<ScenePositions>();
            if (!ignoreScenePositions)
            {
                applicablePositions.AddRange(scenePositions);
            }

            // Just disable the cameras and objects at first; the selected position enables its own ones below
            foreach (ScenePositions pos in scenePositions)
            {
                if (pos.sceneCamera != null)
                    pos.sceneCamera.gameObject.SetActive(false);
                if (pos.backgroundObject != null)
                    pos.backgroundObject.SetActive(false);
            }

            if (applicablePositions.Count > 0)
            {
                // One applicable position is chosen uniformly at random; its avatar anchor, camera
                // and props are applied below.
                ScenePositions selectedPosition = applicablePositions[UnityEngine.Random.Range(0, applicablePositions.Count)];

                if (sceneAvatar != null)
                {
                    LoadPosition(sceneAvatar.transform, selectedPosition.avatarPos);
                    // With reparentAvatar, the avatar keeps its world pose under the anchor, and
                    // its local scale is then multiplied component-wise by the anchor's local
                    // scale. An anchor scale of (2,2,1) and an avatar local scale of (0.5,0.5,1)
                    // give (1,1,1).
                    if (selectedPosition.reparentAvatar)
                    {
                        sceneAvatar.transform.SetParent(selectedPosition.avatarPos, true);
                        sceneAvatar.transform.localScale = new Vector3(selectedPosition.avatarPos.localScale.x * sceneAvatar.transform.localScale.x, selectedPosition.avatarPos.localScale.y * sceneAvatar.transform.localScale.y, selectedPosition.avatarPos.localScale.z * sceneAvatar.transform.localScale.z);
                    }
                }
                if (selectedPosition.extraProps != null)
                    selectedPosition.extraProps.SetActive(useBgroundExtraProps);
                if (selectedPosition.backgroundObject != null)
                    selectedPosition.backgroundObject.SetActive(useBGSceneBackgroundObject);


                // A position with its own camera replaces sceneCam, and the previous camera is
                // switched off. Otherwise an already active sceneCam is moved to the position's
                // cameraPos.
                if (selectedPosition.sceneCamera != null)
                {
                    selectedPosition.sceneCamera.gameObject.SetActive(true);
                    if (sceneCam != null)
                        sceneCam.gameObject.SetActive(false);
                    sceneCam = selectedPosition.sceneCamera;
                }
                else if (sceneCam != null && sceneCam.gameObject.activeInHierarchy)
                {
                    LoadPosition(sceneCam.transform, selectedPosition.cameraPos);
                }
            }
            else
            {
                // What to do when no position choice was selected...
                if (scenePositions[0].extraProps != null)
                    scenePositions[0].extraProps.SetActive(useBgroundExtraProps);
            }

            // Setting enabled here triggers the deferred Start, so the in-game GUI is built only
            // after the background is in place.
            StartLevel();
            enabled = true;

            if (loadAnim != null)
            {
                // With a loading animation, instructions wait until its fade-out reports done;
                // without one they start immediately.
                loadAnim.animDoneListener = () => { BackgroundSceneLoaded(); };
                loadAnim.FadeOut();
            }
            else
            {
                BackgroundSceneLoaded();
            }
        }

        private void LoadPosition(Transform trans, Transform position)
        {
            // Copies world position and rotation only; scale is left unchanged.
            trans.position = position.position;
            trans.rotation = position.rotation;
        }

        /// <summary>
        /// Create scorebar, hourglass and in-game display with information about the current trial.
        /// </summary>
        protected virtual void Start()
        {

            // Start runs only after StartLevel, because the component stays disabled until then,
            // so adaptation and trial counts are already prepared when read here.
            maxTrials = trialCountBehaviour.GetTrialsLeft(false); // as correctTrialsInLevel, no practice trials
            // CreateIngameGUI reads scoreMeterType, so it must be set first.
            scoreMeterType = adaptation.ScoreMeterType;

            CreateIngameGUI();

            // The hourglass starts hidden; Update copies TimeOutTime into it every frame, and
            // ProcessLevelEnding hides it again when the level ends.
            if (adaptation.levelSettings.passSettings.levelTimeOut > 0 && adaptation.levelSettings.trialSettings.hourglassVisible)
            {
                hourGlass = new HourGlass();
                hourGlass.StartHourglass(adaptation.levelSettings.passSettings.levelTimeOut);
                hourGlass.visible = false;
            }
            audioIndicatorResourcePath = GetModuleParam(BaseModuleParams.AudioIndicatorResourcePath, audioIndicatorResourcePath);
            // The indicator is instantiated hidden; PlayLevelInstructions shows it while spoken
            // instructions play and hides it when they end.
            if (!string.IsNullOrEmpty(audioIndicatorResourcePath))
            {
                UnityEngine.Object audioIndicatorPrefab = Resources.Load(audioIndicatorResourcePath);
                if (audioIndicatorPrefab != null)
                {
                    audioIndicatorObject = Instantiate(audioIndicatorPrefab) as GameObject;
                    audioIndicatorObject.SetActive(false);
                    enableAudioIndicatorInteraction = GetModuleParam(BaseModuleParams.EnableAudioIndicatorInteraction, enableAudioIndicatorInteraction);
                    // When interaction is off, the indicator and every Button beneath it,
                    // including inactive children, are made unclickable.
                    if (!enableAudioIndicatorInteraction)
                    {
                        audioIndicatorObject.SetClickable(false);
                        var buttons = audioIndicatorObject.GetComponentsInChildren<Button>(true);
                        foreach (Button b in buttons)
                        {
                            b.interactable = false;
                            b.enabled = false;
                        }
                    }
                }
            }

            // Each module param may override one feedback sound. An empty string, the default
            // here, keeps the clip assigned in the inspector.
            SetItemSound(GetModuleParam(BaseModuleParams.ItemClickedSound, string.Empty), ref levelSounds.itemClickedSound);
            SetItemSound(GetModuleParam(BaseModuleParams.CorrectOnFirstItemSound, string.Empty), ref levelSounds.correctOnFirstSound);
            SetItemSound(GetModuleParam(BaseModuleParams.CorrectItemSound, string.Empty), ref levelSounds.correctItemSound);
            SetItemSound(GetModuleParam(BaseModuleParams.WrongItemSound, string.Empty), ref levelSounds.wrongItemSound);

            // Pools missing from the inspector are loaded from Resources, so HighlightPoint and
            // particle emission have a target after Start.
            if (highlightPool == null)
            {
                var highlightPoolPrefab = Resources.Load("highlight/HighlightPool") as GameObject;
                highlightPool = Instantiate(highlightPoolPrefab).GetComponent<HighlightPool>();
            }

            if (itemParticles == null)
            {
                var itemParticlesPrefab = Resources.Load("ItemParticles") as GameObject;
                itemParticles = Instantiate(itemParticlesPrefab).GetComponent<ItemParticles>();
            }

            float timeOut = GetModuleParam<float>(BaseModuleParams.TrialTimeOut, 0);
            float skipTime = GetModuleParam<float>(BaseModuleParams.TrialSkipButtonTime, 0);

            // A TrialSkipBehaviour is added only when the level sets a trial time-out or a
            // skip-button time, and it receives both values.
            if (timeOut > 0 || skipTime > 0)
            {
                var trialObj = gameObject.AddComponent<TrialSkipBehaviour>();
                trialObj.Init(timeOut, skipTime);
            }

            GameHandler.Instance.CallLevelStartedEvent(); // the level log hears of the time-out before the level ends on it

            #region Iitialize timeout
            // LevelTimeOut ends the level when CheckLevelTimeOut raises the event; without a level
            // time-out nothing subscribes.
            if (adaptation.levelSettings.passSettings.levelTimeOut > 0)
            {
                //Add listener to end the level when time is up
                LevelTimeOutEvent += LevelTimeOut;
            }
            #endregion

            #region Stickers
            if (exitButton == null)
            {
                // A scene object named LevelExitButton is reused before the Resources prefab is
                // instantiated.
                exitButton = GameObject.Find("LevelExitButton");
                if (exitButton == null)
                {
                    GameObject original = Resources.Load<GameObject>("GUI/LevelExitButton");
                    exitButton = Instantiate<GameObject>(original);
                }
            }
            #endregion

            // When the score bar doubles as the replay button, its container becomes replayButton;
            // TrialActiveListener then leaves its visibility alone.
            if (scoreBar != null && scoreBar.scoreBarActsAsReplayButton)
                replayButton = scoreBarObj;
            if (replayButton == null)
            {
                replayButton = GameObject.Find("ReplayButton");
                if (replayButton == null)
                {
                    replayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
                    replayButton.name = "ReplayButton";
                }
            }
            // ReplayStimuli applies the per-trial replay limit, so the listener itself needs no
            // checks.
            replayButton.GetComponent<Button>().onClick.AddListener(ReplayStimuli);

            InitCardHolderPanel(CardHolderPanel.PanelOrientation.HORIZONTAL);

            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                // The predicted trial count was stored by StartLevel and is attached to the
                // LevelStart event only when it is positive.
                if (adaptation.predictedTrialCount > 0)
                {
                    var predictedTrialCountParam = new LogEventParameter("predictedTrialCount", adaptation.predictedTrialCount);
                    GameLogger.instance.AddLevelEventParameter(GameLogEventType.LevelStart, predictedTrialCountParam, -1);
                }
                // Adaptation parameters are logged only for assessment levels and only when the
                // settings produce a non-empty list.
                if (adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
                {
                // Log Adaptation parameters
                var adaptationParams = adaptation.levelSettings.adaptationSettings.GetLoggableAdaptationParams();
                if (adaptationParams != null && adaptationParams.Count > 0)
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.AdaptationParams, adaptationParams);
                }
                }
            }
        }

        private void SetTrialBehaviour()
        {
            if (_trialBehaviour == null)
            {
                _trialBehaviour = GetComponent<BaseTrialBehaviour>();
            }

            // With no behaviour assigned or on the GameObject, a plain BaseTrialBehaviour is added
            // so the level can still run.
            if (_trialBehaviour == null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No trial behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
                }
                _trialBehaviour = gameObject.AddComponent<BaseTrialBehaviour>();
            }

            _trialBehaviour.Initialize(currentLevel.settings.moduleSettings);

            // These three listeners drive the per-trial bookkeeping: replay button visibility,
            // adaptation and score bar updates, and analysis times and trial numbering.
            trialBehaviour.trialEvents.TrialActiveEvent += TrialActiveListener;
            trialBehaviour.trialEvents.TrialEndingEvent += TrialEndingListener;
            trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinishedListener;
        }

        private void SetItemBehaviour()
        {
            if (_itemBehaviour == null)
            {
                _itemBehaviour = GetComponent<BaseItemBehaviour>();
            }

            // With no behaviour assigned or on the GameObject, a plain BaseItemBehaviour is added.
            if (_itemBehaviour == null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.LogWarning("No item behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
                }
                _itemBehaviour = gameObject.AddComponent<BaseItemBehaviour>();
            }
        }

        protected virtual void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.HORIZONTAL)
        {
            // The panel appears only on regular LEVEL levels when in-game cards are enabled in
            // GameSettings and the player's inventory holds at least one in-game card.
            if (adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.LEVEL
                && (GameSettings.cardSettings.availableCardCategories & CardCategory.INGAME) != 0)
            {
                // A player without a stored inventory is treated as having an empty
                // PlayerInventory, which yields no panel.
                var inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
                var cards = inventory.GetCardsOfCategory(CardCategory.INGAME);
                if (cards != null && cards.Count > 0)
                {
                    if (levelCards.cardHolderPanelPrefab == null)
                    {
                        levelCards.cardHolderPanelPrefab = Resources.Load("CardHolderPanel") as GameObject;
                    }

                    if (levelCards.cardHolderPanelPrefab != null)
                    {
                        // The panel is instantiated without a parent and activated only after its
                        // card filters and orientation are set.
                        var panelWithNoParent = Instantiate(levelCards.cardHolderPanelPrefab);

                        levelCards.cardHolderPanel = panelWithNoParent.GetComponent<CardHolderPanel>();

                        if (levelCards.cardHolderPanel == null)
                        {
                            Debug.LogError("CardHolderPanel not found!");
                        }
                        else
                        {
                            SetAllowedCardTypes(levelCards.cardHolderPanel);
                            levelCards.cardHolderPanel.orientation = panelOrientation;

                            panelWithNoParent.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the collectable cards type shown during the game.
        /// </summary>
        /// <param name="panel"></param>
        private void SetAllowedCardTypes(CardHolderPanel panel)
        {
            #region Add blacklisted/whitelisted ids from level settings
            // IDs come from three sources: the level settings blacklist, which may be null, and
            // the builder's blacklist and whitelist, which are read without null checks.
            if (currentLevel.settings.moduleSettings.blacklistedCardIDs != null)
            {
                for (int i = 0; i < currentLevel.settings.moduleSettings.blacklistedCardIDs.Count; i++)
                {
                    int id = currentLevel.settings.moduleSettings.blacklistedCardIDs[i];
                    panel.BlacklistedCardIDs.Add(id);
                }
            }
            #endregion

            #region Add blacklisted/whitelisted ids from level (module) builder if any
            for (int i = 0; i < levelCards.blacklistedCardIDs.Count; i++)
            {
                int id = levelCards.blacklistedCardIDs[i];
                panel.BlacklistedCardIDs.Add(id);
            }

            for (int i = 0; i < levelCards.whitelistedCardIDs.Count; i++)
            {
                int id = levelCards.whitelistedCardIDs[i];
                panel.WhitelistedCardIDs.Add(id);
            }
            #endregion

            //If level timeout is zero, no hourglass card is needed
            if (adaptation.levelSettings.passSettings.levelTimeOut <= 0)
            {
                // The same fixed card ID is handled in both branches below.
                panel.BlacklistedCardIDs.Add(-1673905632);
            }
            else
            {
                // With a level time-out, the fixed ID is added to the whitelist only when the
                // whitelist already has entries; an empty whitelist is left empty.
                if (panel.WhitelistedCardIDs.Count > 0)
                {
                    panel.WhitelistedCardIDs.Add(-1673905632);
                }
            }
        }

        /// <summary>
        /// Starts modules background selection
        /// </summary>
        protected void UseTemplateBackground()
        {
            string background = adaptation.levelSettings.background;

            // A level that names a background selects it; otherwise BackgroundSelector generates
            // one.
            if (background != null)
            {
                BackgroundSelector.SelectBackground(background);
            }
            else
            {
                BackgroundSelector.GenerateBackground();
            }
        }

        protected void ApplyFeedbackTestSettings(GameLevel level)
        {
            // Only applies when a FeedbackTestSettings component sits on the same GameObject.
            FeedbackTestSettings settings = GetComponent<FeedbackTestSettings>();
            if (settings != null)
            {
                settings.ApplySettings(level);
            }
        }

        #region Input Handling

        /// <summary>
        /// Handle keyboard input based on current trial adaptation and config settings.
        /// </summary>
        protected virtual void Update()
        {
            // Update does nothing while the game is exiting or loading the next module, or once
            // the level has ended, so timers freeze at that moment.
            if (Game.Exited || Game.Instance.IsLoadingNextModule)
                return;

            if (levelEnded)
                return;

            HandleKeyboardInput();

            HandleAutomatedRepeat();

            // The level timer uses unscaled time and advances only during an active non-practice
            // trial while neither the game nor the time-out timer is paused. Practice trials and
            // instructions therefore never count toward levelTimeOut.
            if (!Game.Paused && !pauseTimeOutTimer)
            {
                //Check if trial is active
                if (activeTrial != null)
                {
                    if (!activeTrial.practiceTrial)
                    {
                        TimeOutTime += Time.unscaledDeltaTime;
                    }
                }
            }

            //If hourglass is displayed, update its visual representation
            if (hourGlass != null)
            {
                hourGlass.CurrentTime = TimeOutTime;
            }

            // The deferred cancel is retried every frame until it succeeds or the trial ends by
            // itself.
            if (delayedAutoTrialCancel)
            {
                if (CanCancelTrial())
                {
                    CancelTrial();
                }
                if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished)
                {
                    Debug.Log("Trial already ending/finished - canceling delayed cancel");
                    delayedAutoTrialCancel = false;
                }
            }

        }

        protected bool CanCancelTrial()
        {
            // Automatic cancellation requires an Active trial with no level or trial animation
            // playing.
            return !levelAnimPlaying && !trialBehaviour.trialAnimPlaying && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;
        }
        #endregion
        #region Level ending
        ///<summary>
        ///Immediately starts the reward stage of a level that has already ended.
        ///</summary>
        ///<seealso cref="AbortLevel"/>
        ///<seealso cref="EndLevel"/>
        protected internal void ForceLevelEnd()
        {
            // Works only after the level has ended. It cuts the ending coroutine and sounds short
            // and jumps straight to StartReward with the pass value already computed by
            // ProcessLevelEnding.
            if (levelEnded)
            {
                Debug.Log("Forcing level end");
                StopAllCoroutines();
                trialSoundEngine.StopAllSounds(false);
                SoundEngine.Instance.StopAllSounds(false);
                Prime31.GoKitLite.GoKitLite.instance.stopAllTweens(false);

                if (levelState == LevelState.Running)
                    levelState = LevelState.Ending;

                StartReward(passedLevel); //Pass through, since normally level ending co-routine would obtain this value
            }
            else
            {
                Debug.LogError("Level not ended, cannot force yet");
            }

        }
        ///<summary>
        ///Starts the ending of this level and calls <c>ProcessLevelEnding</c> in this script to process variables and objects. 
        ///</summary>
        ///<param name="waitTime">The waiting period in seconds before ending the level</param>
        protected internal virtual void EndLevel(float waitTime = 0.5f)
        {
            // Entered from CheckToEndLevel, LevelTimeOut, SkipLevel and FailLevel. A second call
            // after the level has ended only logs an error.
            if (Game.IsDebugBuild)
            {
                Debug.Log("End level");
            }

            if (levelEnded)
            {
                Debug.LogError("Level already ended");
                return;
            }

            levelState = LevelState.Ending;

            // passedLevel is cleared before evaluation, so an ending that does not reach the pass
            // check keeps false.
            passedLevel = false;

            // ProcessLevelEnding returns false on the skip path, which has already started the
            // reward itself, so the delayed ending routine runs only for normal endings.
            if (ProcessLevelEnding())
            {
                StartCoroutine(EndLevelInternal(waitTime));
            }
        }

        ///<summary>
        ///Process ending variables and objects
        ///</summary>
        private bool ProcessLevelEnding()
        {
            // Only the level duration and the minilog trial time are logged here; the evaluation
            // follows below.
            Debug.Log("Level took " + (Time.realtimeSinceStartup - levelStartedTime) + " seconds.");
            if (minilogger != null)
            {
                float miniLoggerLevelTime = minilogger.miniLog.GetLevelTrialTime();
                Debug.Log("Minilog time " + miniLoggerLevelTime);
            }

            // A still-active trial is ended first, so its result reaches the counters and
            // listeners before the level is evaluated.
            if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
            {
                trialBehaviour.EndTrial();
            }

            //Hide hourglass
            if (hourGlass != null)
                hourGlass.visible = false;

            // scoreBarObj and scoreBar are set and cleared together, so checking the container
            // object guards the call on scoreBar.
            if (scoreBarObj != null)
            {
                scoreBar.LevelFinished();
            }

            levelResult = LevelResult.Failed;

            Player currentPlayer = PlayerHandler.CurrentPlayer;
            // Runs on both the skip and the normal path, each time ending processing happens.
            currentPlayer.ChangeGraphoPointsCount(5000);

            #region Skip cheating checks
            // A skipped level counts as passed for progress, with AddTimes(name, 1, 1) just like a
            // pass; holding LeftAlt also records a played result of 10 correct and 0 wrong.
            if (levelWasSkipped)
            {
                levelResult = LevelResult.Cheated;
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Cheated));

                CallLevelEndedEvent();

                passedLevel = true;

                currentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
                if (GInput.GetKey(KeyCode.LeftAlt))
                {
                    currentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, 10, 0, ModuleTime.instance.currentModuleStartTime); //Skip with alt, fake a real play
                }

                // EndAdaptation receives Quit on this path as on the normal path, while
                // LogEndResult receives the actual result, here Cheated.
                adaptation.EndAdaptation(LevelResult.Quit);
                adaptation.LogEndResult(levelResult);
                // The reward starts without the ending animation or wait; returning false keeps
                // EndLevel from starting EndLevelInternal as well.
                StartReward(passedLevel);

                return false;
            }
            #endregion

            levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Finished));

            // IsLevelPassed also appends the pass-type entries to levelResultParams.
            passedLevel = IsLevelPassed();

            // A training level scheduled by adaptation overrides even a pass; see
            // NeedTrainingLevel.
            bool needTrainingLevel = NeedTrainingLevel(passedLevel);
            if (needTrainingLevel)
            {
                passedLevel = false;
            }

            if (Game.IsDebugBuild)
            {
                Debug.Log(string.Format("Passed: {0}, Correct answers: {1} Wrong answers: {2}", passedLevel, correctTrialsInLevel, wrongTrialsInLevel));
            }


            // LevelPlayed is recorded only when at least one non-practice trial was judged, while
            // AddTimes below runs either way.
            int playedTrialCount = correctTrialsInLevel + wrongTrialsInLevel;

            // Has the player completed any trials on the level?
            if (playedTrialCount > 0)
            {
                currentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, correctTrialsInLevel, wrongTrialsInLevel, ModuleTime.instance.currentModuleStartTime);
            }

            if (passedLevel)
            {
                currentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
            }
            else
            {
                currentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 0);
            }

            string key = currentLevel.FullName;
            if (passedLevel)
            {
                Debug.Log("Passed level " + key);
            }
            else
            {
                Debug.Log("Did not pass level " + key);
                // Only a failed attempt can trigger the skip-after-tries rule.
                HandleSkipping();
            }

            // levelResult stays Failed unless the level passed; Cheated is set only on the skip
            // path.
            if (passedLevel)
            {
                levelResult = LevelResult.Passed;
            }

            adaptation.EndAdaptation(LevelResult.Quit);
            adaptation.LogEndResult(levelResult);

            // Listeners are told only after the player's progress and adaptation have been
            // updated.
            CallLevelEndedEvent();

            return true;
        }

        private void CallLevelEndedEvent()
        {
            if (_levelResultEvent != null)
            {
                // LevelResultEvent fires before LevelEndedEvent, so result listeners run first.
                _levelResultEvent.Invoke(levelResult, levelResultParams);
            }
            if (_levelEndedEvent != null)
            {
                _levelEndedEvent.Invoke();
            }
        }

        /// <summary>
        ///Wait a defined interval and execute <c>StartReward</c> in this script
        ///</summary>
        ///<param name="waitTime">The waiting period in seconds before starting the end reward</param>
        private IEnumerator EndLevelInternal(float waitTime)
        {
            // Runs after ProcessLevelEnding: ending animation, then waiting for global sounds,
            // then the extra wait, then the reward.
            Debug.Log("Level end routine - wait time: " + waitTime);

            yield return StartCoroutine(PlayEndingAnimationRoutine());

            // Unpauses the global sound engine so queued sounds can finish, then polls every 0.2
            // seconds until nothing is playing.
            SoundEngine.Instance.SetPaused(false);

            // Wait until sounds are done playing before ending level if there are any
            if (SoundEngine.Instance.IsPlaying())
            {
                WaitForSeconds waitFor = new WaitForSeconds(0.2f);
                while (SoundEngine.Instance.IsPlaying())
                {
                    yield return waitFor;
                }
            }

            SoundEngine.Instance.StopAllSounds(false);

            // A waitTime of 0 or less skips the extra delay.
            if (waitTime > 0)
            {
                yield return new WaitForSeconds(waitTime);
            }

            Prime31.GoKitLite.GoKitLite.instance.stopAllTweens(false);

            // Player data is processed after tweens stop and before StartReward queues the next
            // modules.
            GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);

            StartReward(passedLevel);
        }

        ///<summary>
        ///Play animations and cinematics before the next scene loads.
        ///</summary>
        ///<seealso cref="PlayVictorySequence"/>
        protected virtual IEnumerator PlayEndingAnimationRoutine()
        {
            // A skipped level plays no ending animation.
            if (levelWasSkipped)
                yield break;

            // With an avatar, the victory sequence plays and the routine holds for 3 seconds.
            if (playerAvatar != null)
            {
                PlayVictorySequence(true, playerAvatar.GetComponentInChildren<Animator>());
                yield return new WaitForSeconds(3f);
            }
            else
            {
                // Display level summary page with stars if the avatar is not visible...
               if (GameSettings.showLevelSummary)
               {
                    // Without an avatar, the summary is shown for 4 seconds, but only for LEVEL
                    // and ASSESSMENT_LEVEL intentions and only when level summaries are enabled.
                    if (currentLevel.analysisSettings.levelIntention == LevelIntention.LEVEL || currentLevel.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
                    {
                        ShowLevelSummary();
                        yield return new WaitForSeconds(4f);
                        yield break;
                    }
               }
               yield return null;
            }
        }
        #endregion

        #region TestRobot

        protected internal virtual void HandleKeyboardInput()
        {
            // T alone stops trial sounds only while input is enabled. The Ctrl shortcuts below do
            // not check inputEnabled, and Ctrl+T also stops trial sounds through this first check
            // when input is enabled.
            if (GInput.inputEnabled && GInput.GetKeyDown(KeyCode.T))
            {
                trialSoundEngine.StopAllSounds(true);
            }

            if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
            {
                if (GInput.GetKeyDown(KeyCode.T))
                {
                    DoLevelSkip();
                }
                if (GInput.GetKeyDown(KeyCode.I))
                {
                    ToggleTrialInfo(!showTrialInfo);
                }
            }

        }

        internal override void SetTestRobotActive(bool testRobotActive)
        {
            Debug.Log("Test Robot " + testRobotActive);
            // The robot prefab is loaded from Resources only if none is assigned, and it is
            // instantiated once; later calls just toggle its enabled flag.
            if (testRobotActive)
            {
                if (testRobotInstance == null)
                {
                    if (testRobotPrefab == null)
                    {
                        testRobotPrefab = Resources.Load<TestRobot>("Prefabs/TestRobot");

                    }
                    testRobotInstance = Instantiate(testRobotPrefab);
                }
            }
            if (testRobotInstance != null)
            {
                testRobotInstance.enabled = testRobotActive;
            }

            HandleAudioSpeed();
        }

        protected void HandleAudioSpeed()
        {
            // Audio is rerouted only when robotTimeScale is above 1. An active robot uses
            // RobotMixer with its pitch set to the time scale, and an inactive one restores
            // TrialAudioMixer.
            if (Ekapeli.EkapeliInstance.testRobotActive)
            {
                if (Ekapeli.EkapeliInstance.robotTimeScale > 1f)
                {
                    trialSoundEngine.SetAudioMixerGroup("RobotMixer", "Master");
                    trialSoundEngine.defaultAudioMixerGroup.audioMixer.SetFloat("robotPitch", Ekapeli.EkapeliInstance.robotTimeScale);
                }

            }
            else
            {
                if (Ekapeli.EkapeliInstance.robotTimeScale > 1f)
                {
                    trialSoundEngine.SetAudioMixerGroup("TrialAudioMixer", "Master");
                }
            }
        }

        private void DoLevelSkip()
        {
            Debug.Log("Skip level");
            // A second skip request is ignored. Before skipping, the game and global sound are
            // unpaused so the ending routine is not stalled.
            if (!levelWasSkipped)
            {
                Game.SetPaused(false);
                SoundEngine.Instance.SetPaused(false);
                SkipLevel();
            }
        }

        public override void ProcessModuleCheat()
        {
            DoLevelSkip();
        }

        #endregion

        internal void ToggleTrialInfo(bool visible)
        {
            // Reuses a scene object named TrialInfo or instantiates the Resources prefab on the
            // first show. Hiding deactivates the info text and the wisp but keeps them for later.
            showTrialInfo = visible;
            if (showTrialInfo)
            {
                if (trialInfo == null)
                {
                    trialInfo = GameObject.Find("TrialInfo");
                    if (trialInfo == null)
                    {
                        trialInfo = Instantiate(Resources.Load("GUI/TrialInfo")) as GameObject;
                    }
                }
                else
                {
                    trialInfo.SetActive(true);
                }
                UpdateTrialInfo();
                // The wisp is created once, from wispPrefab; without a prefab no wisp is shown.
                if (trialInfoWisp == null)
                {
                    if (wispPrefab != null)
                    {
                        trialInfoWisp = Instantiate(wispPrefab);
                    }
                }
                else
                {
                    trialInfoWisp.SetActive(true);
                }
            }
            else
            {
                if (trialInfoWisp != null)
                    trialInfoWisp.SetActive(false);
                if (trialInfo != null)
                    trialInfo.SetActive(false);
            }
        }

        internal void UpdateTrialInfo()
        {
            // Does nothing when the trial info object is missing or has no TextMeshProUGUI child.
            // With no active trial the text is cleared.
            if (trialInfo != null)
            {
                TextMeshProUGUI text = trialInfo.GetComponentInChildren<TextMeshProUGUI>();
                if (text == null)
                {
                    return;
                }

                if (activeTrial == null)
                {
                    //Clear text
                    text.text = string.Empty;
                }
                else
                {
                    text.text = GetTrialInfoString();
                }
            }
        }

        protected virtual string GetTrialInfoString()
        {
            List<TrialItem> targets = activeTrial.GetTargets();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Targets are joined one per line, with "-" for a null entry; for example two targets
            // with rich texts a and b give "a\nb".
            for (int i = 0; i < targets.Count; i++)
            {
                if (i > 0)
                    sb.Append("\n");
                TrialItem trialItem = targets[i];
                sb.Append(trialItem != null ? trialItem.RichText : "-");
            }
            return sb.ToString();
        }

        #region Level progress related
        #region Aborting
        ///<summary>
        ///Aborts level, like when player presses home button. Don't end the level otherwise or show anything related to it.
        ///</summary>
        internal void AbortLevel(bool startLevelSelector = true)
        {
            // The state is read before anything is written, because assigning levelState after
            // Aborted throws.
            if (levelState == LevelState.Aborted)
            {
                Debug.Log("Level already aborted!");
                return;
            }
            // An abort during Ending, for example after a skip, only optionally opens the level
            // selector and leaves the running ending alone.
            if (levelState == LevelState.Ending)
            {
                if (startLevelSelector)
                {
                    BaseLevelSelector.StartLevelSelector();
                }
                return; //Skipping level aborts
            }
            Debug.Log("Aborting level");

            // Sounds, tweens and coroutines are stopped before the state changes, so no ending or
            // instruction callback runs after the abort.
            trialSoundEngine.StopAllSounds(false);
            SoundEngine.Instance.StopAllSounds(false);
            Prime31.GoKitLite.GoKitLite.instance.stopAllTweens(false);

            StopAllCoroutines();

            levelState = LevelState.Aborted;

            // Disabling the component stops Update, which freezes timers and input handling.
            enabled = false;

            if (trialBehaviour != null)
                trialBehaviour.AbortLevel();

            if (itemBehaviour != null)
                itemBehaviour.StopAllCoroutines();

            // Input stays disabled when this returns; the abort code does not turn it back on.
            GInput.inputEnabled = false;
            Ekapeli.EkapeliInstance.SetTestRobotActive(false);

            BaseLevelSelector.LevelCanceled();

            if (scoreBarObj != null)
            {
                DestroyScoreBar();
            }

            Game.SetPaused(false);

            // An abort is reported to listeners and adaptation as Quit, with an Aborted end type
            // in levelResultParams.
            levelResult = LevelResult.Quit;
            levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Aborted));

            CallLevelEndedEvent();

            adaptation.EndAdaptation(levelResult);
            adaptation.LogEndResult(levelResult);

            activeTrial = null;

            // GameHandler is told the level was cancelled before the item GUI is cleared and the
            // selector opens.
            GameHandler.Instance.CancelLevel();

            // Make sure GUI is cleared of item buttons
            DisableGUIButtons();

            if (startLevelSelector)
            {
                BaseLevelSelector.StartLevelSelector();
            }
        }
        #endregion

        #region Skipping
        ///<summary>
        ///Aborts the final trial and starts the ending stage by calling <c>EndLevel</c> in this script.
        ///</summary>
        protected internal virtual void SkipLevel()
        {
            // The active trial is marked Skipped, and EndLevel then takes ProcessLevelEnding's
            // Cheated path because levelWasSkipped is set.
            levelWasSkipped = true;
            trialSoundEngine.StopAllSounds(false);
            SoundEngine.Instance.StopAllSounds(false);

            if (activeTrial != null)
                trialResult = TrialResult.Skipped;

            EndLevel(0.5f);
        }

        private void FailLevel()
        {
            // Every expected trial counts as wrong, which fails percentage and count pass rules;
            // INGAME-tagged objects are removed before the level ends.
            wrongTrialsInLevel = (short)maxTrials;
            trialSoundEngine.StopAllSounds(false);
            SoundEngine.Instance.StopAllSounds(false);

            RemoveObjectsWithTag(GameObjectType.INGAME);

            EndLevel(0.5f);
        }

        private void HandleSkipping()
        {
            //Skip level if level has been played multiple times
            if (PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel))
            {
                return;
            }

            int triesCount = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
            int skipLimit = adaptation.levelSettings.passSettings.skipLevelAfterTries;
            // Example: with skipLevelAfterTries 3 and a tries count of 3, the skip limit is logged
            // and AddTimes(name, 0, 1) adds to the counter that a passed attempt increments
            // through its third argument, without adding a try. A limit of 0 disables the rule.
            if (skipLimit > 0 && triesCount >= skipLimit)
            {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.SkipLimit, skipLimit));
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 0, 1);
            }
        }

        /// <summary>
        /// Empty hook for derived games to skip a single trial.
        /// </summary>
        internal virtual void SkipTrial()
        {

        }
        #endregion

        #endregion

        private void DestroyScoreBar()
        {
            // Both fields are cleared with the object, keeping the scoreBarObj-then-scoreBar
            // checks elsewhere consistent.
            Destroy(scoreBarObj);
            scoreBarObj = null;
            scoreBar = null;
        }

        #region Level end reward
        private bool NeedTrainingLevel(bool passedLevel)
        {
            // A non-null schedule from adaptation wins. The literal "NULL" means no training; any
            // other name is appended to the player's levelQueue and reported as needed even when
            // the level was passed.
            string scheduledLevel = adaptation.GetScheduleTrainingLevel();

            if (scheduledLevel != null)
            {
                if (scheduledLevel.Equals("NULL"))
                {
                    return false;
                }
                PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.levelQueue, scheduledLevel);
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Queued training level " + scheduledLevel + ".");
                }
                return true;
            }

            if (!trainingEnabled)
            {
                return false;
            }

            string levelNameRevert = currentLevel.settings.trainingLevels;

            // Without training levels configured, a failed level is reported as a plain fail
            // rather than a training need.
            if (levelNameRevert == null || levelNameRevert.Length == 0)
            {
                return false;
            }

            bool needTrainingLevel = !passedLevel;

            return needTrainingLevel;
        }

        public static int ConvertRewardCoins(int originalReward)
        {
            // Example: with a multiplier of 1.5, 5 coins become 7.5, which rounds away from zero
            // to 8; with 0.1, 3 coins become 0.3, which rounds to 0 and is raised to the minimum
            // of 1.
            return Math.Max(1, (int)Math.Round(originalReward * GameSettings.RewardCoinMultiplier, MidpointRounding.AwayFromZero));

        }

        protected virtual void StartReward(bool passedLevel)
        {
            // Entering twice is allowed and only logs, for example when ForceLevelEnd runs after
            // the skip path has already started the reward.
            if (levelState != LevelState.StartingReward)
            {
                levelState = LevelState.StartingReward;
            }
            else
            {
                Debug.Log("LevelState is already StartingReward");
            }

            // Disabled so Update stops while the reward and the next modules load.
            enabled = false;
            
            if (GameSettings.levelSelection.assessmentStreamName != null)
            {
                // When the level belongs to the assessment stream, the player's total tries count
                // over all levels is stored as lastAssessment.
                if (GameSettings.levelSelection.assessmentStreamName.Equals(currentLevel.StreamName))
                {
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.lastAssessment, PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels());
                }
            }

            QuateVia.game.Reward.RewardType rewardType = adaptation.RewardType;

            SceneName rewardScene = SceneName.None;

            switch (rewardType)
            {
                #region Coins
                case RewardType.Coins:
                    // Coins and ConstantCoins add the computed score to pendingCoins without a
                    // reward scene. BonusCoins is cleared only when coins were actually added.
                    int score1 = CalculateCoinScore();
                    if (score1 > 0)
                    {
                        PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, score1);
                        BonusCoins = 0; //Reset bonusCoins value.
                    }
                    break;
                #endregion

                #region ConstantCoins
                case RewardType.ConstantCoins:

                    int score4 = CalculateCoinScore();
                    if (score4 > 0)
                    {
                        PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, score4);
                        BonusCoins = 0; //Reset bonusCoins value.
                    }

                    break;
                #endregion

                #region StickerBook
                case RewardType.StickerBook:
                    #region Stickerbook mode
                    // Sticker-book mode passes its results through static fields on RewardScreen
                    // and switches to RewardScene.
                    rewardScene = SceneName.RewardScene;

                    RewardScreen.coins = 0;
                    RewardScreen.levelWasPassed = passedLevel;
                    RewardScreen.correctCount = correctTrialsInLevel;
                    RewardScreen.wrongCount = wrongTrialsInLevel;

                    int score = CalculateCoinScore();
                    if (score > 0)
                    {
                        RewardScreen.coins = score;
                        PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, score);
                        BonusCoins = 0; //Reset bonusCoins value.
                    }

                    #endregion

                    break;
                #endregion

                case RewardType.Story:
                    break;

                case RewardType.None:
                default:
                    break;
            }

            if (currentLevel.settings.moduleSettings.showSpeedFeedback && SpeedFeedbackScreen.CanShow())
            {
                // The speed feedback screen is queued only when the level asks for it and
                // SpeedFeedbackScreen.CanShow allows it.
                GameHandler.Instance.QueueModule(SceneName.SpeedFeedbackScreen);//SpeedTestReward
            }

            // Direct end credits without summary (if no other modules were following by adaptation)
            if (GameSettings.showFireworksReward && PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(QuateVia.levels.GameLevels.Instance) >= 1f && PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.gameFinished, 0) <= 0)
            {
                // Fires once per player: gameFinished is set to 1 here, and the check requires it
                // to be 0 or less and every level to count as passed.
                Debug.Log("Game finished for the first time!");
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1);

                GameHandler.Instance.QueueModule(SceneName.FinishFireworks);

                Credits.PreviousModuleType = BaseLevelSelector.DefaultLevelSelectorType;

                GameHandler.Instance.QueueModule(SceneName.Credits);
            }

            // rewardScene stays None for every reward type except StickerBook.
            GameHandler.Instance.LevelFinished(rewardScene);

        }

        private int CalculateCoinScore()
        {
            // Example: with coinsGiven 4 and a BaseCoinBar at value 6 with 2 bonus coins,
            // CoinBonus.GetCoinScore(8, BonusLimit) decides the score, which ConvertRewardCoins
            // then scales. Without a coin bar, the 4 coins are scaled directly. A coinsGiven of 0
            // returns 0 with no conversion.
            switch (adaptation.RewardType)
            {
                case RewardType.None:
                    return 0;
                case RewardType.ConstantCoins:
                    int value;
                    // ConstantCoins uses the level's rewardParameter when it parses as an integer,
                    // otherwise the global ConstantCoinsRewardAmount.
                    if (!string.IsNullOrEmpty(currentLevel.settings.rewardSettings.rewardParameter) && Int32.TryParse(currentLevel.settings.rewardSettings.rewardParameter, out value))
                    {
                        return value;
                    }
                    return GameSettings.ConstantCoinsRewardAmount;
                default:
                    int score = coinsGiven;
                    if (score > 0)
                    {

                        if (scoreBar is BaseCoinBar)
                        {
                            BaseCoinBar coinBar = (BaseCoinBar)scoreBar;
                            score = CoinBonus.GetCoinScore(coinBar.CurrentValue + BonusCoins, coinBar.BonusLimit);
                        }

                        score = ConvertRewardCoins(score);
                    }

                    return score;
            }

        }
        #endregion

        #region Trial handling
        public bool HasIngameItems()
        {
            return trialItemFactory != null && trialItemFactory.activeTrialObjects.Count > 0 ;
        }

        private int GetActiveIngameObjectsCount()
        {
            // Counts factory objects whose own active flag is set, regardless of their parents.
            int numTrialObjs = trialItemFactory.activeTrialObjects.Count;
            int countActive = 0;
            for (int i = 0; i < numTrialObjs; i++)
            {
                if (trialItemFactory.activeTrialObjects[i].gameObject.activeSelf)
                {
                    countActive++;
                }
            }
            return countActive;
        }

        #region Sounds
        protected internal virtual void ReplayStimuliInternal()
        {
            // Virtual so derived games can replay something other than the trial instruction.
            PlayTrialInstruction();
        }

        protected internal virtual void ReplayStimuli()
        {
            // Ignored without an active trial or while the trial engine still has queued sounds.
            // Example with allowedSoundReplays 2: the first click brings the count to 1, the
            // second to 2 and makes the button unclickable, and any third click returns early.
            if (activeTrial != null && !trialSoundEngine.HasQueuedSounds())
            {
                if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays)
                {
                    return;
                }

                ReplayStimuliInternal();

                replayedStimuliWithRightButtonCount++;

                if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays)
                {
                    replayButton.SetClickable(false);
                }
            }
        }

        public virtual void PlayTrialInstruction(float delay = 0, SoundListener soundListener = null, bool automaticRepeat = false)
        {
            // With FullLogs, the caller's listener is wrapped so the end of playback is logged
            // after it runs.
            if (activeTrial != null && activeTrial.HasInstructions())
            {
                SoundListener listener = null;
                if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                {
                    if (automaticRepeat)
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart, new LogEventParameter("automaticRepeat", true));
                    }
                    else
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                    }
                    listener = (queuedSound) =>
                    {
                        if (soundListener != null)
                        {
                            soundListener(queuedSound);
                        }
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                    };
                }
                else
                {
                    listener = soundListener;
                }

                var instructions = activeTrial.GetInstructions();
                var clips = BaseSoundEngine.LoadClips(instructions);


                // Each clip name is checked against the first target: the word is taken between
                // the last '/' and the last '.', or the last '$' when one exists past the start.
                // For example, "snd/cat$2" yields "cat". A mismatch logs an error and pauses the
                // editor.
                foreach(AudioClip clip in clips)
                {
                    //DEBUG
                    string path = clip.name;
                    int startIndex = path.LastIndexOf('.');

                    // look for $ sign which is used to separate multiple clips sharing same controller
                    int subClipSeparatorIndex = path.LastIndexOf('$');
                    if ((subClipSeparatorIndex > 0))
                    {
                        startIndex = subClipSeparatorIndex;
                    }
                    int startOfName = path.LastIndexOf('/') + 1;
                    string word = path.Substring(startOfName, startIndex  - startOfName);
                    if (!activeTrial.firstTarget.PlainText.EqualsIgnoreCase(word))
                    {
                        Debug.LogError("Wrong sound for " + activeTrial.firstTarget.PlainText + " tried to use " + path);
                        Debug.Break();
                    }
                }

                trialSoundEngine.QueueSounds(clips, listener, null, delay, timeBetweenItemSounds);
            }
            else if (soundListener != null)
            {
                soundListener(null);
            }
        }

        #endregion

        ///<summary>
        ///Check the amount of correct trials completed <c>correctTrialsInLevel</c> against the max trials allowed for the level <c>maxTrials</c> and levelPassType.
        ///</summary>
        ///
        protected internal virtual bool IsLevelPassed()
        {
            // A maxTrials of 0 is replaced by the trials actually judged. For example, 8 correct
            // and 2 wrong give 10 and a correct percentage of 80.
            if (maxTrials == 0)
            {
                maxTrials = (short)(correctTrialsInLevel + wrongTrialsInLevel);
            }
            float correctPercentage = (100f * correctTrialsInLevel) / maxTrials;
            int maxMistakesPerItem = currentLevel.settings.passSettings.maxMistakesPerItem;

            LevelPassType levelPassType = adaptation.levelSettings.passSettings.levelPassType;

            switch (levelPassType)
            {
                // Every branch appends its pass type, and most append their parameter and value to
                // levelResultParams, which listeners later receive.
                case LevelPassType.AdaptationDetermines:
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    return adaptation.IsLevelPassed();
                case LevelPassType.Always:
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    return true;
                case LevelPassType.NeverPass:
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    return false;
                case LevelPassType.AfterTries:
                    int tries = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, tries));
                    // The tries count is read before ProcessLevelEnding records this attempt with
                    // AddTimes. With a parameter of 3, the level passes once 2 tries are already
                    // recorded.
                    if (tries >= adaptation.levelSettings.passSettings.levelPassParameter - 1)
                    {
                        return true;
                    }
                    return false;
                case LevelPassType.CorrectPercentage:
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, correctPercentage));
                    // Example: with a parameter of 75, 80 percent passes and 70 percent fails.
                    return correctPercentage >= adaptation.levelSettings.passSettings.levelPassParameter;
                case LevelPassType.CorrectAnswersCount:
                case LevelPassType.CorrectAnswersCountAtEnd:
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, correctTrialsInLevel));
                    // Both count types pass when the correct trials reach the parameter; only
                    // CorrectAnswersCount also ends the level early in CheckToEndLevel.
                    return correctTrialsInLevel >= adaptation.levelSettings.passSettings.levelPassParameter;
                case LevelPassType.MaxMistakes:                    
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, levelPassType));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, wrongTrialsInLevel));
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemLimit, maxMistakesPerItem));

                    // Example: with a parameter of 2, three wrong trials fail. Two wrong trials
                    // still pass unless one item's mistakes exceed maxMistakesPerItem.
                    if (wrongTrialsInLevel > adaptation.levelSettings.passSettings.levelPassParameter)
                    {

                        return false;
                    }

                    return !CheckMaxMistakesPerItem(maxMistakesPerItem);

                default:
                    // Pass types without a case here count as passed.
                    return true;
            }
        }

        private bool ShouldRecordMistakes()
        {
            // True only when a positive per-item limit is set and the pass type is MaxMistakes or
            // CorrectPercentage; it reads currentLevel settings rather than adaptation's level
            // settings.
            return
                currentLevel.settings.passSettings.maxMistakesPerItem > 0
            &&
            (
                currentLevel.settings.passSettings.levelPassType == LevelPassType.MaxMistakes
             ||
             currentLevel.settings.passSettings.levelPassType == LevelPassType.CorrectPercentage
            );

        }

        private bool CheckMaxMistakesPerItem(int maxErrorsPerItem)
        {
            // Returns true at the first item whose mistakes exceed the limit and logs that item's
            // count; a limit of 0 or less never trips.
            if (maxErrorsPerItem > 0)
            {
                foreach (string key in itemMistakes.Keys)
                {
                    int mistakes = itemMistakes[key];
                    if (mistakes > maxErrorsPerItem)
                    {
                        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemValue, mistakes));
                        return true;
                    }
                }
            }
            return false;
        }

        protected internal virtual void HandleAutomatedRepeat()
        {
            // Runs at most once per trial, only during an active trial with instructions and a
            // positive automatedReplayStimuliTime.
            if (replayedStimuli || activeTrial == null || levelEnded  || trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active || adaptation.levelSettings.trialSettings.automatedReplayStimuliTime <= 0 )
            {
                return;
            }

            if (activeTrial.HasInstructions())
            {
                // Uses scaled deltaTime, unlike the unscaled level timer. With a setting of 5, the
                // instruction replays once more than 5 scaled seconds have passed since the last
                // trial reset.
                autoRepeatTimer += Time.deltaTime;

                if (autoRepeatTimer > adaptation.levelSettings.trialSettings.automatedReplayStimuliTime)
                {
                    PlayTrialInstruction(0, null, true);
                    replayedStimuli = true;
                }
            }
        }
        #endregion

        #region Level instructions
        private void SkipInstructions()
        {
            // Stopping the trial sounds ends instruction playback; whether the finished listener
            // still runs depends on the sound engine.
            trialSoundEngine.StopAllSounds(true);
        }

        protected internal virtual void PlayLevelInstructionsAndStartTrial(float delay = 0.2f, float timeBetweenSounds = 0.2f)
        {
            // The level timer pauses for the whole instruction phase. The finished callback clears
            // the pause and starts the first trial 0.5 seconds later.
            pauseTimeOutTimer = true; // Pause timeout when playing level instructions

            EventScheduler.Instance.ScheduleEvent(delegate
            {
                PlayLevelInstructions(timeBetweenSounds, delegate
                {
                    // The end event is logged only when instructions actually began, which
                    // playingLevelInstructions records.
                    if (playingLevelInstructions && GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                    {
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                    }
                    playingLevelInstructions = false;

                    pauseTimeOutTimer = false;
                    trialBehaviour.StartTrial(0.5f);
                });
            }, delay);
        }

        /// <summary>
        /// Play full view instructions with text and/or image.
        /// </summary>
        /// <param name="listener"></param>
        private void PlayLevelInstructions(float timeBetweenSounds, DefaultDelegate listener)
        {
            InstructorType instructorType = currentLevel.settings.instructionSettings.instructorType;

            // Resolution order: the level's instructor type, then GameSettings, then SoundOnly
            // when both are Default.
            if (instructorType == InstructorType.Default)
            {
                instructorType = GameSettings.instructorType;
                if (instructorType == InstructorType.Default)
                {
                    instructorType = InstructorType.SoundOnly;
                }
            }

            List<AudioClip> clips = null;
            string instructionSound = adaptation.GetInstructionSound();
            string instructionText = GetInstructionsText();

            // The Starling instructor shows the LevelInstructions menu with the text and clips,
            // and that menu calls the listener when it finishes.
            if (instructorType == InstructorType.Starling)
            {
                if (instructionSound != null && instructionSound.Length > 0)
                {
                    string[] sound = instructionSound.Split(' ');
                    clips = BaseSoundEngine.LoadClips(sound);
                }

                // When there is neither sound nor text, the listener runs immediately and no menu
                // is opened.
                if (clips == null || clips.Count <= 0)
                {
                    if (String.IsNullOrEmpty(instructionText))
                    {
                        listener();
                        return;
                    }
                }

                playingLevelInstructions = true;
                if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                }

                GameObject instructionsObj = MenuManager.Instance.SwitchMenu("LevelInstructions");
                LevelInstructions instructions = instructionsObj.GetComponent<LevelInstructions>();

                instructions.ShowInstructions(instructionText, clips);
                instructions.finishedListener = listener;

                return;
            }

            InstructionsBubble bubble = null;
            // listenerCalled starts true and is cleared by whichever branch takes over calling the
            // listener, so the final check starts the trial only when neither sound nor text was
            // shown.
            bool listenerCalled = true;

            // Play sound
            if (instructionSound != null && instructionSound.Length > 0)
            {
                try
                {

                    string[] sound = instructionSound.Split(' ');
                    clips = BaseSoundEngine.LoadClips(sound);

                    if (clips != null && clips.Count > 0)
                    {
                        playingLevelInstructions = true;
                        if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                        {
                            GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                        }

                        if (audioIndicatorObject != null)
                        {
                            audioIndicatorObject.SetActive(true);
                        }

                        // The lambda reads bubble when playback ends, not when it is created. If
                        // text also exists, bubble is set further down, and the end of the sound
                        // reveals its button instead of calling the listener.
                        SoundListener playbackListener = (s) => {
                            if (bubble != null)
                            {
                                bubble.ShowButton = true;
                            }
                            else
                            {
                                listener();
                            }

                            if (audioIndicatorObject != null)
                            {
                                audioIndicatorObject.SetActive(false);
                            }
                        };
                        trialSoundEngine.QueueSounds(clips, playbackListener, null, 0f, timeBetweenSounds);
                        listenerCalled = false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Could not play instruction " + instructionSound + " in level " + currentLevel.FullName);
                    Debug.LogException(e);
                }
            }

            // Instruction text in a prefab bubble
            if (instructionText != null && instructionText.Length > 0)
            {
                playingLevelInstructions = true;
                if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                }

                if (levelInstructionsText == null)
                {
                    if (levelInstructionsTextPrefab == null)
                    {
                        levelInstructionsTextPrefab = Resources.Load<GameObject>("GUI/LevelInstructionsBubble");
                    }
                    levelInstructionsText = GameObject.Instantiate(levelInstructionsTextPrefab);
                }
                levelInstructionsText.SetActive(true);

                bubble = levelInstructionsText.GetComponent<InstructionsBubble>();
                bubble.text = instructionText;
                // The bubble holds the listener and calls it, presumably through the button it
                // shows.
                bubble.listener = listener;

                // With spoken instructions, the button stays hidden until the sound ends; with
                // text only, it shows at once.
                bubble.ShowButton = (clips == null) || (clips.Count == 0);
                listenerCalled = false;
            }

            // If none of previous options were valid, immediately start trial
            if (listenerCalled)
            {
                listener();
            }
        }

        protected internal virtual string GetInstructionsText()
        {
            // Virtual so derived games can replace the text taken from adaptation.
            return adaptation.GetInstructionsText();
        }

        /// <summary>
        /// Shaped as a sound-finished callback; the sound argument is ignored and the trial starts
        /// with no delay.
        /// </summary>
        public void StartTrialWhenPlayed(QueuedSound gameObject)
        {
            trialBehaviour.StartTrial(0f);
        }

        public void ResetTrialItemsWhenPlayed(QueuedSound gameObject)
        {
            ResetAllTrialItems();
        }

        internal void ResetAllTrialItems(float delay = 0)
        {
            // Every active trial object gets a delayed reset of the same length.
            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
            {
                ResetTrialItemAfterDelay(trialItemFactory.activeTrialObjects[i].gameObject, delay);
            }
        }

        #endregion

        #region ItemScripts
        /// <summary>
        /// Shows all current trial items once the sound has been played.
        /// </summary>
        public void showItemsWhenPlayed(QueuedSound gameObject)
        {
            // Clears the trial animation flag, which lets CanCancelTrial succeed again, and then
            // activates every trial object.
            trialBehaviour.trialAnimPlaying = false;
            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
            {
                var go = trialItemFactory.activeTrialObjects[i].gameObject;

                go.SetActive(true);
            }
        }

        protected internal virtual void FadeAndResetTrialItem(GameObject gameObject, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0f)
        {
            FadeItem(gameObject, destroy, fadeTime, waitTime);
            // The reset waits for the pre-fade wait, the fade and 0.2 seconds more; the defaults
            // give 0 + 0.6 + 0.2 = 0.8 seconds.
            float resetTime = waitTime + fadeTime + 0.2f;
            ResetTrialItemAfterDelay(gameObject, resetTime);
        }

        public virtual void FadeItem(GameObject gameObject, bool destroy, float time, float wait)
        {
            // The item becomes unclickable even when it has no ItemFadeOut component; an enabled
            // fader is treated as a fade already in progress.
            gameObject.SetClickable(false);

            var fader = gameObject.GetComponent<ItemFadeOut>();
            if (fader == null)
                return;

            // Only fade if not already fading
            if (!fader.enabled)
                fader.Fade(time, destroy, wait, true);
        }

        #endregion

        #region In-game elements
        /// <summary>
        /// Set the scorebar, hourtimer and in-game display
        /// </summary>
        protected internal virtual void CreateIngameGUI()
        {
            // Any old bar is destroyed first, so calling this again rebuilds the bar rather than
            // stacking a second one.
            if (scoreBarObj != null)
            {
                DestroyScoreBar();
            }

            if (!scoreMeterType.Equals(ScoreMeterType.NONE))
            {
                scoreBarIgnoresPracticeTrials = GetModuleParam(BaseModuleParams.ScoreBarIgnoresPracticeTrials, scoreBarIgnoresPracticeTrials);
                int numTrials = trialCountBehaviour.GetTrialsLeft(false); //Not including practice trials, its good enough.
                // The bar length counts trials without practice. scoreBarObj is the parent of the
                // bar's component, which is the object destroyed later.
                ScoreBarSystem referenceBar = BaseScoreBar.Create(scoreMeterType, numTrials);
                scoreBar = referenceBar;
                scoreBarObj = ((MonoBehaviour)referenceBar).transform.parent.gameObject;
            }
        }

        protected internal virtual void UpdateScoreBar()
        {
            // Multiple-choice trials update the bar once at trial end, while single-choice trials
            // update it per click in CorrectClicked and WrongClicked. Both honour the same
            // first-try or CountOnlyCorrectTrialsForLevelEnding gate.
            if (activeTrial.IsMultipleChoice && !activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (scoreBar != null)
                    {
                        scoreBar.EndTrial(trialResult);
                    }
                }
            }
        }
        #endregion

        #region ProgressBar

        /**
         * Check if the timeout time for this level has been exceeded.
         */
        protected internal virtual void CheckLevelTimeOut()
        {
            //Track level timeout and end the level after limit exceed
            if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0)
            {
                // Raises the event at most until the level ends; LevelTimeOut calls EndLevel,
                // after which levelEnded blocks further raises.
                if (TimeOutTime > adaptation.levelSettings.passSettings.levelTimeOut)
                {
                    Debug.Log("Level timeout");
                    if (_levelTimeOutEvent != null)
                    {
                            _levelTimeOutEvent();
                    }
                }
            }
        }

        private void LevelTimeOut()
        {
            // Ends the hourglass before ending the level with the usual 0.5 second wait.
            if (hourGlass != null)
            {
                hourGlass.EndTrial();
            }
            EndLevel(0.5f);
        }
        #endregion

        #region Click
        /// <summary>
        /// An item has been clicked and the player was right.
        /// </summary>
        /// <param name="gameObject"></param>
        protected internal void CorrectClicked(GameObject gameObject, int coinCount = 1, bool highlight = true, Vector3 highlightOffset = new Vector3())
        {
            correctAnswerClickedTimesOnTrial++;
            // Coins count only while trialResultBefore is still Undetermined, which holds after
            // ResetTrialValues and the first trialResult assignment. A correct click following a
            // mistake sees Wrong here and earns nothing.
            if (adaptation.RewardType.Equals(RewardType.Coins) || adaptation.RewardType.Equals(RewardType.StickerBook))
            {
                if (trialResultBefore == TrialResult.Undetermined)
                {
                    coinsGiven += coinCount;
                }
            }

            // With correct-trial feedback, the first-correct sound plays unless the previous
            // result was Wrong, falling back to the plain correct sound.
            if (trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                if (trialResultBefore != TrialResult.Wrong && levelSounds.correctOnFirstSound != null)
                {
                    SoundEngine.Instance.Play(levelSounds.correctOnFirstSound, 1f, 1f);
                }
                else
                {
                    if (levelSounds.correctItemSound != null)
                    {
                        SoundEngine.Instance.Play(levelSounds.correctItemSound, 1f, 1f);
                    }
                }

                #region Show sparkle effect on item
                if (highlight)
                {
                    HighlightPoint(gameObject, true, false, highlightOffset);
                }
                #endregion

                // The bar gets per-click updates only for non-practice, single-choice trials on
                // the first try or when only correct trials count.
                if (scoreBar != null && !activeTrial.practiceTrial)
                {
                    if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                    {
                        if (!activeTrial.IsMultipleChoice)
                        {
                            try
                            {
                                scoreBar.CorrectClick(trialResultBefore, trialResult);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }

                PlayerAvatar avatar = playerAvatar;
                if (avatar != null)
                {
                    // Happiness changes only when a Player-tagged avatar exists, because
                    // PlayerAvatarExpressions dereferences it.
                    PlayerAvatarExpressions.Happiness += 0.6f;
                }
            }
            // Play item click sounds that require the player to trial again
            else
            {
                // Without correct feedback, the click counts as undetermined: the neutral click
                // sound plays and the bar is told the trial is still open.
                if (levelSounds.itemClickedSound != null)
                {
                    SoundEngine.Instance.Play(levelSounds.itemClickedSound, 1f, 1f);
                }
                if (scoreBar != null && !activeTrial.practiceTrial)
                {
                    if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                    {
                        if (!activeTrial.IsMultipleChoice)
                        {
                            try
                            {
                                scoreBar.UndeterminedTrial();
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An item has been clicked and the player was wrong. Defaults to showing a score bar effect, don't show any sound feedback.
        /// </summary>
        protected internal void WrongClicked(GameObject gameObject, bool highlight = true, Vector3 highlightOffset = new Vector3())
        {
            wrongAnswerClickedTimesOnTrial++;

            // Mistakes are recorded even when wrong feedback is turned off.
            RecordItemMistake();
  
            if (trialBehaviour.feedback.HasWrongTrialFeedback)
            {

                if (highlight)
                {
                    HighlightPoint(gameObject, false, true, highlightOffset);
                }

                if (levelSounds.wrongItemSound != null)
                {
                    SoundEngine.Instance.Play(levelSounds.wrongItemSound, 1f, 1f);
                }
                if (scoreBar != null && !activeTrial.practiceTrial)
                {
                    if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                    {
                        if (!activeTrial.IsMultipleChoice)
                        {
                            try
                            {
                                scoreBar.WrongClick(trialResultBefore, trialResult);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }

                PlayerAvatar avatar = playerAvatar;
                if (avatar != null)
                {
                    // A wrong click lowers happiness by 1, more than a correct click's 0.6 raises
                    // it.
                    PlayerAvatarExpressions.Happiness--;
                }
            }
            // Play item click sounds that require the player to trial again
            else
            {
                if (levelSounds.itemClickedSound != null)
                {
                    SoundEngine.Instance.Play(levelSounds.itemClickedSound, 1f, 1f);
                }
                if (scoreBar != null && !activeTrial.practiceTrial)
                {
                    if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                    {
                        if (!activeTrial.IsMultipleChoice)
                        {
                            try
                            {
                                scoreBar.UndeterminedTrial();
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Player Avatar

        private AvatarExpressions PlayerAvatarExpressions
        {
            get
            {
                // Fetches or adds AvatarExpressions on the avatar once and caches it; callers must
                // have checked playerAvatar for null first.
                if (playerAvatarExpressions == null)
                {
                    playerAvatarExpressions = playerAvatar.GetComponent<AvatarExpressions>();
                    if (playerAvatarExpressions == null)
                    {
                        playerAvatarExpressions = playerAvatar.gameObject.AddComponent<AvatarExpressions>();
                    }
                }
                return playerAvatarExpressions;
            }
        }

        protected PlayerAvatar playerAvatar
        {
            get
            {
                // The search for the Player tag runs once per level; a null result is cached too,
                // so an avatar spawned later is not found.
                if (!lookedForPlayer)
                {
                    GameObject avatarGo = GameObject.FindGameObjectWithTag("Player");
                    if (avatarGo != null)
                    {
                        currentPlayerAvatar = avatarGo.GetComponent<PlayerAvatar>();
                        if (currentPlayerAvatar == null)
                        {
                            Debug.LogError("Found avatar with Player tag, but it didn't have the PlayerAvatar component. Only the player avatar should be tagged Player.");
                        }
                    }

                    lookedForPlayer = true;
                }

                return currentPlayerAvatar;
            }
        }
        #endregion

        #region Trial highlight
        protected internal virtual void CreateHighlightParticles(GameObject gameObject, Vector3 positionOffset)
        {
            // A positive particleRadiusOverride on the parent BaseTrialObject wins; otherwise the
            // radius is 51 percent of the item's bounds width, so a 2-unit-wide item gives 1.02.
            float r = 0f;
            var trialItem = gameObject.GetComponentInParent<BaseTrialObject>();
            if (trialItem != null)
            {
                r = trialItem.particleRadiusOverride;
            }

            if (r <= 0f)
            {
                r = gameObject.GetBounds(true, true).size.x * 0.51f;
            }

            // The emit point is shifted by -0.2 on z in addition to the given offset.
            CreateItemHighlightParticles(gameObject.transform.position + positionOffset + new Vector3(0, 0, -0.2f), r);
        }

        private void CreateItemHighlightParticles(Vector3 position, float r = 0)
        {
            // The particle object is reactivated on every emit in case it was switched off.
            itemParticles.gameObject.SetActive(true);
            itemParticles.enabled = true;
            itemParticles.EmitParticles(position, r);
        }

        /// <summary>
        /// Highlight a trial item and optionally emit an explosion of particles from its location.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="particleSpray"></param>
        public void HighlightPoint(GameObject gameObject, bool particleSpray, bool red)
        {
            // Delegates with no offset.
            HighlightPoint(gameObject, particleSpray, red, Vector3.zero);
        }

        /// <summary>
        /// Highlight a trial item and optionally emit an explosion of particles from its location.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="particleSpray"></param>
        public virtual void HighlightPoint(GameObject gameObject, bool particleSpray, bool red, Vector3 positionOffset)
        {
            if (particleSpray && gameObject != null)
            {

                // Particles get the pool's globalOffset added, while the highlight below receives
                // only positionOffset.
                CreateHighlightParticles(gameObject, positionOffset + (highlightPool != null ? highlightPool.globalOffset : Vector3.zero));
            }

            Highlight.HighlightType type;

            if (red)
            {
                type = Highlight.HighlightType.WRONG;
            }
            else
            {
                type = Highlight.HighlightType.CORRECT;
            }

            // A null object still produces a highlight at the offset alone.
            if (gameObject != null)
            {
                highlightPool.Highlight(gameObject.transform, positionOffset, type);
            }
            else
            {
                highlightPool.Highlight(null, positionOffset, type);
            }
        }
        #endregion

        #region Try to start trial automatically

        /// <summary>
        /// Emit sound instructions for the trial. Default implementation adds instructions from the first target.
        /// </summary>
        protected internal virtual void SetTrialInstruction()
        {
            if (activeTrial == null)
            {
                Debug.LogError("Trial is null for some reason!");
                return;
            }
            // Only a trial without instructions gets one: the sounds of the first target item are
            // used, or a warning is logged when it has none. Later targets are never consulted.
            if (activeTrial.GetInstructionCount() == 0)
            {
                foreach (TrialItem item in activeTrial.Items)
                {
                    if (item.isTarget)
                    {
                        if (item.HasItemSound)
                        {
                            activeTrial.AddSoundInstruction(item.ItemSounds);
                        }
                        else
                        {
                            Debug.LogWarning("No sound for trial target " + item.name);
                        }
                        return;
                    }
                }
                Debug.LogWarning("No sound for trial");
            }
        }
        #endregion

        #region Module Param Grabbers

        protected internal T GetModuleParam<T>(Enum key, T defaultValue)
        {
            // Reads from the level's module settings with the caller's default of the same type.
            return currentLevel.settings.moduleSettings.GetModuleParam(key, defaultValue);
        }
        #endregion

        #region Trial in-game action methods

        internal void PlayChooseCorrectInstruction( float delay = 0)
        {
            if (delay > 0f)
            {
                // Invoke looks up the method by its name string, so renaming
                // PlayChooseCorrectInstructionInternal breaks the delayed path without a compile
                // error.
                this.Invoke("PlayChooseCorrectInstructionInternal", delay);
            }
            else
            {
                PlayChooseCorrectInstructionInternal();
            }
        }

        private void PlayChooseCorrectInstructionInternal()
        {
            var chooseCorrectSound = SoundInstructor.CreateInstructionClip(InstructionSound.choosecorrect);
            // Queues the choose-correct clip with no delay, passing 2 in the same position where
            // PlayTrialInstruction passes timeBetweenItemSounds.
            trialSoundEngine.QueueSound(chooseCorrectSound, null, null, 0, 2);
        }

        #region Delayed trial item reset
        internal virtual IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
        {
            float removeTime = delay;
            // After any result other than CorrectOnFirst, with wrong feedback enabled, the wait
            // doubles: 0.66 becomes 1.32.
            if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                removeTime *= 2f;
            }

            if (trialItemFactory != null)
            {
                for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
                {
                    var trialObject = trialItemFactory.activeTrialObjects[i];
                    GameObject o = trialObject.gameObject;

                    // Inactive objects and postview items are skipped. With showCorrect, targets
                    // fade after the wait while the others fade immediately.
                    if (!o.activeSelf)
                    {
                        continue;
                    }
                    if (trialObject.Item != null && trialObject.Item.itemType == ItemType.POSTVIEW)
                    {
                        // Skip postview items...
                        continue;
                    }
                    if (showCorrect && trialObject.Item != null && trialObject.Item.isTarget)
                    {
                        // A target with the doubled wait of 1.32 seconds fades after it and is
                        // reset 1.32 + 0.6 + 0.2 = 2.12 seconds after this call.
                        FadeAndResetTrialItem(o, false, 0.6f, removeTime);
                    }
                    else
                    {
                        FadeAndResetTrialItem(o, false, 0.6f, 0);
                    }
                }
            }

            // The coroutine itself ends after the wait, without waiting for the fades or resets.
            yield return new WaitForSeconds(removeTime);
        }

        internal virtual void ResetTrialItemAfterDelay(GameObject o, float delay = 0)
        {
            // DelayedTrialItemResetter performs the reset on the object with the factory after the
            // delay.
            DelayedTrialItemResetter.AddDelayedResetToTarget(o, trialItemFactory, delay);
        }
        #endregion

        internal void ResetTrialValues()
        {
            // Clears all per-trial state. _trialResult is written directly so trialResultBefore
            // and trialResult both end up Undetermined.
            replayedStimuli = false;
            replayedStimuliWithRightButtonCount = 0;
            correctAnswerClickedTimesOnTrial = 0;
            wrongAnswerClickedTimesOnTrial = 0;

            autoRepeatTimer = 0f;
            trialResultBefore = TrialResult.Undetermined;
            _trialResult = TrialResult.Undetermined;
        }
        #endregion

        #region Cancelling
        /// <summary>
        /// Fires when the Escape or Home keys have been pressed in a module. If you want disable main menu switch for home, 
        /// or add custom catches for these buttons, override this method.
        /// </summary>
        public override bool ExitModule()
        {
            Debug.Log("Exitmodule?");
            // Aborted and Ending swallow the exit request, and a level already in StartingReward
            // is forced on to its reward.
            if (levelState == LevelState.Aborted ||  levelState == LevelState.Ending)
            {
                return true;
            }
            if (levelEnded)
            {
                Debug.Log("Force level end");
                ForceLevelEnd();
                return true;
            }
            // Exiting from menus or an active GUI aborts the level; otherwise the game pauses and
            // the pause menu opens.
            if (MenuManager.Instance.InMenus() || GUIHandler.IsEnabled)
            {
                AbortLevel();
            }
            else
            {
                Game.SetPaused(true, PauseCause.SYSTEM);
                MenuManager.Instance.SwitchMenu("Pause Menu");
            }
            return true;
        }
        #endregion
        #region Level ended stage

        /// <summary>
        /// Check whether the level still has time left, based on the level ending state and the level timeout.
        /// The value is checked regularly to update level end progress.
        /// </summary>
        /// <returns>true if there is time left, false if the level should be ended</returns>
        internal bool HasTimeLeft()
        {
            // False once the level has ended or, with a positive levelTimeOut, once TimeOutTime
            // has reached it. Without a time-out a running level always has time left.
            if (levelEnded)
            {
                return false;
            }
            if (adaptation.levelSettings.passSettings.levelTimeOut > 0 && TimeOutTime >= adaptation.levelSettings.passSettings.levelTimeOut)
            {
                return false;
            }
            return true;
        }
        #endregion


        protected virtual void RecordItemMistake()
        {
            // Logs and ignores the call when there is no active trial.
            if (activeTrial == null)
            {
                Debug.LogError("activeTrial is null");
                return;
            }
            // Practice trials are skipped on the first try or when only correct trials count; a
            // practice retry still records a mistake.
            if (activeTrial.practiceTrial)
            {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    return;
                }
            }

            // Only the first mistake of a trial counts, because a later wrong click sees Wrong as
            // the previous result.
            if (trialResultBefore == TrialResult.Wrong)
            {
                return;
            }
            // Multiple-choice trials with differing target texts are not tracked, since no single
            // item can be blamed.
            if (activeTrial.IsMultipleChoice && !activeTrial.IdenticalTargetTexts)
            {
                return;
            }
            string key = activeTrial.firstTarget.loggingName;
            int value;
            itemMistakes.TryGetValue(key, out value);
            // TryGetValue leaves value at 0 for a new key, so the first mistake stores 1.
            itemMistakes[key] = ++value;
        }

        #region Event Listeners
        private void TrialActiveListener()
        {
            // Only a standalone replay button is shown, once per activation, when the trial has
            // instructions and replays are allowed.
            if (replayButton != null && replayButton != scoreBarObj)
            {
                if (activeTrial == null)
                {
                    Debug.LogWarning("Active trial was null on TrialActiveListener");
                    return; // rare case...
                }


                if (!replayButton.activeSelf && activeTrial.GetInstructionCount() > 0 && adaptation.levelSettings.trialSettings.allowedSoundReplays > 0)
                {
                    replayButton.SetActive(true);
                    replayButton.SetClickable(true);
                }
            }
        }

        private void TrialEndingListener()
        {
            // Adaptation hears about every trial, practice included, before the timer and score
            // bar updates.
            adaptation.TrialFinished(trialResult, correctAnswerClickedTimesOnTrial);

            if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0 && !activeTrial.practiceTrial)
            {
                if (currentLevel.analysisSettings.levelIntention == LevelIntention.LEVEL)
                {
                    //Check how long the trial took
                    float avgTrialTime = trialCountBehaviour.GetExpectedAverageTrialSelectableTime();
                    // Example: with an expected average of 4 seconds, a trial with more than 12
                    // selectable seconds resets TimeOutTime to the previous value plus 4, so one
                    // slow trial can cost at most the average.
                    if (trialTimeCounter.trialSelectableTime.TotalSeconds > (avgTrialTime * 3f))
                    {
                        TimeOutTime = previousTimeOutTime + avgTrialTime;
                    }
                }
            }
            // The snapshot is taken after any cap, for use by the next trial.
            previousTimeOutTime = TimeOutTime;

            // Update the score bar Correct/Wrong click counts
            UpdateScoreBar();

            UpdateTrialInfo();
        }

        private void TrialFinishedListener()
        {
            var analysisData = PlayerHandler.CurrentPlayer.analysisData;
            // Trial and selectable times are added to the player's analysis data in rounded
            // milliseconds.
            analysisData.IncreaseTrialTime(Mathf.RoundToInt((float)trialTimeCounter.trialTime.TotalMilliseconds));
            analysisData.IncreaseTrialSelectableTime(Mathf.RoundToInt((float)trialTimeCounter.trialSelectableTime.TotalMilliseconds));

            // Clearing activeTrial stops the level timer and auto-repeat until the next trial
            // starts.
            activeTrial = null;
            trialNumber++;
        }
        #endregion

        internal void UpdateTrialResult(bool answerWasCorrect)
        {
            if (answerWasCorrect)
            {
                // The first correct answer of a trial becomes CorrectOnFirst. A correct answer
                // after a mistake leaves trialResult at Wrong and only copies it into
                // trialResultBefore.
                if (trialResult == TrialResult.Undetermined)
                {
                    trialResult = TrialResult.CorrectOnFirst;
                }
                else
                {
                    trialResultBefore = trialResult;
                }
            }
            else
            {
                // A wrong answer always sets Wrong, and the setter moves the old value into
                // trialResultBefore.
                trialResult = TrialResult.Wrong;
                
            }
        }

        internal void UpdateTrialCounters()
        {
            if (!activeTrial.practiceTrial)
            {
                // Only non-practice trials on the first try, or every trial when only correct
                // trials count, are tallied. Anything other than CorrectOnFirst, including
                // Canceled or Skipped, counts as wrong.
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        correctTrialsInLevel++;
                    }
                    else
                    {
                        wrongTrialsInLevel++;
                    }
                }
            }
        }

        public virtual void PlayVictorySequence(bool playMusic, Animator avatarAnimator = null, string animationTriggerName = "Dance")
        {
            // Victory music plays at volume 0.3 when assigned. The trigger is reset before being
            // set so a stale trigger does not fire it twice.
            if (playMusic && levelSounds.victoryMusic != null)
            {
                SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f, 1f);
            }

            if (avatarAnimator != null && !string.IsNullOrEmpty(animationTriggerName))
            {
                avatarAnimator.ResetTrigger(animationTriggerName);
                avatarAnimator.SetTrigger(animationTriggerName);
            }

            if (scoreBar != null)
            {
                scoreBar.PlayVictorySequence();
            }

            // Display level summary page with stars upon passing the level
            if (GameSettings.showLevelSummary)
            {
                ShowLevelSummary();
            }
        }

        protected void ShowLevelSummary()
        {
            // The coin score is computed again here; when shown during the ending animation, it
            // still includes BonusCoins, which StartReward clears later.
            int coinScore = CalculateCoinScore();

            // Stars are derived from the correct and wrong trial counts together with passedLevel,
            // so this must run after ProcessLevelEnding.
            ProtoPlayedLevelResult data = new ProtoPlayedLevelResult(correctTrialsInLevel, wrongTrialsInLevel, -1);
            LevelStars levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, passedLevel, data);

            GameObject levelSummaryPrefab = Instantiate((GameObject)Resources.Load("LevelSummary")) as GameObject;
            LevelSummary levelSummary = levelSummaryPrefab.GetComponent<LevelSummary>();
            levelSummary.ShowReward(levelStars.stars, levelStars.maxStars, coinScore, passedLevel);
        }

        public virtual void CheckToEndLevel()
        {
            //Check several indicators if the level should be ended now.
            if (!levelEnded && trialCountBehaviour.GetTrialsLeft(true) <= 0)
            {
                Debug.Log("Ran out of trials.");
                EndLevel(0.5f);
            }
            if (!levelEnded && adaptation.levelSettings.passSettings.levelPassType.Equals(LevelPassType.CorrectAnswersCount))
            {
                if (correctTrialsInLevel >= adaptation.levelSettings.passSettings.levelPassParameter)
                {
                    EndLevel(0.5f);
                }
            }
        }

        [Serializable]
        public class LevelSounds
        {
            /// <summary>
            /// Feedback clips, each replaceable from a module param in Start except victoryMusic.
            /// </summary>
            public AudioClip itemClickedSound;
            public SoundSet wrongItemSound;
            public AudioClip correctItemSound;
            public AudioClip correctOnFirstSound;
            public AudioClip victoryMusic;
        }

        [Serializable]
        public class LevelCards
        {
            /// <summary>
            /// Prefab falls back to Resources "CardHolderPanel"; cardHolderPanel is set at runtime,
            /// and the ID lists are merged into the panel's filters.
            /// </summary>
            public GameObject cardHolderPanelPrefab;
            [HideInInspector]
            public CardHolderPanel cardHolderPanel;
            [SerializeField]
            public List<int> blacklistedCardIDs;
            [SerializeField]
            public List<int> whitelistedCardIDs;
        }

        /// <summary>
        /// Order of use: None until StartLevel, Running during play, Ending from EndLevel,
        /// StartingReward from StartReward; Aborted is final and cannot be left.
        /// </summary>
        private enum LevelState
        {
            None,
            Running,
            Ending,
            StartingReward,
            Aborted,
        }

        #region Wisp related
        public void UpdateWisp()
        {
            Debug.Log("UpdateWispTarget");
            // Does nothing until a wisp exists, which requires trial info to have been shown.
            Wisp wispInstance = WispInstance;
            if (wispInstance != null)
            {
                wispInstance.UpdateWispTarget();
            }
        }
        #endregion
    }
}
