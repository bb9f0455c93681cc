/*
 * Runs a word-recognition sequence in which each trial shows one target word from a loaded word
 * list together with distractor words, and the number of distractors adapts separately for each
 * word length. SetContent must fill the word list before any trial is requested. SetupAdaptation
 * then loads the letter case, the saved distractor counts, the saved list position under the
 * configured index name, and a recent word-accuracy rate taken from the mini logs.
 * GetNextTrialInternal builds each trial from the current position and may attach a demo through
 * GiveDemo. TrialFinished then tunes the distractor count, advances and saves the position and
 * counts trials down, and EndAdaptation stores the distractor counts.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using System;
using QuateVia.player;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation
{
    public class EkapeliAlkuWordAdaptation : AdaptationBase
    {

        /// <summary>
        /// Level parameter keys read in SetupAdaptation, each tagged with the type its value is
        /// read as.
        /// </summary>
        public enum AdaptationParams
        {
			[Template(typeof (string))] indexName,
            [Template(typeof (bool))] ContinueOnWrong,
            [Template(typeof (bool))] DemosEnabled,
            [Template(typeof (int))] maxDistractors
        }

        /// <summary>
        /// Filled only by SetContent; trial building indexes into it, so it must be non-empty
        /// before GetNextTrialInternal runs.
        /// </summary>
        IList<WordAdaptationWord> content;

        public ItemCase letterCaseSetting;

        int index = 0;
        /// <summary>
        /// Stays -1 until SetupAdaptation loads the trial count; TrialFinished only counts down
        /// while it is above zero.
        /// </summary>
        int trialsLeft = -1;
        /// <summary>
        /// The last built trial; TrialFinished reads its target length, so it must follow a
        /// GetNextTrialInternal call.
        /// </summary>
        Trial trial;

        bool continueOnWrong;

        /// <summary>
        /// Key into the saved per-name position dictionary, so different levels can keep separate
        /// positions in their word lists.
        /// </summary>
        private string indexName = "default";

        // Key = word length, value = distractor count
        Dictionary<int, int> distractorCount = new Dictionary<int, int>();

        /// <summary>
        /// Used for any word length that has no entry in distractorCount yet.
        /// </summary>
        public int defaultDistractorCount = 2;

        bool DemosEnabled;
        /// <summary>
        /// Fraction from 0 to 1 of recent word trials answered correctly, computed in
        /// SetupAdaptation and used by GiveDemo.
        /// </summary>
        float WordCorrectAnswerPercentage;

        /// <summary>
        /// Once this reaches 2, GetNextTrialInternal stops offering demos.
        /// </summary>
        int shownDemosOnThisLevel = 0;

        public EkapeliAlkuWordAdaptation()
        {
        }

        public override Trial GetNextTrialInternal()
        {
            // Past the end of the list the position is not wrapped; a random word is picked
            // instead, so a finished list keeps producing trials.
            int erencetVariation = index;
            if (erencetVariation >= content.Count)
            {
                erencetVariation = UnityEngine.Random.Range(0, content.Count);
            }

            string targetWord = content[erencetVariation].target;
            // Hyphens mark syllable breaks in the content, so they are removed before the word is
            // shown and before its length is used.
            string firstTarget = HandleCase(targetWord.Replace("-", String.Empty), letterCaseSetting);
            trial = new Trial();

            int wordlen = firstTarget.Length;
            int adaptationDistractors = defaultDistractorCount;
            // A failed TryGetValue sets the out value to 0, so the default has to be assigned
            // again.
            if (!distractorCount.TryGetValue(wordlen, out adaptationDistractors))
            {
                adaptationDistractors = defaultDistractorCount;
            }

            if (maxDistractors >= 0)
            {
                adaptationDistractors = Mathf.Min(adaptationDistractors, maxDistractors);
            }

            int doubleLetterDistractors = 0;
            // Uses the raw word, hyphens included. Outside the commented cases, 0 distractors
            // gives -35 and never adds one, while 4 or more gives at least 125 and always does,
            // since Random.Range(0, 100) returns 0 to 99.
            if (targetWord.Length > 1)
            {
                // 5% at 1 distractor
                // 45% at 2 distractors
                // 85% at 3 distractors
                int doublep = 5 + (adaptationDistractors - 1) * 40;
                if (UnityEngine.Random.Range(0, 100) < doublep)
                {
                    doubleLetterDistractors = 1;
                }
            }

            string[] distractors = FindDistractors(targetWord, adaptationDistractors, doubleLetterDistractors, content[erencetVariation].distractors);
            for (int i = 0; i < distractors.Length; i++)
            {
                 string dis = HandleCase(distractors[i].Replace("-", String.Empty), letterCaseSetting);
                 TrialItem dt = new TrialItem(dis, dis);
                 trial.AddItem(dt);
            }

            // A distractor equal to the target is only logged; the trial is still built with both
            // items.
            if (trial.Contains(firstTarget))
            {
                Debug.LogError("Trial already contains " + firstTarget + " as distractor!");
            }

            TrialItem target = new TrialItem(firstTarget, firstTarget);
            target.isTarget = true;
            target.InitItemSound(true);

            // The target is added after all distractors, so the shuffle is what hides its
            // position.
            trial.AddItem(target);
            trial.Items.Shuffle();

            // The demo check uses the hyphen-stripped length, but GiveDemo receives the hyphenated
            // word so it can split syllables.
            if (DemosEnabled && firstTarget.Length > 1 && shownDemosOnThisLevel < 2)
            {
                GiveDemo(targetWord);
            }

            return trial;
        }

        /// <summary>
        /// Fills up to dcount distractors, first from the word's own listed distractors and then
        /// from the generator for the remainder.
        /// </summary>
        private string[] FindDistractors(string word, int dcount, int doubleLetterDistractors, string[] ForcedDistractors)
        {
            List<string> returns = new List<string>();
            if (ForcedDistractors != null)
            {
                // Shuffles the array in place, which also reorders the stored content entry, so a
                // different subset is taken each time the word appears.
                ForcedDistractors.Shuffle();
                int max = dcount;
                // Stops at dcount even if more forced distractors exist; with 5 listed and dcount
                // 2, only the first 2 after shuffling are used.
                for (int i = 0; returns.Count < max && i < ForcedDistractors.Length; i++)
                {
                    returns.Add(ForcedDistractors[i].Replace("-", String.Empty));
                }
            }

            int distractorsLeft = dcount - returns.Count;
            if (distractorsLeft > 0)
            {
                // Already chosen distractors are passed along, so the generator receives what is
                // already in the trial.
                string[] ds = dimension.FinnishWordDistractorGenerator.GetRandomDistractors(word.Replace("-", String.Empty), distractorsLeft, doubleLetterDistractors, returns.ToArray()); 
                returns.AddRange(ds);
            }

            return returns.ToArray();
        }

        /// <summary>
        /// Returns false as soon as any letter has a knowledge value below 4 in both its lower- and
        /// upper-case forms; non-letters are ignored and an empty string returns true.
        /// </summary>
        private bool KnowsLetters(string p)
        {
            for (int i = 0; i < p.Length; i++)
            {
                string p2 = p.Substring(i, 1);
                if (Char.IsLetter(p, i))
                {
                    float kn = Mathf.Max(PlayerKnowledge.GetItemKnowledge(p2.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(p2.ToUpperInvariant()));
                    
                    if (kn < 4)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether the current trial gets a demo and, if so, builds it as the whole word
        /// followed by its syllables or letters.
        /// </summary>
        private void GiveDemo(string word)
        {
            bool giveDemoOnCurrentTrial = false;

            // The first 15 positions always get a demo, and positions below 30 that are divisible
            // by 3 get one too.
            if (index < 15)
            {
                giveDemoOnCurrentTrial = true;
            }

            if (index < 30 && index % 3 == 0)
            {
                giveDemoOnCurrentTrial = true;
            }

            float correctPercentageIncrease = 0.0f;

            // Lower accuracy and earlier positions raise the chance. For example, with 0.6
            // accuracy at index 20 the chance is 1 - 0.6 - 0.1 - 0.04 = 0.26, and at high accuracy
            // the value can go negative, giving no chance.
            correctPercentageIncrease = (1.0f - WordCorrectAnswerPercentage) - 0.1f - (index * 0.002f);


            if (UnityEngine.Random.Range(0f, 1f) < correctPercentageIncrease)
            {
                giveDemoOnCurrentTrial = true;
            }


            if (giveDemoOnCurrentTrial)
            {
                shownDemosOnThisLevel++;
                string demoWord = null;

                // Early demos show the target itself; later ones show a similar word so the player
                // is not handed the answer.
                if (index < 15)
                {
                    demoWord = HandleCase(word, letterCaseSetting);
                }
                else
                {
                    List<WordAdaptationWord> closestWords = new List<WordAdaptationWord>(content);
                    // Other words of the same length score 1000 minus their edit distance and all
                    // other words score 0, and returning B minus A sorts higher scores first, so
                    // the nearest same-length words lead the list.
                    closestWords.Sort(new Comparison<WordAdaptationWord>(delegate (WordAdaptationWord a, WordAdaptationWord b)
                    {
                        int distanceA = 0;
                        // Compares against the hyphenated word, so lengths and distances include
                        // hyphens on both sides.
                        if (a.target.Length == word.Length && a.target != word)
                        {
                            
                            int distance = LevenshteinDistance(a.target, word);
                            distanceA = 1000 - distance;
                        }
                        int distanceB = 0;
                        if (b.target.Length == word.Length && b.target != word)
                        {
                            
                            int distance = LevenshteinDistance(b.target, word);
                            distanceB = 1000 - distance;
                        }
                        return -distanceA + distanceB;
                    }));

                    // Picks at random among the first six sorted words, or fewer if the list is
                    // shorter.
                    demoWord = HandleCase(closestWords[UnityEngine.Random.Range(0, Mathf.Min(closestWords.Count, 6))].target, letterCaseSetting);
                }

                Trial m_Demo = new Trial();
                trial.demo = m_Demo;

                // The first demo item is the whole word without hyphens, marked as target.
                TrialItem dt = new TrialItem(demoWord.Replace("-", String.Empty), demoWord.Replace("-", String.Empty));
                dt.InitItemSound(true);

                dt.isTarget = true;
                trial.demo.AddItem(dt);
             

                // Hyphenated words are split into syllables; otherwise each character becomes its
                // own demo item.
                if (demoWord.Contains("-"))
                {
                    string[] demoitems = demoWord.Split('-');
                    foreach (string s in demoitems)
                    {
                        TrialItem dti = new TrialItem(s, s);
                        dti.InitItemSound(true);
                        m_Demo.AddItem(dti);

                    }
                }
                else
                {

                    for (int i = 0; i < demoWord.Length; i++)
                    {
                        string p2 = demoWord.Substring(i, 1);
                        TrialItem dti = new TrialItem(p2, p2);
                        dti.InitItemSound(true);
                        m_Demo.AddItem(dti);
                    }
                }
            }

        }

        /// <summary>
        /// Standard dynamic-programming edit distance: d[i, j] is the cost of turning the first i
        /// characters of s into the first j of t, using insertions, deletions and substitutions.
        /// For example, "talo" and "tali" give 1.
        /// </summary>
        public static int LevenshteinDistance(string s, string t)
        {
            // A null or empty side costs the full length of the other string.
            if (string.IsNullOrEmpty(s))
            {
                return string.IsNullOrEmpty(t) ? 0 : t.Length;
            }

            if (string.IsNullOrEmpty(t))
            {
                return s.Length;
            }

            int n = s.Length;
            int m = t.Length;
            int[,] d = new int[n + 1, m + 1];

            int i = 0;
            while (i <= n)
            {
                // The first column and first row are the costs of deleting or inserting every
                // character up to that point.
                d[i, 0] = i++;
            }

            int j = 1;
            while (j <= m)
            {
                d[0, j] = j++;
            }

            for (i = 1; i <= n; i++)
            {
                for (j = 1; j <= m; j++)
                {
                    int cost = (t[j - 1] == s[i - 1]) ? 0 : 1;

                    int da = d[i - 1, j];
                    int db = d[i, j - 1];
                    int dc = d[i - 1, j - 1];
                    // Takes the cheapest of deletion, insertion, or a match or substitution from
                    // the diagonal.
                    d[i, j] = Math.Min(Math.Min(da + 1, db + 1), dc + cost);
                }
            }

            return d[n, m];
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetupAdaptation()
        {
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            // The case setting is read here and applied to every word shown afterwards.
            letterCaseSetting = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();

            distractorCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, new Dictionary<int, int>());
            // Stays null when nothing has been saved yet; index then stays 0 below.
            Dictionary<string, int> indexes = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);

            continueOnWrong = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.ContinueOnWrong, false);
            DemosEnabled = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.DemosEnabled, false);
            MaxDistractors = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.maxDistractors, 3);
            indexName = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.indexName, indexName);
            index = 0;
            if (indexes != null)
            {
                // A missing name leaves index at 0, because TryGetValue writes the default on
                // failure.
                indexes.TryGetValue(indexName, out index);
            }

            List<ProtoMiniLog> miniLogs = QuateVia.player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            int trialCount = 0;
            int correctTrialCount = 0;
            int checkTrialsCount = 20;
            // Walks logs and trials from newest to oldest, counting only trials whose target is
            // longer than one character.
            for (int m = miniLogs.Count - 1; m >= 0; m--)
            {
                ProtoMiniLog miniLog = miniLogs[m];
                // loop from end (latest are there)
                for (int i = miniLog.trials.Count-1; i >= 0; i--)
                {
                    ProtoMiniLogTrial trial = miniLog.trials[i];
                    
                    if (trial != null && trial.target != null && trial.target.Length > 1) // Only words are used for this adaptation
                    {
                        if (trial.answerWasCorrect) {  correctTrialCount++; }
                        trialCount++;

                        // Breaks only once the count exceeds 20, so up to 21 word trials are
                        // counted.
                        if (trialCount>checkTrialsCount) { break; }
                    }
                }
                if (trialCount > checkTrialsCount) { break; }
            }
            // if there is not enough data, missing trials count as wrong
            if (trialCount < checkTrialsCount) { trialCount = checkTrialsCount; }
            WordCorrectAnswerPercentage = correctTrialCount / (float)trialCount;
        }

        public override void EndAdaptation(QuateVia.ingame.LevelResult levelResult)
        {
            // Distractor counts are saved only here, with a lower save priority, whereas the
            // position is saved after every advancing trial.
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, distractorCount, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public override void TrialFinished(QuateVia.ingame.TrialResult trialResult, int answerClickedTimes)
        {
            // Canceled trials change nothing, including distractor counts, position and trials
            // left.
            if (trialResult == TrialResult.Canceled)
            {
                return;
            }
            int newCount;
            // The count is keyed by the target's plain-text length, matching the stripped length
            // used when building the trial.
            if (!distractorCount.TryGetValue(trial.firstTarget.PlainText.Length, out newCount))
            {
                newCount = defaultDistractorCount;
            }
            // Correct on the first try adds one distractor up to MaxDistractors; anything else
            // removes one, down to a floor of 1. For example, a count of 2 becomes 3 after a
            // first-try success and 1 after a miss.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                newCount++;
                if (newCount > MaxDistractors)
                {
                    newCount = MaxDistractors;
                }
            }
            else
            {
                newCount--;
                if (newCount < 1)
                {
                    newCount = 1;
                }
            }
            distractorCount[trial.firstTarget.PlainText.Length] = newCount;
            // The position advances only on a first-try success unless ContinueOnWrong is set, so
            // a missed word is shown again next.
            if (trialResult == TrialResult.CorrectOnFirst || continueOnWrong)
            {
                index++;
                // Reloads the saved dictionary so positions stored under other index names are
                // kept when this one is written.
                Dictionary<string, int> indexes = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);
                if (indexes == null)
                {
                    indexes = new Dictionary<string, int>();
                }
                indexes[indexName] = index;
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex, indexes, DataChangeImportance.Normal);
            }

            // A count that is already 0 or below is left as it is.
            if (trialsLeft > 0)
            {
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        trialsLeft--;
                    }
                }
                else
                { 
                    trialsLeft--;
                }
            }
        }

        /// <summary>
        /// Each line is a target followed by optional comma-separated distractors, all trimmed. For
        /// example, "ta-lo, ka-lo, sa-lo" gives target "ta-lo" and distractors "ka-lo" and "sa-lo";
        /// a line without commas leaves distractors null.
        /// </summary>
        public override void SetContent(IList<string> contentIn)
        {
            content = new WordAdaptationWord[contentIn.Count];
            for (int i = 0; i < contentIn.Count; i++)
            {
                var split = contentIn[i].Split(',');
                content[i] = new WordAdaptationWord();
                content[i].target = split[0].Trim();
                if (split.Length > 1)
                {
                    content[i].distractors = new string[split.Length - 1];
                    for (int j = 0; j < content[i].distractors.Length; j++)
                    {
                        content[i].distractors[j] = split[j + 1].Trim();
                    }
                }
            }
        }


        /// <summary>
        /// One list entry: the target word and, if the content line listed any, its own
        /// distractors, with hyphens kept.
        /// </summary>
        public class WordAdaptationWord
        {
            public string target;
            public string[] distractors;
        }

    }
}
