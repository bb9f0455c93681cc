/*
 * Runs a reading trial in which a spotlight sweeps across a sentence on a wall, and the player
 * then answers with dialog or image choices. Start adds IK to the avatar, measures the ground's
 * texture tiling, sizes the spotlight and starts the level. GenerateTrial lays out the wall text,
 * sets the sweep's endpoints and duration, moves the camera, player and ground, and enables the
 * sweep. MovementFinished ends the animation and reveals the answers. Every finished trial passes
 * its result to the reading-speed adjuster.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using Quatevia.levels;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
    public class FlashlightGame : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(TrialType))]
            TrialType,
            [Template(typeof(float))]
            FlashlightSize,
            [Template(typeof(float))]
            ReadingSpeedValue
        }

        [Header("Flashlight Game")]
        [SerializeField] private TextMeshPro wallText;
        [SerializeField] private MoveLightTarget lightTarget;
        [SerializeField] private Light spotLight;

        [SerializeField] private GameObject dialogContainer;
        [SerializeField] private TMP_Text dialogueText;
        [SerializeField] private GameObject imageSelection;
        [SerializeField] private TMP_Text imageText;
        [SerializeField] private Transform ground;
        [SerializeField] private FollowWithOffset spotlightFollow;
        [SerializeField] private FollowWithOffset playerFollow;
        [SerializeField] private FollowWithOffset cameraFollow;

        [Header("Trial type")]
        [SerializeField] private ItemFactory dialogTrials;
        [SerializeField] private ItemFactory imageTrials;
        private TrialType trialType;

        private ReadingSpeedAjuster speedAdjuster;

        /// <summary>
        /// The halo object found by the name "Halo"; it is shown only while the light sweeps.
        /// </summary>
        private GameObject flashlightHalo;

        private AnimatorLookAtTarget lookAt;

        /// <summary>
        /// This value and groundTileSize keep the ground texture visually continuous when the
        /// camera is moved between trials.
        /// </summary>
        private float originalGroundX;
        private float groundTileSize;

        private float flashlightSize;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel testingLevel = null;
            // A named testing level is looked up only for this game id; otherwise, or when that
            // level is missing, the built-in groups below are used.
            if (LaunchConfig.Instance.gameID == GameID.FlashlightGame)
            {
                testingLevel = GameLevels.Instance.GetLevel("Testing:FlashlightImages", false);
            }
            if (testingLevel == null) //if not present, use defaults
            {
                testingLevel = new GameLevel("FlashlightGameDialog");
                testingLevel.AddContentRawData("group:");
                testingLevel.AddContentRawData("\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
                testingLevel.AddContentRawData("Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\nValitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin.\" itemType=\"MODEL\"");
                testingLevel.AddContentRawData("<color=#004906FF>Oikein.</color> target=\"true\" sound=\"\"");
                testingLevel.AddContentRawData("<color=#490000FF>Väärin.</color>");
                testingLevel.AddContentRawData("group:");
                testingLevel.AddContentRawData("\"Tässä on monivalintakysymys! Mitäs pidät? (Kannattaa vastata, että pidit) \" itemType=\"PREVIEW\"");
                testingLevel.AddContentRawData("Valitse sopiva vaihtoehto\" itemType=\"MODEL\"");
                testingLevel.AddContentRawData("En pitänyt.");
                testingLevel.AddContentRawData("Mitä?");
                testingLevel.AddContentRawData("Pidin kovasti! target=\"true\" sound=\"\"");
                testingLevel.AddContentRawData("En lukenut tekstiä...");
            }
            ApplyFeedbackTestSettings(testingLevel);
            return testingLevel;
        }

        protected override void InitItemFactory()
        {
            trialType = this.GetModuleParam<TrialType>(ModuleParams.TrialType, TrialType.Dialog);
            if (trialType == TrialType.Dialog)
            {
                dialogTrials.gameObject.SetActive(true);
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

            trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;

            // The component is added at runtime; in its own Start it also looks up
            // FlashlightIKPosition by name.
            Animator animator = sceneAvatar.GetComponentInChildren<Animator>();
            lookAt = animator.gameObject.AddComponent<AnimatorLookAtTarget>();
            lookAt.animator = animator;
            lookAt.target = GameObject.Find("PlayerLookTarget").transform;
            originalGroundX = ground.position.x;
            // World length of one texture repeat: a scale of 40 tiled 4 times gives 10 units.
            groundTileSize = ground.localScale.x / ground.GetComponent<MeshRenderer>().material.mainTextureScale.x;

            flashlightHalo = GameObject.Find("Halo");
            flashlightHalo.SetActive(false);

            // The default is the current spotAngle / 6. The value is clamped to 2..10, so
            // spotAngle ends up between 12 and 60 degrees: a parameter of 20 gives 10, which gives
            // 60 degrees.
            flashlightSize = Mathf.Clamp(this.GetModuleParam<float>(ModuleParams.FlashlightSize, spotLight.spotAngle / 6),2,10);
            spotLight.spotAngle = flashlightSize * 6;

            speedAdjuster = new ReadingSpeedAjuster();

            // Check if fixed speed has been set
            float fixedSpeedValue = this.GetModuleParam<float>(ModuleParams.ReadingSpeedValue, -1f);
            // The -1 default means no fixed value was given; 0 or more pins the speed.
            if (fixedSpeedValue >= 0)
            {
                speedAdjuster.fixedValue = fixedSpeedValue;
            }

            // Starts the instructions, then the first trial, after a 0.2 second delay.
            PlayLevelInstructionsAndStartTrial(.2f);
        }

        private void UpdateTrialSpeed()
        {
            speedAdjuster.UpdateValue(trialResult);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var items = activeTrial.Items;
            // Clearing both texts keeps the previous trial's instruction from showing when an item
            // of that type is absent.
            imageText.text = string.Empty;
            dialogueText.text = string.Empty;
            for (int i = 0; i < items.Count; ++i)
            {
                TrialItem item = items[i];
                if (item.itemType == ItemType.PREVIEW)
                {
                    wallText.text = item.RichText;
                    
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
            // Forces a rebuild so that textInfo reflects the new text before it is measured.
            wallText.ForceMeshUpdate();
            TMP_TextInfo info = wallText.textInfo;
            // update the line info.
            TMP_LineInfo wordTextinfo = info.lineInfo[0];
            Vector3 tl = Camera.main.WorldToViewportPoint(wordTextinfo.lineExtents.min);
            Vector3 br = Camera.main.WorldToViewportPoint(wordTextinfo.lineExtents.max);
            float wordWidth = br.x - tl.x;
            bool wideWord = wordWidth > (0.9f);
            if (wideWord)
            {
                Debug.Log("The text does NOT fit the screen!");
            }
            else
            {
                Debug.Log("The text DOES fit the screen!");
            }
            float wordY = wallText.transform.position.y;
            // Moves the text to x = 0, keeping its height and depth.
            wallText.transform.position = new Vector3(0, wordY, wallText.transform.position.z);
            if (wideWord)
            {
                // Wide text is left-anchored so it starts at x = 0 and runs right, with the camera
                // following the light. Short text is centred under a static camera.
                wallText.alignment = TextAlignmentOptions.MidlineLeft;
                wallText.GetComponent<TextContainer>().anchorPosition = TextContainerAnchors.Left;
                wallText.transform.position = new Vector3(0, wordY, wallText.transform.position.z);
            }
            else
            {
                wallText.alignment = TextAlignmentOptions.Center;
                wallText.GetComponent<TextContainer>().anchorPosition = TextContainerAnchors.Middle;
            }

            //light is moved based on the word
            wallText.ForceMeshUpdate();
            info = wallText.textInfo;
            wordTextinfo = info.lineInfo[0];
            float lightOffset = 2.2f;
            // The light sweeps at text height from 2.2 units before the line's left edge to 2.2
            // units past its right edge.
            lightTarget.start = new Vector3(wordTextinfo.lineExtents.min.x - lightOffset, wordY, 0);
            lightTarget.end = new Vector3(wordTextinfo.lineExtents.max.x + lightOffset, wordY, 0);
            //how long it takes is based on length
            lightTarget.moveTime = speedAdjuster.GetValue(info.characterCount, info.wordCount);
            //movement of the camera is calculated
            float groundToCameraOffset = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;
            // The followers are turned off so they do not pull the objects back while they are
            // being repositioned.
            playerFollow.enabled = false;
            cameraFollow.enabled = false;
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                List<LogEventParameter> eventParameters = new List<LogEventParameter>();
                eventParameters.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(info.characterCount, info.wordCount)));
                eventParameters.Add(new LogEventParameter("textShowTime", lightTarget.moveTime));
                eventParameters.Add(new LogEventParameter("flashlightSize", flashlightSize));

                GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, eventParameters);
            }
            
            // Places the spotlight at the sweep's start so it does not jump once the sweep begins.
            spotlightFollow.transform.position = lightTarget.start + spotlightFollow.offset;

            // Wide text puts the camera at the light's start, to follow it later; short text
            // centres the camera and player on the text.
            if (wideWord)
            {
                cameraFollow.transform.position = lightTarget.start + cameraFollow.offset;
            }
            else
            {
                cameraFollow.transform.position = wallText.transform.position + cameraFollow.offset;
                playerFollow.transform.position = wallText.transform.position + playerFollow.offset;
            }

            float newGroundToCameraOffset = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;
            // Shifts the ground by the change in phase so the texture under the camera looks
            // unchanged after the camera jumps.
            float changeInGroundToCameraOffset = groundToCameraOffset - newGroundToCameraOffset;
            float newGroundX = ground.position.x + changeInGroundToCameraOffset;
            // Steps the ground back 10 units at a time until it is no further right than its
            // original x.
            while (newGroundX > originalGroundX)
                newGroundX -= 10;
            Vector3 newGroundPosition = new Vector3(newGroundX, ground.position.y, ground.position.z);
            ground.position = newGroundPosition;

            // Enabling the target runs its OnEnable, which reads start, end and moveTime. That is
            // why they are all set above before this line.
            lightTarget.enabled = true;
            spotLight.enabled = true;
            flashlightHalo.SetActive(true);
            // For wide text, the camera and player follow the light again, with the player
            // starting at the sweep's start.
            if (wideWord)
            {
                cameraFollow.enabled = true;
                playerFollow.transform.position = lightTarget.start + playerFollow.offset;
                playerFollow.enabled = true;
            }
            // The flag stays true until MovementFinished clears it.
            trialBehaviour.trialAnimPlaying = true;
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
            }
            return items;
        }

        /// <summary>
        /// Ends the sweep by turning off the light, halo and target. The dialog answers appear
        /// after 0.3 seconds; the image choices appear at once.
        /// </summary>
        public void MovementFinished()
        {
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
            }
            trialBehaviour.trialAnimPlaying = false;
            flashlightHalo.SetActive(false);
            spotLight.enabled = false;
            lightTarget.enabled = false;
            if (trialType == TrialType.Dialog)
            {
                EventScheduler.Instance.ScheduleEvent(() =>
                {
                    dialogContainer.SetActive(true);
                }, 0.3f);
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
