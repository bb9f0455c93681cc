/*
 * Fills a LevelSettings object with default values for a level, working from either an
 * IngameModule or a legacy GameID. It writes straight into the object's module, adaptation, pass,
 * reward, analysis, trial and item sub-settings. SetBaseSettings first asks GetOverrideLevelIcon
 * for an icon path, then runs one switch branch that assigns that module's fields. Both
 * SetBaseSettings and SetGameSettings assign only the fields a branch names, so every other field
 * keeps the value it had on entry, and a second call on the same object layers its values over the
 * first. SetGameSettings reads the current adaptation type and itemOccurs parameter, so what was
 * set before it changes its result.
 */
using System;
using UnityEngine;

using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.laddergame;


namespace QuateVia.levels
{
    /// <summary>
    /// Static extension methods with no fields of their own. Besides their arguments, they read
    /// global state in two places: the default reward type in the letter-sound branches, and the
    /// debug flag and launch config in the legacy fallback branch.
    /// </summary>
    public static class LevelSettingsExtensions {
        /// <summary>
        /// Gets a module specific level icon, can return null to use original setting
        /// </summary>
        /// <returns>The override level icon.</returns>
        /// <param name="gameModule">Game module.</param>
        public static string GetOverrideLevelIcon(this IngameModule gameModule) {
            // Related variants share one path: both ladder modules return the ladder icon and both
            // balloon modules return the balloon icon. Every module not listed falls to default
            // and yields null. For example, FrogGame and FluencyTest both return null here.
            switch(gameModule) {
            case IngameModule.StoryDemo: return "LevelIcons/StoryGame";
            case IngameModule.LadderGameClassic:
            case IngameModule.LadderGameModern: return "LevelIcons/LadderGame.png";
            case IngameModule.BalloonGameClassic:
            case IngameModule.BalloonGameContinuous: return "LevelIcons/BalloonGame.png";
            case IngameModule.LetterSoundTestGrouped: return "LevelIcons/LetterSoundTest.png";
            default: return null;
            }
        }

