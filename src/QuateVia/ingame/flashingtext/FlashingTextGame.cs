/*
 * Runs a reading trial in which a text is flashed briefly after a countdown, and the player then
 * answers with dialog or image choices. InitItemFactory chooses the dialog or image factory from
 * the TrialType module parameter. GenerateTrial fills in the texts, creates the answer items,
 * derives the display time from character and word counts, and starts the countdown. Update runs
 * the countdown into ShowText, which schedules the reveal and then HideText, which shows the
 * answer UI. Every finished trial feeds its result back into the reading-speed adjuster.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame.flashlight;
using QuateVia.levels;
using Quatevia.levels;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.flashingtext
{
    public class FlashingTextGame : BaseTrialGame
    {
        /// <summary>
        /// Parameters that are read through GetModuleParam; each Template attribute gives the value
        /// type of its parameter.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(TrialType))]
            TrialType,
            [Template(typeof(float))]
            ReadingSpeedValue
        }

        /// <summary>
        /// The 1.5 seconds are split across the three displayed numbers, so each number shows for
        /// 0.5 seconds.
        /// </summary>
        private const float COUNTDOWN_TIME = 1.5f;
        private const int COUNTDOWN_NUM = 3;

        [Header("FlashingTextGame")]
        [SerializeField] private TMP_Text trialText;
       
        [SerializeField] private GameObject trialPanel;
        [SerializeField] private GameObject countdownPanel;
        [SerializeField] private Image countdownImage;
        [SerializeField] private TMP_Text countDownText;

        [SerializeField] private GameObject dialogContainer;
        [SerializeField] private TMP_Text dialogueText;
        [SerializeField] private GameObject imageSelection;
        [SerializeField] private TMP_Text imageText;
        /// <summary>
        /// This is created in Start, so GenerateTrial relies on Start having run first.
        /// </summary>
        private ReadingSpeedAjuster speedAdjuster;
        
        [Header("Trial type")]
        [SerializeField] private ItemFactory dialogTrials;
        [SerializeField] private ItemFactory imageTrials;
        
        private TrialType trialType;

        /// <summary>
        /// Seconds left in the countdown, counted down in Update while countdownOn is set.
        /// </summary>
        private float countDown;
        /// <summary>
        /// Seconds the text stays visible once revealed, set per trial in GenerateTrial.
        /// </summary>
        private float textShowTime;
        private bool countdownOn;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel testingLevel = null;
            // A named testing level is looked up only when the launch config carries the game id
            // checked here; otherwise, or when that level is missing, the built-in level below is
            // used.
            if (LaunchConfig.Instance.gameID == GameID.FlashlightGame)
            {
                testingLevel = GameLevels.Instance.GetLevel("Testing:FlashingTextImages", false);
            }

            if (testingLevel == null) //if not present, use defaults
            {
                // In the built-in level, each "group:" line begins a trial. The PREVIEW line is
                // the flashed text, the MODEL line is the instruction, and the other lines become
                // answer items in GenerateTrial.
                testingLevel = new GameLevel("FlashingTextGameDialog");
                testingLevel.AddContentRawData("group:");
                testingLevel.AddContentRawData("\"Kuningas.\" itemType=\"PREVIEW\"");
                testingLevel.AddContentRawData("Valitse lukemasi sanan kategoria.\" itemType=\"MODEL\"");
                testingLevel.AddContentRawData("Hallitsijat. target=\"true\" sound=\"\"");
                testingLevel.AddContentRawData("Hedelmät.");
                testingLevel.AddContentRawData("Maat.");
                testingLevel.AddContentRawData("group:");
                testingLevel.AddContentRawData("\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
                testingLevel.AddContentRawData("Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\nValitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin.\" itemType=\"MODEL\"");
                testingLevel.AddContentRawData("<color=#004906FF>Oikein.</color> target=\"true\" sound=\"\"");
                testingLevel.AddContentRawData("<color=#490000FF>Väärin.</color>");
            }
            ApplyFeedbackTestSettings(testingLevel);
            return testingLevel;
        }

        protected override void InitItemFactory()
        {
            // Defaults to Dialog when the parameter is absent; any other trial type uses the image
            // factory.
            trialType = this.GetModuleParam<TrialType>(ModuleParams.TrialType, TrialType.Dialog);
            if (trialType == TrialType.Dialog)
            {
                dialogTrials.gameObject.SetActive(true);
                // These assignments fill the base class's factory and behaviour slots, which the
                // rest of the trial flow uses.
                trialItemFactory = dialogTrials;
                _trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
            }
            else
            {
                imageTrials.gameObject.SetActive(true);
                trialItemFactory = imageTrials;
                _trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
            }
        }

        protected override void Start()
        {
            base.Start();
            // Every finished trial passes trialResult to the adjuster, which sets the timing for
            // the next trial.
            trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;
            speedAdjuster = new ReadingSpeedAjuster();
            // Check if fixed speed has been set
            float fixedSpeedValue = this.GetModuleParam<float>(ModuleParams.ReadingSpeedValue, -1f);
            // The -1 default means no fixed value was given; any value of 0 or more pins the
            // speed.
            if (fixedSpeedValue >= 0)
            {
                speedAdjuster.fixedValue = fixedSpeedValue;
            }
        }

        private void UpdateTrialSpeed()
        {
            speedAdjuster.UpdateValue(trialResult);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> items = activeTrial.Items;
            for (int i = 0; i < items.Count; ++i)
            {
                TrialItem item = items[i];
                // PREVIEW goes to the flashed text, MODEL goes to the instruction for the active
                // trial type, and every other item becomes an answer.
                if (item.itemType == ItemType.PREVIEW)
                {
                    trialText.text = item.RichText;
                }
                else if (item.itemType == ItemType.MODEL)
                {
                    if (trialType == TrialType.Dialog)
                    {
                        dialogueText.text = item.RichText;
                    }
                    else
                    {
                        imageText.text = item.RichText;
                    }
                }
                else
                {
                    trialItemFactory.CreateItem(item);
                }
            }
            // calculate how long the text stays visible
            int characterCount = trialText.text.Length;
            int wordCount = GetWordCount(trialText.text);
            textShowTime = speedAdjuster.GetValue(characterCount, wordCount);

            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                List<LogEventParameter> eventParameters = new List<LogEventParameter>();
                eventParameters.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(characterCount, wordCount)));
                eventParameters.Add(new LogEventParameter("textShowTime", textShowTime));

                GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, eventParameters);
            }

            // The flag stays true until HideText clears it.
            trialBehaviour.trialAnimPlaying = true;
            trialPanel.SetActive(true);
            countdownPanel.SetActive(true);
            // Resets the countdown to "3" at full size with the fill full, and keeps the text
            // hidden until ShowText.
            countDownText.SetText("{0}", COUNTDOWN_NUM);
            countDownText.transform.localScale = Vector3.one;
            trialText.gameObject.SetActive(false);
            countdownImage.fillAmount = 1;
            countDown = COUNTDOWN_TIME;
            countdownOn = true;

            return items;
        }

        /// <summary>
        /// Counts runs of non-whitespace after trimming: "Maitoa voi  juoda." gives 3, and an empty
        /// or all-whitespace string gives 0.
        /// </summary>
        public int GetWordCount(string s)
        {
            var usersString = s.Trim();
            int wordCount = 0, index = 0;

            while (index < usersString.Length)
            {
                // check if current char is part of a word
                while (index < usersString.Length && !char.IsWhiteSpace(usersString[index]))
                    index++;

                // Each pass of the outer loop consumes exactly one word and the whitespace after
                // it.
                wordCount++;

                // skip whitespace until next word
                while (index < usersString.Length && char.IsWhiteSpace(usersString[index]))
                    index++;
            }

            return wordCount;
        }

        protected override void Update()
        {
            base.Update();
            // While the game is paused or has exited the countdown freezes, because deltaTime is
            // not subtracted.
            if (Game.Exited || Game.Paused)
            {
                return;
            }
            if (countdownOn)
            {
                countDown -= Time.deltaTime;
                if (countDown < 0) //no more countdown, call showtext
                {
                    countdownOn = false;
                    ShowText();
                }
                else //update countdown
                {
                    // Example: countDown 1.2 gives ratio 0.8, timeLeft 2.4, the number 3 and scale
                    // Lerp(1, 0.3, 0.6) = 0.58. Each number shrinks from 1 toward 0.3 over its
                    // half second, then the next number appears at full size.
                    float ratio = countDown / COUNTDOWN_TIME;
                    countdownImage.fillAmount = ratio;
                    float timeLeft = ratio * COUNTDOWN_NUM;
                    int timeLeftInt = Mathf.CeilToInt(timeLeft);
                    float s = Mathf.Lerp(1, 0.3f, timeLeftInt - timeLeft);
                    countDownText.transform.localScale = new Vector3(s, s, s);
                    countDownText.SetText("{0}", timeLeftInt);
                }
            }
        }

        private void ShowText()
        {
            countdownPanel.SetActive(false);
            // The text appears 0.5 seconds after the countdown panel hides. Because HideText is
            // scheduled inside that event, textShowTime is counted from the moment of reveal.
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
                }
                trialText.gameObject.SetActive(true);
                EventScheduler.Instance.ScheduleEvent(() => HideText(), textShowTime);
            }, 0.5f);
        }

        private void HideText()
        {
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
            }
            // Hides the text, ends the animation flag, and opens the answer UI for the active
            // trial type.
            trialPanel.SetActive(false);
            trialText.gameObject.SetActive(false);
            trialBehaviour.trialAnimPlaying = false;
            if (trialType == TrialType.Dialog)
            {
                dialogContainer.SetActive(true);
            }
            else
            {
                imageSelection.SetActive(true);
            }
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
        {
            //needed wait to give some time to hear sound
            yield return new WaitForSeconds(delay + 1.0f);
            trialItemFactory.ResetTrialItems();
            dialogContainer.SetActive(false);
            imageSelection.SetActive(false);
        }
    }
}
