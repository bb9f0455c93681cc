/*
 * Checks the level catalogue GameLevels builds: the shipped file's streams, how templates,
 * defaults, includes and references shape each level's settings and content, how level names are
 * looked up, and which malformed catalogue text throws and which only loses a line. The class
 * inherits LevelPlay, whose constructor gives each test a fresh data folder and player and
 * recreates GameLevels.Instance from levels/levels.txt. Tests that change static state, the level
 * selection settings or the resource path, put it back in finally blocks, because
 * GameLevels.Instance and GameSettings outlive each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.laddergame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;
using Xunit;

namespace QuateVia.Tests
{
    public class LevelCatalogueTests : LevelPlay
    {
        [Fact]
        public void ShippedCatalogueAppliesTemplatesDefaultsIncludesAndReferences()
        {
            GameLevels levels = GameLevels.Instance;
            // Assert.Equal on arrays compares element by element, so the streams must come back in
            // exactly this order.
            Assert.Equal(new[] { "Letters", "Words", "Games", "Quiz", "Tests", "Demos", "Reading" }, levels.GetStreamNamesList());

            // The template's module defaults (SetBaseSettings), with the stream's sound folder.
            LevelSettings ladder = levels.GetLevel("Games:LadderGameModern").settings;
            // The level's name says Modern but its module is LadderGameClassic; the
            // ClassicLadderGame param reading false, against a fallback of true, is what sets the
            // two ladder variants apart.
            Assert.Equal(IngameModule.LadderGameClassic, ladder.moduleSettings.gameModule);
            Assert.False(ladder.moduleSettings.GetModuleParam(LadderGame.ModuleParams.ClassicLadderGame, true));
            Assert.Equal("sound/stream1", ladder.trialSettings.soundFolder);
            // A template's own adaptation is kept under the shipped game id; the others get the game's default.
            Assert.Equal(AdaptationType.PseudoRandomAdaptation, ladder.adaptationSettings.adaptation);
            // Both levels are in the Words stream yet have different adaptations, so the
            // adaptation is resolved per level, not per stream.
            Assert.Equal(AdaptationType.GroupedSetsAdaptation, levels.GetLevel("Words:WordSets").adaptationSettings.adaptation);
            Assert.Equal(AdaptationType.PictureMatchingAdaptation, levels.GetLevel("Words:PictureMatching").adaptationSettings.adaptation);

            // $VAR, section and plain overrides, adaptation params, and the [DefaultSettings] from their place on.
            GameLevel learning = levels.GetLevel("Letters:LetterLearning");
            Assert.Equal(AdaptationType.LetterAdaptation, learning.adaptationSettings.adaptation);
            Assert.Equal(6, learning.adaptationSettings.trialCount);
            // The "" fallback means a parameter that was dropped would read as empty and fail this
            // check.
            Assert.Equal("levels/letter_distractors.csv", learning.adaptationSettings.GetAdaptationParam(LetterAdaptation.AdaptationParams.distractorProbabilityFile, ""));
            Assert.Equal(6, levels.GetLevel("Games:StarGame").adaptationSettings.trialCount);
            // The two replay times differ, 0 and 10, so the value depends on where each level sits
            // in the catalogue rather than on one global setting.
            Assert.Equal(0, levels.GetLevel("Reading:Karaoke").settings.trialSettings.automatedReplayStimuliTime);
            Assert.Equal(10, levels.GetLevel("Letters:LetterSounds").settings.trialSettings.automatedReplayStimuliTime);

            // file: includes its lines; a grouped-set file stays named for its adaptation.
            Assert.Equal(new[] { "sa", "si", "la", "li", "ka", "ki" }, levels.GetLevel("Games:FlowGame").contentRawData);
            // Unlike FlowGame above, whose included file is expanded into its lines, WordSets
            // keeps the path itself as its single content line.
            Assert.Equal(new[] { "levels/word_sets.txt" }, levels.GetLevel("Words:WordSets").contentRawData);

            // referenceLevel: the level's content and settings, with the referring level's overrides.
            GameLevel repeat = levels.GetLevel("Letters:Repeat1");
            // Repeat1's content equals Letters1's; the next three checks cover the template name
            // it carries and the overrides laid on top.
            Assert.Equal(levels.GetLevel("Letters:Letters1").contentRawData, repeat.contentRawData);
            Assert.Equal("Generic-PseudoRandom", repeat.templateName);
            // A fallback of 0 makes a missing itemOccurs fail rather than pass by chance.
            Assert.Equal(2, repeat.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0));
            Assert.Equal(4, repeat.adaptationSettings.trialCount);

            // referenceFile: the one level of that file, and the lines after it still set this level.
            GameLevel memory = levels.GetLevel("Tests:MemorySpan");
            Assert.Equal(AdaptationType.MemorySpanTaskAdaptation, memory.adaptationSettings.adaptation);
            // Nine content lines come from the referenced file's level, while the sound folder
            // shows that this catalogue's stream settings still apply.
            Assert.Equal(9, memory.contentRawData.Count);
            Assert.Equal("sound/stream1", memory.settings.trialSettings.soundFolder);

            // Queries: a bare name goes to the game's default stream, streams by name in any case, first and last match.
            Quatevia.levels.LevelSelectionSettings selection = GameSettings.levelSelection;
            // GameSettings.levelSelection is static and shared, so it is saved first and restored
            // in finally even when an assertion fails.
            try
            {
                GameSettings.levelSelection.levelStreamName = null;
                // With no default stream set, a name with no stream prefix finds no level and null
                // comes back.
                Assert.Null(levels.GetLevel("Letters1", false));
                GameSettings.levelSelection.levelStreamName = "Letters";
                // The lower-case query still finds Letters1 once the default stream is Letters.
                Assert.Equal("Letters:Letters1", levels.GetLevel("letters1").FullName);
            }
            finally
            {
                GameSettings.levelSelection = selection;
            }
            // The lower-case stream name "games" still finds the stream and its 13 levels.
            Assert.Equal(13, levels.GetStream("games").streamLevels.Count);
            // First and last searches walk the catalogue in order, so a reordering of levels can
            // change which one matches.
            Assert.Equal("Games:FrogGame", levels.GetFirstApplicableLevel(l => l.moduleSettings.gameModule == IngameModule.FrogGame).FullName);
            Assert.Equal("Reading:SectionPicking", levels.GetLastApplicableLevel(l => l.adaptationSettings.adaptation == AdaptationType.SentenceAdaptation).FullName);
            var all = new List<GameLevel>();
            levels.GetLevelList(all);
            // GetLevelList fills the given list; its count must equal the sum over a copy of the
            // streams.
            Assert.Equal(all.Count, levels.GetStreamsCopy().Sum(s => s.streamLevels.Count));

            // Every game that has a game class has a level, and so has every adaptation but the story ones, whose
            // game (StoryGame) is not in this code.
            Type GameType(IngameModule module)
            {
                // GetGameModuleType throws for a module with no game class; turning that into null
                // lets such modules be filtered out instead of failing the test.
                try { return module.GetGameModuleType(); } catch (Exception) { return null; }
            }
            // Sets ignore order and duplicates: the game classes reachable from the enum must
            // equal those reached by the levels' modules.
            Assert.Equal(Enum.GetValues<IngameModule>().Select(GameType).Where(t => t != null).ToHashSet(),
                all.Select(l => GameType(l.moduleSettings.gameModule)).Where(t => t != null).ToHashSet());
            // Every adaptation except UNDEFINED and the two story ones must be used by at least
            // one level.
            Assert.Equal(Enum.GetValues<AdaptationType>().Except(new[] { AdaptationType.UNDEFINED, AdaptationType.StoryAdaptation, AdaptationType.StoryDemoAdaptation }).ToHashSet(),
                all.Select(l => l.adaptationSettings.adaptation).ToHashSet());
        }

        [Fact]
        public void ImmigrantLevelsLoadByTheirLanguageAndGiveTheFirstLevelWithItsModule()
        {
            // Building this chooser switches the catalogue to another file; finally restores the
            // shipped path and recreates the instance so later tests see the shipped levels.
            try
            {
                var chooser = new EkapeliMaahanmuuttajaLevelChooser("Main", "Stories");
                // Asks for one next level, with the default generic module chooser and null as the
                // third argument.
                List<GameLevel> next = chooser.FindNextPlayLevels(1, new DefaultGenericModuleChooser(), null);

                Assert.Equal("levels/levels-ru.txt", GameLevels.LevelsResourcePath);
                Assert.Equal(new[] { "Main", "Stories" }, GameLevels.Instance.GetStreamNamesList());
                GameLevel level = Assert.Single(next);
                Assert.Equal("Main:Letters1", level.FullName);
                // The catalogue keeps Letters1 as Generic while the returned level has another
                // module, so the level handed back carries a chosen module the catalogue entry
                // does not.
                Assert.Equal(IngameModule.Generic, GameLevels.Instance.GetLevel("Main:Letters1").moduleSettings.gameModule);
                Assert.NotEqual(IngameModule.Generic, level.moduleSettings.gameModule);
                Assert.Equal("sound/ru", GameLevels.Instance.GetLevel("Main:MemorySpan").settings.trialSettings.soundFolder);
            }
            finally
            {
                GameLevels.LevelsResourcePath = "levels/levels.txt";
                GameLevels.CreateInstance();
            }
        }

        [Fact]
        public void CatalogueErrorsAreTheCodesOwn()
        {
            // A new GameLevels rather than Instance, so malformed text only ever loads into a
            // throwaway catalogue.
            var levels = new GameLevels();
            // Each text starts with a #S:L header line; an unknown template throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => levels.Load("#S:L\ntemplate: NoSuchTemplate\ncontent:\na", "test"));
            // A referenceFile that does not exist and an unknown setting name both throw
            // IOException.
            Assert.Throws<IOException>(() => levels.Load("#S:L\nreferenceFile: levels/none.txt", "test"));
            Assert.Throws<IOException>(() => levels.Load("#S:L\ntemplate: ClassicGame\nnoSuchSetting: 1", "test"));
            // A referenceLevel to a level that does not exist, and content with no template, fail
            // with some exception whose type is not pinned down.
            Assert.ThrowsAny<Exception>(() => levels.Load("#S:L\nreferenceLevel: S:None", "test"));
            Assert.ThrowsAny<Exception>(() => levels.Load("#S:L\ncontent:\na", "test"));

            // A missing include and an unknown adaptation parameter are logged and left out; the level loads.
            levels.Load("#S:L\ntemplate: ClassicGame\nadaptationParams: noSuchParam=1|itemOccurs=3\ncontent:\nfile:levels/none.txt\na", "test");
            GameLevel level = levels.GetLevel("S:L");
            // Only "a" remains: the file: line of a missing file adds nothing.
            Assert.Equal(new[] { "a" }, level.contentRawData);
            // itemOccurs=3 was written but reads as the 0 fallback, so the valid entry next to the
            // unknown one does not take effect either.
            Assert.Equal(0, level.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0));
        }
    }
}
