using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.levelchooser;
using QuateVia.game.Reward;
using QuateVia.player;
using QuateVia.player.alerts;
using Quatevia.levels;

namespace QuateVia.game
{
    /// <summary>
    /// The settings of this game product, read by the modules: servers and logging, licence and expiry,
    /// level selection, rewards, shop, cards, research limits and the letters the game teaches.
    /// </summary>
    public class GameSettings
    {
        /// <summary>
        /// Only IsClassroomPC belongs to this object; every other setting is static.
        /// </summary>
        public static readonly GameSettings Instance = new GameSettings();

        // Servers: their addresses come from LaunchConfig; a server without an address is off.
        public static bool useServers = true;
        /// <summary>
        /// Set to true to keep the game off its servers even when server addresses are configured.
        /// </summary>
        public static bool forceLocalModeOnly = false;
        public static bool SendLogs = true;
        // Opt-in: otherwise logs are sent when the player exits and by the pending-log sender.
        public static bool SendLogsAfterEachLevel = false;
        public static bool UseAnalytics = false;
        public static bool ShowServerIntroMessage = false;
        public static bool ShowFeedbackScreen = true;
        public static string UpdateInfoURL { get { return LaunchConfig.UpdateInfoURL; } }

        // Licence and expiry of a released game: a licence code is asked for, the release does not expire.
        public static bool RequireLicenseCode = true;
        public static bool ShowNaggingScreen = false;
        /// <summary>
        /// 0 together with the comment above means a release that does not expire.
        /// </summary>
        public static int ExpirationDays = 0;

        /// <summary>
        /// Both kinds of logs are recorded.
        /// </summary>
        private static LoggingLevel loggingLevel = LoggingLevel.MiniLogs | LoggingLevel.FullLogs;

        public static ItemCase LetterCase = ItemCase.Both;
        public static ReadingLevelSetting[] ReadingLevelSettingsAvailable = null;
        public static string[] LetterScreenLetters = {
            "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o",
            "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z", "å", "ä", "ö"
        };
        public static string DefaultSoundFolder = "sound/stream1";
        /// <summary>
        /// 600 seconds is 10 minutes.
        /// </summary>
        public static float SessionLevelTimeSeconds = 600f;

        public static PlayerCreationSettings PlayerCreation = new PlayerCreationSettings();
        /// <summary>
        /// The chooser given here is replaced for the adaptive game in the static constructor.
        /// </summary>
        public static LevelSelectionSettings levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, null, null, 0, false);
        public static DimensionSettings dimensionSettings = new DimensionSettings();

        public static RewardType DefaultReward = RewardType.Coins;
        public static ScoreMeterType ScoreMeterType = ScoreMeterType.RADIAL;
        public static float RewardCoinMultiplier = 1f;
        public static int ConstantCoinsRewardAmount = 20;
        public static NewPlayerReward newPlayerReward = new NewPlayerReward(0, null);
        public static bool ShowCoinBonusValue = true;
        public static bool showLevelSummary = false;
        public static bool showFireworksReward = true;
        public static ShopSettings shopSettings = new ShopSettings();
        public static CardSettings cardSettings = new CardSettings();
        public static ResearchSettings researchSettings = new ResearchSettings();

        public static InstructorType instructorType = InstructorType.Default;
        public static float defaultWaitAfterWrong = 0.6f;
        public static float minButtonSizeCM = 1.35f;
        public static bool showDeviceNameInLogin = false;

        public static IPlayerStatsProvider PlayerStatsProvider;
        public static PlayerDataProcessor PlayerDataProcessor;

        public bool IsClassroomPC = false;

        static GameSettings()
        {
            // Static field initializers have already run, so LetterScreenLetters is set here.
            // Reading LaunchConfig makes the first use of GameSettings depend on it.
            PlayerStatsProvider = new EkapeliAlkuPlayerStatsProvider(LetterScreenLetters);
            PlayerDataProcessor = new PlayerDataProcessor();
            PlayerDataProcessor.AddListener(PlayerStatsProvider);
            PlayerDataProcessor.AddListener(new LetterMistakeAlertProcessor(LetterScreenLetters));
            // The immigrant game reloads its levels in the player's content language (BaseLevelSelector.PrepareImmigrantContent)
            if (LaunchConfig.Instance.gameID == GameID.Adaptive)
                levelSelection.levelChooser = new EkapeliMaahanmuuttajaLevelChooser("Main", "Stories");
        }

        /// <summary>
        /// Private, so Instance is the only object of this class.
        /// </summary>
        private GameSettings()
        {
        }

        /// <summary>
        /// True when the game records the given kind of logs.
        /// </summary>
        public static bool CheckLoggingLevel(LoggingLevel level)
        {
            // Every bit of level must be on. For example, MiniLogs | FullLogs is true only when
            // both are on, while MiniLogs alone is true when its bit is on.
            return (loggingLevel & level) == level;
        }
    }
}
