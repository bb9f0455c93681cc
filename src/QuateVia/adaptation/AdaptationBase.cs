/*
 * Base for every adaptation that feeds trials to a game level. CreateAdaptationInstance picks the
 * concrete class from the level's adaptation setting and calls SetLevel, which stores the level,
 * runs the subclass's SetupAdaptation and then hands it the level's raw content. GetNextTrial
 * wraps the subclass's GetNextTrialInternal, flags the leading practice trials and counts every
 * call. Static helpers turn content lines into TrialItem lists: single items, grouped sets, and
 * "targets | distractors" lines with inline tags. Shared utilities resolve game-wide defaults,
 * scale answer reliability from the player's logged reaction times and compute a knowledge change
 * from the counts of visible answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

using QuateVia.game.Logging;

namespace QuateVia.adaptation
{
    public abstract class AdaptationBase
    {
        /// <summary>
        /// Assigned in SetLevel. levelSettings throws while this is null, so any settings access
        /// before SetLevel fails.
        /// </summary>
        protected internal GameLevel level;
        protected internal string overrideInstructionSound;
        /// <summary>
        /// Reset to 0 in SetLevel and incremented on every GetNextTrial call, including calls that
        /// return null. The practice-trial test and TrialsLeft compare against it.
        /// </summary>
        protected internal int trialsShown;
        /// <summary>
        /// The last value returned by GetNextTrial, possibly null. Subclasses read its
        /// practiceTrial flag when handling results.
        /// </summary>
        protected internal Trial activeTrial;
        protected internal bool selectionLogicIsWorking;
        /// <summary>
        /// Filled lazily on the first AdjustReliability call and never recomputed, so one history
        /// snapshot serves the whole instance lifetime.
        /// </summary>
        private GuessedAnswerSpeed guessedAnswerSpeedLimits;
        protected int maxDistractors;
        /// <summary>
        /// Tag names used in item definitions. ParseItem passes the same strings as literals.
        /// </summary>
        protected static class ItemTags
        {
            public const string image = "image";
            public const string text = "text";
            public const string itemType = "itemType";
            public const string sound = "sound";
            public const string hideItemBackground = "hideItemBackground";
            public const string target = "target";
        }

        /// <summary>
        /// Throws instead of returning null, so a missing level shows up at the first settings
        /// access.
        /// </summary>
        public LevelSettings levelSettings { get { if (level == null) { throw new Exception("No level!"); } return level.settings; } }

        public int predictedTrialCount { get; set; }

        public abstract void SetupAdaptation();

        public abstract void SetContent(IList<string> content);

        public int MaxDistractors
        {
            get
            {
                return this.maxDistractors;
            }
            set
            {
                this.maxDistractors = value;
            }
        }

        public TrialDifficulty PreferredTrialDifficulty { get; set; }
        
        public virtual bool IsTrialDifficultySupported()
        {
            return false;
        }

        /// <summary>
        /// Resolves the class with GetAdaptationClass, which throws for UNDEFINED or unmapped
        /// types, and creates it through its parameterless constructor. If the created object is
        /// not an AdaptationBase, the as-cast yields null; a warning is logged and null returned.
        /// Otherwise SetLevel has already run subclass setup before the instance is returned.
        /// </summary>
        public static AdaptationBase CreateAdaptationInstance(GameLevel level)
        {
            if (level == null)
            {
                return null;
            }

            AdaptationBase adaptationBase = Activator.CreateInstance(level.settings.adaptationSettings.adaptation.GetAdaptationClass()) as AdaptationBase;
            if (adaptationBase != null)
            {
                adaptationBase.SetLevel(level);
            }
            if (adaptationBase == null)
            {
                Debug.LogWarning("Adaptation not found.");
                return null;
            }
            return adaptationBase;
        }

        /// <summary>
        /// Order matters: level is assigned first because SetupAdaptation reads levelSettings.
        /// SetupAdaptation then runs before SetContent, so settings read in setup are available
        /// while content is handled.
        /// </summary>
        public virtual void SetLevel(GameLevel level)
        {
            this.level = level;
            this.trialsShown = 0;
            this.SetupAdaptation();
            this.SetContent(level.contentRawData);
        }

        public abstract int GetTrialsLeft(bool includePracticeTrials = true);

        /// <summary>
        /// The given count of trials left, less the practice trials not shown yet unless they are included.
        /// </summary>
        protected int TrialsLeft(int trials, bool includePracticeTrials)
        {
            if (!includePracticeTrials)
            {
                // Subtracts only practice trials not yet shown. For example, with 3 practice
                // trials, trialsShown 1 and 10 trials, the result is 10 - 2 = 8. Once trialsShown
                // reaches 3, Max keeps the subtraction at 0.
                trials -= Mathf.Max(0, levelSettings.adaptationSettings.practiceTrialsInBeginning - trialsShown);
            }
            // Clamped so the count never goes negative, even when the practice count exceeds the
            // trials left.
            return Mathf.Max(0, trials);
        }

        public Trial GetNextTrial()
        {
            this.activeTrial = this.GetNextTrialInternal();
            // Practice is decided by the count before this call. With 2 practice trials, the calls
            // made at trialsShown 0 and 1 are flagged, and the third call is not.
            if (this.activeTrial != null && this.levelSettings != null && this.levelSettings.adaptationSettings.practiceTrialsInBeginning > this.trialsShown)
            {
                this.activeTrial.practiceTrial = true;
            }
            // Counted even when the subclass returned null.
            this.trialsShown++;
            return this.activeTrial;
        }

        public abstract Trial GetNextTrialInternal();

        public abstract void TrialFinished(TrialResult trialResult, int answerClickedTimes);

        public virtual void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
        }

        /// <summary>
        /// Scales the caller's multiplier in place. Once at least 50 logged times exist, a reaction
        /// time more than one standard deviation from the mean divides the multiplier by that
        /// distance. For example, with mean 2, deviation 1 and reaction time 5, the distance is 3,
        /// so the multiplier is multiplied by 1/3. Separately, whenever a Wisp object exists in the
        /// scene, the multiplier is capped at 0.05, regardless of the history.
        /// </summary>
        protected void AdjustReliability(ref float reliabilityMultiplier, float reactionTime)
        {
            if (this.guessedAnswerSpeedLimits == null)
            {
                this.guessedAnswerSpeedLimits = this.GuessAnswerSpeed();
            }
            // With no usable history, resultCount stays 0 and no speed-based scaling happens.
            // Because the result is cached, a first snapshot with fewer than 50 samples keeps
            // scaling off for this instance.
            if (this.guessedAnswerSpeedLimits.resultCount >= this.trialsNeededForSpeedDeviationCalculation)
            {
                float deviations = Mathf.Abs(reactionTime - this.guessedAnswerSpeedLimits.mean) / this.guessedAnswerSpeedLimits.deviation;
                if (deviations > 1f)
                {
                    reliabilityMultiplier *= 1f / deviations;
                }
            }
            
            var wisp = UnityEngine.Object.FindObjectOfType<Wisp>();
            if (wisp)
            {
                reliabilityMultiplier = Mathf.Min(.05f, reliabilityMultiplier);
            }
        }

        /// <summary>
        /// Minimum sample count before reaction-time scaling applies. GuessAnswerSpeed stops
        /// collecting just above this, at 51.
        /// </summary>
        private readonly int trialsNeededForSpeedDeviationCalculation = 50;

        protected int itemMultiplier = 1;

        /// <summary>
        /// Walks the current player's mini logs from the last entry backwards. It keeps only logs
        /// whose level can be found and whose game module matches this level's module, and within
        /// each log takes the selectable times of correctly answered trials, newest index first.
        /// Both loops stop once more than 50 times are collected. It then computes the mean and
        /// population standard deviation of those times.
        /// </summary>
        private GuessedAnswerSpeed GuessAnswerSpeed()
        {
            float maxDeviation = 1f;
            GuessedAnswerSpeed result = new GuessedAnswerSpeed();
            List<QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            List<float> answerTimes = new List<float>();
            GameLevels gameLevels = GameLevels.Instance;
            for (int m = miniLogs.Count - 1; m >= 0; m--)
            {
                QuateVia.Protobuf.Logging.ProtoMiniLog log = miniLogs[m];
                GameLevel level = gameLevels.GetLevel(log.levelName, false);
                // Logs whose level name no longer resolves are skipped.
                if (!(level == null))
                {
                    if (level.settings.moduleSettings.gameModule == this.levelSettings.moduleSettings.gameModule)
                    {
                        for (int i = log.trials.Count - 1; i >= 0; i--)
                        {
                            QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial = log.trials[i];
                            if (trial.answerWasCorrect)
                            {
                                answerTimes.Add(trial.trialSelectableTime);
                                if (answerTimes.Count > this.trialsNeededForSpeedDeviationCalculation)
                                {
                                    break;
                                }
                            }
                        }
                        if (answerTimes.Count > this.trialsNeededForSpeedDeviationCalculation)
                        {
                            break;
                        }
                    }
                }
            }
            // No samples: returns zeros with resultCount 0, which AdjustReliability treats as "not
            // enough data".
            if (answerTimes.Count == 0)
            {
                return result;
            }
            result.resultCount = answerTimes.Count;
            float sum = 0f;
            for (int j = 0; j < answerTimes.Count; j++)
            {
                sum += answerTimes[j];
            }
            result.mean = sum / answerTimes.Count;
            sum = 0f;
            for (int k = 0; k < answerTimes.Count; k++)
            {
                sum += (result.mean - answerTimes[k]) * (result.mean - answerTimes[k]);
            }
            // Population standard deviation, dividing by n. For times 1 and 3: mean 2, squared
            // differences 1 + 1 = 2, 2/2 = 1, so the deviation is 1.
            result.deviation = Mathf.Sqrt(sum / answerTimes.Count);
            // The deviation is raised to at least 1, so the division in AdjustReliability never
            // divides by zero and small spreads do not exaggerate distances.
            result.deviation = Mathf.Max(maxDeviation, result.deviation);
            return result;
        }

        /// <summary>
        /// Plain holder for the mean, deviation and sample count produced by GuessAnswerSpeed.
        /// </summary>
        public class GuessedAnswerSpeed
        {
            internal float mean;
            internal float deviation;
            internal int resultCount;
        }

        /// <summary>
        /// A level set to GAME_DEFAULT defers to the game-wide meter type; any other value wins.
        /// </summary>
        public ScoreMeterType ScoreMeterType
        {
            get
            {
                var setting = this.levelSettings.rewardSettings.scoreMeterType;
                if (setting == ScoreMeterType.GAME_DEFAULT)
                {
                    return QuateVia.game.GameSettings.ScoreMeterType;
                }
                return setting;
            }
        }

        /// <summary>
        /// Same fallback as ScoreMeterType: GameDefault resolves to the game-wide default reward.
        /// </summary>
        public virtual RewardType RewardType
        {
            get
            {
                var setting = this.levelSettings.rewardSettings.rewardType;
                if (setting == RewardType.GameDefault)
                {
                    return QuateVia.game.GameSettings.DefaultReward;
                }
                return setting;
            }
        }

        public virtual ingame.IngameModule GetLevelModule()
        {
            return this.levelSettings.moduleSettings.gameModule;
        }

        /// <summary>
        /// Defaults for optional hooks: not passed, no schedule level, no state to print, and no
        /// end-of-level work. Subclasses override what they need.
        /// </summary>
        public virtual bool IsLevelPassed()
        {
            return false;
        }

        public virtual String GetScheduleTrainingLevel()
        {
            return null;
        }

        public virtual Dictionary<string, string> PrintState()
        {
            return null;
        }

        public virtual void EndAdaptation(LevelResult levelResult)
        {
        }

        public virtual void LogEndResult(LevelResult levelResult)
        {
        }

        /// <summary>
        /// Any non-null override wins, including an empty string. Otherwise the level's instruction
        /// sound setting is used.
        /// </summary>
        internal virtual string GetInstructionSound()
        {
            if (this.overrideInstructionSound != null)
            {
                return this.overrideInstructionSound;
            }
            return this.levelSettings.instructionSettings.instructionSounds;
        }

        /// <summary>
        /// The text may hold alternatives separated by '|', and one is picked at random. For
        /// "Hi|Hello", each has equal chance, since the integer Range excludes its upper bound.
        /// Null or empty text gives null.
        /// </summary>
        public virtual string GetInstructionsText()
        {
            string text = this.levelSettings.instructionSettings.instructionsText;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (text.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                throw new System.NotImplementedException();
            }
            string[] array = text.Split(new char[]
            {
                '|'
            });
            return array[UnityEngine.Random.Range(0, array.Length)];
        }

        /// <summary>
        /// Precedence runs from lowest to highest: Preset, then the level's overrideItemCase when
        /// specified, then the player's letterCase setting. The player's setting replaces even the
        /// level override when allowChangeItemCase is on and a player exists, and it defaults to
        /// Preset.
        /// </summary>
        protected internal virtual ItemCase GetItemCase()
        {
            bool allowChangeItemCase = this.levelSettings.itemSettings.allowChangeItemCase;
            ItemCase itemCase = ItemCase.Preset;
            if (this.levelSettings.itemSettings.overrideItemCase != ItemCase.Unspecified)
            {
                itemCase = this.levelSettings.itemSettings.overrideItemCase;
            }
            if (allowChangeItemCase && PlayerHandler.CurrentPlayer != null)
            {
                itemCase = PlayerHandler.CurrentPlayer.progress.GetSetting<ItemCase>(QuateVia.player.ProgressID.letterCase, ItemCase.Preset);
            }
            return itemCase;
        }

        /// <summary>
        /// One item per content line, using the level's sound folder and the resolved item case.
        /// Lines ParseItem rejects (blank, ";" or "//" comments) are dropped. Null content gives
        /// null.
        /// </summary>
        protected internal virtual IList<TrialItem> ParseItemList(IList<string> content)
        {
            if (content == null)
            {
                return null;
            }
            List<TrialItem> list = new List<TrialItem>(content.Count);
            ItemCase itemCase = this.GetItemCase();
            using (IEnumerator<string> enumerator = content.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string itemDefinition = enumerator.Current;
                    TrialItem trialItem = ParseItem(itemDefinition, itemCase, levelSettings.trialSettings.soundFolder);
                    if (trialItem != null)
                    {
                        list.Add(trialItem);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Instance shortcut that supplies the current item case and level settings.
        /// </summary>
        protected internal virtual List<List<TrialItem>> ParseGroupedSets(IList<string> content)
        {
            return ParseGroupedSets(content, GetItemCase(), levelSettings);
        }
        
        /// <summary>
        /// Three input forms. If the first entry names a .txt resource, each non-empty line not
        /// starting with "#" becomes one simple set. Otherwise, entries before the first "group:"
        /// line are each a simple set. From the first "group:" line on, every such line starts a
        /// new set and the following lines become its items through ParseItem. Empty non-null
        /// content throws at content[0].
        /// </summary>
        public static List<List<TrialItem>> ParseGroupedSets(IList<string> content, ItemCase itemCase, LevelSettings levelSettings)
        {
            if (content == null)
            {
                return null;
            }
            List<List<TrialItem>> sets = new List<List<TrialItem>>();
            List<TrialItem> set = null;
            if (content[0].EndsWith(".txt"))
            {
                string fileText = ResourceList.Instance.GetText(content[0]);
                using (System.IO.TextReader textReader = new System.IO.StringReader(fileText))
                {
                    string line;
                    while ((line = textReader.ReadLine()) != null)
                    {
                        // Collapses any whitespace run to one space, so "a\t\tb" becomes "a b".
                        line = System.Text.RegularExpressions.Regex.Replace(line, @"\s+", " ");
                        if (line.Length != 0)
                        {
                            if (!line.StartsWith("#"))
                            {
                                set = ParseSimpleGroupedSet(line, itemCase, levelSettings);
                                if (set != null)
                                {
                                    sets.Add(set);
                                    set = null;
                                }
                            }
                        }
                    }
                    return sets;
                }
            }
            bool grouped = false;
            using (IEnumerator<string> enumerator = content.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Collapses whitespace runs except line breaks. The next line turns the
                    // two-character sequence backslash-n into a real newline, so item text can
                    // span lines.
                    string line = System.Text.RegularExpressions.Regex.Replace(enumerator.Current, @"[^\S\r\n]+", " ");
                    line = line.Replace("\\n", "\n");
                    // Any text after "group:" on the same line is ignored. grouped never resets,
                    // so later lines are never read as simple sets. Two consecutive "group:" lines
                    // produce an empty set.
                    if (line.StartsWith("group:"))
                    {
                        grouped = true;
                        if (set != null)
                        {
                            sets.Add(set);
                        }
                        set = new List<TrialItem>();
                    }
                    else if (grouped)
                    {
                        TrialItem trialItem = AdaptationBase.ParseItem(line, itemCase, levelSettings.trialSettings.soundFolder);
                        if (trialItem != null)
                        {
                            if (set == null)
                            {
                                set = new List<TrialItem>();
                            }
                            set.Add(trialItem);
                        }
                    }
                    else
                    {
                        set = ParseSimpleGroupedSet(line, itemCase, levelSettings);
                        if (set != null)
                        {
                            sets.Add(set);
                            set = null;
                        }
                    }
                }
            }
            // Adds the last open group, which nothing else flushes. In simple mode, set is already
            // null here.
            if (set != null)
            {
                sets.Add(set);
            }
            return sets;
        }

        /// <summary>
        /// Parses one line of the form: optional text="…" and sound="…" tags, then targets, then
        /// '|' and distractors. The tags become INSTRUCTION items placed first. For example,
        /// text="Pick" cat, dog | cow gives instruction "Pick", targets "cat" and "dog", and
        /// distractor "cow". In the writing game, the targets are turned into parts plus one MODEL
        /// target.
        /// </summary>
        private static List<TrialItem> ParseSimpleGroupedSet(string line, ItemCase itemCase, LevelSettings levelSettings)
        {
            List<TrialItem> items = new List<TrialItem>();
            // GetTag also cuts the tag out of line through ref, so by the split below only targets
            // and distractors remain. The text tag is taken before the sound tag.
            string instructionText = AdaptationBase.GetTag("text", ref line, 0);
            if (instructionText != null)
            {
                TrialItem instructionTextItem = new TrialItem("text", instructionText, null);
                instructionTextItem.itemType = ItemType.INSTRUCTION;
                items.Add(instructionTextItem);
            }
            string instructionSound = AdaptationBase.GetTag("sound", ref line, 0);
            if (instructionSound != null)
            {
                TrialItem instructionSoundItem = new TrialItem("sound", instructionSound, null);
                instructionSoundItem.itemType = ItemType.INSTRUCTION;
                items.Add(instructionSoundItem);
            }
            // Only parts[0] and parts[1] are used; anything after a second '|' is ignored.
            string[] parts = line.Split(new char[]
            {
                '|'
            });
            string[] words;
            string targets = parts[0].Trim();
            string commaPlaceholder = "%COMMA%";
            // An escaped "\," is hidden behind a placeholder so it survives the comma split and is
            // restored as a literal comma in each word.
            targets = targets.Replace("\\,", commaPlaceholder);
            // Commas take priority as separators. "big cat, dog" gives "big cat" and "dog".
            // Without any comma, "big cat dog" gives three words.
            if (targets.Contains(","))
            {
                words = targets.Split(new char[]
                {
                    ','
                });
            }
            else
            {
                words = targets.Split(new char[]
                {
                    ' '
                });
            }
            bool writingGame = levelSettings.moduleSettings.gameModule == IngameModule.BaseWritingGame;
            bool sentenceForming = levelSettings.moduleSettings.gameModule == IngameModule.SentenceForming;
            int index = 0;
            foreach (string word in words)
            {
                string itemText = word.Replace(commaPlaceholder, ",").Trim();
                bool preview = false;
                string soundName = null;
                if (itemText.Contains("sound="))
                {
                    // For example, cat sound="meow" splits into "cat " and "\"meow\"". itemText
                    // becomes "cat", and the sound name is the text between the first and last
                    // double quote, "meow".
                    string[] soundParts = itemText.Split(new string[]
                    {
                        "sound="
                    }, StringSplitOptions.RemoveEmptyEntries);
                    itemText = soundParts[0].Trim();
                    soundName = soundParts[1];
                    int soundStart = soundName.IndexOf('"') + 1;
                    int soundEnd = soundName.LastIndexOf('"');
                    soundName = soundName.Substring(soundStart, soundEnd - soundStart).Trim();
                }
                int bracketStart = itemText.IndexOf('[');
                int bracketEnd = itemText.IndexOf(']');
                // Bracket form, for example "cat[meow]": sound "meow", text "cat". It replaces a
                // sound= value if both occur. A bracket at position 0 is not treated as a sound,
                // and any text after ']' is dropped.
                if (bracketStart > 0 && bracketEnd > 0)
                {
                    soundName = itemText.Substring(bracketStart + 1, bracketEnd - bracketStart - 1);
                    itemText = itemText.Substring(0, bracketStart);
                }
                if (writingGame || sentenceForming)
                {
                    // In the writing and sentence-forming games, a trailing '*' marks a preview
                    // word. "the*" becomes "the", typed PREVIEW and not clickable.
                    if (itemText.EndsWith("*"))
                    {
                        itemText = itemText.Substring(0, itemText.Length - 1);
                        preview = true;
                    }
                }
                TrialItem item = new TrialItem(itemText, itemText, null);
                if (preview)
                {
                    item.itemType = ItemType.PREVIEW;
                    item.canClick = false;
                }
                if (soundName != null)
                {
                    item.presetSoundName = soundName;
                }
                item.ParseHighlight();
                item.SoundFolder = levelSettings.trialSettings.soundFolder;
                item.isTarget = true;
                // Numbers only the target words, from 0 in line order. Instruction and distractor
                // items keep their default index.
                item.originalIndex = index++;
                items.Add(item);
            }
            // Walks every item collected so far, including any instruction items. It clears
            // isTarget on each, joins their PlainText with no separator and adds the result as the
            // single MODEL target. For example, parts "ca" and "t" give the model "cat".
            if (writingGame)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int j = 0; j < items.Count; j++)
                {
                    TrialItem part = items[j];
                    part.isTarget = false;
                    stringBuilder.Append(part.PlainText);
                }
                string modelText = stringBuilder.ToString();
                TrialItem modelItem = new TrialItem(modelText, modelText, null);
                modelItem.itemType = ItemType.MODEL;
                modelItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                modelItem.isTarget = true;
                items.Add(modelItem);
            }
            // A missing or blank distractor section adds no distractors. Distractors use the same
            // comma-or-space rule as targets.
            if (parts.Length >= 2)
            {
                string distractors = parts[1].Trim();
                if (distractors.Length > 0)
                {
                    if (distractors.Contains(","))
                    {
                        words = distractors.Split(new char[]
                        {
                            ','
                        });
                    }
                    else
                    {
                        words = distractors.Split(new char[]
                        {
                            ' '
                        });
                    }
                    foreach (string distractor in words)
                    {
                        string distractorText = distractor.Trim();
                        TrialItem distractorItem = new TrialItem(distractorText, distractorText, null);
                        distractorItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                        distractorItem.itemType = ItemType.DISTRACTOR;
                        items.Add(distractorItem);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Finds tagName immediately followed by '=' and a double-quoted value. It returns the
        /// value and removes the whole name="value" span from text, trimming the rest. For example,
        /// text sound="hi" dog returns "hi" and leaves "dog". An occurrence not followed by '='
        /// triggers a retry further on. Returns null when the name is absent or sits at the very
        /// end.
        /// </summary>
        private static string GetTag(string tagName, ref string text, int startIndex = 0)
        {
            int tagIndex = text.IndexOf(tagName, startIndex);
            if (tagIndex < 0)
            {
                return null;
            }
            int length = tagName.Length;
            // Also guards the index read below, since a name ending the text has no room for '='.
            if (tagIndex + length >= text.Length)
            {
                return null;
            }
            if (text[tagIndex + tagName.Length] != '=')
            {
                return AdaptationBase.GetTag(tagName, ref text, tagIndex + length + 1);
            }
            int valueStart = text.IndexOf('"', tagIndex + length);
            int valueEnd = text.IndexOf('"', valueStart + 1);
            // A tag with '=' but without two quotes after it is a format error and throws.
            if (valueStart < 0 || valueEnd < 0)
            {
                throw new ArgumentException(string.Format("Error on line {0}, looking for \"{1}\"", text, tagName));
            }
            string result = text.Substring(valueStart + 1, valueEnd - valueStart - 1);
            text = text.Remove(tagIndex, valueEnd - tagIndex + 1).Trim();
            return result;
        }

        /// <summary>
        /// Trims the definition and returns null for blank lines or lines starting with ";" or
        /// "//". Otherwise it extracts the six known tags, and takes the text tag or else the
        /// untagged remainder with surrounding quotes stripped. It applies Lowercase or Uppercase
        /// (other cases leave text as is) and builds the item. For example, {dog} image="dog.png"
        /// gives name "dog", text "{dog}", image "dog.png" and sound "dog".
        /// </summary>
        public static TrialItem ParseItem(string itemDefinition, ItemCase itemCase, string soundFolder)
        {
            itemDefinition = itemDefinition.Trim();
            if (itemDefinition.StartsWith(";") || itemDefinition.StartsWith("//") || itemDefinition.Length == 0)
            {
                return null;
            }
            Dictionary<string, string> itemTags = new Dictionary<string, string>();
            string untaggedDefinition = AdaptationBase.ParseItemTags(itemTags, itemDefinition, new string[]
            {
                "image",
                "text",
                "hideItemBackground",
                "itemType",
                "target",
                "sound"
            });
            string itemText = AdaptationBase.GetItemField(itemTags, "text");
            if (itemText == null)
            {
                itemText = untaggedDefinition.Trim(new char[]
                {
                    '"'
                });
            }
            switch (itemCase)
            {
                case ItemCase.Lowercase:
                    itemText = itemText.ToLower();
                    break;
                case ItemCase.Uppercase:
                    itemText = itemText.ToUpper();
                    break;
            }
            string image = AdaptationBase.GetItemField(itemTags, "image");
            string itemType = AdaptationBase.GetItemField(itemTags, "itemType");
            string sound = AdaptationBase.GetItemField(itemTags, "sound");
            string hideItemBackground = AdaptationBase.GetItemField(itemTags, "hideItemBackground");
            string target = AdaptationBase.GetItemField(itemTags, "target");
            // An empty text falls back to the untagged remainder for the name.
            string name = string.IsNullOrEmpty(itemText) ? untaggedDefinition : itemText;
            // Braces mark a word whose name doubles as its sound. They are stripped from itemText
            // for the name, and the name becomes the sound only when no sound tag was given.
            if (name.Contains("{") && name.Contains("}"))
            {
                name = itemText.Replace("{", string.Empty).Replace("}", string.Empty);
                if (sound == null)
                {
                    sound = name;
                }
            }
            TrialItem trialItem = new TrialItem(name, itemText, image);
            trialItem.SoundFolder = soundFolder;
            if (itemType != null)
            {
                // Enum.Parse is case-sensitive and throws for names that are not ItemType members.
                trialItem.itemType = (ItemType)Enum.Parse(typeof(ItemType), itemType);
            }
            if (sound != null)
            {
                trialItem.presetSoundName = sound;
            }
            if (hideItemBackground != null)
            {
                // The tag says hide, so its parsed value is inverted. bool.Parse accepts only true
                // or false, in any letter case, and throws otherwise.
                trialItem.SetShowItemBackground(!bool.Parse(hideItemBackground));
            }
            // Only true changes the item. target="false" leaves isTarget at its default.
            if (target != null && bool.Parse(target))
            {
                trialItem.isTarget = true;
            }
            return trialItem;
        }

        /// <summary>
        /// For each tag name in order, takes its first name="…" occurrence only, stores the trimmed
        /// value and removes the span. It returns the trimmed leftover. A value cannot contain a
        /// double quote, and a missing closing quote makes Substring throw.
        /// </summary>
        private static string ParseItemTags(Dictionary<string, string> itemTags, string itemDefinition, params string[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                string tagStart = tags[i] + "=\"";
                int tagIndex = itemDefinition.IndexOf(tagStart);
                if (tagIndex >= 0)
                {
                    int valueStart = tagIndex + tagStart.Length;
                    int valueEnd = itemDefinition.IndexOf("\"", valueStart);
                    string value = itemDefinition.Substring(valueStart, valueEnd - valueStart).Trim();
                    itemTags[tags[i]] = value;
                    itemDefinition = itemDefinition.Remove(tagIndex, valueEnd - tagIndex + 1);
                }
            }
            return itemDefinition.Trim();
        }

        /// <summary>
        /// Null when the tag was absent.
        /// </summary>
        protected internal static string GetItemField(Dictionary<string, string> itemTags, string fieldName)
        {
            string result = null;
            itemTags.TryGetValue(fieldName, out result);
            return result;
        }

        /// <summary>
        /// Returns 0 unless both counts are positive. A correct answer gains more the rarer correct
        /// answers were: 1 correct of 4 gives share 0.25 and 1 × 0.1/0.29 × 3 ≈ 1.03 at multiplier
        /// 1. A share of 0.99 or more gives 0. A wrong answer loses multiplier × (total/wrong) × 3,
        /// so 3 wrong of 4 gives −4.
        /// </summary>
        public static float CalculateKnowledgeChange(bool correct, float reliabilityMultiplier, int correctAnswersVisible, int wrongAnswersVisible)
        {
            if (wrongAnswersVisible == 0 || correctAnswersVisible == 0 || correctAnswersVisible + wrongAnswersVisible == 0)
            {
                return 0f;
            }
            float knowledgeChange = 0f;
            if (correct)
            {
                float correctShare = (float)correctAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);
                if (correctShare < 0.99)
                {
                    knowledgeChange = reliabilityMultiplier * (0.1f / (correctShare + 0.04f)) * 3f;
                }
            }
            else
            {
                float wrongShare = (float)wrongAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);
                knowledgeChange = -reliabilityMultiplier * (1f / wrongShare) * 3f;
            }
            return knowledgeChange;
        }

        /// <summary>
        /// Unlike ParseItem, this uses invariant-culture conversion. Preset, RandomCase and any
        /// other value return the text unchanged.
        /// </summary>
        internal static string HandleCase(string itemText, ItemCase letterCaseSetting)
        {
            switch (letterCaseSetting)
            {
                case ItemCase.Preset:
                    return itemText;
                case ItemCase.Lowercase:
                    return itemText.ToLowerInvariant();
                case ItemCase.Uppercase:
                    return itemText.ToUpperInvariant();
                case ItemCase.RandomCase:
                    return itemText;
            }
            return itemText;
        }
    }
}
