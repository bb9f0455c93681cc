/*
 * Selects and serves letter, syllable and word trials for a level, choosing the content type from
 * how much of each the player knows and how well they perform, and repeating a failed trial a set
 * number of times. SetupAdaptation, or SetContent for inline lists, fills currentContents with one
 * Contents per ContentType and sets the activeContents flags. GetNextTrialInternal picks a type
 * through GetSuitableContents, asks that Contents for a trial and keeps it in previousTrial.
 * PlayerSelectedAnswer and TrialFinished then send results back to the same Contents, found
 * through activeContentsType. Stop writes the percentage known per type into the player's analysis
 * data and applies the dimension triggers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation;
using QuateVia.player;

namespace QuateVia.adaptation.generaldimension
{
    public class GeneralDimensionAdaptation : AdaptationBase, IDimensionAdaptation
    {
        public const string DEFAULT_LETTER_CONTENTS_FILE = "levels/letter_contents.txt";
        public const string DEFAULT_SYLLABLE_CONTENTS_FILE = "levels/syllable_contents.txt";
        public const string DEFAULT_WORD_CONTENTS_FILE = "levels/word_contents.txt";

        /// <summary>
        /// These are the keys SetupAdaptation reads through GetAdaptationParam. The Template
        /// attribute on each key names the type its value is read as.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            readOnly = 0,
            [Template(typeof(ContentType))]
            onlyContentsType = 1,
            [Template(typeof(string))]
            letterContentsFile = 2,
            [Template(typeof(int))]
            forceDistractors = 3,
            [Template(typeof(bool))]
			ignoreWeighedPerformance = 4,
            [Template(typeof(int))]
			forceRepeatsAfterFailure = 5,
            [Template(typeof(bool))]
            exactTrialCount = 6,
            [Template(typeof(bool))]
            highlightOnLastTry = 7
        }

        /// <summary>
        /// Non-custom contents are cached per player ID. The value stored is this instance's
        /// currentContents dictionary object itself, so after setup both names refer to the same
        /// dictionary.
        /// </summary>
        static Dictionary<long, Dictionary<ContentType, Contents>> playerContents = new Dictionary<long, Dictionary<ContentType, Contents>>();
        Dictionary<ContentType, Contents> currentContents = new Dictionary<ContentType, Contents>();
        /// <summary>
        /// GetNextTrialInternal and GetSuitableContents check only that a key exists here and that
        /// currentContents has an entry for it. ContainsContent also requires the value to be true.
        /// </summary>
        Dictionary<ContentType, bool> activeContents = new Dictionary<ContentType, bool>();
		/// <summary>
		/// TrialFinished counts this down. A negative trialCount in the settings becomes
		/// int.MaxValue, and zero makes GetNextTrialInternal return null.
		/// </summary>
		int trialsLeft;
        /// <summary>
        /// This is the repeat number of the trial currently shown, 0 on its first showing.
        /// TrialFinished sets repeatPreviousTrial, and the next GetNextTrialInternal call clears
        /// it.
        /// </summary>
        int repeatPreviousTrialCount = 0;
		bool repeatPreviousTrial = false;
        Trial previousTrial;
		bool highlightOnLastTry = false;
		/// <summary>
		/// This is the type of the last trial served. TrialFinished and PlayerSelectedAnswer send
		/// feedback to currentContents under this key.
		/// </summary>
		ContentType activeContentsType = ContentType.Undefined;
        ContentType onlyContentsType = ContentType.Undefined;
        bool exactTrialCount = false;

		bool readOnly = false;
        bool customContents = false;
        bool ignoreWeighedPerformance = false; //ignore weighed performance for content type adaptation & letter adaptation
        /// <summary>
        /// A failed trial is shown again up to this many times before it uses up a trial.
        /// </summary>
        int forceRepeatsAfterFailure = 1;
        TargetSelector targetSelector = new TargetSelector();

        public override void SetupAdaptation()
        {
            // This falls back to 6 when there are no settings or the value is not positive.
            // LetterContents turns it into maxItems - 1 distractors.
            int maxItems = 6;
            int forceDistractors = 0;
            if (levelSettings != null)
                maxItems = levelSettings.adaptationSettings.maxItems;
            if (maxItems <= 0)
                maxItems = 6;

            string letterContentsFile = null;
            // customContents is true only when a letterContentsFile parameter is given. Custom
            // contents are neither taken from nor stored in the per-player cache.
            customContents = false;
            if (levelSettings != null && levelSettings.adaptationSettings.HasAdaptationParams)
            {
                readOnly = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.readOnly, readOnly);
            	forceDistractors = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);
                onlyContentsType = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.onlyContentsType, ContentType.Undefined);
                letterContentsFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.letterContentsFile, (string)null);
                if (letterContentsFile != null)
                    customContents = true;
                ignoreWeighedPerformance = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.ignoreWeighedPerformance, ignoreWeighedPerformance);
				forceRepeatsAfterFailure = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
                exactTrialCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.exactTrialCount, exactTrialCount);
				highlightOnLastTry = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.highlightOnLastTry, highlightOnLastTry);
			}

			// The flags are seeded only when the dictionary is empty, so flags already set by
			// SetContent or by an earlier failed load stay as they are.
			if (activeContents.Count <= 0)
			{
				activeContents[ContentType.Letters] = true;
                activeContents[ContentType.Syllables] = true;
                activeContents[ContentType.Words] = true;
            }

            long playerId = QuateVia.player.PlayerHandler.CurrentPlayer.playerID;
            // Reusing the cached dictionary keeps the knowledge state already loaded for this
            // player. The loads below skip every type already present.
            if (!customContents && playerContents.ContainsKey(playerId))
                currentContents = playerContents[playerId];

			// This static limit is -1 when the player has no such progress setting.
			GeneralDimension.ItemKnowledgeLimit = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, -1);
            if (customContents)
            {
                // Custom letter contents always replace any existing letter entry.
                LetterContents letterDim = new LetterContents(letterContentsFile, maxItems, forceDistractors, targetSelector);
                currentContents[ContentType.Letters] = letterDim;
            }
            else if (activeContents.ContainsKey(ContentType.Letters) && activeContents[ContentType.Letters] && !currentContents.ContainsKey(ContentType.Letters))
            {
            	letterContentsFile = DEFAULT_LETTER_CONTENTS_FILE;
				if (QuateVia.ResourceList.Instance.Exists(letterContentsFile))
				{
					LetterContents letterDim = new LetterContents(letterContentsFile, maxItems, forceDistractors, targetSelector);
					currentContents[ContentType.Letters] = letterDim;
				}
				else
				{
					Debug.Log("No letter contents file found");
					activeContents[ContentType.Letters] = false;
				}
			}

			// Syllable contents are built from the letter contents. If letters did not load,
			// syllables are switched off even when the file exists, and the message still says no
			// file was found.
			if (activeContents.ContainsKey(ContentType.Syllables) && activeContents[ContentType.Syllables] && !currentContents.ContainsKey(ContentType.Syllables))
            {
                string syllableContentsFile = DEFAULT_SYLLABLE_CONTENTS_FILE;
                if (QuateVia.ResourceList.Instance.Exists(syllableContentsFile) && currentContents.ContainsKey(ContentType.Letters))
                {
                    SyllableContents dim = new SyllableContents(syllableContentsFile, currentContents[ContentType.Letters], targetSelector);
                    currentContents[ContentType.Syllables] = dim;
                }
                else
                {
                    Debug.Log("No syllable contents file found");
                    activeContents[ContentType.Syllables] = false;
                }
            }

			// Words follow the same rule as syllables: they need both the file and loaded letter
			// contents.
			if (activeContents.ContainsKey(ContentType.Words) && activeContents[ContentType.Words] && !currentContents.ContainsKey(ContentType.Words))
            {
                string wordContentsFile = DEFAULT_WORD_CONTENTS_FILE;
                if (QuateVia.ResourceList.Instance.Exists(wordContentsFile) && currentContents.ContainsKey(ContentType.Letters))
                {
                    WordContents dim = new WordContents(wordContentsFile, currentContents[ContentType.Letters], targetSelector);
                    currentContents[ContentType.Words] = dim;
                }
                else
                {
                    Debug.Log("No word contents file found");
					activeContents[ContentType.Words] = false;
                }
            }

            // The cache is filled only the first time for a player.
            if (!customContents && !playerContents.ContainsKey(playerId))
                playerContents[playerId] = currentContents;

			if (levelSettings != null)
				trialsLeft = levelSettings.adaptationSettings.trialCount;
			if (trialsLeft < 0) trialsLeft = int.MaxValue;
		}

		public override void SetContent(IList<string> content)
		{
			// The strings "Letters", "Syllables" and "Words" act as section headers, and the lines
			// after a header form that section, joined with newlines. For example, ["Letters","a
			// b","Syllables","ba"] gives letters "a b\n" and syllables "ba\n". Every type is
			// switched off first, so only the sections present become active.
			if (content == null || content.Count <= 0) return;

			int forceDistractors = 0;
			customContents = false;
			activeContents[ContentType.Letters] = false;
			activeContents[ContentType.Syllables] = false;
			activeContents[ContentType.Words] = false;

			if (levelSettings != null && levelSettings.adaptationSettings.HasAdaptationParams)
				forceDistractors = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);

			GeneralDimension.ItemKnowledgeLimit = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, -1);
			// The letter section ends at the Syllables header, or else at the Words header, or
			// else at the end of the list. If one of those headers comes before Letters, the range
			// is empty.
			if (content.Contains(ContentType.Letters.ToString()))
			{
				int letterIndex = content.IndexOf(ContentType.Letters.ToString());
				int syllablesIndex = content.IndexOf(ContentType.Syllables.ToString());
				if (syllablesIndex < 0)
					syllablesIndex = content.IndexOf(ContentType.Words.ToString());
				if (syllablesIndex < 0)
					syllablesIndex = content.Count;

				if (letterIndex >= 0)
				{
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
					for (int i = letterIndex + 1; i < syllablesIndex; i++)
					{
						var line = content[i];
                        sb.Append(line);
                        sb.Append("\n");
                    }
					// A null content name keeps loadContent away from the shared content cache.
					// The distractor generator is fixed at 5 here, and maxItems is not used.
					LetterDimension letterDim = new LetterDimension(ContentType.Letters, "Letters", sb.ToString(), null, RequirementType.knowsNothing, new LetterDistractorGenerator(5, forceDistractors), 3, false, targetSelector);
					LetterContents letterCont = new LetterContents(letterDim);
					activeContents[ContentType.Letters] = true;
					currentContents[ContentType.Letters] = letterCont;
				}
			}

			if (content.Contains(ContentType.Syllables.ToString()))
			{
				int syllablesIndex = content.IndexOf(ContentType.Syllables.ToString());
				int wordsIndex = content.IndexOf(ContentType.Words.ToString());
				if (wordsIndex < 0)
					wordsIndex = content.Count;

				if (syllablesIndex >= 0)
				{
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
					for (int i = syllablesIndex + 1; i < wordsIndex; i++)
					{
						var line = content[i];
                        sb.Append(line);
                        sb.Append("\n");
                    }

                    // GeneralDistractorGenerator(0) forces no count, so each item's distractor
                    // count adapts up to 4.
                    GeneralDimension dim = new GeneralDimension(ContentType.Syllables, sb.ToString(), (string)null, "Syllables", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector);
					SyllableContents syllablesCont = new SyllableContents(dim);
					activeContents[ContentType.Syllables] = true;
					currentContents[ContentType.Syllables] = syllablesCont;
				}
			}

			if (content.Contains(ContentType.Words.ToString()))
			{
				// The Words section always runs to the end of the list.
				int wordsIndex = content.IndexOf(ContentType.Words.ToString());
				int endIndex = content.Count;

				if (wordsIndex >= 0)
				{
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = wordsIndex + 1; i < endIndex; i++)
                    {
                        var line = content[i];
                        sb.Append(line);
                        sb.Append("\n");
                    }
                    GeneralDimension dim = new GeneralDimension(ContentType.Words, sb.ToString(), (string)null, "Words", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector);
					WordContents wordCont = new WordContents(dim);
					activeContents[ContentType.Words] = true;
					currentContents[ContentType.Words] = wordCont;
				}
			}
		}


		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			// includePracticeTrials is ignored. Repeats do not lower this count; only
			// TrialFinished does.
			return trialsLeft;
		}


        public override Trial GetNextTrialInternal()
        {
			{
				// Only exactly zero ends the level. The int.MaxValue set for an unlimited count is
				// never reached in practice.
				if (trialsLeft == 0)
				{
					if (QuateVia.Game.IsDebugBuild)
						Debug.Log("No trials left");
					return null;
				}

				// A pending repeat serves a shuffled clone of previousTrial, with tryCount set to
				// the repeat number (1 on the first repeat). With highlightOnLastTry and
				// forceRepeatsAfterFailure 2, the second repeat is marked as practice and
				// highlights the correct answer.
				if (repeatPreviousTrial)
				{
					repeatPreviousTrial = false;
					repeatPreviousTrialCount++;
					Trial trial = previousTrial.Clone();
					trial.Items.Shuffle();
					trial.tryCount = repeatPreviousTrialCount;
					if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure)
					{
						trial.practiceTrial = true;
						trial.SetHighlightCorrect(true);
					}
					return trial;
				}

				activeContentsType = GetSuitableContents();
				if (activeContentsType == ContentType.Undefined)
					return null;

				previousTrial = null;

				if (activeContents.ContainsKey(activeContentsType) && currentContents.ContainsKey(activeContentsType))
					previousTrial = currentContents[activeContentsType].GetNextTrial();

				// When the chosen type yields no trial, the loop steps down through the
				// ContentType enum values, trying each one until a trial is produced or it reaches
				// 0.
				while (previousTrial == null && activeContentsType > 0)
				{
					activeContentsType--;
					if (activeContents.ContainsKey(activeContentsType) && currentContents.ContainsKey(activeContentsType))
						previousTrial = currentContents[activeContentsType].GetNextTrial();
				}

				if (previousTrial == null)
					return null;

                // previousTrial keeps the stored instance for later repeats and for the item count
                // in TrialFinished, and a clone is what gets returned.
                previousTrial.firstTarget.InitItemSound(true);
				previousTrial.Items.Shuffle();
				previousTrial.ItemCase = GetItemCase();
                previousTrial.contentType = activeContentsType;

				previousTrial.SetTrialFont(levelSettings.itemSettings.font);

				return previousTrial.Clone();
			}
		}

		private ContentType GetSuitableContents()
		{
			// A fixed onlyContentsType skips all the weighting below.
			if (onlyContentsType != ContentType.Undefined)
				return onlyContentsType;

			float letterChance = 0;
			float syllableChance = 0;
			float wordChance = 0;

			float remainingLetterChance = 0;

			float letterKnownPercentage = 0;
			float syllableKnownPercentage = 0;

			float letterPerformPercentage = 0;
			float syllablePerformPercentage = 0;

			float minLetterContentsChance = 0.33f;
			float minSyllableContentsChance;

			// syllableReachedDimension holds the latest allowed dimension for Letters,
			// wordReachedDimension the one for Syllables, and maxReached the one for Words.
			int syllableReachedDimension = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Letters);
			int wordReachedDimension = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Syllables);
			int maxReached = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Words);

			//chances and remaining chances are calculated as follows:
			//Letter dimension has a minimum chance of 33%.
			//if all letters are known chance of letters will drop below 33%.
			//if letter performance is bad, all extra chance (if known letters % is below 100%) will go to letters.
			//
			//If all syllables are known, chance drops quickly towards the minimum.

			//only give letters if min syllable dimension has not been reached.
			if (activeContents.ContainsKey(ContentType.Letters) && currentContents.ContainsKey(ContentType.Letters))
			{
				// Setup and SetContent only ever store LetterContents under Letters, which makes
				// this cast hold.
				LetterContents lContents = (LetterContents)currentContents[ContentType.Letters];
				// Letters are returned outright when the known percentage is below
				// generalDimensionLettersOnlyLimit, when the letters' latest allowed dimension is
				// 0 or more, or when the syllables' value is exactly 0.
				letterKnownPercentage = lContents.GetPercentageKnown();
				// show letters only if letter "latest allowed dimension" max value (infinity) has not been reached yet. show only letters if percentage or knowns items is below 20% OR syllable dimension has not been reached
				if (letterKnownPercentage < QuateVia.game.GameSettings.dimensionSettings.generalDimensionLettersOnlyLimit || syllableReachedDimension >= 0 || wordReachedDimension == 0)
				{
					if (QuateVia.Game.IsDebugBuild)
						Debug.Log("Contents limited to letters");
					return ContentType.Letters;
				}

				// This uses the weighed correct percentage, or the known percentage when
				// ignoreWeighedPerformance is set.
				letterPerformPercentage = ignoreWeighedPerformance ? letterKnownPercentage : lContents.GetCorrectPercentageWeighed();

				// Example: known 0.5 and performance 0.6 give v = 0.3 and letterChance = 0.33 +
				// 0.67 - 0.201 = 0.799. Once everything is known, performance 0.8 gives 0.05 +
				// 0.95 - 0.76 = 0.24.
				if (letterKnownPercentage < 1)
				{
					letterChance = minLetterContentsChance;
					remainingLetterChance = 1 - letterChance;
					float v = letterKnownPercentage * letterPerformPercentage;
					letterChance += remainingLetterChance - ((v * remainingLetterChance));
				}
				else
				{
					float m = 0.05f;
					float n = 1 - m;
					letterChance = m + (n - (n * letterPerformPercentage));
				}
			}

			//Add syllables if syllable dimension is unlocked
			if (activeContents.ContainsKey(ContentType.Syllables) && currentContents.ContainsKey(ContentType.Syllables))
			{
				SyllableContents sContents = (SyllableContents)currentContents[ContentType.Syllables];
				syllableKnownPercentage = sContents.GetPercentageKnown();
				syllablePerformPercentage = ignoreWeighedPerformance ? syllableKnownPercentage : sContents.GetCorrectPercentageWeighed();
				// Syllables start from whatever letters leave. They are reduced only when
				// performance is at least 0.70.
				syllableChance = 1 - letterChance;

				float minPerformPercentage = 0.70f;
				if (syllableChance > 0 && syllablePerformPercentage >= minPerformPercentage)
				{
					float knowledge = syllableKnownPercentage * syllablePerformPercentage;
					float w = 0.05f;
					float origSyllableChance = syllableChance;
					// 5% of the chance is kept, and the other 95% is scaled by 1 - knowledge.
					// Example: chance 0.5, known 0.8 and performance 0.9 give knowledge 0.72 and
					// 0.025 + 0.95 × 0.14 ≈ 0.158.
					syllableChance = (w * syllableChance) + ((1 - w) * (syllableChance - (knowledge * syllableChance)));

					float tipLimit = 1f / 3f;

					// With performance at 0.90 or above, the chance is capped at one third.
					if (syllableChance > tipLimit && syllablePerformPercentage >= 0.90)
					{
						syllableChance = Mathf.Min(syllableChance, tipLimit);
					}

					// While up to 99% of syllables are known, a reduced chance is raised to
					// minSyllableContentsChance but never above the original chance.
					if (syllableKnownPercentage <= 0.99 && syllableChance < origSyllableChance)
					{
                        minSyllableContentsChance = QuateVia.game.GameSettings.dimensionSettings.minSyllableContentsChance;
                        float minSetChance = Mathf.Max(syllableChance, minSyllableContentsChance);
						syllableChance = Mathf.Min(minSetChance, origSyllableChance);
					}
				}
			}

			//disregard remaining
			if (wordReachedDimension < 0 && maxReached != 0 && activeContents.ContainsKey(ContentType.Words) && currentContents.ContainsKey(ContentType.Words))
			{
				// Words get whatever letters and syllables leave. This happens only when the
				// Syllables latest allowed dimension is negative and the Words one is not 0.
				wordChance = 1 - letterChance - syllableChance;
			}

			//convert chances
			float sum = letterChance + syllableChance + wordChance;
			// Dividing by the sum makes the three chances add up to 1. If all three are 0, the
			// divisions give NaN, every comparison below is false, and Words is returned.
			letterChance /= sum;
			syllableChance /= sum;
			wordChance /= sum;

			sum = letterChance + syllableChance + wordChance;

			// Example: chances 0.5, 0.3 and 0.2 with a draw of 0.65 select Syllables.
			float val = UnityEngine.Random.value * sum;
			if (val <= letterChance)
				return ContentType.Letters;
			if (val <= letterChance + syllableChance)
				return ContentType.Syllables;
			return ContentType.Words;
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// A cancelled trial is not reported and does not lower trialsLeft. Resetting the
			// counter makes the repeat show with tryCount 1.
			if (trialResult == TrialResult.Canceled)
			{
				repeatPreviousTrialCount = 0;
				repeatPreviousTrial = true;
				return;
			}

			if (trialResult != TrialResult.Skipped && trialResult != TrialResult.Canceled && !selectionLogicIsWorking)
				Debug.LogWarning("PlayerSelectedAnswer must be called at least once before trialFinished.");

			// The result is reported with the stored trial's item count and the current repeat
			// number.
			currentContents[activeContentsType].TrialFinished(trialResult, previousTrial.Items.Count, repeatPreviousTrialCount);

			// With forceRepeatsAfterFailure 1, a first failure (count 0) schedules a repeat, and a
			// failed repeat (count 1) lowers trialsLeft. With 0 and exactTrialCount off, failures
			// never use up trials. A correct repeat always lowers the count.
			if (trialResult != TrialResult.CorrectOnFirst)
			{
				if (repeatPreviousTrialCount < forceRepeatsAfterFailure)
				{
					repeatPreviousTrial = true;
				}
                else if (exactTrialCount || (forceRepeatsAfterFailure > 0 && repeatPreviousTrialCount >= forceRepeatsAfterFailure))
                {
                    trialsLeft--;
                }
			}
			else
			{
				trialsLeft--;
			}

			// The counter resets unless a repeat is pending.
			if (!repeatPreviousTrial)
				repeatPreviousTrialCount = 0;
		}

		public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{
			// Answers given on repeats pass a reliability of zero to both the base class and
			// CalculateKnowledgeChange.
			if (repeatPreviousTrialCount > 0) reliabilityMultiplier = 0;

			// TrialFinished checks this flag to warn when no answer was recorded.
			selectionLogicIsWorking = true;
			base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

			float knowledgeChange = CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);

			// Knowledge is written only when not read-only, with exactly one correct answer and at
			// least one wrong answer visible.
			if (!readOnly && correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0)
			{
			currentContents[activeContentsType].PlayerSelectedSomething(selectedItem, knowledgeChange, correctAnswersVisible, wrongAnswersVisible);
		}
		}

		public override Dictionary<string, string> PrintState()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (Contents c in currentContents.Values)
			{
				string str = c.PrintState();
				// The key is the runtime class name, giving one entry per Contents class.
				result[c.GetType().ToString()] = str;
			}
			return result;
		}
		public bool ContainsContent(ContentType content, string item)
		{
			// An active type is indexed in currentContents directly.
			if (activeContents == null || !activeContents.ContainsKey(content) || !activeContents[content])
				return false;
			return currentContents[content].ContainsItem(item);
		}

		public float GetPercentageKnown(ContentType contentType)
		{
			if (contentType == ContentType.Undefined || !currentContents.ContainsKey(contentType))
				return 0;
			return currentContents[contentType].GetPercentageKnown();
		}

        public string GetDimensionName(ContentType contentType)
        {
            if (contentType == ContentType.Undefined || !currentContents.ContainsKey(contentType))
                return null;
			return currentContents[contentType].GetName();
        }

		public override void EndAdaptation(LevelResult levelResult)
		{
			Stop();
		}

		public void Stop()
		{
			// In read-only mode, no state is saved and no triggers run.
			if (readOnly) return;
			
			// The array is indexed by the byte value of each content type. Percentages are stored
			// as truncated whole numbers, so 0.876 becomes 87, and types without contents stay 0.
			short[] states = new short[System.Enum.GetValues(typeof(ContentType)).Length];
			foreach(var content in currentContents.Values)
			{
				int contentType = (byte)content.GetContentType();
				float percentage = content.GetPercentageKnown();
				
				short percentageShort = (short)(percentage * 100f);
				states[contentType] = percentageShort;
            }

			QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(DateTime.Now, QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS, states);
			QuateVia.game.GameSettings.dimensionSettings.ApplyTriggers(this);
		}

		public int GetReachedDimension(ContentType contentType)
		{
			// -1 means no contents are loaded for that type.
			if (!currentContents.ContainsKey(contentType))
				return -1;
			Contents content = currentContents[contentType];
			return content.GetReachedDimensionIndex();
		}

	}
}
