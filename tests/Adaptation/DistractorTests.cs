using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using Xunit;

namespace QuateVia.Tests
{
    public class DistractorTests : LevelPlay
    {
        /// <summary>
        /// Draws distractors for the target many times over: each draw has the count the player's knowledge of the
        /// content gives, all different, none of them the target or a forbidden item. Then a wrong answer takes one
        /// distractor away and a right one adds one, up to the generator's maximum.
        /// </summary>
        static List<List<string>> Draw(DistractorGenerator generator, IList<ContentData> contents, string target, ContentData content, int count, params string[] forbidden)
        {
            // This sets the count that every draw below must have.
            PlayerKnowledge.SetDistractorsCount(content.content, count);
            var draws = new List<List<string>>();
            // Thirty draws give the random choices many chances to break the rules.
            for (int i = 0; i < 30; i++)
            {
                List<string> distractors = Names(generator.GetDistractors(contents, new TrialItem(target, target), content, 0.5f));
                Assert.Equal(count, distractors.Count);
                // Distractors must differ even ignoring case.
                Assert.Equal(count, distractors.Distinct(StringComparer.OrdinalIgnoreCase).Count());
                Assert.DoesNotContain(target, distractors, StringComparer.OrdinalIgnoreCase);
                Assert.Empty(distractors.Intersect(forbidden));
                draws.Add(distractors);
            }
            generator.TrialFinished(content.content, TrialResult.Wrong);
            Assert.Equal(count - 1, PlayerKnowledge.GetDistractorsCount(content.content));
            generator.TrialFinished(content.content, TrialResult.CorrectOnFirst);
            generator.TrialFinished(content.content, TrialResult.CorrectOnFirst);
            // From count - 1, two right answers must reach count + 1 unless the maximum stops
            // them. With count 3 and a maximum of 3, the count goes to 2 and then back to 3.
            Assert.Equal(Math.Min(count + 1, generator.GetMaxDistractors()), PlayerKnowledge.GetDistractorsCount(content.content));
            return draws;
        }

        static ContentData Content(string key, params string[] instances)
        {
            return new ContentData { content = key, instances = instances.ToList() };
        }

        [Fact]
        public void DistractorGeneratorsGiveDistinctAllowedDistractorsAndFollowTheAnswers()
        {
            // Letters: other letters of the dimension, never the ones that must not be shown with the target.
            List<ContentData> letters = LetterDimension.loadContent(ResourceList.Instance.GetText(GeneralDimensionAdaptation.DEFAULT_LETTER_CONTENTS_FILE), null);
            Assert.Subset(letters.Select(c => c.content).ToHashSet(),
                Draw(new LetterDistractorGenerator(3, 0), letters, "ä", letters.Single(c => c.content == "ä"), 3, "a", "o").SelectMany(d => d).ToHashSet());

            // Syllables: a syllable of the same structure; a key starting with M gives its fixed alternatives.
            var syllables = new FinnishSyllableDistractorGenerator(0, null);
            Assert.All(Draw(syllables, null, "sa", Content("CV"), 3).SelectMany(d => d), s => Assert.Matches("^[ptkslrmnvjh][aeiouyäö]$", s));
            // The M key gives the content's other instances, leaving out the target.
            Assert.Equal(new[] { "si", "so" }, Names(syllables.GetDistractors(null, new TrialItem("sa", "sa"), Content("M1", "sa", "si", "so"))));

            // Words: one syllable of the word changed; the static form gives duration distractors first and leaves
            // out the excluded words.
            var words = new FinnishWordDistractorGenerator(0, null);
            // One of the two syllables of "ka-la" is kept.
            Assert.All(Draw(words, null, "ka-la", Content("CV-CV"), 2).SelectMany(d => d), w => Assert.Matches("^(ka-[a-zäö]{2}|[a-zäö]{2}-la)$", w));
            for (int i = 0; i < 30; i++)
            {
                // Asks for three distractors for "kala" with "kana" excluded.
                string[] distractors = FinnishWordDistractorGenerator.GetRandomDistractors("kala", 3, 1, new[] { "kana" });
                Assert.Equal(3, distractors.Distinct().Count());
                Assert.Empty(distractors.Intersect(new[] { "kala", "kana" }));
                // The first distractor is the duration form, one letter longer than "kala".
                Assert.Equal(5, distractors[0].Length);
            }

            // Random: every letter replaced by one of its kind, the count forced by the level.
            Assert.All(Draw(new RandomDistractorGenerator(2), null, "kala", Content("CV-CV"), 2).SelectMany(d => d),
                w => Assert.Matches("^[^aeiouyäö][aeiouyäö][^aeiouyäö][aeiouyäö]$", w));

            // General: the other instances of the content and its own distractors.
            var general = new GeneralDistractorGenerator(0);
            ContentData la = Content("Syllables_2", "la", "li", "lo");
            la.distractors = new List<string> { "al", "il" };
            // Draws come only from the content's other instances and its listed distractors, never
            // the target "la".
            Assert.Subset(new HashSet<string> { "al", "il", "li", "lo" }, Draw(general, new[] { la }, "la", la, 3).SelectMany(d => d).ToHashSet());
        }
    }
}
