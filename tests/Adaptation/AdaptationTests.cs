using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Each adaptation started from a level as the game starts it, played through right, wrong and cancelled answers to
    /// the level's end.
    /// </summary>
    public class AdaptationTests : LevelPlay
    {
        /// <summary>
        /// Gives the first target's name for each trial in order, so sequences and repeats can be
        /// compared.
        /// </summary>
        static List<string> Targets(IEnumerable<Trial> trials)
        {
            return trials.Select(t => t.firstTarget.name).ToList();
        }

        [Fact]
        public void ItemListAdaptationsAskEveryItemAndFollowTheAnswers()
        {
            // PseudoRandom: every item once a round; two right answers in a row add an item on the screen, a wrong one
            // takes one away; a cancelled trial comes again and does not count.
            var pseudoRandom = Start<PseudoRandomAdaptation>("Games:ClassicGame");
            Assert.Equal(6, pseudoRandom.GetTrialsLeft());
            List<Trial> trials = Play(pseudoRandom, Cancel, Right, Right, Right, Wrong, Right, Right);
            // The cancelled first trial and two right answers give the fourth trial 3 items. A
            // right answer followed by a wrong one takes the sixth back to 2.
            Assert.Equal(new[] { 2, 2, 2, 3, 3, 2, 2 }, trials.Select(t => t.Items.Count));
            // The cancelled trial's target is asked again in the next trial.
            Assert.Equal(trials[0].firstTarget.name, trials[1].firstTarget.name);
            // Trials 2 to 5 make one round, with each of the four items exactly once.
            Assert.Equal(new[] { "a", "i", "o", "s" }, Targets(trials.Skip(1).Take(4)).OrderBy(n => n));
            Assert.All(trials, t => Assert.DoesNotContain(t.firstTarget.name, Names(t.GetDistractors())));

            // VariableLengthLevel: a wrong answer uses no trial, and its target is asked again later.
            var variable = Start<VariableLengthLevelAdaptation>("Games:VariableLength");
            trials = Play(variable, Wrong, Right);
            // The wrong first answer adds a trial instead of using one up.
            Assert.Equal(7, trials.Count);
            Assert.Contains(trials[0].firstTarget.name, Targets(trials.Skip(1)));

            // RandomTest: one target and 2-4 items of the level a trial; the practice trials left out on request.
            GameLevel level = GameLevels.Instance.GetLevel("Games:RandomTest").DeepCopy();
            level.adaptationSettings.practiceTrialsInBeginning = 2;
            var randomTest = Start<RandomTestAdaptation>(level);
            Assert.Equal(4, randomTest.GetTrialsLeft(false));
            trials = Play(randomTest, Cancel, Wrong, Right);
            // Seven trials: 2 practice trials, 4 counted ones, and the cancelled trial asked
            // again.
            Assert.Equal(7, trials.Count);
            // The repeat of a cancelled trial has the same texts.
            Assert.Equal(trials[0].getTexts(), trials[1].getTexts());
            Assert.All(trials, t => Assert.InRange(t.Items.Count, 2, 4));
            Assert.All(trials, t => Assert.Single(t.GetTargets()));
        }

        [Fact]
        public void LetterAdaptationsTeachAndTestTheLetters()
        {
            // Letter: a new letter is first asked alone, then with the distractor that the distractor file says is
            // most often mixed up with it. A right answer teaches the letter, a wrong one unteaches it and comes again.
            var letter = Start<LetterAdaptation>("Letters:LetterLearning");
            Trial first = letter.GetNextTrial();
            string target = first.firstTarget.name;
            // The first new letter may be A or I, so the test reads which one was chosen.
            Assert.Contains(target, new[] { "A", "I" });
            Assert.Empty(first.GetDistractors());
            Answer(letter, first, Right);
            Assert.Equal(1f, PlayerKnowledge.GetItemKnowledge(target));

            Trial second = letter.GetNextTrial();
            Assert.Equal(target, second.firstTarget.name);
            Assert.Equal(new[] { "E" }, Names(second.GetDistractors()));
            Answer(letter, second, Wrong);
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge(target));

            Trial third = letter.GetNextTrial();
            Assert.Equal(target, third.firstTarget.name);
            Assert.Equal(1, third.tryCount);
            Answer(letter, third, Right);
            // Three more trials end the level after the three answered by hand.
            Assert.Equal(3, Play(letter, Right).Count);

            // LetterSoundTest: each letter asked once among all of them; a right answer stores the letter as known
            // with its distractor count, a wrong one resets its knowledge.
            var test = Start<LetterSoundTestAdaptation>("Letters:LetterSounds");
            List<Trial> trials = Play(test, Right, Wrong, Right);
            Assert.Equal(new[] { "a", "i", "o", "s" }, Targets(trials).OrderBy(n => n));
            // Four items are the target and 3 distractors.
            Assert.All(trials, t => Assert.Equal(4, t.Items.Count));
            // That is why the first letter, answered right, is stored with knowledge 3 and a count
            // of 3.
            Assert.Equal(3f, PlayerKnowledge.GetItemKnowledge(trials[0].firstTarget.name));
            Assert.Equal(3, PlayerKnowledge.GetDistractorsCount(trials[0].firstTarget.name));
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge(trials[1].firstTarget.name));
        }

        [Fact]
        public void SetAdaptationsGiveTheirSetsInTurn()
        {
            // GroupedSets: the sets in order; a failed practice trial comes again.
            GameLevel fluency = GameLevels.Instance.GetLevel("Tests:FluencyTest").DeepCopy();
            fluency.adaptationSettings.practiceTrialsInBeginning = 1;
            var grouped = Start<GroupedSetsAdaptation>(fluency);
            List<Trial> trials = Play(grouped, Wrong, Right);
            // The wrong practice trial comes again with the same model, and only then comes the
            // next set.
            Assert.Equal(new[] { "Maitoa voi juoda.", "Maitoa voi juoda.", "Neliö on pyöreä." },
                trials.Select(t => t.Items.First(i => i.itemType == ItemType.MODEL).PlainText));
            Assert.Equal(new[] { true, true, false }, trials.Select(t => t.practiceTrial));
            Assert.Equal(new[] { "Oikein.", "Oikein.", "Väärin." }, Targets(trials));
            // The only wrong answer was on a practice trial, and the level still counts as passed.
            Assert.True(grouped.IsLevelPassed());

            // Category: the targets of one category among items of its distractor categories; a cancelled category
            // comes again, an answered one is done.
            var category = Start<CategoryAdaptation>("Quiz:Categories");
            trials = Play(category, Cancel, Wrong, Right);
            Assert.Equal(3, trials.Count);
            // The cancelled category keeps its instruction. The one after the answered category
            // does not.
            Assert.Equal(trials[0].TextInstruction, trials[1].TextInstruction);
            Assert.NotEqual(trials[1].TextInstruction, trials[2].TextInstruction);
            var animals = new[] { "kissa", "koira", "lehmä" };
            foreach (Trial trial in trials)
            {
                bool animalTrial = trial.TextInstruction == "Valitse eläimet.";
                // Each trial has two targets from its own category and two distractors from the
                // other one.
                Assert.Equal(2, trial.GetTargets().Count(i => animals.Contains(i.name) == animalTrial));
                Assert.Equal(2, trial.GetDistractors().Count(i => animals.Contains(i.name) != animalTrial));
            }

            // Story: one trial a page, a cancelled page again; StoryDemo: one trial a set; "--" is shown, not clicked.
            var content = new[] { "group:", "Kissa target=\"true\"", "--", "group:", "Koira target=\"true\"", "--" };
            GameLevel storyLevel = new GameLevel("StoryGame");
            content.ToList().ForEach(storyLevel.AddContentRawData);
            storyLevel.adaptationSettings.practiceTrialsInBeginning = 1;
            var story = Start<StoryAdaptation>(storyLevel);
            // Two pages less one practice page leaves 1 counted trial.
            Assert.Equal(1, story.GetTrialsLeft(false));
            // The cancelled page comes again. A wrong answer on it still goes on to the next page.
            Assert.Equal(new[] { "Kissa", "Kissa", "Koira" }, Targets(Play(story, Cancel, Wrong, Right)));

            GameLevel demoLevel = new GameLevel("StoryDemo");
            content.ToList().ForEach(demoLevel.AddContentRawData);
            trials = Play(Start<StoryDemoAdaptation>(demoLevel), Wrong, Right);
            Assert.Equal(new[] { "Kissa", "Koira" }, Targets(trials));
            Assert.All(trials, t => Assert.Equal(ItemType.MODEL, t.Items.Single(i => i.RichText == "--").itemType));

            // JoinDemo: a word and its parts a trial; the word comes again until it is answered right.
            trials = Play(Start<JoinDemoAdaptation>("Demos:JoinDemo"), Wrong, Right);
            Assert.Equal(new[] { "kala", "kala", "talo" }, Targets(trials));
            // The word comes first, then its parts.
            Assert.Equal(new[] { "kala", "ka", "la" }, Names(trials[0].Items));
        }

        [Fact]
        public void WordAndSentenceAdaptationsRetryAsTheirLevelsSay()
        {
            // WordForming: the word and its parts; a wrong word is tried once more, and still wrong comes at the end.
            var forming = Start<WordFormingAdaptation>("Words:WordForming1");
            List<Trial> trials = Play(forming, Wrong, Wrong, Right);
            // "kala" is tried twice in a row, with try counts 1 and 2. Still wrong, it goes after
            // "talo" and starts again at try 1.
            Assert.Equal(new[] { "kala", "kala", "talo", "kala" }, Targets(trials));
            Assert.Equal(new[] { 1, 2, 1, 1 }, trials.Select(t => t.tryCount));
            Assert.Equal(new[] { "ka", "la" }, trials[0].Items.Where(i => !i.isTarget).Select(i => i.name));

            // Sentence: a sentence a trial in order; a cancelled one comes again, a wrong one does not.
            trials = Play(Start<SentenceAdaptation>("Reading:Segmentation"), Cancel, Wrong);
            // Only the cancel repeats the first sentence. The wrong answer moves on.
            Assert.Equal(new[] { "Kissa istuu puussa.", "Kissa istuu puussa.", "Koira haukkuu." }, Targets(trials));

            // SentenceForming: the words, their distractors and the whole sentence; a wrong sentence is tried once more.
            trials = Play(Start<SentenceFormingAdaptation>("Reading:SentenceForming"), Wrong, Right);
            // The model item's name is the sentence's words joined by "|".
            Assert.Equal(new[] { "kissa|istuu|puussa", "kissa|istuu|puussa", "koira|haukkuu" },
                trials.Select(t => t.Items.Single(i => i.itemType == ItemType.MODEL).name));
            Assert.Equal(new[] { "kassa" }, Names(trials[0].GetDistractors()));
        }

        [Fact]
        public void MemoryAndPictureTasksEndAsTheirAnswersSay()
        {
            // MemorySpanTask: the span grows every second trial; two errors within a pair end the level, not passed.
            static int Span(Trial t) => t.Items.OfType<TrialItemWithOrder>().Count(i => i.correctOrder >= 0);
            var memory = Start<MemorySpanTaskAdaptation>("Tests:MemorySpan");
            List<Trial> trials = Play(memory, Right);
            // The span runs from 2 to 6, with two trials at each length.
            Assert.Equal(new[] { 2, 2, 3, 3, 4, 4, 5, 5, 6, 6 }, trials.Select(Span));
            Assert.True(memory.IsLevelPassed());
            memory = Start<MemorySpanTaskAdaptation>("Tests:MemorySpan");
            // Two wrong answers in the second pair, trials 3 and 4, end the level after 4 trials.
            Assert.Equal(4, Play(memory, Right, Right, Wrong, Wrong).Count);
            Assert.False(memory.IsLevelPassed());

            // PictureMatching: every word with its picture a trial; only a right answer counts down.
            var pictures = Start<PictureMatchingAdaptation>("Words:PictureMatching");
            Assert.Equal(4, pictures.GetTrialsLeft());
            Trial trial = pictures.GetNextTrial();
            Answer(pictures, trial, Wrong);
            // A wrong answer leaves the count at 4.
            Assert.Equal(4, pictures.GetTrialsLeft());
            Assert.All(trial.Items, i => Assert.Equal("graphics/picturematching/" + i.name, i.Image));
            Assert.Equal(new[] { "kissa", "kukka", "potta", "takki" }, Targets(Play(pictures, Right)).OrderBy(n => n));
            Assert.Equal(0, pictures.GetTrialsLeft());
            // No trial is given once none are left.
            Assert.Null(pictures.GetNextTrial());
        }

        [Fact]
        public void AuditoryAdaptationsFollowTheAnswers()
        {
            // AuditoryDetection: a fixed start, then the stimulus level that the answers so far point to.
            List<int> Levels(TrialResult result)
            {
                var detection = Start<AuditoryDetectionAdaptation>("Tests:AuditoryDetection");
                var levels = new List<int>();
                while (detection.GetTrialsLeft() > 0)
                {
                    Trial trial = detection.GetNextTrial();
                    // The stimulus level is read after the trial is made and before it is
                    // answered.
                    levels.Add(detection.stimulusLevel);
                    detection.GetTrialAdaptationParams(result);
                    Answer(detection, trial, result);
                }
                Assert.Null(detection.GetNextTrial());
                return levels;
            }
            List<int> heard = Levels(Right), missed = Levels(Wrong);
            // The first five levels are the same whatever the answers.
            Assert.Equal(new[] { 100, 100, 90, 75, 50 }, heard.Take(5));
            Assert.Equal(new[] { 100, 100, 90, 75, 50 }, missed.Take(5));
            // After that, a player who always hears is given lower levels than one who always
            // misses.
            Assert.All(heard.Skip(5).Zip(missed.Skip(5)), pair => Assert.True(pair.First < pair.Second));

            // AuditoryDuration: a word against a longer or shorter form of it; a right answer adds to the word's
            // knowledge, and every answer goes to the answer history of the player.
            var duration = Start<AuditoryDurationAdaptation>("Words:AuditoryDuration");
            List<Trial> trials = Play(duration, Right, Wrong, Right);
            Assert.Equal(6, trials.Count);
            // The distractor differs from the target by one letter, as in "tu-li" against
            // "tuu-li".
            Assert.All(trials, t => Assert.Equal(1, Math.Abs(t.firstTarget.name.Length - t.GetDistractors().Single().name.Length)));
            // The history holds all six answers: the three given, then Right for the remaining
            // trials.
            Assert.Equal(new[] { true, false, true, true, true, true }, AuditoryDurationAdaptation.GetAnswerHistory());
            // Five right answers among the six trials add up to 5 across the four words.
            Assert.Equal(5f, new[] { "tu-li", "tuu-li", "ka-la", "kaa-la" }.Sum(PlayerKnowledge.GetItemKnowledge));
        }

        [Fact]
        public void EkapeliAlkuAdaptationsReadSyllablesAndWords()
        {
            // Fluency: every syllable five times, never twice in a row, with the others as distractors; an answered
            // trial goes on either way, a cancelled one comes again.
            GameLevel level = GameLevels.Instance.GetLevel("Words:Fluency").DeepCopy();
            level.adaptationSettings.practiceTrialsInBeginning = 2;
            var fluency = Start<EkapeliAlkuFluencyAdaptation>(level);
            // Three syllables five times each make 15 trials, that is 2 practice and 13 counted.
            // The cancelled trial makes 16.
            Assert.Equal(13, fluency.GetTrialsLeft(false));
            List<Trial> trials = Play(fluency, Cancel, Wrong, Right);
            Assert.Equal(16, trials.Count);
            Assert.Equal(trials[0].getTexts(), trials[1].getTexts());
            List<string> asked = Targets(trials.Skip(1));
            Assert.All(asked.GroupBy(n => n), g => Assert.Equal(5, g.Count()));
            // No syllable is asked twice in a row.
            Assert.All(asked.Zip(asked.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
            Assert.All(trials, t => Assert.Equal(2, t.GetDistractors().Count));

            // Word: the words in turn with their own and made-up distractors; a right answer moves the player's word
            // index on and gives words of that length a distractor more, a wrong one a distractor less.
            var word = Start<EkapeliAlkuWordAdaptation>("Words:WordReading");
            Trial trial = word.GetNextTrial();
            Assert.Equal("kala", trial.firstTarget.name);
            Assert.Contains("kana", Names(trial.GetDistractors()));
            Assert.Equal(2, trial.GetDistractors().Count);
            Answer(word, trial, Right);
            var index = player.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex);
            Assert.Equal(1, index["words"]);

            trial = word.GetNextTrial();
            Assert.Equal("talo", trial.firstTarget.name);
            // A right answer on a four-letter word gives the next four-letter word one distractor
            // more, so 2 becomes 3. The wrong answer takes it back to 2.
            Assert.Equal(3, trial.GetDistractors().Count);
            Answer(word, trial, Wrong);
            trial = word.GetNextTrial();
            Assert.Equal("talo", trial.firstTarget.name);
            Assert.Equal(2, trial.GetDistractors().Count);
            Answer(word, trial, Right);
            Assert.Equal(3, Play(word, Right).Count);
            word.EndAdaptation(LevelResult.Passed);
            // Key 4 is the length of "kala" and "talo". The stored count is read after
            // EndAdaptation.
            Assert.Equal(3, player.progress.GetSetting<Dictionary<int, int>>(ProgressID.EkapeliAlkuWordAdaptationDistractorCount)[4]);
        }

        [Fact]
        public void DimensionAdaptationsAskByDimensionAndSaveTheirStateAtTheEnd()
        {
            // Dimension: a new player gets letters of the letter dimension; a wrong trial comes again; the known
            // percentages are saved at the level's end.
            var dimension = Start<DimensionAdaptation>("Letters:Letters2");
            List<Trial> trials = Play(dimension, Wrong, Right);
            Assert.Equal(10, trials.Count);
            Assert.Equal(trials[0].firstTarget.name, trials[1].firstTarget.name);
            Assert.Equal(1, trials[1].tryCount);
            Assert.All(trials, t => Assert.Contains(t.firstTarget.name, new[] { "a", "i", "s", "o" }));
            dimension.EndAdaptation(LevelResult.Passed);
            // EndAdaptation stores one state for the dimension adaptation.
            Assert.Single(player.analysisData.DimensionAdaptationStates);

            // GeneralDimension: letters of the shipped letter contents, never with their forbidden distractors; a
            // wrong trial comes again; Stop() at the level's end saves the state of every content type.
            var general = Start<GeneralDimensionAdaptation>("Letters:LetterContents");
            trials = Play(general, Wrong, Right);
            Assert.Equal(7, trials.Count);
            Assert.Equal(trials[0].firstTarget.name, trials[1].firstTarget.name);
            var letters = "a i s o u e l m t k n ä ö".Split(' ');
            // Every item shown, targets and distractors alike, is one of the shipped letters.
            Assert.All(trials, t => Assert.Subset(letters.ToHashSet(), Names(t.Items).ToHashSet()));
            general.EndAdaptation(LevelResult.Passed);
            // The general adaptation adds the second state, so index 1 is its own.
            Assert.Equal(2, player.analysisData.DimensionAdaptationStates.Count);
            short[] state = player.analysisData.DimensionAdaptationStates[1].dimensions;
            // There is one entry per ContentType value, indexed by the enum's int value.
            Assert.Equal(Enum.GetValues(typeof(ContentType)).Length, state.Length);
            // The known share is stored in hundredths and truncated, so 0.456 becomes 45.
            Assert.Equal((short)(general.GetPercentageKnown(ContentType.Letters) * 100), state[(int)ContentType.Letters]);
        }
    }
}
