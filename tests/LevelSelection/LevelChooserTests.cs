using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using Quatevia.levels;
using Xunit;

namespace QuateVia.Tests
{
    // The level choosers, each set in the game's LevelSelectionSettings as GameSettings sets it, and asked for the
    // next levels as the level selectors ask (GameSettings.levelSelection.levelChooser.FindNextPlayLevels).
    public class LevelChooserTests : GameRun
    {
        /// <summary>
        /// The game's settings, kept because the tests replace the static setting; Dispose puts
        /// them back.
        /// </summary>
        readonly LevelSelectionSettings gameSelection = GameSettings.levelSelection;
        readonly Player player;

        public LevelChooserTests()
        {
            // A new local player, so played levels and progress start empty.
            player = SelectPlayer(RegisterLocalPlayer("Aino"));
        }

        public override void Dispose()
        {
            // Restored before the base teardown, so later tests get the game's own chooser.
            GameSettings.levelSelection = gameSelection;
            base.Dispose();
        }

        static List<GameLevel> NextLevels(LevelChooser chooser, int count, string stream = null)
        {
            GameSettings.levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, stream, null, 0, false, chooser);
            return GameSettings.levelSelection.levelChooser.FindNextPlayLevels(count, new DefaultGenericModuleChooser());
        }

        static List<GameLevel> AllLevels()
        {
            // Streams in order, then their levels, so all[0] is the first active level of the
            // first stream.
            return GameLevels.Instance.GetStreamsReference().SelectMany(s => s.streamLevels).Where(l => !l.settings.inactive).ToList();
        }

        void Pass(GameLevel level)
        {
            // Played once, which counts as passed for the choosers here.
            player.playedLevels.AddTimes(level.FullName, 1, 1);
        }

        // Default and Optimal: the first unpassed allowed level, a generic one in distinct concrete modules;
        // a stream named in the settings gives random levels of it; a finished game offers nothing.
        [Fact]
        public void DefaultAndOptimalOfferTheFirstUnpassedAllowedLevel()
        {
            // Without a chooser, the settings use the default one.
            GameSettings.levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, null, null, 0, false);
            Assert.IsType<DefaultLevelChooser>(GameSettings.levelSelection.levelChooser);
            List<GameLevel> all = AllLevels();
            foreach (LevelChooser chooser in new LevelChooser[] { new DefaultLevelChooser(), new OptimalLevelChooser() })
            {
                List<GameLevel> next = NextLevels(chooser, 3);
                Assert.All(next, level => Assert.Equal(all[0].FullName, level.FullName));
                Assert.All(next, level => Assert.NotEqual(IngameModule.Generic, level.moduleSettings.gameModule));
                Assert.Equal(next.Count, next.Select(level => level.moduleSettings.gameModule).Distinct().Count());
                // The offered level is a separate object from the catalogue's.
                Assert.NotSame(all[0], next[0]);
            }

            Pass(all[0]);
            player.progress.SetSetting(ProgressID.disallowedLevels, new List<string> { all[1].FullName });
            // If there are fewer than three levels, both sides are null.
            GameLevel expected = all.Skip(2).FirstOrDefault();
            Assert.Equal(expected?.FullName, NextLevels(new DefaultLevelChooser(), 1)?[0].FullName);

            all.ForEach(Pass);
            // Nothing left gives null, not an empty list.
            Assert.Null(NextLevels(new DefaultLevelChooser(), 1));
            Assert.Null(NextLevels(new OptimalLevelChooser(), 1));

            GameLevelStream stream = GameLevels.Instance.GetStreamsReference().Last();
            // A named stream still gives levels, though every level is passed.
            List<GameLevel> fromStream = NextLevels(new DefaultLevelChooser(), 2, stream.streamName);
            Assert.NotEmpty(fromStream);
            Assert.All(fromStream, level => Assert.Equal(stream.streamName, level.StreamName));
        }

        // EkapeliAlku: letter levels first, and what is left when the letter stream runs out; a high
        // word-fluency index brings a word level first.
        [Fact]
        public void EkapeliAlkuMixesLetterWordAndFluencyLevels()
        {
            List<GameLevelStream> streams = GameLevels.Instance.GetStreamsReference();
            // The word stream is passed to the chooser twice.
            string letters = streams[0].streamName, words = streams.Last().streamName;
            Func<LevelChooser> chooser = () => new EkapeliAlkuLevelChooser(letters, words, words, streams[0].streamLevels[0].FullName);

            // Two more than the letter stream holds are asked for, yet only its levels come.
            List<GameLevel> next = NextLevels(chooser(), streams[0].streamLevels.Count + 2);
            Assert.Equal(streams[0].streamLevels.Count, next.Count);
            Assert.All(next, level => Assert.Equal(letters, level.StreamName));

            // An index of 700 for "kala" is high enough to bring a word level first.
            player.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex, new Dictionary<string, int> { { "kala", 700 } });
            Assert.Equal(words, Assert.Single(NextLevels(chooser(), 1)).StreamName);
        }

        // EkapeliMaahanmuuttaja, built as GameSettings builds it for the immigrant game: the levels of the
        // player's language (levels/levels-ru.txt), the main stream in order, every third try with the first story
        // level added; a finished main stream offers nothing.
        [Fact]
        public void EkapeliMaahanmuuttajaPlaysTheMainStreamWithAStoryEveryThirdTry()
        {
            var chooser = new EkapeliMaahanmuuttajaLevelChooser("Main", "Stories");
            try
            {
                var played = new List<string>();
                List<GameLevel> next;
                // Ten tries bound the loop if the chooser never runs out.
                while (played.Count < 10 && (next = NextLevels(chooser, 1)) != null)
                {
                    played.Add(string.Join(" + ", next.Select(level => level.FullName)));
                    // Only the main level of a try is passed; the story level is left unplayed.
                    Pass(next[0]);
                }
                // Building the chooser switched the levels resource to the player's language.
                Assert.Equal("levels/levels-ru.txt", GameLevels.LevelsResourcePath);
                Assert.Equal(new[] { "Main:Letters1", "Main:Syllables1", "Main:Words1 + Stories:Story1", "Main:MemorySpan" }, played);
            }
            finally
            {
                // The default resource and a rebuilt catalogue for the tests that follow.
                GameLevels.LevelsResourcePath = "levels/levels.txt";
                GameLevels.CreateInstance();
            }
        }
    }
}
