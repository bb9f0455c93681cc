/*
 * Runs a true/false questionnaire: each trial shows one MODEL item as the question and fills the
 * two answer buttons with the trial's remaining items in order. Start reads module parameters,
 * hooks pause handling and the buttons' click listeners, and starts the level instructions.
 * GenerateTrial then runs for each trial, resetting each button through SetItem before assigning
 * its item. During a pause, the question and instruction text are hidden and afterwards restored
 * to their previous visibility.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame
{
    public class QuestionnaireGame : BaseTrialGame
    {
        public enum ModuleParams
        {
            /// <summary>
            /// The Template attribute gives the type GetModuleParam reads each parameter as.
            /// </summary>
            [Template(typeof(float))]
            textCharacterSpacing,
            [Template(typeof(bool))]
            pauseTimeOutTimerWhenTrialIsNotActive,
        }

        [Header("QuestionnaireGame")]
        [SerializeField]
        private TextMeshProUGUI questionText;
        public GameObject question;
        public GameObject trueButton;
        public GameObject falseButton;
        private bool questionActivityBeforePause;
        private bool instructionTextActivityBeforePause;
        public bool PauseTimeOutTimerWhenTrialIsNotActive
        {
            get;
            private set;
        }
        public string QuestionText
        {
            get
            {
                return questionText.text;
            }
            set
            {
                // Null or empty text is replaced by a single space, so the component never holds
                // empty text; GenerateTrial and the trial-end routine clear the question this way.
                if (string.IsNullOrEmpty(value))
                {
                    questionText.text = " ";
                }
                else
                {
                    questionText.text = value;
                }
            }
        }

        public override GameLevel GetLevelForTesting()
        {
            // The test level has four groups, each a MODEL sentence followed by answer items, with
            // the correct one marked target="true". The third group has a single answer, so
            // GenerateTrial hides the false button for it.
            GameLevel gameLevel = new GameLevel("FluencyTest");
            gameLevel.settings.instructionSettings.instructionsText = "Lue lause ja vastaa, onko lause totta vai ei. Yritä saada mahdollisimman monta oikeaa vastausta ennen kuin aika loppuu!";
            gameLevel.settings.adaptationSettings.practiceTrialsInBeginning = 1;
            gameLevel.contentRawData.Add("group:");
            gameLevel.contentRawData.Add("\"Maitoa voi juoda.\" itemType=\"MODEL\"");
            gameLevel.contentRawData.Add("Oikein. target=\"true\" sound=\"\"");
            gameLevel.contentRawData.Add("Väärin.");
            gameLevel.contentRawData.Add("group:");
            gameLevel.contentRawData.Add("\"Pallo on pyöreä.\" itemType=\"MODEL\"");
            gameLevel.contentRawData.Add("Oikein. target=\"true\" sound=\"\"");
            gameLevel.contentRawData.Add("Väärin.");
            gameLevel.contentRawData.Add("group:");
            gameLevel.contentRawData.Add("\"Väliaika.\" itemType=\"MODEL\"");
            gameLevel.contentRawData.Add("Jatketaan... target=\"true\" sound=\"\"");
            gameLevel.contentRawData.Add("group:");
            gameLevel.contentRawData.Add("\"Neliö on pyöreä.\" itemType=\"MODEL\"");
            gameLevel.contentRawData.Add("Oikein.");
            gameLevel.contentRawData.Add("Väärin. target=\"true\" sound=\"\"");
            ApplyFeedbackTestSettings(gameLevel);
            return gameLevel;
        }

        protected override void Start()
        {
            base.Start();
            Game.Instance.PauseEvent += HandlePauseEvent;
            float letterSpacingParam = GetModuleParam<float>(ModuleParams.textCharacterSpacing, 0);
            // Spacing is applied only when positive, to every text component under the question,
            // including inactive ones.
            if (letterSpacingParam > 0)
            {
                TextMeshProUGUI[] textComponents = question.GetComponentsInChildren<TextMeshProUGUI>(true);
                foreach (TextMeshProUGUI component in textComponents)
                {
                    component.characterSpacing = letterSpacingParam;
                }
            }

            PauseTimeOutTimerWhenTrialIsNotActive = GetModuleParam(ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
            UseTemplateBackground();

            PlayLevelInstructionsAndStartTrial(0.2f);
            // Both buttons report clicks to the same handler; which answer is correct comes from
            // the item's target flag, not from the button.
            trueButton.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            falseButton.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            trueButton.AddComponent<ItemHolder>();
            falseButton.AddComponent<ItemHolder>();
        }

        protected override void OnDestroy()
        {
            // Game.Instance may already be gone during teardown, in which case unsubscribing is
            // skipped.
            if (Game.Instance != null)
            {
                Game.Instance.PauseEvent -= HandlePauseEvent;
            }
            base.OnDestroy();
        }

        private void HandlePauseEvent(bool pauseStatus, PauseCause cause)
        {
            if (question != null)
            {
                if (pauseStatus)
                {
                    // The visibility before the pause is stored so that resuming restores it
                    // instead of forcing the object visible.
                    questionActivityBeforePause = question.activeSelf;
                    question.SetActive(!pauseStatus);
                }
                else
                {
                    question.SetActive(questionActivityBeforePause);
                }
            }
            if (levelInstructionsText != null)
            {
                if (pauseStatus)
                {
                    instructionTextActivityBeforePause = levelInstructionsText.activeSelf;
                    levelInstructionsText.SetActive(!pauseStatus);
                }
                else
                {
                    levelInstructionsText.SetActive(instructionTextActivityBeforePause);
                }
            }
        }

        /// <summary>
        /// This override is left empty, so the call to it in GenerateTrial does nothing here.
        /// </summary>
        protected internal override void SetTrialInstruction()
        {
        }
        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();

            question.SetActive(true);
            // The text is cleared first so that a trial with no MODEL item shows a blank question
            // rather than the previous one.
            QuestionText = null;
            foreach (TrialItem item in activeTrial.Items)
            {
                if (item.itemType == ItemType.MODEL)
                {
                    QuestionText = item.RichText;
                    break;
                }
            }
            questionText.enabled = true;

            // Get list of buttons.
            // true and false buttons right now.
            GameObject[] buttons = { trueButton, falseButton };
            // Fetch trial items and initialize buttons.
            for (int j = 0, i = 0; i < buttons.Length; i++)
            {
                while (j < activeTrial.Items.Count && activeTrial.Items[j].itemType == ItemType.MODEL) j++;
                // j walks the items once and skips MODEL entries: for [MODEL, A, B], the true
                // button gets A and the false button gets B. Items beyond the second answer are
                // not shown, and with only one answer the false button gets null.
                TrialItem item = j < activeTrial.Items.Count ? activeTrial.Items[j++] : null;

                // A null item hides the button, and SetItem marks it Disabled; the button is still
                // set clickable below.
                buttons[i].SetActive(item != null);
                SetItem(buttons[i], item);
                if (item != null)
                    trialItemFactory.SetTrialItemParent(buttons[i].transform, true);
                buttons[i].gameObject.SetClickable(true);
            }

            PlayTrialInstruction();
            
            // Returns every item of the trial, including the MODEL item shown as the question.
            return activeTrial.Items;
        }

        private void SetItem(GameObject button, TrialItem item)
        {
            TrialQuestionnaireObject obj = button.GetComponent<TrialQuestionnaireObject>();
            // The reset runs before the new item is assigned, so state from the previous trial is
            // cleared first.
            obj.ResetTrialObject();
            obj.Item = item;
            obj.ItemState = item == null ? BaseTrialObject.TrialItemState.Disabled : BaseTrialObject.TrialItemState.Active;
        }
    }
}
