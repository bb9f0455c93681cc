/*
 * Builds letter-recognition trials for one player, keeps per-letter knowledge in step with
 * answers, and reports the letters newly learned in the level. SetupAdaptation reads the level
 * settings first. SetContent then fills the letter table, choosing upper or lower case when the
 * player's setting is ALL, and loads the distractor probabilities. After that,
 * GetNextTrialInternal and TrialFinished alternate once per trial, while PlayerSelectedAnswer
 * writes knowledge changes both to the player and to the cached values that trial generation
 * reads. Repeated and queued trials come before new ones: hard trials target unknown letters and
 * easy trials target known ones.
 */
using QuateVia;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Adaptation for showing player letters. uses LetterAdaptationItem, which 
    /// will contain all letters user has
    /// </summary>
    public class LetterAdaptation : AdaptationBase
    {

        public enum AdaptationParams
        {
            [Template(typeof(string))]
            distractorProbabilityFile,
        }

        // Maximum number of learning items.
        const int ConcurrentLearningCount = 2;

        /// <summary>
        /// Letter table keyed by the case-adjusted letter text. Each entry caches that letter's
        /// knowledge, which trial generation and isKnown read.
        /// </summary>
        private Dictionary<string, LetterAdaptationItem> letters = new Dictionary<string, LetterAdaptationItem>();
        /// <summary>
        /// First-attempt results from multi-item trials only, read by GetCorrectPercent.
        /// </summary>
        private List<TrialResult> results = new List<TrialResult>();
        /// <summary>
        /// Trials queued by GiveHardTrial for a barely known target; these are served before any
        /// new trial is generated.
        /// </summary>
        private Queue<Trial> waitingTrials = new Queue<Trial>();
        /// <summary>
        /// Set by TrialFinished when the last trial was canceled or not answered correctly on the
        /// first try; the next call then replays previousTrial.
        /// </summary>
        private bool repeatTrial = false;
        private Trial previousTrial = null;
        private int playerSelectedAnswerCalled = 0;
        private TargetSelector targetSelector = new TargetSelector();
        private Trial currentTrial = null;
        private string distractorProbabilityFile = null;
        /// <summary>
        /// Counts down in TrialFinished only while it is positive.
        /// </summary>
        private int trialsLeft = -1;
        private bool testMode = false;
        private ItemCase letterCaseSetting = ItemCase.UNDEFINED;
        /// <summary>
        /// Static, so it outlives this instance and lets the next level detect a change of letter
        /// case.
        /// </summary>
        private static ItemCase previousLetterCaseSetting = ItemCase.UNDEFINED;
        /// <summary>
        /// Knowledge at or above this value is the first condition for a letter to count as known.
        /// </summary>
        public static float knownLimit = 4f;
        private System.Random rand = new System.Random();
        bool givenAnswerToTrial = false;

        public bool TestMode
        {
            get
            {
                return testMode;
            }
            // A true value seeds the generator with a fixed number so target selection repeats
            // from run to run; test mode also skips loading target sounds in GenerateTrial.
            set
            {
                if (value)
                {
                    rand = new System.Random(54326234);
                }
                else
                {
                    rand = new System.Random();
                }
                testMode = value;
            }
        }

        /// <summary>
        /// Starts at -1 and is incremented after each returned trial; it is compared with
        /// predictedTrialCount to detect the last trial.
        /// </summary>
        private int trialCount = -1;

        private WordChecker wordchecker = new WordChecker();

        // no unknown letters left to learn
        public bool playedThrough { get; private set; }

        /// <summary>
        /// Runs before SetContent, because SetContent depends on letterCaseSetting and on the
        /// distractor file name read here.
        /// </summary>
        public override void SetupAdaptation()
        {
            // 1. Read params from level settings
            distractorProbabilityFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.distractorProbabilityFile, distractorProbabilityFile);
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            // 2. Read params from player progress
            letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }

        /// <summary>
        /// Reports a letter only if it is known now and was not known when SetContent ran. When the
        /// player's case setting is ALL, a letter whose other case is already known is also left
        /// out, so a letter is not announced twice in both cases.
        /// </summary>
        public override void EndAdaptation(LevelResult levelResult)
        {
            base.EndAdaptation(levelResult);
            bool somethingNew = false;
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                LetterAdaptationItem item = pair.Value;
                if (isKnown(item) && !item.initiallyKnown)
                {
                    if (!KnownInOtherCase(item.item.RichText) || PlayerHandler.CurrentPlayer.progress.GetLetterCase() != ItemCase.ALL){
                        LearnedLettersScreen.newLetters.Add(item.item.RichText);
                        somethingNew = true;
                    }
                }
            }

            if (somethingNew)
            {
                GameHandler.Instance.QueueModule(SceneName.LearnedLettersScitoonScreen);
            }
        }

        /// <summary>
        /// A letter equal to its own uppercase form is treated as uppercase and checked against its
        /// lowercase form, and the other way round. Only stored knowledge is compared with
        /// knownLimit; the distractor history that isKnown also uses is not checked here.
        /// </summary>
        private bool KnownInOtherCase(string letter){
            string otherCaseLetter;
            if (letter.ToUpperInvariant().Equals(letter)){
                otherCaseLetter = letter.ToLowerInvariant();
            } else {
                otherCaseLetter = letter.ToUpperInvariant();
            }
            return PlayerKnowledge.GetItemKnowledge(otherCaseLetter) >= knownLimit;
        }

        /// <summary>
        /// Letters contained in the player's name are added first, so they get lower indices and
        /// win ties in ItemComparer. initiallyKnown is fixed here, once all letters are in the
        /// table, for EndAdaptation to compare against later.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            string playerName = null;
            if(PlayerHandler.CurrentPlayer != null && !String.IsNullOrEmpty(PlayerHandler.CurrentPlayer.playerName))
            {
                playerName = PlayerHandler.CurrentPlayer.playerName;
            }

            List<TrialItem> homonyms = new List<TrialItem>();
            List<TrialItem> itemsNotStartingWithName = new List<TrialItem>();

            if (content != null)
            {
                IList<TrialItem> parsedItems = ParseItemList(content);

                // With case ALL, one case is chosen per level from how many content letters the
                // player knows in each case.
                if (letterCaseSetting == ItemCase.ALL){
                    int knownLower = 0;
                    int knownUpper = 0;
                    foreach (TrialItem item in parsedItems){
                        if (PlayerKnowledge.GetItemKnowledge(item.RichText.ToUpperInvariant()) >= knownLimit){
                            knownUpper++;
                        }
                        if (PlayerKnowledge.GetItemKnowledge(item.RichText.ToLowerInvariant()) >= knownLimit){
                            knownLower++;
                        }
                    }
                    
                    // Example: with 8 uppercase and 4 lowercase letters known, 8-4=4 is at least 3
                    // and 8 is more than 5, so lowercase is practised. If every uppercase letter
                    // is known but that rule does not apply, the case is a coin flip; otherwise
                    // uppercase is used.
                    if (knownUpper - knownLower >= 3 && knownUpper > 5){
                        letterCaseSetting = ItemCase.LOWER_CASE;
                    } else if (knownUpper == parsedItems.Count){
                        // fair chance
                        if (UnityEngine.Random.value < 0.5f){
                            letterCaseSetting = ItemCase.UPPER_CASE;
                        } else {
                            letterCaseSetting = ItemCase.LOWER_CASE;
                        }
                    } else {
                        letterCaseSetting = ItemCase.UPPER_CASE;
                    }

                    // The case-specific instruction sound replaces the normal one only when the
                    // case differs from the one used in the previous level. The first level after
                    // start-up has UNDEFINED as its previous case, so it keeps the normal
                    // instruction.
                    if (previousLetterCaseSetting != ItemCase.UNDEFINED && previousLetterCaseSetting != letterCaseSetting){
                        if (letterCaseSetting == ItemCase.LOWER_CASE){
                            overrideInstructionSound = "sound/lowercase_instruction";
                        } else if (letterCaseSetting == ItemCase.UPPER_CASE){
                            overrideInstructionSound = "sound/uppercase_instruction";
                        }
                    }
                    LearnedLettersScreen.letterCaseSetting = letterCaseSetting;
                    previousLetterCaseSetting = letterCaseSetting;
                } 
     
                foreach (TrialItem item in parsedItems)
                {
                    // This is a substring test on the lowercased name: for a player named "Ella",
                    // the letters e, l and a land in homonyms.
                    if (playerName != null && playerName.ToLowerInvariant().Contains(item.RichText.ToLowerInvariant()))
                    {
                        homonyms.Add(item.Clone());
                    }
                    else
                    {
                        itemsNotStartingWithName.Add(item.Clone());
                    }
                }
            }

            AddContent(homonyms);
            AddContent(itemsNotStartingWithName);

            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                pair.Value.initiallyKnown = isKnown(pair.Value);
            }

            if (distractorProbabilityFile != null)
            {
                string text = ResourceList.Instance.GetText(distractorProbabilityFile);
                if (!string.IsNullOrEmpty(text))
                {
                    using (TextReader reader = new StringReader(text))
                    {
                        string line;
                        // Each line is expected as "letterA,letterB,probability". Lines that split
                        // into any other number of parts are skipped, and a third field that is
                        // not a number makes float.Parse throw. A pair is kept only when letterA
                        // is in the table, and it is added to letterA's distractor queue.
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            var parts = line.Split(',');
                            if (parts.Length != 3)
                            {
                                continue;
                            }
                            string letterAFromFile = HandleCase(parts[0], letterCaseSetting);
                            string letterBFromFile = HandleCase(parts[1], letterCaseSetting);
                            float probability = float.Parse(parts[2], CultureInfo.InvariantCulture.NumberFormat);
                            LetterAdaptationItem letterA;
                            if (letters.TryGetValue(letterAFromFile, out letterA))
                            {
                                var d = new LetterAdaptationItemDistractor();
                                d.letter = letterBFromFile;
                                d.probability = probability;
                                letterA.distractorQueue.Add(d);
                            }
                        }
                    }
                    foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
                    {
                        // DistractorComparer sorts ascending, so each queue runs from lowest to
                        // highest probability; GenerateTrial walks it from one end or the other
                        // depending on knowledge.
                        pair.Value.distractorQueue.Sort(new DistractorComparer());
                    }
                }
                else
                {
                    Debug.LogError("Letter adaptation set up to distractor file \"" + distractorProbabilityFile + "\" but it was not found.");
                }
            }
        }

        private void AddContent(List<TrialItem> newLetters)
        {
            foreach (var item in newLetters)
            {
                var li = new LetterAdaptationItem();
                item.RichText = HandleCase(item.RichText, letterCaseSetting);
                item.name = item.RichText;
                li.item = item;
                // Index is the insertion order, which ItemComparer uses to break ties.
                li.index = letters.Count;
                li.knowledge = PlayerKnowledge.GetItemKnowledge(item.RichText);
                letters[HandleCase(item.RichText, letterCaseSetting)] = li;
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        /// <summary>
        /// Order of choice: a replay of the previous trial if repeatTrial is set, then a queued
        /// trial, then the last-trial rule, then the preferred difficulty.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            // 1. Set next trial
            if (repeatTrial)
            {
                // tryCount is raised on the stored copy before cloning, so the replayed trial has
                // tryCount above 0. That makes PlayerSelectedAnswer ignore it and TrialFinished
                // leave it out of results.
                previousTrial.tryCount = previousTrial.tryCount + 1;
                currentTrial = previousTrial.Clone();
            }
            else
            {
                currentTrial = null;
                if (waitingTrials.Count != 0)
                {
                    currentTrial = waitingTrials.Dequeue();
                    givenAnswerToTrial = false;
                }
                if (currentTrial == null)
                {
                    // Once trialCount reaches the predicted count, every further new trial is a
                    // super-easy one with exactly one distractor.
                    if (trialCount >= predictedTrialCount && predictedTrialCount > 0)
                    {
                        // last trial, so make it easy
                        currentTrial = GiveEasyTrial(true);
                    }
                    else
                    {
                        switch (PreferredTrialDifficulty)
                        {
                            case TrialDifficulty.DEFAULT:
                            default:
                                // Uses the last four recorded results. Example: 3 of 4 correct
                                // gives 0.75, which is not below 0.75, so a hard trial follows; 2
                                // of 4 gives 0.5 and an easy trial.
                                currentTrial = GetCorrectPercent(4) < 0.75f ? GiveEasyTrial() : GiveHardTrial();
                                break;
                            case TrialDifficulty.EASY:
                                currentTrial = GiveEasyTrial();
                                break;
                            case TrialDifficulty.HARD:
                                currentTrial = GiveHardTrial();
                                break;
                        }
                    }
                }
                // Stored before shuffling, so a replay starts from the unshuffled item order and
                // gets its own shuffle.
                previousTrial = currentTrial.Clone();
            }
            // 2. Shuffle trial items
            int retryCount = 50;
            // The items are shuffled once and then again while WordChecker flags the sequence of
            // texts, for up to 51 shuffles in all. If every order is flagged, the last shuffle is
            // kept.
            do {
                currentTrial.Items.Shuffle();
            } while (retryCount-- > 0 && wordchecker.IsInappropriate(currentTrial.getTexts()));

            trialCount++;
            return currentTrial;
        }

        /// <summary>
        /// Picks from the unknown letters with the highest knowledge, at most
        /// ConcurrentLearningCount of them, with ties going to the lower index. If targetSelector
        /// returns null, which happens at least when no unknown letter is left, an easy trial is
        /// built instead.
        /// </summary>
        private Trial GiveHardTrial(int forcedDistractorCount = 0)
        {
            List<LetterAdaptationItem> sortedLetters = new List<LetterAdaptationItem>();
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                sortedLetters.Add(pair.Value);
            }
            sortedLetters.Sort(new ItemComparer());

            List<LetterAdaptationItem> learningTargets = new List<LetterAdaptationItem>();
            foreach (var item in sortedLetters)
            {
                if (isKnown(item))
                {
                    continue;
                }
                learningTargets.Add(item);
                if (learningTargets.Count >= ConcurrentLearningCount)
                {
                    break;
                }
            }
            if (learningTargets.Count <= 0)
            {
                playedThrough = true;
            }
            LetterAdaptationItem target = targetSelector.GetTarget(learningTargets, rand);
            if (target == null)
            {
                return GiveEasyTrial();
            }
            // For a barely known target, the trial returned now uses its real knowledge, and a
            // follow-up trial with knowledge raised by 1 is queued. Example: with knowledge 0,
            // round(0*0)=0 gives a target-only trial now, and (0+1)^2=1 gives a one-distractor
            // trial next.
            if (target.knowledge < 1f)
            {
                waitingTrials.Enqueue(GenerateTrial(target, 1f, 1f, 0));
            }
            return GenerateTrial(target, 1f, 0f, forcedDistractorCount);
        }

        /// <summary>
        /// Reaching knownLimit is not enough if the letter was ever missed as a target. Example: 2
        /// misses give a threshold of (int)(2*2.5)+1=6, so at least 6 correct answers are needed.
        /// Then, for every other letter that has distractor data, appearances without being chosen
        /// must reach (int)(wrong*2.5)+1; one wrong pick needs 3 appearances without a pick. A
        /// letter never missed as a target counts as known from knowledge alone.
        /// </summary>
        private bool isKnown(LetterAdaptationItem target)
        {
            float knowledge = target.knowledge;
            if (knowledge >= knownLimit)
            {
                ProtoItemDistractorKnowledge idk = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(target.item.RichText);

                int wrongAnswersWhenChecked = idk.timesAppearedAsTarget - idk.timesCorrectAsTarget;

                if (wrongAnswersWhenChecked > 0)
                {
                    int distractorTimesThreshold = (int)(wrongAnswersWhenChecked * 2.5f) + 1;

                    if (idk.timesCorrectAsTarget < distractorTimesThreshold)
                    {
                        return false;
                    }

                    List<LetterAdaptationItem> possibleWrongAnswers = new List<LetterAdaptationItem>();
                    possibleWrongAnswers.AddRange(letters.Values);
                    possibleWrongAnswers.Remove(target);

                    foreach (LetterAdaptationItem item in possibleWrongAnswers)
                    {
                        ProtoDistractorData dd;
                        if (idk.distractorData.TryGetValue(item.item.RichText, out dd))
                        {
                            int wrongAnswersRight = dd.timesAppearedInAllTrials - dd.timesWronglySelected;

                            int wrongAnswersThreshold = (int)(dd.timesWronglySelected * 2.5f) + 1;

                            if (wrongAnswersRight < wrongAnswersThreshold)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The distractor count is min(4, round(knowledge² × multiplier)). Example: knowledge 1.8
        /// with multiplier 1 gives round(3.24)=3. A positive forcedDistractorCount replaces this
        /// value, and a positive maxDistractors caps it. givenAnswerToTrial is reset here so the
        /// new trial can record an answer.
        /// </summary>
        private Trial GenerateTrial(LetterAdaptationItem target, float distractorCountMultiplier, float knowledgeOffset = 0, int forcedDistractorCount = 0)
        {
            givenAnswerToTrial = false;
            float knowledge = target.knowledge + knowledgeOffset;
            int distractorCount = Math.Min(4, Mathf.RoundToInt(knowledge * knowledge * distractorCountMultiplier));
            if (forcedDistractorCount > 0)
            {
                distractorCount = forcedDistractorCount;
            }
            if (maxDistractors > 0)
            {
                distractorCount = Math.Min(maxDistractors, distractorCount);
            }
            Trial trial = new Trial();
            List<LetterAdaptationItem> otherItems = new List<LetterAdaptationItem>();
            otherItems.AddRange(letters.Values);
            otherItems.Remove(target);
            otherItems.Shuffle();

            ProtoItemDistractorKnowledge idk = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(target.item.RichText);

            // The first distractor is one the player has often chosen wrongly; the rest come from
            // the loop.
            if (distractorCount > 0)
            {
                AddHardDistractor(trial, idk);
            }
            for (int i = trial.Items.Count; i < distractorCount; i++)
            {
                bool newLetterAdded = false;
                int first = 0;
                int last = target.distractorQueue.Count;
                int direction = 1;
                // At knowledge 3 or more the probability queue is walked from its high end down;
                // below 3 it is walked from the low end up. Only letters that have never appeared
                // with this target in any trial are taken from it.
                if (knowledge >= 3)
                {
                    first = target.distractorQueue.Count - 1;
                    last = 0;
                    direction = -1;
                }
                if (idk.distractorData != null && target.distractorQueue.Count > 0)
                {
                    for (int j = first; direction > 0 ? j < last : j >= last; j += direction)
                    {
                        try
                        {
                            if (trial.Contains(target.distractorQueue[j].letter))
                            {
                                continue;
                            }
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            Debug.LogError("Distractor index " + j + " first " + first + " increase " + direction + " target " + target.item.name);
                            Debug.LogException(e);
                        }
                        ProtoDistractorData dd;
                        idk.distractorData.TryGetValue(target.distractorQueue[j].letter, out dd);
                        if (dd == null || dd.timesAppearedInAllTrials == 0)
                        {
                            newLetterAdded = true;
                            var tr = new TrialItem(target.distractorQueue[j].letter, target.distractorQueue[j].letter);
                            trial.AddItem(tr);
                        }
                        if (newLetterAdded)
                        {
                            break;
                        }
                    }
                }
                // When the queue offers nothing new, the next letter from the shuffled list is
                // added, skipping letters already in the trial (case-insensitive). The loop stops
                // early when that list runs out, so a trial can end up with fewer distractors than
                // planned.
                if (!newLetterAdded)
                { // No distractor chosen because we don't have enough bad distractors or there currently aren't any.
                    if (otherItems.Count == 0)
                    {
                        break;
                    }
                    for (int j = 0; j < otherItems.Count; j++)
                    {
                        bool alreadyInTrial = false;
                        for (int k = 0; k < trial.Items.Count; k++)
                        {
                            if (trial.Items[k].RichText.EqualsIgnoreCase(otherItems[j].item.RichText))
                            {
                                alreadyInTrial = true;
                                otherItems.RemoveAt(j);
                                j--;
                                break;
                            }
                        }
                        if (!alreadyInTrial)
                        {
                            var tr = otherItems[j].item.Clone();
                            otherItems.RemoveAt(j);
                            trial.AddItem(tr);
                            break;
                        }
                    }
                }
            }

            // The target is added last, after the distractors; its position is randomized later by
            // the shuffle in GetNextTrialInternal.
            var t = target.item.Clone();
            if (!testMode)
            {
                t.InitItemSound(true);
            }
            t.isTarget = true;
            trial.AddItem(t);
            return trial;
        }

        /// <summary>
        /// Adds a distractor that the child has selected a lot in trials that contain <paramref name="trial"/>'s target(s).
        /// </summary>
        /// <returns>Whether a distractor could be added.</returns>
        private bool AddHardDistractor(Trial trial, ProtoItemDistractorKnowledge idk)
        {
            // DistractorDifficultySorter orders the data ascending by 2×wrong picks − appearances.
            // One of the last three entries, or fewer if the list is shorter, is chosen at random.
            // Example: 3 wrong picks in 4 appearances scores 2, while 0 in 5 scores −5, so the
            // first is far more likely to be picked. Keys are case-adjusted before use.
            if (idk.distractorData != null)
            {
                var list = new List<KeyValuePair<string, ProtoDistractorData>>();
                foreach (KeyValuePair<string, ProtoDistractorData> item in idk.distractorData)
                {
                    if (trial.Contains(item.Key))
                    {
                        continue;
                    }
                    list.Add(item);
                }
                list.Sort(new DistractorDifficultySorter());
                if (list.Count == 0)
                {
                    return false;
                }
                // Choice between 0 and 2, if we have enough options.
                int randAddition = UnityEngine.Random.Range(0, Math.Min(3, list.Count));
                var data = list[list.Count - randAddition - 1];

                string key = HandleCase(data.Key, letterCaseSetting);
                var tr = new TrialItem(key, key);
                trial.AddItem(tr);
                return true;
            }
            return false;
        }

        private Trial GiveEasyTrial(bool superEasy = false)
        {
            int forcedDistractorCount = 0;
            if (superEasy)
            {
                forcedDistractorCount = 1;
            }
            // select known items
            List<LetterAdaptationItem> easyLetters = new List<LetterAdaptationItem>();
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                if (isKnown(pair.Value))
                {
                    easyLetters.Add(pair.Value);
                }
            }
            
            // With no known letter yet, the hard path is used but keeps the forced distractor
            // count, so a super-easy last trial still gets exactly one distractor.
            if (easyLetters.Count == 0){
                // can't find easy letters (first time learning etc.)
                return GiveHardTrial(forcedDistractorCount);
            }
            LetterAdaptationItem target = targetSelector.GetTarget(easyLetters, rand);
            // The multiplier 0.5 halves the squared knowledge. Example: knowledge 2.6 gives
            // round(6.76×0.5)=3 distractors instead of 4 at multiplier 1.
            return GenerateTrial(target, 0.5f, forcedDistractorCount: forcedDistractorCount);
        }

        /// <summary>
        /// Calculates correct trial amount
        /// </summary>
        /// <param name="lastTrialsToAccount">how many of the latest trials to account.
        /// For instance, 20 means that it will calculate correct amount from last 20 trials</param>
        /// <returns>Percentage of chosen</returns>
        private float GetCorrectPercent(int lastTrialsToAccount)
        {
            int total = 0, corrects = 0;
            // Walks back over at most lastTrialsToAccount of the newest results, counting only
            // CorrectOnFirst as correct.
            for (int i = results.Count - 1; i >= Math.Max(0, results.Count - lastTrialsToAccount); i--)
            {
                if (results[i] == TrialResult.CorrectOnFirst)
                {
                    corrects++;
                }
                total++;
            }

            return (float)corrects / total;
        }

        /// <summary>
        /// A canceled trial is replayed, and it is neither recorded nor counted. Any result other
        /// than CorrectOnFirst also causes a replay.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                repeatTrial = true;
                return;
            }
            // Replays and single-item trials are left out of results so they do not affect the
            // easy/hard choice.
            if (!repeatTrial && currentTrial.tryCount == 0 && currentTrial.Items.Count > 1)
            {
                results.Add(trialResult);
            }
            repeatTrial = trialResult != TrialResult.CorrectOnFirst;

            if (trialsLeft > 0)
            {
                // Here, trials are reduced left if we're not repeating this question
                // if property is set, we only take correct questions into account
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        trialsLeft -= 1;
                    }
                }
                else
                {
                    trialsLeft -= 1;
                }
            }
        }

        /// <summary>
        /// Knowledge is changed once per first attempt. givenAnswerToTrial blocks further calls
        /// until a new trial is generated or dequeued.
        /// </summary>
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            if (currentTrial.tryCount > 0)
            { // Analytics counters assume we don't handle knowledge for repeated trials (because of retries after wrong answers).
                return;
            }
            if (givenAnswerToTrial)
            { // Happens when player hits multiple keys or any other reason that lets Node trigger analytics too many times.
                return;
            }
            givenAnswerToTrial = true;

            AdjustReliability(ref reliabilityMultiplier, reactionTime);

            float newKnowledge;
            // The knowledge read here is the player's stored value for the selected item, not the
            // cached table value.
            if (wrongAnswersVisible.Count == 0 && PlayerKnowledge.GetItemKnowledge(selectedItem) < 1f)
            {
                // At start of trial, target is known to 0.
                // I.e. it's new, and there was no distractors -> full success (to get the star immediately).
                newKnowledge = 1f;
            }
            else
            {
                newKnowledge = CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
            }
           
            if (correct)
            {
                ProtoItemDistractorKnowledge idk = LetterKnowledge.GetItemKnowledge(selectedItem);
                // A correct answer from a letter that has been answered correctly every time it
                // was a target, at least once, gets an extra +1.
                if (idk.timesAppearedAsTarget == idk.timesCorrectAsTarget && idk.timesAppearedAsTarget >= 1)
                {
                    newKnowledge += 1f;
                }
            }

            // The same change goes to every visible correct item. On a wrong answer the selected
            // item also receives half of the computed change.
            for (int i = 0; i < correctAnswersVisible.Count; i++)
            {
                ChangeKnowledge(correctAnswersVisible[i], newKnowledge);
            }
            if (!correct)
            {
                ChangeKnowledge(selectedItem, newKnowledge * 0.5f);
            }

            // Brings the cached knowledge in the table back in line with PlayerKnowledge, so that
            // the next GenerateTrial and isKnown calls see the new values.
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                var li = pair.Value;
                if (li.item.RichText.EqualsIgnoreCase(selectedItem))
                {
                    li.knowledge = PlayerKnowledge.GetItemKnowledge(selectedItem);
                }
                foreach (string correctAnswer in correctAnswersVisible)
                {
                    if (li.item.RichText.EqualsIgnoreCase(correctAnswer))
                    {
                        li.knowledge = PlayerKnowledge.GetItemKnowledge(correctAnswer);
                    }
                }
            }

            // Distractor history is recorded only for trials with a single correct item and at
            // least one wrong one.
            if (correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0)
            {
                LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
            }

            playerSelectedAnswerCalled++;
        }

        /// <summary>
        /// This only exists so that we don't set known items to < 1 because we increased the knowledge of another known item.
        /// </summary>
        private void ChangeKnowledge(string letter, float knowledgeChange)
        {
            // Example: at 1.4 with a change of −0.8 the change is cut to −0.4, so the letter stops
            // at 1.0. A letter at or below 1 takes the full decrease.
            if (knowledgeChange < 0)
            {
                float currentKnowledge = PlayerKnowledge.GetItemKnowledge(letter);
                if (currentKnowledge > 1 && currentKnowledge + knowledgeChange < 1)
                {
                    knowledgeChange = -(currentKnowledge - 1);
                }
            }
            PlayerKnowledge.ChangeKnowledge(letter, knowledgeChange);
        }

        public void OnDestroy()
        {
            if (playerSelectedAnswerCalled == 0 && results.Count > 0)
            {
                Debug.LogError("Game module didn't call PlayerSelectedAnswer, but the adaptation expected it.");
            }
        }

        /// <summary>
        /// Sorts by stored knowledge in descending order, with ties going to the lower insertion
        /// index.
        /// </summary>
        private class ItemComparer : IComparer<LetterAdaptationItem>
        {
            public int Compare(LetterAdaptationItem item1, LetterAdaptationItem item2)
            {
                float c1 = PlayerKnowledge.GetItemKnowledge(item1.item.RichText);
                float c2 = PlayerKnowledge.GetItemKnowledge(item2.item.RichText);
                if (c1 < c2)
                {
                    return 1;
                }
                else if (c1 > c2)
                {
                    return -1;
                }
                return item1.index - item2.index;
            }
        }

        /// <summary>
        /// A higher score means the item was picked wrongly more often relative to how often it
        /// appeared. The sort is ascending, so the hardest distractors end up at the end of the
        /// list.
        /// </summary>
        public class DistractorDifficultySorter : IComparer<KeyValuePair<string, ProtoDistractorData>>
        {
            public int Compare(KeyValuePair<string, ProtoDistractorData> c1, KeyValuePair<string, ProtoDistractorData> c2)
            {
                int dif2 = c1.Value.timesWronglySelected * 2 - c1.Value.timesAppearedInAllTrials;
                int dif1 = c2.Value.timesWronglySelected * 2 - c2.Value.timesAppearedInAllTrials;
                return dif2.CompareTo(dif1);
            }
        }

        /// <summary>
        /// Sorts by probability in ascending order.
        /// </summary>
        private class DistractorComparer : IComparer<LetterAdaptationItemDistractor>
        {
            public int Compare(LetterAdaptationItemDistractor item1, LetterAdaptationItemDistractor item2)
            {
                float dif1 = item1.probability;
                float dif2 = item2.probability;
                if (dif1 > dif2)
                {
                    return 1;
                }
                else if (dif1 < dif2)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Uses isKnown, so distractor history counts as well as knowledge.
        /// </summary>
        public float getPercentKnown()
        {
            int known = 0;
            int total = 0;
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                total++;
                if (isKnown(pair.Value))
                {
                    known++;
                }
            }
            return (float)known / total;
        }
    }
}
