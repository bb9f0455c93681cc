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
        protected internal GameLevel level;
        protected internal string overrideInstructionSound;
        protected internal int trialsShown;
        protected internal Trial activeTrial;
        protected internal bool selectionLogicIsWorking;
        private GuessedAnswerSpeed guessedAnswerSpeedLimits;
        protected int maxDistractors;
        protected static class ItemTags
        {
            public const string image = "image";
            public const string text = "text";
            public const string itemType = "itemType";
            public const string sound = "sound";
            public const string hideItemBackground = "hideItemBackground";
            public const string target = "target";
        }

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
                trials -= Mathf.Max(0, levelSettings.adaptationSettings.practiceTrialsInBeginning - trialsShown);
            }
            return Mathf.Max(0, trials);
        }

        public Trial GetNextTrial()
        {
            this.activeTrial = this.GetNextTrialInternal();
            if (this.activeTrial != null && this.levelSettings != null && this.levelSettings.adaptationSettings.practiceTrialsInBeginning > this.trialsShown)
            {
                this.activeTrial.practiceTrial = true;
            }
            this.trialsShown++;
            return this.activeTrial;
        }

        public abstract Trial GetNextTrialInternal();

        public abstract void TrialFinished(TrialResult trialResult, int answerClickedTimes);

        public virtual void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
        }

        protected void AdjustReliability(ref float reliabilityMultiplier, float reactionTime)
        {
            if (this.guessedAnswerSpeedLimits == null)
            {
                this.guessedAnswerSpeedLimits = this.GuessAnswerSpeed();
            }
            if (this.guessedAnswerSpeedLimits.resultCount >= this.trialsNeededForSpeedDeviationCalculation)
            {
                float num = Mathf.Abs(reactionTime - this.guessedAnswerSpeedLimits.mean) / this.guessedAnswerSpeedLimits.deviation;
                if (num > 1f)
                {
                    float num2 = 1f / num;
                    reliabilityMultiplier *= num2;
                }
            }
            
            var wisp = UnityEngine.Object.FindObjectOfType<Wisp>() as Wisp;
            if (wisp)
            {
                reliabilityMultiplier = Mathf.Min(.05f, reliabilityMultiplier);
            }
        }

        private readonly int trialsNeededForSpeedDeviationCalculation = 50;

        protected int itemMultiplier = 1;

        private GuessedAnswerSpeed GuessAnswerSpeed()
        {
            float maxDeviation = 1f;
            GuessedAnswerSpeed result = new GuessedAnswerSpeed();
            List<QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            List<float> list = new List<float>();
            GameLevels instance = GameLevels.Instance;
            for (int m = miniLogs.Count - 1; m >= 0; m--)
            {
                QuateVia.Protobuf.Logging.ProtoMiniLog log = miniLogs[m];
                GameLevel level = instance.GetLevel(log.levelName, false);
                if (!(level == null))
                {
                    if (level.settings.moduleSettings.gameModule == this.levelSettings.moduleSettings.gameModule)
                    {
                        for (int i = log.trials.Count - 1; i >= 0; i--)
                        {
                            QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial = log.trials[i];
                            if (trial.answerWasCorrect)
                            {
                                list.Add(trial.trialSelectableTime);
                                if (list.Count > this.trialsNeededForSpeedDeviationCalculation)
                                {
                                    break;
                                }
                            }
                        }
                        if (list.Count > this.trialsNeededForSpeedDeviationCalculation)
                        {
                            break;
                        }
                    }
                }
            }
            if (list.Count == 0)
            {
                return result;
            }
            result.resultCount = list.Count;
            float num = 0f;
            for (int j = 0; j < list.Count; j++)
            {
                num += list[j];
            }
            result.mean = num / (float)list.Count;
            num = 0f;
            for (int k = 0; k < list.Count; k++)
            {
                num += (result.mean - list[k]) * (result.mean - list[k]);
            }
            result.deviation = Mathf.Sqrt(num / (float)list.Count);
            result.deviation = Mathf.Max(maxDeviation, result.deviation);
            return result;
        }

        public class GuessedAnswerSpeed
        {
            internal float mean;
            internal float deviation;
            internal int resultCount;
        }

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

        internal virtual string GetInstructionSound()
        {
            if (this.overrideInstructionSound != null)
            {
                return this.overrideInstructionSound;
            }
            return this.levelSettings.instructionSettings.instructionSounds;
        }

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

        protected internal virtual List<List<TrialItem>> ParseGroupedSets(IList<string> content)
        {
            return ParseGroupedSets(content, GetItemCase(), levelSettings);
        }
        
        public static List<List<TrialItem>> ParseGroupedSets(IList<string> content, ItemCase itemCase, LevelSettings levelSettings)
        {
            if (content == null)
            {
                return null;
            }
            List<List<TrialItem>> list = new List<List<TrialItem>>();
            List<TrialItem> list2 = null;
            if (content[0].EndsWith(".txt"))
            {
                string text = ResourceList.Instance.GetText(content[0]);
                using (System.IO.TextReader textReader = new System.IO.StringReader(text))
                {
                    string text2;
                    while ((text2 = textReader.ReadLine()) != null)
                    {
                        text2 = System.Text.RegularExpressions.Regex.Replace(text2, @"\s+", " ");
                        if (text2.Length != 0)
                        {
                            if (!text2.StartsWith("#"))
                            {
                                list2 = ParseSimpleGroupedSet(text2, itemCase, levelSettings);
                                if (list2 != null)
                                {
                                    list.Add(list2);
                                    list2 = null;
                                }
                            }
                        }
                    }
                    return list;
                }
            }
            bool flag = false;
            using (IEnumerator<string> enumerator = content.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string text3 = enumerator.Current;
                    string text4 = System.Text.RegularExpressions.Regex.Replace(text3, @"[^\S\r\n]+", " ");
                    text4 = text4.Replace("\\n", "\n");
                    if (text4.StartsWith("group:"))
                    {
                        flag = true;
                        if (list2 != null)
                        {
                            list.Add(list2);
                        }
                        list2 = new List<TrialItem>();
                    }
                    else if (flag)
                    {
                        TrialItem trialItem = AdaptationBase.ParseItem(text4, itemCase, levelSettings.trialSettings.soundFolder);
                        if (trialItem != null)
                        {
                            if (list2 == null)
                            {
                                list2 = new List<TrialItem>();
                            }
                            list2.Add(trialItem);
                        }
                    }
                    else
                    {
                        list2 = ParseSimpleGroupedSet(text4, itemCase, levelSettings);
                        if (list2 != null)
                        {
                            list.Add(list2);
                            list2 = null;
                        }
                    }
                }
            }
            if (list2 != null)
            {
                list.Add(list2);
            }
            return list;
        }

        private static List<TrialItem> ParseSimpleGroupedSet(string line, ItemCase itemCase, LevelSettings levelSettings)
        {
            List<TrialItem> list = new List<TrialItem>();
            string tag = AdaptationBase.GetTag("text", ref line, 0);
            if (tag != null)
            {
                TrialItem trialItem = new TrialItem("text", tag, null);
                trialItem.itemType = ItemType.INSTRUCTION;
                list.Add(trialItem);
            }
            string tag2 = AdaptationBase.GetTag("sound", ref line, 0);
            if (tag2 != null)
            {
                TrialItem trialItem2 = new TrialItem("sound", tag2, null);
                trialItem2.itemType = ItemType.INSTRUCTION;
                list.Add(trialItem2);
            }
            string[] array = line.Split(new char[]
            {
                '|'
            });
            string[] array2;
            string text = array[0].Trim();
            string text2 = "%COMMA%";
            text = text.Replace("\\,", text2);
            if (text.Contains(","))
            {
                array2 = text.Split(new char[]
                {
                    ','
                });
            }
            else
            {
                array2 = text.Split(new char[]
                {
                    ' '
                });
            }
            bool flag = levelSettings.moduleSettings.gameModule == IngameModule.BaseWritingGame;
            bool flag2 = levelSettings.moduleSettings.gameModule == IngameModule.SentenceForming;
            int num = 0;
            foreach (string text4 in array2)
            {
                string text3 = text4.Replace(text2, ",").Trim();
                bool flag3 = false;
                string text5 = null;
                if (text3.Contains("sound="))
                {
                    string[] array4 = text3.Split(new string[]
                    {
                        "sound="
                    }, StringSplitOptions.RemoveEmptyEntries);
                    text3 = array4[0].Trim();
                    text5 = array4[1];
                    int num2 = text5.IndexOf('"') + 1;
                    int num3 = text5.LastIndexOf('"');
                    text5 = text5.Substring(num2, num3 - num2).Trim();
                }
                int num4 = text3.IndexOf('[');
                int num5 = text3.IndexOf(']');
                if (num4 > 0 && num5 > 0)
                {
                    text5 = text3.Substring(num4 + 1, num5 - num4 - 1);
                    text3 = text3.Substring(0, num4);
                }
                if (flag || flag2)
                {
                    if (text3.EndsWith("*"))
                    {
                        text3 = text3.Substring(0, text3.Length - 1);
                        flag3 = true;
                    }
                }
                string text6 = text3;

                TrialItem trialItem3 = new TrialItem(text6, text6, null);
                if (flag3)
                {
                    trialItem3.itemType = ItemType.PREVIEW;
                    trialItem3.canClick = false;
                }
                if (text5 != null)
                {
                    trialItem3.presetSoundName = text5;
                }
                trialItem3.ParseHighlight();
                trialItem3.SoundFolder = levelSettings.trialSettings.soundFolder;
                trialItem3.isTarget = true;
                trialItem3.originalIndex = num++;
                list.Add(trialItem3);
            }
            if (flag)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int j = 0; j < list.Count; j++)
                {
                    TrialItem trialItem4 = list[j];
                    trialItem4.isTarget = false;
                    stringBuilder.Append(trialItem4.PlainText);
                }
                string text7 = stringBuilder.ToString();
                TrialItem trialItem5 = new TrialItem(text7, text7, null);
                trialItem5.itemType = ItemType.MODEL;
                trialItem5.SoundFolder = levelSettings.trialSettings.soundFolder;
                trialItem5.isTarget = true;
                list.Add(trialItem5);
            }
            if (array.Length >= 2)
            {
                string text8 = array[1].Trim();
                if (text8.Length > 0)
                {
                    if (text8.Contains(","))
                    {
                        array2 = text8.Split(new char[]
                        {
                            ','
                        });
                    }
                    else
                    {
                        array2 = text8.Split(new char[]
                        {
                            ' '
                        });
                    }
                    foreach (string text9 in array2)
                    {
                        string text10 = text9.Trim();
                        TrialItem trialItem6 = new TrialItem(text10, text10, null);
                        trialItem6.SoundFolder = levelSettings.trialSettings.soundFolder;
                        trialItem6.itemType = ItemType.DISTRACTOR;
                        list.Add(trialItem6);
                    }
                }
            }
            return list;
        }

        private static string GetTag(string tagName, ref string text, int startIndex = 0)
        {
            int num = text.IndexOf(tagName, startIndex);
            if (num < 0)
            {
                return null;
            }
            int length = tagName.Length;
            if (num + length >= text.Length)
            {
                return null;
            }
            if (text[num + tagName.Length] != '=')
            {
                return AdaptationBase.GetTag(tagName, ref text, num + length + 1);
            }
            int num2 = text.IndexOf('"', num + length);
            int num3 = text.IndexOf('"', num2 + 1);
            if (num2 < 0 || num3 < 0)
            {
                throw new ArgumentException(string.Format("Error on line {0}, looking for \"{1}\"", text, tagName));
            }
            string result = text.Substring(num2 + 1, num3 - num2 - 1);
            text = text.Remove(num, num3 - num + 1).Trim();
            return result;
        }

        public static TrialItem ParseItem(string itemDefinition, ItemCase itemCase, string soundFolder)
        {
            itemDefinition = itemDefinition.Trim();
            if (itemDefinition.StartsWith(";") || itemDefinition.StartsWith("//") || itemDefinition.Length == 0)
            {
                return null;
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string itemDefinition2 = AdaptationBase.ParseItemTags(dictionary, itemDefinition, new string[]
            {
                "image",
                "text",
                "hideItemBackground",
                "itemType",
                "target",
                "sound"
            });
            string itemField = AdaptationBase.GetItemField(dictionary, "text");
            if (itemField == null)
            {
                itemField = itemDefinition2.Trim(new char[]
                {
                    '"'
                });
            }
            switch (itemCase)
            {
                case ItemCase.Lowercase:
                    itemField = itemField.ToLower();
                    break;
                case ItemCase.Uppercase:
                    itemField = itemField.ToUpper();
                    break;
            }
            string itemField2 = AdaptationBase.GetItemField(dictionary, "image");
            string itemField3 = AdaptationBase.GetItemField(dictionary, "itemType");
            string itemField4 = AdaptationBase.GetItemField(dictionary, "sound");
            string itemField5 = AdaptationBase.GetItemField(dictionary, "hideItemBackground");
            string itemField6 = AdaptationBase.GetItemField(dictionary, "target");
            string text = string.IsNullOrEmpty(itemField) ? itemDefinition2 : itemField;
            if (text.Contains("{") && text.Contains("}"))
            {
                text = itemField.Replace("{", string.Empty).Replace("}", string.Empty);
                if (itemField4 == null)
                {
                    itemField4 = text;
                }
            }
            TrialItem trialItem = new TrialItem(text, itemField, itemField2);
            trialItem.SoundFolder = soundFolder;
            if (itemField3 != null)
            {
                trialItem.itemType = (ItemType)((int)Enum.Parse(typeof(ItemType), itemField3));
            }
            if (itemField4 != null)
            {
                trialItem.presetSoundName = itemField4;
            }
            if (itemField5 != null)
            {
                trialItem.SetShowItemBackground(!bool.Parse(itemField5));
            }
            if (itemField6 != null && bool.Parse(itemField6))
            {
                trialItem.isTarget = true;
            }
            return trialItem;
        }

        private static string ParseItemTags(Dictionary<string, string> itemTags, string itemDefinition, params string[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                string text = tags[i] + "=\"";
                int num = itemDefinition.IndexOf(text);
                if (num >= 0)
                {
                    int num2 = num + text.Length;
                    int num3 = itemDefinition.IndexOf("\"", num2);
                    string value = itemDefinition.Substring(num2, num3 - num2).Trim();
                    itemTags[tags[i]] = value;
                    itemDefinition = itemDefinition.Remove(num, num3 - num + 1);
                }
            }
            return itemDefinition.Trim();
        }

        protected internal static string GetItemField(Dictionary<string, string> itemTags, string fieldName)
        {
            string result = null;
            itemTags.TryGetValue(fieldName, out result);
            return result;
        }

        public static float CalculateKnowledgeChange(bool correct, float reliabilityMultiplier, int correctAnswersVisible, int wrongAnswersVisible)
        {
            if (wrongAnswersVisible == 0 || correctAnswersVisible == 0 || correctAnswersVisible + wrongAnswersVisible == 0)
            {
                return 0f;
            }
            float num = 0f;
            if (correct)
            {
                float num2 = (float)correctAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);
                if ((double)num2 < 0.99)
                {
                    num = reliabilityMultiplier * (0.1f / (num2 + 0.04f)) * 3f;
                }
            }
            else
            {
                float num2 = (float)wrongAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);
                num = -reliabilityMultiplier * (1f / num2) * 3f;
            }
            return num;
        }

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
