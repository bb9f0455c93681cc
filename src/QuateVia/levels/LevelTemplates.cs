/*
 * Builds level configurations from named templates. A template name selects one case of a string
 * switch, and that case fills a LevelSettings object with a game module, an adaptation type,
 * feedback and pass rules, and typed parameters keyed by enums. AddTemplate creates the object,
 * has ApplyTemplateSettings fill it, then registers it through LevelSettings.AddTemplate and
 * returns it. Most cases first call SetBaseSettings for one IngameModule and then override single
 * fields. The Generic cases instead list several candidate modules and set the module to Generic.
 * Many cases read the game id from LaunchConfig.Instance at the moment the template is applied, so
 * that singleton must be ready before templates are built.
 */
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.karaoke;
using static QuateVia.ingame.PhonologyTest;
using System;
using static QuateVia.ingame.BaseTrialGame;
using QuateVia.game.Logging;

namespace QuateVia.levels
{
    /// <summary>
    /// Holds only static members: the template table lives in ApplyTemplateSettings, and callers
    /// use the two static methods without creating an object of this class.
    /// </summary>
    public class LevelTemplates
    {
        static System.Collections.Generic.Dictionary<string, int> templateUsages;

        /// <summary>
        /// Creates a LevelSettings named after the template, fills it, registers it and returns
        /// that same object. Registration comes after filling, so an unknown name throws out of
        /// ApplyTemplateSettings before anything reaches LevelSettings.AddTemplate. Each call
        /// builds a fresh object, so repeating a name passes a second, separate LevelSettings to
        /// LevelSettings.AddTemplate.
        /// </summary>
        public static LevelSettings AddTemplate(string templateName)
        {
            var settings = new LevelSettings(templateName);
            ApplyTemplateSettings(settings, templateName);
            LevelSettings.AddTemplate(settings);
            return settings;
        }

