/*
 * Runs a quiz trial game in which answer items sit in a UI grid under a title, with a dancing
 * host, an applauding audience and extra camera cuts. Start plays the intro music and subscribes
 * Clap, HideExtraCameras and ShowPlayerReaction to trial and item events. CameraPathFinished
 * starts the level instructions and first trial once, when the intro zoom path reports it has
 * finished. GenerateTrial moves instruction items into the title and builds the grid, and
 * HideTrialItemsAfterDelay clears the grid after a result. Camera cuts set camTimer, which Update
 * counts down to switch back to the normal view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.adaptation;

namespace QuateVia.ingame.quizgame
{
    public class QuizGame : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(string))]
            HelpText
        }

        [Header("QuizGame")]
        public GridLayoutGroup grid;
        public TextMeshPro titleText;
        string helpText;
        bool alreadyStarted;
        public ExtraCameras extraCameras;
        public CameraPathAnimator zoomCameraPath;
        /// <summary>
        /// Seconds left before an extra camera view is dropped; a value at or below zero means no
        /// timer is running.
        /// </summary>
        float camTimer;
        public GameObject endCredits;
        public TextMeshProUGUI endCreditsText;
        public Transform endCreditsRadial;
        public GameObject fadeToBlack;

        public GameObject quizHost;

        //Sound
        [Header("Sound")]
        public AudioSource titleMusic;
        public AudioSource correctClap;
        public AudioSource wrongClap;
        public AudienceReactions audience;

        /// <summary>
        /// When the game was launched directly as QuizGame, this loads the named test level.
        /// Otherwise it builds one in code with pseudo-random adaptation, 16 trials and 3 to 8
        /// items per trial.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID == GameID.QuizGame)
            {
                level = GameLevels.Instance.GetLevel("TestLevels:QuizGame-Regular", true);
            }
            else
            {
                level = new GameLevel("QuizGame-Regular");
                level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
                level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
                level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.increaseItemsNeededCount, 1);
                level.settings.adaptationSettings.trialCount = 16;
                level.settings.adaptationSettings.minItems = 3;
                level.settings.adaptationSettings.maxItems = 8;
            }
            ApplyFeedbackTestSettings(level);
            return level;
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();

            titleMusic.Play();

            TextAsset textAsset = Resources.Load("QuizGameCreditsOverride") as TextAsset;
            if (textAsset != null)
                endCreditsText.text = textAsset.text;

            helpText = GetModuleParam(ModuleParams.HelpText, helpText);

            // During the intro the audience mixer snapshot is on and the level's victory music
            // plays through the audience source; CameraPathFinished switches the snapshot off
            // again.
            audience.SwitchMixerSnapshot(true);
            AudioSource audioSource = audience.GetAudioSource();
            audioSource.clip = levelSounds.victoryMusic;
            audioSource.Play();

            // These handlers tie camera cuts to the trial flow: the normal view returns when a
            // trial becomes active, the audience claps as a trial ends, and each selection gets a
            // reaction shot.
            trialBehaviour.trialEvents.TrialActiveEvent += HideExtraCameras;
            trialBehaviour.trialEvents.TrialEndingEvent += Clap;
            itemBehaviour.itemEvents.TrialSelectedEvent += ShowPlayerReaction;

            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
        }
        public void CameraPathFinished()
        {
            // Only the first call proceeds, so a repeated finish signal cannot start the
            // instructions and first trial twice.
            if (alreadyStarted)
            {
                Debug.LogWarning("CameraPathFinished called again");
                return;
            }
            alreadyStarted = true;
            zoomCameraPath.Pause();
            CameraPath path = zoomCameraPath.GetComponent<CameraPath>();
            path.eventList.Clear();

            PlayLevelInstructionsAndStartTrial(0.2f);

            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", false);
            audience.SwitchMixerSnapshot(false);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> trialItems = activeTrial.Items;

            titleText.text = activeTrial.TextInstruction;

            //Remove instructions from items list and add rich text
            for (int i = trialItems.Count - 1; i >= 0; i--)
            {
                TrialItem item = trialItems[i];
                // The loop walks backwards so RemoveAt does not shift items not yet visited.
                // Because of this order, the earliest instruction with rich text writes the title
                // last: with rich-text instructions at indices 0 and 3, index 3 is applied first
                // and index 0 overwrites it.
                if (item.itemType == ItemType.INSTRUCTION)
                {
                    if (item.RichText != null)
                    {
                        titleText.text = item.RichText;
                    }
                    trialItems.RemoveAt(i);
                }
            }

            var uiTrialObjs = ((UIItemFactory)trialItemFactory).GenerateGridTrial(trialItems, grid, true);
            List<TMP_Text> textFields = new List<TMP_Text>(uiTrialObjs.Count);

            for (int i = 0; i < uiTrialObjs.Count; i++)
            {
                UITrialObject uiTrialObject = uiTrialObjs[i];
                Image image = uiTrialObject.GetComponent<Image>();
                // Resets each cell to white, the base colour over which QuizGameItemBehaviour
                // tints chosen answers.
                image.color = Color.white;

                if (uiTrialObject.Item != null)
                    textFields.Add(uiTrialObject.text);
            }

            if (helpText != null && string.IsNullOrEmpty(titleText.text))
            {
                titleText.text = helpText;
            }

            SetTrialInstruction();
            PlayTrialInstruction(0f);

            // Forces the layout to update so the grid cells have their final sizes before text
            // sizes are normalized across them.
            Canvas.ForceUpdateCanvases();

            ItemTextResizer.NormalizeTextSize(textFields);

            return trialItems;
        }

        [ContextMenu("Resize")]
        public void Resize()
        {
            ItemTextResizer.NormalizeTextSize(trialItemFactory.activeTrialObjects);
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
        {
            // Items are cleared after 1.6 seconds, or after 3.2 seconds when the trial was not
            // correct on the first try and wrong-answer feedback is enabled. The reset is
            // scheduled for the same moment the coroutine stops waiting.
            float removeTime = 1.6f;
            if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                removeTime *= 2;
            }
            EventScheduler.Instance.ScheduleEvent(() => {
                trialItemFactory.ResetTrialItems();
            }, removeTime);

            yield return new WaitForSeconds(removeTime);
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            Debug.Log("Play ending anim routine");

            endCredits.SetActive(true);
            audience.SwitchMixerSnapshot(true);

            titleMusic.Play();
            correctClap.loop = true;
            correctClap.Play();
            wrongClap.loop = true;
            wrongClap.Play();

            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
            PlayVictorySequence(false, playerAvatar.GetComponentInChildren<Animator>(), "Dance");

            extraCameras.audienceCameraPath.Stop();
            extraCameras.audienceCameraPath.GetComponent<CameraPath>().loop = true;
            extraCameras.audienceCameraPath.animationMode = CameraPathAnimator.animationModes.reverse;
            extraCameras.ShowCamera(ExtraCamName.audience);

            zoomCameraPath.Play();

            yield return new WaitForSeconds(4.5f);

            fadeToBlack.SetActive(true);

            yield return new WaitForSeconds(1f);

            Debug.Log("Ending anim done");
        }

        /// <summary>
        /// Runs as each trial ends. The correct clap needs a first-try correct result and
        /// correct-answer feedback. Every other case plays the wrong clap only when wrong-answer
        /// feedback is on, and is silent otherwise. The audience camera shows for two seconds
        /// either way.
        /// </summary>
        public void Clap()
        {
            if (trialResult == TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                correctClap.Play();
            }
            else if (trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                wrongClap.Play();
            }
            extraCameras.ShowCamera(ExtraCamName.audience);
            camTimer = 2f;
        }
        /// <summary>
        /// Random.Range with int bounds 0 and 2 returns 0 or 1, so the player and host cameras are
        /// equally likely.
        /// </summary>
        void ShowPlayerReaction(string itemLoggingName, bool correct)
        {
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                extraCameras.ShowCamera(ExtraCamName.player);
            }
            else
            {
                extraCameras.ShowCamera(ExtraCamName.host);
            }
            camTimer = 2f;
        }
        void HideExtraCameras()
        {
            camTimer = 0;
            extraCameras.ShowCamera(ExtraCamName.none);
        }

        protected override void Update()
        {
            base.Update();
            // After Clap sets 2 seconds, about 120 frames at 60 fps bring the timer to zero.
            // HideExtraCameras then runs once and leaves the timer at zero.
            if (camTimer > 0)
            {
                camTimer -= Time.deltaTime;
                if (camTimer <= 0)
                {
                    HideExtraCameras();
                }
            }

            if (endCredits.activeSelf)
            {
                // The integer expression 360 * 45 / 360 is 45, so the radial turns 45 degrees per
                // second about z while the credits show.
                endCreditsRadial.Rotate(new Vector3(0, 0, 360 * 45 / 360 * Time.deltaTime));
            }
        }
    }
}
