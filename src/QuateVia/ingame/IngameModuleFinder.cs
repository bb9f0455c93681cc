/*
 * Extension methods that map a module enum value to the scene that hosts it and to the game type
 * that runs it. The two switches list the same cases, but they do not agree on every value. Some
 * modules have a scene but throw when their type is requested, and several modules share one scene
 * or one type. Generic throws InvalidOperationException in both methods, and any value without a
 * case throws NotImplementedException, so a new enum member needs a case in each method.
 */
using System;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.memorytaskcolours;
using QuateVia.ingame.quizgame;
using QuateVia.ingame.sentenceforming;
using QuateVia.ingame.segmentation;
using QuateVia.ingame.sectionpicking;
using QuateVia.ingame.flowgame;
using QuateVia.ingame.froggame;
using QuateVia.ingame.laddergame;
using QuateVia.ingame.karaoke;

namespace QuateVia.ingame
{
    public static class IngameModuleFinder
    {
        /// <summary>
        /// Several modules resolve to the same scene, so a scene name alone does not tell you which
        /// module was requested. The enum value has to be kept to tell the variants apart.
        /// </summary>
        public static SceneName GetGameModuleScene(this IngameModule type)
        {
            switch (type)
            {
                case IngameModule.LetterSoundTest:
                    return SceneName.LetterSoundTest;
                case IngameModule.ClassicGame:
                    return SceneName.ClassicGame;
                case IngameModule.PlainClassicGame:
                    return SceneName.PlainClassicGame;
                // Both writing modules open the word forming scene.
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    return SceneName.WordFormingGame;
                case IngameModule.StoryGame:
                    return SceneName.StoryGame;
                case IngameModule.StarGame:
                    return SceneName.StarGame;
                // The classic and modern ladder variants share one scene. The type lookup also
                // maps both of them to LadderGame, so neither result carries the variant.
                case IngameModule.LadderGameClassic:
                case IngameModule.LadderGameModern:
                    return SceneName.LadderGame;
                case IngameModule.FlowGame:
                    return SceneName.FlowGame;
                case IngameModule.DiggingGame:
                    return SceneName.DiggingGame;
                case IngameModule.FrogGame:
                    return SceneName.FrogGame;
                // The classic and continuous balloon variants share one scene and one type, just
                // as the ladder variants do.
                case IngameModule.BalloonGameClassic:
                case IngameModule.BalloonGameContinuous:
                    return SceneName.BalloonGame;
                case IngameModule.PirateGame:
                    return SceneName.PirateGame;
                case IngameModule.ShootingRangeGame:
                    return SceneName.ShootingRangeGame;
                case IngameModule.JoinDemo:
                    return SceneName.JoinDemo;
                // The story demo reuses the story game's scene, but GetGameModuleType throws for
                // both of these modules.
                case IngameModule.StoryDemo:
                    return SceneName.StoryGame;
                case IngameModule.AuditoryDetection:
                    return SceneName.AuditoryDetection;
                case IngameModule.QuizGame:
                    return SceneName.QuizGame;
                case IngameModule.PhonologyTest:
                    return SceneName.PhonologyTest;
                case IngameModule.PhonologyTestLarge:
                    return SceneName.PhonologyTestLarge;
                case IngameModule.FluencyTest:
                    return SceneName.FluencyTest;
                case IngameModule.MemoryTaskColours:
                    return SceneName.MemoryTaskColours;
                case IngameModule.SentenceForming:
                    return SceneName.SentenceForming;
                // The grouped letter sound test reuses the scene of the ungrouped test.
                case IngameModule.LetterSoundTestGrouped:
                    return SceneName.LetterSoundTest;
                case IngameModule.SelectionDemo:
                    return SceneName.SelectionDemo;
                case IngameModule.SegmentationTask:
                    return SceneName.SegmentationTask;
                case IngameModule.SectionPicking:
                    return SceneName.SectionPicking;
                case IngameModule.DialogueGame:
                    return SceneName.DialogueGame;
                case IngameModule.FlashlightGame:
                    return SceneName.FlashlightGame;
                case IngameModule.FlashingTextGame:
                    return SceneName.FlashingTextGame;
                case IngameModule.PictureMatchingGame:
                    return SceneName.PictureMatchingGame;
                case IngameModule.Karaoke:
                    return SceneName.Karaoke;
                // Generic gets its own case so that it throws InvalidOperationException instead of
                // the NotImplementedException from the default case.
                case IngameModule.Generic:
                    throw new System.InvalidOperationException("Cannot instantiate Generic module");
                // This case is reached by any enum value without its own case, including numbers
                // cast to the enum that are outside its defined members.
                default:
                    throw new System.NotImplementedException("Unknown module type " + type);
            }
        }