        /// <summary>
        /// Writes one template's configuration into an existing settings object without registering
        /// it. Names match exactly and case-sensitively, so "classicgame" reaches default and
        /// throws. Within a case, later assignments and parameters are applied on top of what
        /// SetBaseSettings and SetGameSettings wrote. An override placed before those calls holds
        /// only if they leave that field alone.
        /// </summary>
        static internal void ApplyTemplateSettings(LevelSettings settings, string templateName)
        {
            switch (templateName)
            {
                // Also the target of the goto in the QuestionnaireGame case, so a change here
                // changes both templates.
                case "FluencyTest":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    break;

                case "StoryGame":
                    settings.SetBaseSettings(IngameModule.StoryGame);
                    break;

                // The two ungrouped LetterSoundTest templates differ only in their two feedback
                // parameters: EndNoFeedback and NoFeedback here, against EndShowCorrect and
                // ShowCorrect in the next case.
                case "LetterSoundTest-NoFeedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.NoFeedback);
                    break;

                case "LetterSoundTest-Feedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    break;

                    // Uses the same feedback as LetterSoundTest-Feedback but on the grouped
                    // module. It also repeats the sound after a wrong answer and analyses results
                    // with the LetterSoundTest method. The adaptation type is left as
                    // SetBaseSettings set it.
                    case "LetterSoundTest-Grouped":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    break;

                    // Shares the grouped letter-sound module with the previous case but sets
                    // GroupedSetsAdaptation explicitly, adds the group-check parameters and
                    // analyses with WordRecognition. The group size is passed as the string "3/6",
                    // the same value used by PhonologyMemoryTask_ReadAll and
                    // RecognitionTest_ReadAll.
                    case "WordRecognitionTest":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;
                    break;

                // Plain writing module with no overrides. WordFormingTest_ReadAll uses the same
                // module with many overrides.
                case "WordForming":

                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    break;

                // WordFormingGame with DimensionAdaptation and fixed values: 6 trials, item case
                // changes allowed, a level that always passes, no reward and a RADIAL_BOTH score
                // meter. The dimension parameters mix ints (2, 2 and 0) and bools under
                // DimensionAdaptation.AdaptationParams keys.
                case "WordForming_MaMu":
                    settings.SetBaseSettings(IngameModule.WordFormingGame);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;

                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyDimension, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyHard, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceRepeatsAfterFailure, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.highlightOnLastTry, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceDistractors, 0);
                    settings.adaptationSettings.trialCount = 6;
                    settings.itemSettings.allowChangeItemCase = true;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = RewardType.None;
                    break;

                // The first case that also calls SetGameSettings with
                // LaunchConfig.Instance.gameID. That id is read again each time a template is
                // applied, not stored here.
                case "PictureMatchingGame":
                    settings.SetBaseSettings(IngameModule.PictureMatchingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "SentenceForming":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    break;

                case "SegmentationTask":
                    settings.SetBaseSettings(IngameModule.SegmentationTask);
                    break;

                case "SectionPicking":
                    settings.SetBaseSettings(IngameModule.SectionPicking);
                    break;

                // Sets the MemorySpanTaskAdaptation backwards flag to false.
                // MemorySpanTestForward_ReadAll repeats this and adds maxWrongAnswers 0.
                case "MemoryTaskColours":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    break;

                case "PhonologyTest":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    break;

                case "PhonologyTestLarge":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    break;

                case "DialogueGame":
                    settings.SetBaseSettings(IngameModule.DialogueGame);
                    break;

                // The four Flashlight and FlashingText cases form two pairs that differ only in
                // TrialType (Dialog or ImageSelection), and each pair uses its own game's
                // ModuleParams.TrialType key. Each turns on fixedOrderItems under a
                // GroupedSetsAdaptation key without changing the adaptation type.
                case "FlashlightGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashlightGameImages":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashingTextGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashingTextGameImages":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                // Karaoke has only a Dialog variant among these cases, with the same
                // fixedOrderItems parameter.
                case "KaraokeDialog":
                    settings.SetBaseSettings(IngameModule.Karaoke);
                    settings.moduleSettings.AddModuleParam(Karaoke.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                // Writing test that adds WordFormingAdaptation keys, again without setting the
                // adaptation type here. Wrong answers use ForceCorrect, and the case sets tries to
                // 1, allows 1 sound replay, does not replay wrong trials and shows no score meter.
                // levelPauseTimeout is 10 and trialPauseTimeout is 0, the same pair that
                // AssociationSymbolsTest_ReadAll uses.
                case "WordFormingTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "1/4");
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                // Shares the AuditoryDetection module and the 33-trial count with
                // AuditoryDetectionTest. It differs by always passing, allowing 1 replay and
                // taking game settings from the launch game id instead of setting useTestSounds.
                case "AuditoryDetectionTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.trialCount = 33;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Phonology module with fixed order for both items and groups and the "3/6"
                // continuous group check, with passing set to AdaptationDetermines. Wrong answers
                // use EndShowCorrect, the sound is not repeated, and items are highlighted during
                // instructions.
                case "PhonologyMemoryTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    break;

                // Unlike the memory variant above, it sets no pass type and no group check. It
                // sets stopHourglassDuringInstructions to false, shows the hourglass, highlights
                // replayed stimuli and allows 1 replay, with PhonologyTest analysis.
                case "PhonologyTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Same fixed-order pattern on the large phonology module, with item highlighting
                // during instructions off. automatedReplayStimuliTime is 20 here, against 10 in
                // AssociationSymbolsTest_ReadAll.
                case "ReceptiveVocabulary_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(ModuleParams.highlighItemDuringInstruction, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;
                    settings.trialSettings.automatedReplayStimuliTime = 20;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Plain classic module with GroupedSetsAdaptation in fixed order, LetterSoundTest
                // analysis, ForceCorrect feedback, an Always pass rule and no score meter. Its
                // pause timeouts (10 for the level, 0 per trial) match WordFormingTest_ReadAll.
                case "AssociationSymbolsTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);

                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                // First of three LetterSoundTest ReadAll variants that share ForceCorrect
                // feedback, WrongAnswerCountLimitDuringForceCorrect 1, a repeated sound after
                // wrong answers and 1 replay. This one alone locks item case: allowChangeItemCase
                // is false and overrideItemCase is Lower.
                case "LetterSoundTest1_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.itemSettings.allowChangeItemCase = false;
                    settings.itemSettings.overrideItemCase = ItemCase.Lower;
                    break;

                // Differs from LetterSoundTest1_ReadAll by choosing GroupedSetsAdaptation with
                // fixedOrder and by leaving the item case settings untouched.
                case "LetterSoundTest2_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Adds to the shared ForceCorrect feedback a grid of 2 columns by 2 rows with
                // ItemSize 0.525f. It also sets the "3/6" group check, a constant randomSeed of
                // 1234, fixed order and a pass decided by the adaptation. Results are analysed as
                // WordRecognition, as in WordRecognitionTest.
                case "RecognitionTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 2);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 2);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.525f);

                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;
                    break;

                // Fluency module with levelTimeOut 120, a visible hourglass, 7 practice trials at
                // the beginning and ASSESSMENT_LEVEL intention rather than LEVEL. The timer-pause
                // parameter is keyed under QuestionnaireGame.ModuleParams although the module is
                // FluencyTest, which is also the module the QuestionnaireGame template resolves
                // to.
                case "Luksu_ReadAll":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);

                    settings.passSettings.levelTimeOut = 120;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                // allowedSoundReplays is 0 here, where most other ReadAll cases set 1.
                // maxWrongAnswers is passed as 0, and no score meter is shown.
                case "MemorySpanTestForward_ReadAll":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.maxWrongAnswers, 0);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 0;
                    break;

                // goto case jumps into the FluencyTest case, so this name yields exactly the
                // FluencyTest configuration.
                case "QuestionnaireGame":
                    goto case "FluencyTest";

                // The single-game cases from here to BalloonGameContinuous set the base module and
                // the game settings, plus the few extra values noted below.
                case "ClassicGame":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PlainClassicGame":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "ShootingRangeGame":
                    settings.SetBaseSettings(IngameModule.ShootingRangeGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PirateGame":
                    settings.SetBaseSettings(IngameModule.PirateGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // The name LadderGame maps to the LadderGameClassic module, and BalloonGame below
                // maps to BalloonGameClassic.
                case "LadderGame":
                    settings.SetBaseSettings(IngameModule.LadderGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LadderGameModern":
                    settings.SetBaseSettings(IngameModule.LadderGameModern);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FlowGame":
                    settings.SetBaseSettings(IngameModule.FlowGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "StarGame":
                    settings.SetBaseSettings(IngameModule.StarGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FrogGame":
                    settings.SetBaseSettings(IngameModule.FrogGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // maxItems is assigned before SetBaseSettings and SetGameSettings, so the value 12
                // survives only if neither call changes maxItems.
                case "DiggingGame":
                    settings.adaptationSettings.maxItems = 12;
                    settings.SetBaseSettings(IngameModule.DiggingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "BalloonGame":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                // Same as BalloonGame apart from levelTimeOut 0f. That value is set after the base
                // and game settings, so it replaces whatever they wrote there.
                case "BalloonGameWithoutTimeout":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelTimeOut = 0f;
                    break;
                case "BalloonGameContinuous":
                    settings.SetBaseSettings(IngameModule.BalloonGameContinuous);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Generic cases skip SetBaseSettings: they list candidate modules, set gameModule
                // to Generic and choose the adaptation directly. This list has 10 modules, uses
                // the Modern ladder and the Continuous balloon, and is one of two lists that
                // include QuizGame.
                case "Generic-PseudoRandom":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.QuizGame,
                        IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Same modules as Generic-PseudoRandom without QuizGame (9 modules), and
                // GroupedSetsAdaptation instead of PseudoRandomAdaptation.
                case "Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // A 6-module list whose modules all appear in Generic-PseudoRandom. No adaptation
                // type is assigned in this case. maxItems 3 and itemCountMultiplier 3 are set
                // after SetGameSettings, and wrong answers use DisableAnswer with the sound
                // repeated.
                case "Generic-MultiChoice":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.QuizGame,
                    };

                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.maxItems = 3;
                    settings.adaptationSettings.itemCountMultiplier = 3;
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Generic-Grouped plus timing values: trialTimeout 3f with adaptiveTimeout and
                // fadeTexts turned on. Its module list is a separate array, so editing one list
                // does not change the other.
                case "Fluent-Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.trialTimeout = 3f;
                    settings.trialSettings.fadeTexts = true;
                    settings.trialSettings.adaptiveTimeout = true;
                    break;

                // goto case makes QuizGame an alias of QuizGame-Regular.
                case "QuizGame":
                    goto case "QuizGame-Regular";
                // ForceCorrect feedback with the sound repeated after a wrong answer. Game
                // settings are applied after these parameters are added.
                case "QuizGame-Regular":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Grouped quiz: GroupedSetsAdaptation with noItemSounds, DisableAnswer feedback
                // and no sound repeat after a wrong answer.
                case "QuizGame-Grouped":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;

                    // Category quiz with CategoryAdaptation and the same feedback as
                    // QuizGame-Grouped. The level uses the MaxMistakes pass type with
                    // levelPassParameter 5 and maxMistakesPerItem 0.
                    case "QuizGame-Categories":

                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.CategoryAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;

                    settings.passSettings.maxMistakesPerItem = 0;

                    break;

                // The three Generic cases from here to AuditoryDuration share one 9-module list
                // that uses the Classic ladder and Classic balloon in place of Modern and
                // Continuous. They differ mainly in adaptation type.
                case "Generic-GeneralDimension":

                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame
                    };

                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                    break;

                case "Generic-Dimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;

                // Uses one ClassicGame module through SetBaseSettings instead of a Generic list,
                // with the same DimensionAdaptation as Generic-Dimension.
                case "Classic-Dimension":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;

                // Besides AuditoryDurationAdaptation, it sets CountOnlyCorrectTrialsForLevelEnding
                // to false, the only case that sets this field.
                case "AuditoryDuration":

                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationAdaptation;
                    break;

                // The demo templates apply only their base module.
                case "JoinDemo":
                    settings.SetBaseSettings(IngameModule.JoinDemo);
                    break;

                case "StoryDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    break;

                case "SelectionDemo":
                    settings.SetBaseSettings(IngameModule.SelectionDemo);
                    break;

                // Sets gameModule and adaptation directly, without SetBaseSettings or
                // SetGameSettings, so every other field keeps the value the LevelSettings object
                // already had.
                case "ItemSizeTest":
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                // Test-sound variant of the auditory detection setup: 33 trials and useTestSounds
                // true, with no SetGameSettings call.
                case "AuditoryDetectionTest":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.adaptationSettings.trialCount = 33;
                    settings.adaptationSettings.AddAdaptationParam(AuditoryDetectionAdaptation.AdaptationParams.useTestSounds, true);
                    break;

                // Any name without a matching case lands here, and the exception message includes
                // the name.
                default:
                    throw new ArgumentException("Template " + templateName + " not defined");
            }
        }
    }
}
