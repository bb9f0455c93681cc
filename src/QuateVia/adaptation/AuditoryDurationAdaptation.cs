using QuateVia.ingame;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adaptation {
    /// <summary>
    /// Trains words one at a time. Each trial shows one target word and one generated distractor.
    /// Targets come from a pool of TRAIN_N_WORDS_CONCURRENTLY words whose knowledge is below
    /// WORD_KNOWLEDGE_LIMIT.
    /// </summary>
    public class AuditoryDurationAdaptation : AdaptationBase {
        #region Fields

        // When do we consider the word as known
        private const float WORD_KNOWLEDGE_LIMIT = 5;

        // How many words we train concurrently
        private const int TRAIN_N_WORDS_CONCURRENTLY = 4;

        // How many clicks are saved to history
        public const int ANSWER_HISTORY_SIZE = 20;

        // To read the trial count from level settings
        private int trialsLeft = -1;

        // List for storing the most prominent words at the moment, we are going to train, these are the words to pick from typically
        private List<string> potentialWords = new List<string>();

        // List containing all the words
        private List<string> words;

        // Answer history contains correct answers as true and incorrect answers as false.
        private List<bool> answerHistory;

        // The pointer indicating where to add the next word from the total list of words, minimumWordIndex increases constantly until all possible words are added to potential words
        private int minimumWordIndex = 0;

        // Previously played word saved
        private string previousWord;

        // Currently played word saved
        private string currentWord;

        // Cache for storing knowledge values so that we don't have to read them again
        private Dictionary<string, float> knowledge = new Dictionary<string, float>();

        private ItemCase letterCaseSetting;

        #endregion Fields

        public AuditoryDurationAdaptation()
            : base() { }

        public override Trial GetNextTrialInternal() {
            // Find the potential words to train
            this.FindWordsToTrain();

            // Pick a random word from the potential words and if it is the same as the previous word, pick it again so we don't have the same word twice in a row
            this.currentWord = this.potentialWords[UnityEngine.Random.Range(0, this.potentialWords.Count)];
            // Only one re-pick is made, so the same word can still come twice in a row. With a
            // single distinct word in the pool it always does.
            if(this.previousWord != null && this.currentWord.Equals(this.previousWord)) {
                this.currentWord = this.potentialWords[UnityEngine.Random.Range(0, this.potentialWords.Count)];
            }
            this.previousWord = this.currentWord;

            // Hyphens are stripped only from the displayed text. currentWord keeps them and stays
            // the key for knowledge reads and updates.
            string fixedCase = HandleCase(this.currentWord.Replace("-", string.Empty), this.letterCaseSetting);

            Trial trial = new Trial();
            TrialItem targetItem = new TrialItem(fixedCase, fixedCase);
            targetItem.isTarget = true;
            targetItem.InitItemSound(true);
            trial.AddItem(targetItem);

            Debug.Log(" - picked word: " + this.currentWord + ", knowledge: " + PlayerKnowledge.GetItemKnowledge(this.currentWord));

            // The distractor is built from the displayed form, then cased the same way as the
            // target.
            string[] distractors = QuateVia.adaptation.dimension.FinnishWordDistractorGenerator.GetRandomDistractors(fixedCase, 1, 1);
            string distractor = AdaptationBase.HandleCase(distractors[0], this.letterCaseSetting);
            TrialItem distractorItem = new TrialItem(distractor, distractor);
            trial.AddItem(distractorItem);

            // The target was added first, so the shuffle is what keeps its position from giving
            // the answer away.
            trial.Items.Shuffle<TrialItem>();

            return trial;
        }

        /// <summary>
        /// Adds one word per loop pass until the pool holds TRAIN_N_WORDS_CONCURRENTLY words, so
        /// the loop always ends. If words is empty, indexing throws.
        /// </summary>
        private void FindWordsToTrain() {
            // check if there are enough words in the potential words array, fill it if not
            while(potentialWords.Count < TRAIN_N_WORDS_CONCURRENTLY) {
                // if we didn't find any words with knowledge below WORD_KNOWLEDGE_LIMIT we are going to pick random words instead
                bool foundSufficientKnowledge = false;
                // The scan resumes after the last word it added. Known words it passes over are
                // not revisited by later scans.
                for(int i = minimumWordIndex; i < words.Count; i++) {
                    string word = words[i];

                    // read the knowledge or cache it if it's not yet in it
                    float knowledgeLevel;
                    // Knowledge is read from PlayerKnowledge once per word. After that, the cache
                    // is only updated in TrialFinished.
                    if(!knowledge.TryGetValue(word, out knowledgeLevel)) {
                        knowledgeLevel = PlayerKnowledge.GetItemKnowledge(word);
                        knowledge[word] = knowledgeLevel;
                    }

                    // check if the word is a candidate to be added to the potential words array
                    if(knowledgeLevel < WORD_KNOWLEDGE_LIMIT && !potentialWords.Contains(word)) {
                        foundSufficientKnowledge = true;
                        potentialWords.Add(word);
                        minimumWordIndex = i + 1;
                        break;
                    }
                }

                // didn't find words with knowledge below WORD_KNOWLEDGE_LIMIT, pick a random word
                if(!foundSufficientKnowledge) {
                    // This fallback takes any word, known or not, with no duplicate check. A word
                    // can therefore sit in the pool twice and be picked more often.
                    potentialWords.Add(this.words[UnityEngine.Random.Range(0, this.words.Count)]);
                }
            }

            // Print all the potential words and their knowledge level
            Debug.Log("Potential words:");
            for(int j = 0; j < this.potentialWords.Count; j++) {
                Debug.Log(" - " + this.potentialWords[j] + ", knowledge: " + PlayerKnowledge.GetItemKnowledge(this.potentialWords[j]));
            }
        }

        /// <summary>
        /// Stays -1 until SetupAdaptation has read the level's trial count.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return this.trialsLeft;
        }

        /// <summary>
        /// Must run before SetContent, which appends to the list created here.
        /// </summary>
        public override void SetupAdaptation() {
            this.trialsLeft = this.levelSettings.adaptationSettings.trialCount;
            this.words = new List<string>();
            this.letterCaseSetting = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            this.answerHistory = GetAnswerHistory();
        }

        /// <summary>
        /// Keeps only the newest ANSWER_HISTORY_SIZE entries; the oldest are dropped from the
        /// front.
        /// </summary>
        public static List<bool> GetAnswerHistory() {
            List<bool> history = QuateVia.player.PlayerHandler.CurrentPlayer.progress
                .GetSetting(QuateVia.player.ProgressID.AuditoryDurationAnswerHistory, new List<bool>());

            while(history.Count > ANSWER_HISTORY_SIZE) {
                history.RemoveAt(0);
            }

            return history;
        }

        /// <summary>
        /// Returns the fraction of correct answers in 0..1, for example 15 true out of 20 gives
        /// 0.75. An empty history returns 0 instead of dividing by zero.
        /// </summary>
        public static float GetHistoricCorrectPercentage(List<bool> history) {
            int correct = 0;

            if(history.Count <= 0) {
                return 0f;
            }
            for(int i = 0; i < history.Count; i++) {
                if(history[i]) {
                    correct++;
                }
            }
            return (float)correct / (float)history.Count;
        }

        /// <summary>
        /// Oldest entries are dropped first. The whole list is then stored in the player's progress
        /// after every answered trial.
        /// </summary>
        private void UpdateAnswerHistory(bool correctAnswer) {
            // Clamp to the max history size
            while(this.answerHistory.Count > ANSWER_HISTORY_SIZE) {
                this.answerHistory.RemoveAt(0);
            }

            // Add current score to the history list
            this.answerHistory.Add(correctAnswer);

            // Save the history to the player's progress
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.AuditoryDurationAnswerHistory, this.answerHistory, QuateVia.player.DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public override void SetContent(IList<string> content) {
            // Add all the words to the words list
            for(int i = 0; i < content.Count; i++) {
                words.Add(content[i]);
            }
        }

        /// <summary>
        /// A canceled trial changes nothing: no history entry, no knowledge change and no trial
        /// count change.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            if(trialResult == QuateVia.ingame.TrialResult.Canceled) {
                // Trial interrupted, don't reduce the amount
                return;
            }

            if(trialResult == QuateVia.ingame.TrialResult.CorrectOnFirst) {
                this.UpdateAnswerHistory(true);

                // Increase the knowledge level of the player about the current word
                PlayerKnowledge.IncreaseItemKnowledge(this.currentWord, 1);

                // Update the knowledge in the cache dictionary as well
                float knowledgeLevel = PlayerKnowledge.GetItemKnowledge(this.currentWord);
                this.knowledge[this.currentWord] = knowledgeLevel;

                // Check if we've learned the word already, remove it if so so it won't be a candidate anymore
                if(knowledgeLevel >= WORD_KNOWLEDGE_LIMIT) {
                    // Removing the word lets the next FindWordsToTrain refill the pool from the
                    // rest of the list. Only one copy is removed if the fallback added it twice.
                    this.potentialWords.Remove(this.currentWord);
                }
            }
            else if(trialResult == QuateVia.ingame.TrialResult.Wrong) {
                this.UpdateAnswerHistory(false);
            }

            // trialsLeft never goes below zero here. Results other than CorrectOnFirst and Wrong
            // add no history entry, but still count when all trials count.
            if(this.trialsLeft > 0) {
                // Pick the trial settings:
                // True = trial ends automatically after the required amount of correct trials, trial doesn't end in wrong trials
                // False = trial ends automatically after the required amount of trials have been reached and ends on any result (correct or wrong)
                if(this.levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding == true) {
                    if(trialResult == QuateVia.ingame.TrialResult.CorrectOnFirst) {
                        this.trialsLeft--;
                    }
                }
                else {
                    this.trialsLeft--;
                }
            }
        }
    }
}
