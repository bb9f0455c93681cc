/*
 * Builds a grouped-sets level in memory from override settings and raw content lines, then takes
 * the first trial its adaptation gives. The tests check two things on that trial. One is how the
 * level's case-override names change item texts. The other is how items are split into targets and
 * distractors, and that a cloned trial can highlight its answers without touching the original.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.levels;
using Xunit;

namespace QuateVia.Tests
{
    public class TrialTests
    {
        // A grouped-sets level as a levels file gives it: override lines and content lines.
        static Trial FirstTrial(string overrideItemCase, params string[] content)
        {
            var settings = new LevelSettings();
            // The keys and values are strings, as a levels file gives them, so the case names are
            // parsed here and changes to item case are turned off.
            settings.ApplyOverrideSettings(new Dictionary<string, string> {
                { "itemSettings.allowChangeItemCase", "False" },
                { "itemSettings.overrideItemCase", overrideItemCase },
            });
            settings.trialSettings.soundFolder = "sound/stream1";
            // The three adaptation parameters are switched on before the level is set, as SetLevel
            // takes the settings from the GameLevel passed to it.
            settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
            settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
            settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
            var adaptation = new GroupedSetsAdaptation();
            // The content starts with "group:", followed by one item line each, and is passed as
            // the level's raw data.
            adaptation.SetLevel(new GameLevel { settings = settings, contentRawData = content.ToList() });
            return adaptation.GetNextTrial();
        }

        [Fact]
        public void LevelCaseNamesReachTheItemTexts()
        {
            // Without an override the case stays Unspecified.
            Assert.Equal(ItemCase.Unspecified, new LevelSettings().itemSettings.overrideItemCase);
            // Each spelling in the list maps to lower case, so "KaLa" shows as "kala". The same
            // holds for upper case in the next loop, and "Preset" keeps "KaLa".
            foreach (string name in new[] { "Lower", "Lowercase", "LOWER_CASE", "LOWERCASE", "Small", "SMALL" })
            {
                Assert.Equal("kala", FirstTrial(name, "group:", "KaLa target=\"true\"").firstTarget.RichText);
            }
            foreach (string name in new[] { "Upper", "Uppercase", "UPPER_CASE", "UPPERCASE", "CAPITALS_LARGE" })
            {
                Assert.Equal("KALA", FirstTrial(name, "group:", "KaLa target=\"true\"").firstTarget.RichText);
            }
            Assert.Equal("KaLa", FirstTrial("Preset", "group:", "KaLa target=\"true\"").firstTarget.RichText);
            // "ALL" maps to ItemCase.Both on the trial.
            Assert.Equal(ItemCase.Both, FirstTrial("ALL", "group:", "kala target=\"true\"").ItemCase);
        }

        [Fact]
        public void GroupedSetTrialSplitsTargetsFromDistractors()
        {
            Trial trial = FirstTrial("Preset", "group:",
                "text=\"Mikä on eläin?\" itemType=\"INSTRUCTION\"",
                "kala target=\"true\"",
                "talo itemType=\"DISTRACTOR\"",
                "hiiri target=\"true\"",
                "auto",
                "{kala} itemType=\"MODEL\"");

            // Only lines with target="true" are targets, kept in the order listed.
            Assert.Equal(new[] { "kala", "hiiri" }, trial.GetTargets().Select(i => i.name));
            // "auto", which has no itemType, counts as a distractor along with the explicit one.
            // The instruction and model lines fall in neither list.
            Assert.Equal(new[] { "talo", "auto" }, trial.GetDistractors().Select(i => i.name));
            Assert.Equal("kala", trial.firstTarget.name);
            Assert.True(trial.IsMultipleChoice);

            // A failed trial is repeated from a clone with the answers highlighted; the original stays as it was.
            Trial repeat = trial.Clone();
            repeat.SetHighlightCorrect(true);
            // Highlighting changes the rich text of the clone's first target, while its plain text
            // stays "kala".
            Assert.NotEqual("kala", repeat.firstTarget.RichText);
            Assert.Equal("kala", repeat.firstTarget.PlainText);
            Assert.Equal("kala", trial.firstTarget.RichText);
        }
    }
}