        /// <summary>
        /// Sets level settings based on a module
        /// </summary>
        /// <param name="settings">Level Settings</param>
        /// <param name="ingameModule">Ingame module</param>
        public static void SetBaseSettings(this LevelSettings settings, IngameModule ingameModule) {
            // This runs before the switch, so levelIcon is overwritten for every call, and it is
            // set to null for modules GetOverrideLevelIcon does not list. An unsupported module
            // also has its icon written before the default branch throws, so the object is left
            // partly changed.
            settings.levelIcon = GetOverrideLevelIcon(ingameModule);
            // Each case assigns moduleSettings.gameModule, which is not always the value passed
            // in. StoryDemo runs as StoryGame, WordFormingGame as BaseWritingGame,
            // LadderGameModern as LadderGameClassic, and BalloonGameContinuous as
            // BalloonGameClassic. In the ladder and balloon pairs a module parameter tells the
            // variants apart, and StoryDemo differs from StoryGame by its adaptation type and
            // icon.
            switch(ingameModule) {
            case IngameModule.FluencyTest:
                // FluencyTest is set up as an assessment. Sets and the items inside them keep a
                // fixed order, failed practice trials are repeated, there is no score meter and no
                // reward, and the pass type is Always.
                settings.moduleSettings.gameModule = IngameModule.FluencyTest;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                // Minimums same as maximum so will be one set (e.g. 2 letters) per level
                settings.adaptationSettings.maxItems = 2;
                settings.moduleSettings.maxItemsOnScreen = 2;
                // Wrong answers get EndShowCorrect and right answers get ShowCorrect. The same
                // pair recurs in FlashlightGame, FlashingTextGame, Karaoke, AuditoryDetection and
                // both phonology tests, while DialogueGame uses DisableAnswer for wrong answers.
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);

                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                // Every branch that sets levelPauseTimeout also sets trialPauseTimeout to 0f. The
                // demo and story branches set only the trial timeout.
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.JoinDemo:
                // JoinDemo follows the demo pattern: Always pass, no reward, no score meter, DEMO
                // intention and a zero trial pause. It has its own adaptation type and adds no
                // adaptation parameters.
                settings.moduleSettings.gameModule = IngameModule.JoinDemo;
                settings.adaptationSettings.adaptation = AdaptationType.JoinDemoAdaptation;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.StoryDemo:
                // Apart from the icon set above, StoryDemo and the StoryGame branch below write
                // the same values and differ only in adaptation: StoryDemoAdaptation here,
                // StoryAdaptation there.
                settings.moduleSettings.gameModule = IngameModule.StoryGame;
                settings.adaptationSettings.adaptation = AdaptationType.StoryDemoAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.SelectionDemo:
                // SelectionDemo uses GroupedSetsAdaptation but, unlike the grouped assessments,
                // adds no adaptation parameters and no item limits. Whatever limits the object
                // already holds stay in force.
                settings.moduleSettings.gameModule = IngameModule.SelectionDemo;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.ClassicGame:
                // Only the module and the LEVEL intention are written, so the adaptation, pass and
                // reward settings stay as the caller left them.
                settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.PlainClassicGame:
                settings.moduleSettings.gameModule = IngameModule.PlainClassicGame; 
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // This is the only difference from the ClassicGame branch above.
                settings.moduleSettings.maxItemsOnScreen = -1; // Show all items
                break;
            case IngameModule.StoryGame:
                settings.moduleSettings.gameModule = IngameModule.StoryGame;
                settings.adaptationSettings.adaptation = AdaptationType.StoryAdaptation;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.LetterSoundTest:
                // The letter-sound test uses its own adaptation with storeKnowledge and shuffle
                // enabled, the LetterSoundTest analysis method, an automated stimulus replay time
                // of 10, a two-sided radial score meter, and permission to change item case.
                settings.moduleSettings.gameModule = IngameModule.LetterSoundTest;
                settings.adaptationSettings.adaptation = AdaptationType.LetterSoundTestAdaptation;
                settings.analysisSettings.analysisMethod = QuateVia.game.Logging.AnalysisMethod.LetterSoundTest;
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.itemSettings.allowChangeItemCase = true;

                settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.storeKnowledge, true);
                settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.shuffle, true);

                // Set a lenient answer time
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                // The reward depends on the global default read at call time. When that default is
                // Coins, the test pays ConstantCoins with the string "20" as its parameter; any
                // other default, for example StickerBook, gives no reward. The same module can
                // therefore produce different settings if DefaultReward changes between calls.
                if (game.GameSettings.DefaultReward == QuateVia.game.Reward.RewardType.Coins) {
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                }
                else {
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                }