        /// <summary>
        /// Returns the game class for a module as a Type, not an instance. The set of modules that
        /// succeed here is smaller than the set for GetGameModuleScene.
        /// </summary>
        public static Type GetGameModuleType(this IngameModule type)
        {
            switch (type)
            {
                case IngameModule.LetterSoundTest:
                    return typeof(LetterSoundTest);
                case IngameModule.ClassicGame:
                    return typeof(ClassicGame);
                // The plain classic game has its own scene but runs the same ClassicGame type.
                case IngameModule.PlainClassicGame:
                    return typeof(ClassicGame);
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    return typeof(BaseWritingGame);
                // This throws even though GetGameModuleScene returns a scene for this module, so a
                // successful scene lookup does not mean the type lookup will succeed.
                case IngameModule.StoryGame:
                    throw new System.NotImplementedException("Module not in this build: " + type);
                case IngameModule.StarGame:
                    return typeof(StarGame);
                case IngameModule.LadderGameClassic:
                case IngameModule.LadderGameModern:
                    return typeof(LadderGame);
                case IngameModule.FlowGame:
                    return typeof(FlowGame);
                case IngameModule.DiggingGame:
                    return typeof(DiggingGame);
                case IngameModule.FrogGame:
                    return typeof(FrogGame);
                case IngameModule.BalloonGameClassic:
                case IngameModule.BalloonGameContinuous:
                    return typeof(BalloonGame);
                case IngameModule.PirateGame:
                    return typeof(PirateGame);
                // The shooting range has a scene in the other method but no type here, so this
                // lookup throws.
                case IngameModule.ShootingRangeGame:
                    throw new System.NotImplementedException("Module not in this build: " + type);
                case IngameModule.JoinDemo:
                    return typeof(JoinDemo);
                case IngameModule.StoryDemo:
                    throw new System.NotImplementedException("Module not in this build: " + type);
                case IngameModule.AuditoryDetection:
                    return typeof(AuditoryDetection);
                case IngameModule.QuizGame:
                    return typeof(QuizGame);
                case IngameModule.PhonologyTest:
                    return typeof(PhonologyTest);
                case IngameModule.PhonologyTestLarge:
                    return typeof(PhonologyTestLarge);
                // The fluency test is run by QuestionnaireGame, a type whose name differs from the
                // module's name.
                case IngameModule.FluencyTest:
                    return typeof(QuestionnaireGame);
                case IngameModule.MemoryTaskColours:
                    return typeof(MemoryTaskColours);
                case IngameModule.SentenceForming:
                    return typeof(SentenceForming);
                // The grouped letter sound test runs the same LetterSoundTest type as the
                // ungrouped test, just as it shares that test's scene.
                case IngameModule.LetterSoundTestGrouped:
                    return typeof(LetterSoundTest);
                case IngameModule.SelectionDemo:
                    return typeof(SelectionDemo);
                case IngameModule.SegmentationTask:
                    return typeof(SegmentationTask);
                case IngameModule.SectionPicking:
                    return typeof(SectionPicking);
                case IngameModule.DialogueGame:
                    return typeof(DialogueGame);
                case IngameModule.FlashlightGame:
                    return typeof(FlashlightGame);
                case IngameModule.FlashingTextGame:
                    return typeof(FlashingTextGame);
                case IngameModule.PictureMatchingGame:
                    return typeof(PictureMatchingGame);
                case IngameModule.Karaoke:
                    return typeof(Karaoke);
                // Generic throws the same InvalidOperationException here as in the scene lookup,
                // so the two methods fail the same way for it.
                case IngameModule.Generic:
                    throw new System.InvalidOperationException("Cannot instantiate Generic module");
                default:
                    throw new System.NotImplementedException("Unknown module type " + type);
            }
        }
    }
}
