/*
 * Runs an adaptive sequence of trials over up to three content dimensions: letters, syllables and
 * words. SetupAdaptation must run first. It reads the level's parameters, builds one Dimension
 * with its distractor generator for each enabled content type, and sets the trial budget.
 * GetNextTrialInternal picks a content type by a weighted random draw based on how well each
 * dimension is known, asks that Dimension for a trial, normalises the items and hands out a clone
 * while keeping the original in previousTrial. PlayerSelectedAnswer and TrialFinished feed results
 * back to the active dimension, and a failed trial is replayed from previousTrial up to
 * forceRepeatsAfterFailure times.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;


namespace QuateVia.adaptation.dimension
{
    public class DimensionAdaptation : AdaptationBase, IDimensionAdaptation
    {

        /// <summary>
        /// Parameter keys that SetupAdaptation reads through adaptationSettings.GetAdaptationParam;
        /// the Template attribute records each value's type, and any key a level leaves out keeps
        /// the default set in SetupAdaptation.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            readOnly = 0,
            /// <summary>
            /// Zero-based dimension index; SetupAdaptation adds one before casting it to
            /// ContentType (1 becomes (ContentType)2), and the default -1 leaves every dimension
            /// enabled.
            /// </summary>
            [Template(typeof(int))]
            onlyDimension = 1,
            [Template(typeof(bool))]
            onlyHard = 2,
            [Template(typeof(string))]
            dimension0File = 3,
            [Template(typeof(string))]
            dimension1File = 4,
            [Template(typeof(string))]
            dimension2File = 5,
            /// <summary>
            /// A value above zero fixes the distractor count in the generators; the default -1
            /// leaves the count adaptive.
            /// </summary>
            [Template(typeof(int))]
            forceDistractors = 6,
            [Template(typeof(int))]
            forceRepeatsAfterFailure = 7,
            [Template(typeof(bool))]
            exactTrialCount = 8,
            [Template(typeof(bool))]
            highlightOnLastTry = 9,
            /// <summary>
            /// Passed to the Finnish syllable and word generators; the syllable generator switches
            /// CV and CC distractors to its alternative pools when this equals "tonga", ignoring
            /// case.
            /// </summary>
            [Template(typeof(string))]
            distractors = 10,
            [Template(typeof(bool))]
            useRandomSyllableDistractor = 11,
            [Template(typeof(bool))]
            useRandomWordDistractor = 12,
            [Template(typeof(int))]
            dimensionVariability0 = 13,
            [Template(typeof(int))]
            dimensionVariability1 = 14,
            [Template(typeof(int))]
            dimensionVariability2 = 15,
        }

        /// <summary>
        /// One Dimension per content type, built in SetupAdaptation; only the types allowed by
        /// onlyDimension get an entry, and the other methods look entries up by activeContentType.
        /// </summary>
        readonly Dictionary<ContentType, Dimension> dimensions = new Dictionary<ContentType, Dimension>();
        /// <summary>
        /// Selection weights rebuilt on each GetNextActiveContentType call; after a draw this holds
        /// the normalised probabilities of that draw.
        /// </summary>
        private Dictionary<ContentType, float> randomizeDimension = new Dictionary<ContentType, float>();
        /// <summary>
        /// Budget counted down in TrialFinished; GetNextTrialInternal returns null once it reaches
        /// zero.
        /// </summary>
        private int trialsLeft = 25;
        private bool exactTrialCount = true;
        private ContentType activeContentType;
        private readonly TargetSelector targetSelector = new TargetSelector();
        /// <summary>
        /// Letter case taken from the player's progress and applied to every item of each new
        /// trial.
        /// </summary>
        private ItemCase trialItemCase;
        /// <summary>
        /// Number of replays already given for the current trial; zero on a fresh trial, and any
        /// non-zero value zeroes the reliability of answers.
        /// </summary>
        private int repeatPreviousTrialCount;
        /// <summary>
        /// Set by TrialFinished after a failure, so that the next GetNextTrialInternal call replays
        /// previousTrial instead of drawing a new trial.
        /// </summary>
        private bool repeatPreviousTrial;
        /// <summary>
        /// Uncloned trial from the last fresh draw; callers only get clones, so this copy stays
        /// intact for replays and for the item count passed back to the dimension.
        /// </summary>
        private Trial previousTrial;
        private bool readOnly;
        /// <summary>
        /// Wrong answers in this session; GetScheduleTrainingLevel proposes no training level while
        /// this is two or fewer.
        /// </summary>
        private int mistakesCount;
        private ContentType onlyContentType;
        private int forceRepeatsAfterFailure;
        private bool highlightOnLastTry;
        private bool useRandomSyllableDistractor = false;
        private bool useRandomWordDistractor = false;

        public DimensionAdaptation()
        {
		}

        /// <summary>
        /// Returns null for Undefined or for a content type that has no Dimension, for example one
        /// excluded by onlyDimension.
        /// </summary>
        public string GetDimensionName(ContentType type)
        {
            if (type == ContentType.Undefined)
            {
                return null;
            }
            if (!dimensions.ContainsKey(type))
            {
                return null;
            }
            return dimensions[type].DimensionName;
        }

        /// <summary>
        /// Same lookup as GetDimensionName, but gives 0 instead of null when there is no matching
        /// Dimension.
        /// </summary>
        public float GetPercentageKnown(ContentType type)
        {
            if (type == ContentType.Undefined)
            {
                return 0;
            }
            if (!dimensions.ContainsKey(type))
            {
                return 0;
            }
            return dimensions[type].GetPercentageKnown();
        }

        /// <summary>
        /// Resets the per-session options to defaults and then overrides them from the level's
        /// adaptation parameters, so it must run before any trial is requested. Dimensions are
        /// stored by content type, so calling it again replaces the existing entries.
        /// </summary>
        public override void SetupAdaptation()
        {
            int forceDistractors = -1;

            onlyContentType = ContentType.Undefined;
            forceRepeatsAfterFailure = 1;
            bool onlyHard = false;
            highlightOnLastTry = false;
            string distractors = string.Empty;

            useRandomSyllableDistractor = false;
            useRandomWordDistractor = false;

            trialItemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();

            // Default item count for letters; a level with adaptation settings replaces it with
            // maxItems.
            int letterType = 6;
            QuateVia.levels.LevelSettings.AdaptationSettings adaptationSettings = null;
            if (levelSettings != null && levelSettings.adaptationSettings != null)
            {
                adaptationSettings = levelSettings.adaptationSettings;
                letterType = adaptationSettings.maxItems;
            }

            // Default values are for Finnish language
            string letterInstanceFile = "levels/letters.txt";
            string syllableInstanceFile = "levels/syllables.txt";
            string wordInstanceFile = "levels/words.txt";

            int dimensionVariability0 = 3;
            int dimensionVariability1 = 1;
            int dimensionVariability2 = 1;


            // Parameters are read only when the level declares any; otherwise the defaults above
            // stand.
            if (adaptationSettings != null && adaptationSettings.HasAdaptationParams)
            {
                useRandomSyllableDistractor = adaptationSettings.GetAdaptationParam(AdaptationParams.useRandomSyllableDistractor, false);
                useRandomWordDistractor = adaptationSettings.GetAdaptationParam(AdaptationParams.useRandomWordDistractor, false);


                forceDistractors = adaptationSettings.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);
                forceRepeatsAfterFailure = adaptationSettings.GetAdaptationParam(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
                readOnly = adaptationSettings.GetAdaptationParam(AdaptationParams.readOnly, false);
                exactTrialCount = adaptationSettings.GetAdaptationParam(AdaptationParams.exactTrialCount, true);
                int onlyDimension = adaptationSettings.GetAdaptationParam(AdaptationParams.onlyDimension, -1);
                if (onlyDimension >= 0)
                {
                    onlyContentType = (ContentType)(onlyDimension + 1);
                }
                onlyHard = adaptationSettings.GetAdaptationParam(AdaptationParams.onlyHard, false);
                highlightOnLastTry = adaptationSettings.GetAdaptationParam(AdaptationParams.highlightOnLastTry, false);
                distractors = adaptationSettings.GetAdaptationParam(AdaptationParams.distractors, distractors);

                letterInstanceFile = adaptationSettings.GetAdaptationParam(AdaptationParams.dimension0File, letterInstanceFile);
                syllableInstanceFile = adaptationSettings.GetAdaptationParam(AdaptationParams.dimension1File, syllableInstanceFile);
                wordInstanceFile = adaptationSettings.GetAdaptationParam(AdaptationParams.dimension2File, wordInstanceFile);

                dimensionVariability0 = adaptationSettings.GetAdaptationParam(AdaptationParams.dimensionVariability0, dimensionVariability0);
                dimensionVariability1 = adaptationSettings.GetAdaptationParam(AdaptationParams.dimensionVariability1, dimensionVariability1);
                dimensionVariability2 = adaptationSettings.GetAdaptationParam(AdaptationParams.dimensionVariability2, dimensionVariability2);
            }

            // Dimensions are:
            // 0: Letters
            // 1: Syllables
            // 2: Words

            bool initLetters = true;
            bool initSyllables = true;
            bool initWords = true;

            if (!initLetters && !initSyllables && !initWords)
            {
                initLetters = initSyllables = initWords = true;
            }

            // A dimension is built when no single dimension is forced, or when it is the forced
            // one; all three share targetSelector and onlyHard.
            if ((onlyContentType == ContentType.Undefined && initLetters) || onlyContentType == ContentType.Letters)
            {
                Debug.Log("Init letter dimension " + letterInstanceFile);

                // The letter generator gets one less than letterType, so 5 with the default 6.
                Dimension dimension0 = new Dimension(this, ContentType.Letters,
                    "Kirjaimet",                                           /* Readable name */
                    ResourceList.Instance.GetText(letterInstanceFile),     /* Instance list */
                    RequirementType.knowsNothing,                        /* Requirements for this dimension */                
                    new LetterDistractorGenerator(letterType - 1, forceDistractors),
                    dimensionVariability0,                                   /* Trial frequency variability */
                    onlyHard,
                    targetSelector
                    );
                dimensions[ContentType.Letters] = dimension0;             /* Store dimension object, index is used on analysis log */
            }

            if ((onlyContentType == ContentType.Undefined && initSyllables) || onlyContentType == ContentType.Syllables)
            {
                Debug.Log("Init syllable dimension " + syllableInstanceFile);


                DistractorGenerator syllableDistractorGenerator = null;

                // The random generator replaces the Finnish one only when
                // useRandomSyllableDistractor is set; forceDistractors goes to either generator.
                if (useRandomSyllableDistractor)
                {
                    syllableDistractorGenerator = new RandomDistractorGenerator(forceDistractors);
                }
                else
                {
                    syllableDistractorGenerator = new FinnishSyllableDistractorGenerator(forceDistractors, distractors);
                }

                Dimension dimension1 = new Dimension(this, ContentType.Syllables,
                    "Tavut",                                               /* Readable name */
                    ResourceList.Instance.GetText(syllableInstanceFile),   /* Instance list */
                    RequirementType.knowsAlphabet,                       /* Requirements for this dimension */     
                    syllableDistractorGenerator,
                    dimensionVariability1,                                   /* Trial frequency variability */
                    onlyHard,
                    targetSelector
                    );
                dimensions[ContentType.Syllables] = dimension1;            /* Store dimension object, index is used on analysis log */
            }

            if ((onlyContentType == ContentType.Undefined && initWords) || onlyContentType == ContentType.Words)
            {
                Debug.Log("Init word dimension " + wordInstanceFile);

                DistractorGenerator wordDistractorGenerator = null;

                if (useRandomWordDistractor)
                {
                    wordDistractorGenerator = new RandomDistractorGenerator(forceDistractors);
                }
                else
                {
                    wordDistractorGenerator = new FinnishWordDistractorGenerator(forceDistractors, distractors);
                }

                Dimension dimension2 = new Dimension(this, ContentType.Words,
                    "Sanat",                                               /* Readable name */
                    ResourceList.Instance.GetText(wordInstanceFile),       /* Instance list */
                    RequirementType.knowsAlphabetAndSyllableStructure,   /* Requirements for this dimension */
                    wordDistractorGenerator,
                    dimensionVariability2,                                   /* Trial frequency variability */
                    onlyHard,
                    targetSelector
                    );
                dimensions[ContentType.Words] = dimension2;                /* Store dimension object, index is used on analysis log */
            }

            // trialCount overrides the budget only when it is positive; otherwise trialsLeft keeps
            // its current value, which is 25 on a new instance.
            if (adaptationSettings != null && adaptationSettings.trialCount > 0)
            {
                trialsLeft = adaptationSettings.trialCount;
            }

            if (trialsLeft < 0)
            {
                trialsLeft = int.MaxValue;
            }

        }

        public override void SetContent(IList<string> content)
        {
        }

        /// <summary>
        /// includePracticeTrials is not used; the remaining budget is returned as it is.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        /// <summary>
        /// Order of work: replay a failed trial if one is pending; otherwise draw a content type,
        /// fetch a trial from that dimension or the next lower one, trim, clean and shuffle its
        /// items, and return a clone while previousTrial keeps the original.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (trialsLeft <= 0)
            {
                return null;
            }

            // A replay reuses previousTrial without asking the dimension again; only the order of
            // its items and its tryCount change.
            if (repeatPreviousTrial == true)
            {
                repeatPreviousTrial = false;
                repeatPreviousTrialCount += 1;

                Trial repeatTrial = previousTrial.Clone();
                repeatTrial.Items.Shuffle();
                repeatTrial.tryCount = repeatPreviousTrialCount;

                // Show in practice mode last try if failed
                if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure)
                {
                    repeatTrial.practiceTrial = true;
                    repeatTrial.SetHighlightCorrect(true);
                }
                
                return repeatTrial;
            }

            activeContentType = GetNextActiveContentType();

            if (activeContentType == ContentType.Undefined)
            {
                return null;
            }

            previousTrial = null;

            if (dimensions.ContainsKey(activeContentType))
            {
                previousTrial = dimensions[activeContentType].GetNextTrial();
            }
            
            // Fallback that steps the content type value down by one until some dimension returns
            // a trial or the value reaches Undefined; a Words draw that yields nothing tries the
            // next lower type.
            while (previousTrial == null && (int)activeContentType > (int)ContentType.Undefined)
            {
                activeContentType = (ContentType)((int)activeContentType - 1);

                if (dimensions.ContainsKey(activeContentType))
                {
                    previousTrial = dimensions[activeContentType].GetNextTrial();
                }
            }

            if (previousTrial == null)
            {
                return null;
            }

            // maxDistractors comes from the base class. Items are cut from the end before the
            // shuffle, so with maxDistractors 2 a five-item trial keeps its first three items.
            if (maxDistractors > 0)
            {

                // Check we don't have too many distractors on the target selection
                IList<TrialItem> items = previousTrial.Items;

                while (items.Count-1 > maxDistractors )
                {
                    items.RemoveAt(items.Count-1);
                }
            }

            previousTrial.firstTarget.InitItemSound(true);

            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                TrialItem ti = previousTrial.Items[i];
                // Strips hyphens from the displayed text, turning "ta-lo" into "talo"; the name
                // set below takes this stripped text.
                ti.RichText = ti.RichText.Replace("-", String.Empty);
            }

            previousTrial.Items.Shuffle();

            // Set case for every item in the trial.
            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                TrialItem ti = previousTrial.Items[i];
                ti.ItemCase = trialItemCase;
                ti.name = ti.RichText;
            }

            // Records the type actually used, which can be lower than the drawn type after the
            // fallback above.
            previousTrial.contentType = activeContentType;

            if (previousTrial.firstTarget == null)
            {
                Debug.LogWarning("No target in trial " + previousTrial);
            }
            else if (Game.IsDebugBuild)
            {
                Debug.Log("DimensionAdaptation gives " + previousTrial);
                Debug.Log("Trial target: " + previousTrial.firstTarget.RichText);
            }

            // The caller gets a clone, so later changes to it don't reach previousTrial, which
            // replays copy from.
            return previousTrial.Clone();
        }

        /// <summary>
        /// Feeds the result to the active dimension, decides whether to replay, and updates the
        /// budget. A result that is neither skipped nor cancelled and comes before any
        /// PlayerSelectedAnswer call is logged and ignored, so nothing is counted.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult != TrialResult.Skipped &&
                trialResult != TrialResult.Canceled &&
                !selectionLogicIsWorking)
            {
                Debug.LogError("PlayerSelectedAnswer must be called at least once before trialFinished.");
                return;
            }

            // The dimension writes results only when readOnly is false; it is also told how many
            // items were shown and which replay this was.
            dimensions[activeContentType].TrialFinished(trialResult, !readOnly, previousTrial.Items.Count, repeatPreviousTrialCount);

            // Check if we should repeat the trial (because of failure)
            if (trialResult != TrialResult.CorrectOnFirst)
            {
                // Example with forceRepeatsAfterFailure 2: a failure at count 0 or 1 schedules a
                // replay, a failure at count 2 does not. Skipped and Canceled results also take
                // this branch.
                if (repeatPreviousTrialCount < forceRepeatsAfterFailure)
                {
                    repeatPreviousTrial = true;
                }
                
                // Count as a trial only when exactTrialCount is on
                if (exactTrialCount) { trialsLeft --; } 
            }
            else
            {
                // Always count as a trial on correct first answer
                trialsLeft --; 
            }

            // The count is cleared only once no replay is pending, so the replays of one trial
            // keep counting up.
            if (!repeatPreviousTrial)
            {
                repeatPreviousTrialCount = 0;
            }
        }

        /// <summary>
        /// Picks the content type of the next trial by a weighted random draw. A forced
        /// onlyContentType is returned directly. Otherwise each type with a Dimension gets a weight
        /// from how much is known: 0.1 when 99% or more is known, 1.6 for letters, and for
        /// syllables and words twice the amount by which letters are known beyond 45%, never below
        /// 0.
        /// </summary>
        private ContentType GetNextActiveContentType()
        {
            if (onlyContentType != ContentType.Undefined)
            {
                return onlyContentType;
            }

            randomizeDimension.Clear();
            Dictionary<ContentType, float> friendlyRatioMap = new Dictionary<ContentType, float>();

            float randomTotal = 0f;
            foreach (ContentType contentType in Enum.GetValues(typeof(ContentType)))
            {
                if (!dimensions.ContainsKey(contentType))
                {
                    friendlyRatioMap[contentType] = 1f;
                    continue;
                }

                // Types without a Dimension count as fully known (1), so when no letter dimension
                // exists, syllables and words are weighted as if letters were known, giving (1 -
                // 0.45) * 2 = 1.1.
                friendlyRatioMap[contentType] = dimensions[contentType].GetPercentageKnown();

                if (dimensions.ContainsKey(contentType))
                {
                    // Low weight for content that is already known
                    if (friendlyRatioMap[contentType] >= 0.99f)
                    {
                        randomizeDimension[contentType] = 0.1f;
                    }
                    else
                    {
                        if (contentType == ContentType.Words)
                        {
                            // The Letters entry is read here, so Letters must come before this
                            // type in Enum.GetValues order, which lists members by value. Example:
                            // letters 70% known gives (0.70 - 0.45) * 2 = 0.5; at 45% or less the
                            // weight is 0 and this type is never drawn.
                            randomizeDimension[contentType] = Mathf.Max(0f, (friendlyRatioMap[ContentType.Letters] - .45f) * 2f);
                        }
                        else if (contentType == ContentType.Syllables)
                        {
                            randomizeDimension[contentType] = Mathf.Max(0f, (friendlyRatioMap[ContentType.Letters] - .45f) * 2f);
                        } else
                        {
                           // Bonus for letters
                            randomizeDimension[contentType] = 1.6f;
                        }
                    }

                    randomTotal += randomizeDimension[contentType];
                }
            }

            Dictionary<ContentType, float> newRatioMap = new Dictionary<ContentType, float>();
            foreach (KeyValuePair<ContentType, float> pair in randomizeDimension)
            {
                // Normalises the weights to probabilities. Example: letters 1.6, syllables 0.5 and
                // words 0.5 give a total of 2.6, so about 0.62, 0.19 and 0.19.
                newRatioMap[pair.Key] = pair.Value / randomTotal;
            }

            randomizeDimension = newRatioMap;

            // Roulette draw: the type whose cumulative interval contains r is chosen.
            float r = UnityEngine.Random.value;
            float sum = 0f;
            foreach (KeyValuePair<ContentType, float> pair in randomizeDimension)
            {
                if (r >= sum && r < sum + pair.Value)
                {
                    return pair.Key;
                }

                sum += pair.Value;
            }

            // With no dimensions the map is empty and this is returned, which makes
            // GetNextTrialInternal return null.
            return ContentType.Undefined;

    }


        /// <summary>
        /// Records one answer. It counts mistakes, marks that a selection happened (which
        /// TrialFinished checks), passes the answer to the base class and, unless readOnly, applies
        /// the computed knowledge change to the active dimension.
        /// </summary>
        public override void PlayerSelectedAnswer(
            string selectedItem,
            bool correct,
            float reliabilityMultiplier,
            List<string> correctAnswersVisible,
            List<string> wrongAnswersVisible,
            float reactionTime)
        {
            // Answers on a replayed trial get zero reliability, both in the base call and in the
            // knowledge change computed below.
            if (repeatPreviousTrialCount > 0)
            {
                reliabilityMultiplier = 0;
            }

            if (!correct)
            {
                mistakesCount ++;
            }

            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(
                selectedItem,
                correct,
                reliabilityMultiplier,
                correctAnswersVisible,
                wrongAnswersVisible,
                reactionTime);

            float knowledgeChange = CalculateKnowledgeChange(correct, reliabilityMultiplier,
                correctAnswersVisible.Count, wrongAnswersVisible.Count);

            if (Game.IsDebugBuild)
            {
                // Guess chance here is correct visible items over all visible items, so 1 correct
                // out of 4 shown gives 0.25.
                Debug.Log("Selected " + selectedItem + " "
                    + (correct ? "Correct" : "Incorrect")
                    + " Reliability:" + reliabilityMultiplier
                    + " Guess chance:" + (float)correctAnswersVisible.Count / (float)(correctAnswersVisible.Count + wrongAnswersVisible.Count)
                    + " Knowledge Change: " + knowledgeChange);
            }

            if (!readOnly)
            {
                dimensions[activeContentType].PlayerSelectedSomething(selectedItem, knowledgeChange);
            }
        }

        /// <summary>
        /// Returns the training level to schedule, or the string "NULL" when there is none. That
        /// happens with two or fewer mistakes, with no trainingLevels, when the worst dimension
        /// still scores above 0.7, when the worst dimension is syllables, or on any exception.
        /// </summary>
        public override string GetScheduleTrainingLevel()
        {
            try
            {
                if (mistakesCount <= 2)
                {
                    return "NULL";
                }
                string level = levelSettings.trainingLevels;

                if (String.IsNullOrEmpty(level))
                {
                    return "NULL";
                }

                // Find the first dimension, starting from the letters.
                ContentType firstClass = ContentType.Undefined;

                // The first content type in Enum.GetValues order that has a Dimension becomes the
                // starting point of the comparison.
                foreach (ContentType ct in Enum.GetValues(typeof(ContentType)))
                {
                    firstClass = ct;
                    if (dimensions.ContainsKey(firstClass))
                    {
                        break;
                    }
                }

                if (firstClass == ContentType.Undefined)
                {
                    Debug.LogError("Didn't find the first dimension!");
                    return "NULL";
                }

                ContentType worstClass = dimensions[firstClass].ContentType;
                float mostWrongAnswers = dimensions[firstClass].GetCorrectPercentageValuedByGuessChance();

                if (Game.IsDebugBuild)
                {
                    Debug.Log("Correct percentages: " + mostWrongAnswers);
                }

                //Add check for other classes.
                foreach (Dimension di in dimensions.Values)
                {
                    if (di.ContentType == firstClass)
                    {
                        continue;
                    }

                    // A dimension that currently returns no trial is left out of the comparison;
                    // this check calls GetNextTrial on that dimension.
                    if (di.GetNextTrial() == null)
                    {
                        continue;
                    }

                    float correctPercentage = di.GetCorrectPercentageValuedByGuessChance();
                    // A lower guess-weighted correct percentage means worse results, so the
                    // dimension with the lowest score becomes worstClass.
                    if (correctPercentage < mostWrongAnswers)
                    {
                        worstClass = di.ContentType;
                        mostWrongAnswers = correctPercentage;
                    }
                }

                if (mostWrongAnswers > 0.7f)
                {
                    return "NULL";
                }

                if (worstClass == ContentType.Syllables)
                {
                    // No training levels for syllables
                    return "NULL";
                }
                

                // Get separate train level and random the levels 
                string[] levels = level.Split(' ');
                // trainingLevels is a space-separated list indexed by the worst content type's
                // value, falling back to the first entry when the list is too short. Example: "A
                // B" with an index of 2 returns "A".
                String randomLevel = levels[0];
                if (levels.Length > (int)worstClass)
                    randomLevel = levels[(int)worstClass];

                return randomLevel;
            }
            catch (Exception)
            {
            }
            return "NULL";
        }

        /// <summary>
        /// Unless readOnly, stores one snapshot with the current time and total game time. The
        /// array is indexed by ContentType value and holds each dimension's known share as a whole
        /// percent, or -1 for types without a Dimension.
        /// </summary>
        public override void EndAdaptation(LevelResult levelResult)
        {
            if (readOnly) return;
            short[] percentages = new short[Enum.GetValues(typeof(ContentType)).Length];
            for(int i = 0; i < percentages.Length; i++)
            {
                percentages[i] = -1;
            }
            foreach(Dimension dimension in dimensions.Values)
            {
                // The short cast truncates, so 0.876 becomes 87. Indexing by the enum value needs
                // every ContentType value to be smaller than the number of members.
                percentages[(int)dimension.ContentType] = (short)(dimension.GetPercentageKnown() * 100.0f);
                if (Game.IsDebugBuild)
                {
                    Debug.Log(" - Dimension " + dimension.ContentType + " percentage: " + percentages[(int)dimension.ContentType]);
                }
            }
            PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(DateTime.Now,
                PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS, percentages);
        }

        /// <summary>
        /// Collects each dimension's PrintState text, keyed by the name of its ContentType.
        /// </summary>
        public override Dictionary<string, string> PrintState()
        {
            Dictionary<string, string> states = new Dictionary<string, string>();
            foreach(Dimension dimension in dimensions.Values)
            {
                states[dimension.ContentType.ToString()] = dimension.PrintState();
            }
            return states;
        }
    }
}