                // Only the two letter-sound branches set a background.
                settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                settings.moduleSettings.maxItemsOnScreen = -1; // Show all items

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.LetterSoundTestGrouped:
                // This block matches LetterSoundTest line for line except for the adaptation.
                // GroupedSetsAdaptation with fixedOrder replaces the storeKnowledge and shuffle
                // parameters of LetterSoundTestAdaptation. This module also gets an icon from
                // GetOverrideLevelIcon and the ungrouped one does not.
                settings.moduleSettings.gameModule = IngameModule.LetterSoundTestGrouped;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.analysisSettings.analysisMethod = QuateVia.game.Logging.AnalysisMethod.LetterSoundTest;
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.itemSettings.allowChangeItemCase = true;

                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);

                // Set a lenient answer time
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                if (game.GameSettings.DefaultReward == QuateVia.game.Reward.RewardType.Coins) {
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                }
                else {
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
                }

                settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                settings.moduleSettings.maxItemsOnScreen = -1; // Show all items

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;

            case IngameModule.WordFormingGame:
                // WordFormingGame and BaseWritingGame produce identical settings. Both run the
                // BaseWritingGame module with WordFormingAdaptation, fixed order, 2 tries and item
                // sounds, with correct word parts locked and item case changes allowed.
                settings.moduleSettings.gameModule = IngameModule.BaseWritingGame;
                settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;

                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);
                // This module parameter comes from BaseWritingGame, so it matches the module
                // assigned above rather than the WordFormingGame value passed in.
                settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);
                settings.itemSettings.allowChangeItemCase = true;

                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.BaseWritingGame:
                settings.moduleSettings.gameModule = IngameModule.BaseWritingGame;
                settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;

                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);
                settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);
                settings.itemSettings.allowChangeItemCase = true;

                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.SentenceForming:
                // SentenceForming sets the same three adaptation parameters as the writing
                // branches, but through SentenceFormingAdaptation. It adds no module parameter and
                // leaves item case settings untouched.
                settings.moduleSettings.gameModule = IngameModule.SentenceForming;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceFormingAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.tries, 2);
                settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.playItemSounds, true);
                
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.SegmentationTask:
                // SegmentationTask and SectionPicking write identical values apart from the
                // module: SentenceAdaptation in fixed order with item sounds off, and a
                // MaxMistakes pass type.
                settings.moduleSettings.gameModule = IngameModule.SegmentationTask;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                
                // MaxMistakes is paired with a parameter of 0 here and in DialogueGame,
                // FlashlightGame, FlashingTextGame and Karaoke. The legacy SetGameSettings pairs
                // the same pass type with 5.
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.SectionPicking:
                settings.moduleSettings.gameModule = IngameModule.SectionPicking;
                settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.DialogueGame:
                // DialogueGame differs from the three grouped blocks after it. It does not repeat
                // failed practice trials, and wrong answers use DisableAnswer instead of
                // EndShowCorrect.
                settings.moduleSettings.gameModule = IngameModule.DialogueGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                
                // As in FluencyTest, the adaptation's item limit and the on-screen limit are kept
                // equal, here at 6.
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            case IngameModule.FlashlightGame:
                // FlashlightGame, FlashingTextGame and Karaoke write identical values apart from
                // gameModule: grouped sets in fixed order, repeated failed practice trials, no
                // item sounds, 6 items, and MaxMistakes with 0.
                settings.moduleSettings.gameModule = IngameModule.FlashlightGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            case IngameModule.FlashingTextGame:
                settings.moduleSettings.gameModule = IngameModule.FlashingTextGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            case IngameModule.Karaoke:
                settings.moduleSettings.gameModule = IngameModule.Karaoke;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                
                settings.adaptationSettings.maxItems = 6;
                settings.moduleSettings.maxItemsOnScreen = 6;
                
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                
                settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                settings.passSettings.levelPassParameter = 0;
                break;
            case IngameModule.ShootingRangeGame:
                // ShootingRange, Pirate, Flow, the ladder, frog, digging, balloon and star modules
                // set only the module, the LEVEL intention, an on-screen cap and sometimes one
                // module parameter. Their adaptation, pass and reward settings keep their incoming
                // values. The caps are 9, 8, 8, 5 or 8, 10, 12, 20 and 10.
                settings.moduleSettings.gameModule = IngameModule.ShootingRangeGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 9;
                break;
            case IngameModule.PirateGame:
                settings.moduleSettings.gameModule = IngameModule.PirateGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 8;
                break;
            case IngameModule.FlowGame:
                settings.moduleSettings.gameModule = IngameModule.FlowGame;
                settings.moduleSettings.maxItemsOnScreen = 8;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.LadderGameClassic:
                settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                // Both ladder variants run the LadderGameClassic module. ClassicLadderGame true
                // goes with a cap of 5 and false, in the modern branch, with a cap of 8.
                settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, true);
                settings.moduleSettings.maxItemsOnScreen = 5;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
			case IngameModule.LadderGameModern:
                settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, false);
                settings.moduleSettings.maxItemsOnScreen = 8;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                break;
            case IngameModule.FrogGame:
                settings.moduleSettings.gameModule = IngameModule.FrogGame;
                // FrogGame is the only game in this group that writes a trial setting; it sets the
                // automated replay time to 0.
                settings.trialSettings.automatedReplayStimuliTime = 0;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 10;
                break;
            case IngameModule.DiggingGame:
                settings.moduleSettings.gameModule = IngameModule.DiggingGame;
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 12;
                break;
            case IngameModule.BalloonGameClassic:
                settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic; 
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                // The classic balloon game caps both trials and balloons on screen at 20. The
                // continuous variant sets RegenerateBalloons and leaves maximumTrialCount at
                // whatever it held.
                settings.adaptationSettings.maximumTrialCount = 20;
                settings.moduleSettings.maxItemsOnScreen = 20;
                break;
            case IngameModule.BalloonGameContinuous:
                settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic; 
                settings.moduleSettings.AddModuleParam(BalloonGame.ModuleParams.RegenerateBalloons, true);
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 20;
                break;
            case IngameModule.StarGame:
                settings.moduleSettings.gameModule = IngameModule.StarGame; 
                settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                settings.moduleSettings.maxItemsOnScreen = 10;
                break;


            case IngameModule.AuditoryDetection:
                // AuditoryDetection is the only branch that sets minItems, making it equal to
                // maxItems and the on-screen cap at 2. It sets a pass type and score meter but
                // leaves the reward type as it was.
                settings.moduleSettings.gameModule = IngameModule.AuditoryDetection;
                settings.adaptationSettings.adaptation = AdaptationType.AuditoryDetection;
                settings.adaptationSettings.minItems = 2;
                settings.adaptationSettings.maxItems = 2;
                settings.moduleSettings.maxItemsOnScreen = 2;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.QuizGame:
				// QuizGame writes nothing but the module, so the intention, adaptation, pass and
				// reward settings are all left unchanged.
				settings.moduleSettings.gameModule = IngameModule.QuizGame;
				break;
            case IngameModule.PhonologyTest:
                // PhonologyTest and PhonologyTestLarge write identical values apart from
                // gameModule. Unlike the other assessment branches, they leave the pass type,
                // reward and score meter as they were.
                settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.PhonologyTestLarge:
                settings.moduleSettings.gameModule = IngameModule.PhonologyTestLarge;
                settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.MemoryTaskColours:
                // The memory task turns off sound repeats after a wrong answer and gives no
                // feedback for right or wrong answers. It hands the pass decision to the
                // adaptation through AdaptationDetermines, which is the only branch that uses that
                // pass type.
                settings.moduleSettings.gameModule = IngameModule.MemoryTaskColours;
                settings.adaptationSettings.adaptation = AdaptationType.MemorySpanTaskAdaptation;

                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.NoFeedback);
				
                settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;

                // wait 10secs if level ends in pause, e.g. due to timeout 
                settings.passSettings.levelPauseTimeout = 10;
                settings.passSettings.trialPauseTimeout = 0f;
                break;
            case IngameModule.PictureMatchingGame:
                // Picture matching allows 4 items per set, shows up to 9 on screen, and needs 3
                // correct answers per item, passed to the adaptation as an int parameter. It does
                // not set a level intention.
                settings.moduleSettings.gameModule = IngameModule.PictureMatchingGame;
                settings.adaptationSettings.adaptation = AdaptationType.PictureMatchingAdaptation;
                settings.itemSettings.allowChangeItemCase = true;
                settings.adaptationSettings.maxItems = 4;
                settings.adaptationSettings.AddAdaptationParam(PictureMatchingAdaptation.AdaptationParams.correctPerItemNeeded, 3);
                settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                settings.passSettings.levelPassType = LevelPassType.Always;
                settings.trialSettings.automatedReplayStimuliTime = 10;
                settings.moduleSettings.maxItemsOnScreen = 9;
                break;
            // Any module without a case, such as a new enum member, ends here. The message carries
            // the enum's name from ToString, and levelIcon has already been written.
            default: throw new ArgumentException("Module " + ingameModule.ToString() + " not supported");

            }
        }

        /// <summary>
        /// Sets level settings based on a game ID (legacy, not supported in new editor)
        /// </summary>
        /// <param name="settings">Settings.</param>
        /// <param name="gameID">Game ID</param>
        public static void SetGameSettings(this LevelSettings settings, GameID gameID) {
            // Default settings for each game
            GameID id = gameID;
            // Most branches set an adaptation only when the current one is INVALID, so an
            // adaptation chosen earlier, for example by SetBaseSettings, is kept. The trial, pass
            // and reward fields a branch names are overwritten regardless.
            switch(id)
            {
                case GameID.LETTER_TO_SOUND:
                case GameID.MIXED:
                    // CountOnlyCorrectTrialsForLevelEnding is set only together with
                    // LetterAdaptation, that is, only when the adaptation was INVALID. A preset
                    // adaptation keeps whatever that flag already held. The level timeout of 150
                    // and desired content time of 60 are written in both cases.
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                        settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                    }
                    settings.passSettings.levelTimeOut = 150;
                    settings.passSettings.desiredContentTime = 60;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.ConstantCoins;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    break;

                case GameID.LETTER_SHAPE:
                case GameID.SYLLABLE_TO_VISUAL:
                case GameID.WORD_TO_VISUAL_ALT:
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }
                    // For example, an INVALID adaptation becomes PseudoRandomAdaptation above.
                    // itemOccurs is then read with 0 as the fallback argument, and if it is 0 it
                    // is written as 3, while the GroupedSets check below is false. If the caller
                    // had already set GroupedSets with itemOccurs 2, the read returns 2 and the
                    // value is kept. Any other adaptation type gets no itemOccurs here.
                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation &&
                        settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0) {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation &&
                        settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0) {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    // The shape, syllable and word group pays Coins and uses MaxMistakes with
                    // parameter 5, at most 1 mistake per item, skipLevelAfterTries 5 and 6 items.
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.adaptationSettings.maxItems = 6;
                    break;

                case GameID.SPELLING_NORMAL:
                case GameID.SPELLING_ALTERED:
                case GameID.FOUR_CHOICE:
                    // This block matches the previous group except that skipLevelAfterTries is 3
                    // and maxItems is not written.
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation &&
                        settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0) {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation &&
                        settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0) {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    settings.passSettings.skipLevelAfterTries = 3;
                    break;

                case GameID.LETTER_TO_SOUND_OLD: // 9
                    // Here itemOccurs 3 is added only inside the INVALID block. A preset
                    // PseudoRandomAdaptation that lacks itemOccurs therefore gets none, unlike in
                    // the two groups above. skipLevelAfterTries is not set.
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    break;

                case GameID.LETTER_TO_SOUND_OLD_NO_INTER: // 6
                    // This branch leaves the adaptation and pass type untouched. It sets the
                    // correct and wrong sound effects, turns off audio indicator interaction,
                    // makes the score bar ignore practice trials, switches the reward to
                    // StickerBook, and allows no manual or automated sound replays.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                    settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.StickerBook;
                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
                    break;

                case GameID.LETTER_TO_SOUND_DI_INTERN_ENGLAND:
                    // This branch matches the previous one's trial and score settings but sets no
                    // sounds or reward. It supplies PseudoRandomAdaptation when none is set,
                    // without adding itemOccurs.
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
                    break;

                default:
                    // The warning is logged only in debug builds. After it, the fallback still
                    // applies a PseudoRandom adaptation if none is set, 10 trials, a level timeout
                    // of 45 and a replay time of 10, so unknown IDs do not throw.
                    if (Game.IsDebugBuild)
                        Debug.LogWarning("No default level settings for game ID " + LaunchConfig.Instance.gameID);
                    if (settings.adaptationSettings.adaptation == AdaptationType.INVALID)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }
                    settings.adaptationSettings.trialCount = 10;
                    settings.passSettings.levelTimeOut = 45;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    break;
            }
        }
    }
}
