using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.game;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public partial class BaseWritingGame : BaseTrialGame
    {
        /// <summary>
        /// Each entry is read once in Awake through GetModuleParam, and the Template attribute
        /// declares it as a bool.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(bool))]
            RightToLeft,
            [Template(typeof(bool))]
            lockCorrectWordParts,
            [Template(typeof(bool))]
            playWrongWordSound
        }

        //the y-pos of the answer slots
        private const float SLOT_Y_POSITION = -0.40f;
        //the horizontal positioning offset of the block items
        private const float BLOCK_OFFSET = 0.5f;
        //the name of the gameobject holding the text association
        protected const string OBJECT_TEXT = "text";
        //Name to group all the answer blocks
        private const string SLOT_HOLDER_NAME = "SlotHolder";

        //check if backspace was previously used to delete last block
        protected internal bool lastKeyWasBackSpace;
        //check if ENTER was used as last button so that same handling for spacebar can happen
        protected internal bool lastKeyWasEnter;

        //the blocks in the answer slots
        public readonly IList<GameObject> answerSlots = new List<GameObject>();
        public readonly IList<WordFormingItem> answer = new List<WordFormingItem>();

        //the objects able to be picked by the player which make up the answer
        private readonly IList<WordFormingItem> choiceObjects = new List<WordFormingItem>();

        /// <summary>
        /// The blocks the player placed, in placing order. Backspace takes from the end, and
        /// preview parts placed at trial start are never added.
        /// </summary>
        private readonly IList<WordFormingItem> lastChosenObjects = new List<WordFormingItem>();

        //the correct order of trial items based on the correct world
        private List<TrialItem> correctPartsOrder;
        //the time to wait before starting so that the player
        //can identify the word
        protected internal double startTrialWait;
        //the delay for 'holding down' backspace. Slows down the 
        //deletion so that it stops itself and doesn't continue
        //deleting all parts
        protected internal double backSpaceDelay = 0.5;
        private bool dontAllowBackSpace;

        private bool rightToLeft;
        private bool lockCorrectWordParts;
        private bool playWrongWordSound;

        //the ratio of the screen resolution compared to standard 960x600 for the
        //purposes of backgrounds and target position/sizing
        private float previousAspectRatio;
        internal int trialItemsLayer;
        internal int slotItemsLayer;
        [Header("BaseWritingGame")]
        public GameObject emptySlotPrefab;

        private GameObject slotHolder;
        private List<GameObject> slotPool;

        public Sprite previewBlockSprite;

        public Transform leftWall, rightWall;

        private DefaultDelegate resolutionChangeDelegate;
        private float trialStartTime;

        private AudioClip instructionPart1;
        private AudioClip instructionPart2;
        public AudioClip correctInstruction;
        private List<TMP_Text> tmpList = new List<TMP_Text>();

        //The last object that was used in the answer, used for finding the back
        //button to remove a block from the answer
        public WordFormingItem lastChosenObject { get; set; }

        //Whether we are allowing player to interact with game or not
        public bool AllowInteraction { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Have to do this dynamically because only occurs on primary blocks.
            trialItemsLayer = LayerMask.NameToLayer("Trial Items");
            // Blocks sitting in answer slots are moved to this layer, and blocks among the choices
            // use trialItemsLayer.
            slotItemsLayer = LayerMask.NameToLayer("Clipped");

            // This must be set here because Unity calls Awake before the first OnEnable, which
            // attaches this delegate. OnDisable detaches the same instance.
            resolutionChangeDelegate = ResolutionChanged;
            // Kept so that ResolutionChanged can scale by the ratio of the new aspect to the old
            // one.
            previousAspectRatio = Camera.main.aspect;

            rightToLeft = GetModuleParam(ModuleParams.RightToLeft, false);
            lockCorrectWordParts = GetModuleParam(ModuleParams.lockCorrectWordParts, true);
            // The fallback is the field's own value, which is false because nothing can set this
            // private field before Awake.
            playWrongWordSound = GetModuleParam(ModuleParams.playWrongWordSound, playWrongWordSound);

            // correctInstruction is public, so when this option is off it keeps any clip assigned
            // on the component. A correct answer then still plays that clip before ending.
            if (playWrongWordSound)
            {
                correctInstruction = QuateVia.game.SoundInstructor.CreateInstructionClip(QuateVia.game.InstructionSound.wordFormCorrect);
                instructionPart1 = QuateVia.game.SoundInstructor.CreateInstructionClip(QuateVia.game.InstructionSound.WFButYouWrote);
                instructionPart2 = QuateVia.game.SoundInstructor.CreateInstructionClip(QuateVia.game.InstructionSound.WFCorrectWordWas);
            }
            // The pool lives across trials, and 4 is only its starting capacity.
            slotPool = new List<GameObject>(4);
        }


        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            GameID gameID = LaunchConfig.Instance.gameID;
            switch (gameID)
            {
                case GameID.TrainCombined:
                    level = GameLevels.Instance.GetLevel("Words:WritingGame", true);
                    break;
                default:
                    level = new GameLevel("WordForming");
                    // Matches user_WordForming.txt.                    
                    level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
                    // natu*re*|u
                    level.contentRawData.Add("n a t u* r* e* | u");
                    // puub|n
                    level.contentRawData.Add("p,u,u | b,n");
                    // vankkurit | vanvakri
                    level.contentRawData.Add("vank,ku,rit | van,vak,ri");
                    level.contentRawData.Add("su si");
                    level.contentRawData.Add("aa si");
                    level.contentRawData.Add("ai sa");
                    level.contentRawData.Add("si su");
                    level.contentRawData.Add("su si koi ra");
                    break;
            }
            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {

            trialStartTime = Time.realtimeSinceStartup;

            startTrialWait = 1.25;//sound folder starting pause

            //adapt words into phonemes if needed. Returns trial handed to it if
            //input words are already phonemes
            activeTrial = WordFormifyTool.WordFormifyTrial(activeTrial);

            // previewItem starts as the first item, so a trial with no MODEL item uses its first
            // item as the spoken model. An empty item list fails here.
            TrialItem previewItem = activeTrial.Items[0], postviewItem = null;
            List<TrialItem> parts = new List<TrialItem>();
            foreach (TrialItem item in activeTrial.Items)
            {
                switch (item.itemType)
                {
                    case ItemType.MODEL:
                        previewItem = item;
                        break;
                    case ItemType.PREVIEW:
                    case ItemType.TARGET:
                        parts.Add(item);
                        break;

                    case ItemType.POSTVIEW:
                        postviewItem = item;
                        break;
                }
            }

            if (!previewItem.isTarget)
                previewItem.isTarget = true;

            //store the correct item order for the word
            correctPartsOrder = WordFormifyTool.SortCorrectItemOrder(activeTrial.firstTarget.PlainText, parts);
            if (correctPartsOrder == null)
            {
                Debug.LogWarning("Didn't find correct order for items:");
                parts.PrintList(',');
            }

            //play the model sound one before playing the model sentence
            if (activeTrial.GetInstructionCount() == 0)
            {
                previewItem.SoundFolder = adaptation.levelSettings.trialSettings.soundFolder;
                previewItem.InitItemSound(true);
                if (!previewItem.HasItemSound)
                    Debug.LogWarning("Could not find sound for " + previewItem.PlainText);
                else
                    activeTrial.AddSoundInstruction(previewItem.ItemSounds);
            }
            PlayTrialInstruction(0);

            //create the blocks (draggable objects)
            PositioningItemFactory tif = trialItemFactory as PositioningItemFactory;
            // The factory builds a block for every item, including the model. The model block is
            // given back below.
            List<BaseTrialObject> blocks = tif.GenerateLineTrial(activeTrial, 0,
                new GameEventListener<BaseEvent>(itemBehaviour.ItemClicked), null, true);
            //go through generated items from factory, and handle it differently depending on if
            //they should be a choice block in picking area or just part of the preview sentence
            for (int i = 0; i < blocks.Count; i++)
            {
                WordFormingItem objectTo = (WordFormingItem)blocks[i];
                TrialItem trialObject = objectTo.Item;
                if (trialObject.itemType == ItemType.MODEL)
                {
                    // Decrementing i after RemoveAt keeps the element that shifted into index i
                    // from being skipped.
                    blocks.RemoveAt(i--);
                    trialItemFactory.ResetItemObject(objectTo);
                }
                else
                {
                    InitBlockItem(objectTo, trialObject);
                    // PREVIEW blocks also start among the choices. MoveToAnswerSlot removes them
                    // again when they are pre-placed.
                    choiceObjects.Add(objectTo);
                    tmpList.Add(objectTo.text);
                }
            }

            //create object which houses slots for answers. Mostly used for sprite
            //animations in case a block is given to the slot
            if (slotHolder == null)
            {
                // A holder already in the scene is reused, so repeated trials do not create
                // another one.
                slotHolder = GameObject.Find(SLOT_HOLDER_NAME);
                if (slotHolder == null)
                {
                    slotHolder = new GameObject(SLOT_HOLDER_NAME);
                }
            }

            // answer and answerSlots are always rebuilt together with the same length. Many loops
            // use the index of one to reach the other.
            answerSlots.Clear();
            answer.Clear();
            IList<TrialItem> trialNonDistractorItems = new List<TrialItem>();
            //get the number of trial items minus distractors
            foreach (TrialItem item in parts)
            {
                if (item.itemType == ItemType.DISTRACTOR)
                    continue;
                trialNonDistractorItems.Add(item);
            }

            int numSlots = trialNonDistractorItems.Count;

            //set up where the word blocks and answer slots should be and their scale
            float stageWidth = 1.5f - (numSlots - 1) * 0.02f;
            float slotWidth = System.Math.Min(stageWidth / parts.Count, 0.25f);
            // The centre of the first slot, chosen so the row is centred on 0. With 4 slots of
            // 0.25 and gaps of 0.02 the row is 1.06 wide, so the centres are -0.405, -0.135, 0.135
            // and 0.405.
            float xPosition = (slotWidth * numSlots + 0.02f * (numSlots - 1)) * -0.5f + slotWidth * 0.5f;
            float initialBlockX = xPosition;
            // One scale is taken from the first slot and reused for every slot and block, so all
            // of them come out the same size.
            Vector3? slotScale = null;

            // The slots are placed at y 0 inside the holder, so they end up at SLOT_Y_POSITION.
            slotHolder.SetLogicalPosition(0, SLOT_Y_POSITION);

            //create and position the slots for the blocks to go into for attempting
            //to fit in the word
            for (int i = 0; i < numSlots; i++)
            {
                GameObject slot = CreateSlot(slotHolder.transform);
                //hack for old technology not properly scaling on Android
                slot.transform.localScale = Vector3.one;

                // The scale was reset to one just above, so this ratio is measured on the unscaled
                // width. A pooled slot would otherwise bring in the previous trial's scale.
                float slotScaleFactor = slotWidth / slot.GetLogicalWidth();
                if (slotScale == null)
                {
                    slotScale = new Vector3(slotScaleFactor, slotScaleFactor, slotScaleFactor);
                }
                slot.transform.localScale = (Vector3)slotScale;

                slot.SetLogicalPosition(xPosition, 0);
                answerSlots.Add(slot);
                // One null entry is added per slot, keeping answer index-aligned with answerSlots.
                answer.Add(null);
                xPosition += slotWidth + 0.02f;
            }

            //position the preview pieces
            for (int i = 0; correctPartsOrder != null && i < numSlots; i++)
            {
                TrialItem trialItem = correctPartsOrder[i];
                if (trialItem.itemType == ItemType.PREVIEW)
                {
                    WordFormingItem objectTo = FindBlock(correctPartsOrder[i]);
                    GameObject block = answerSlots[i];

                    // slotScale is set here, because this loop only runs while i < numSlots, and
                    // the slot loop above ran at least once.
                    PositionItem(objectTo.gameObject, block.GetLogicalPositionX(), block.GetLogicalPositionY(), (Vector3)slotScale);
                    MoveToAnswerSlot(objectTo, i, false, false);
                    objectTo.gameObject.SetClickable(false);
                    objectTo.GetComponent<WordFormingItem>().enabled = false;
                    block.GetComponent<Slot>().enabled = false;
                }
            }

            //position options the player can pick from
            xPosition = (slotWidth * choiceObjects.Count + 0.02f * (choiceObjects.Count - 1)) * -0.5f + slotWidth * 0.5f;
            initialBlockX = xPosition;

            for (int i = 0; i < choiceObjects.Count; i++)
            {
                BaseTrialObject blockItem = choiceObjects[i];
                if (blockItem.Item.itemType != ItemType.PREVIEW)
                {
                    //NOTE! Bug in game: positions here are specified in WORLD co-ordinates not LOCAL co-ordinates. Because
                    //InitSlot sets parent to slotHolder's position.
                    PositionItem(blockItem.gameObject, xPosition, SLOT_Y_POSITION + BLOCK_OFFSET, (Vector3)slotScale);
                }
                // x also advances for a skipped preview block, leaving a gap where it would have
                // been.
                xPosition += slotWidth + 0.02f;
            }

            // Text is sized evenly across this trial's blocks. The list is then emptied so the
            // next trial starts fresh.
            ItemTextResizer.NormalizeTextSize(tmpList);
            tmpList.Clear();
            //agent experiment bits
            if (postviewItem != null)
            {
                startTrialWait = 2.5;
                throw new System.NotImplementedException("postviewitems not implemented");
            }
            // Interaction is turned on only after every block and slot has been laid out.
            AllowInteraction = true;
            return activeTrial.Items;
        }

        //find the block object in the choices which holds the trial item
        WordFormingItem FindBlock (TrialItem item)
        {
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                if (choiceObjects[i].Item.Equals(item))
                {
                    return choiceObjects[i];
                }
            }
            return null;
        }

        /// <summary>
        /// An inactive pooled slot is reused before a new one is created. A reused slot keeps the
        /// parent it was created with, and InitSlot reactivates and empties it.
        /// </summary>
        GameObject CreateSlot(Transform parent)
        {
            GameObject slot = null;
            for (int i = 0; i < slotPool.Count; i++)
            {
                if (!slotPool[i].activeSelf)
                {
                    slot = slotPool[i];
                    break;
                }
            }
            if (slot == null)
            {
                slot = GameObject.Instantiate(emptySlotPrefab);
                slot.transform.parent = parent;
                slotPool.Add(slot);
            }
            InitSlot(slot);
            return slot;
        }

        //position the item into the appropriate slot
        private void PositionItem (GameObject blockItem, float x, float y, Vector3 slotScale)
        {
            blockItem.transform.localScale = slotScale;
            blockItem.SetLogicalPosition(x, y);
            // The world position after placement becomes the block's stored oldx and oldy.
            // WrongAnswerEvent may later overwrite oldx.
            blockItem.SetInternalData("oldx", (double)blockItem.transform.position.x);
            blockItem.SetInternalData("oldy", (double)blockItem.transform.position.y);
        }


        //initializes a part object with all the addon gubbins needed to work
        //properly
        private void InitBlockItem (BaseTrialObject blockItem, TrialItem item)
        {
            WordFormingItem blockItem2 = (WordFormingItem)blockItem;
            blockItem2.Game = this;
            blockItem2.enabled = true;
            blockItem.gameObject.SetInternalData(OBJECT_TEXT, item.PlainText);
            blockItem.gameObject.layer = trialItemsLayer;
            blockItem.gameObject.SetInternalData("inslot", false);
            var rigidbody2D = blockItem.GetComponent<Rigidbody2D>();
            rigidbody2D.gravityScale = 1;
            rigidbody2D.velocity = Vector2.zero;
            var collider2D = blockItem.GetComponent<Collider2D>();
            collider2D.enabled = true;
            var springJoint2D = blockItem.GetComponent<AnchoredJoint2D>();
            springJoint2D.enabled = false;
            springJoint2D.connectedAnchor = Vector2.zero;
            springJoint2D.anchor = Vector2.zero;

            SpriteRenderer spriteRenderer = blockItem.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = item.itemType == ItemType.PREVIEW ? previewBlockSprite : ((SpriteItemFactory)trialItemFactory).baseSprite;
        }

        private void InitSlot (GameObject slot)
        {
            slot.SetActive(true);
            slot.GetComponent<Slot>().AttachedBlock = null;
        }

        //dettach the block from the answer slots
        public void FreeSlot (WordFormingItem block)
        {
            var rigidbody2D = block.GetComponent<Rigidbody2D>();
            rigidbody2D.gravityScale = 1;
            rigidbody2D.velocity = Vector2.zero;
            block.gameObject.SetInternalData("inslot", false);
            block.gameObject.layer = trialItemsLayer;

            choiceObjects.Add(block);
            lastChosenObjects.Remove(block);

            for (int i = 0; i < answer.Count; i++)
            {
                if (answer[i] == block)
                {
                    answerSlots[i].GetComponent<Slot>().AttachedBlock = null;
                    answer[i] = null;
                    break;
                }
            }
            IgnoreBlockCollisions(block, true, true);
            var joint2D = block.GetComponent<Joint2D>();
            // Disabling the joint stops the block from being pulled back toward its former slot.
            joint2D.enabled = false;
        }

        //allows for or allows collisions in both the answer and choices
        internal void IgnoreBlockCollisions (WordFormingItem block, bool ignoreAnswers, bool ignoreChoices)
        {
            // Physics2D.IgnoreCollision works on one pair of colliders and stays set until it is
            // called again for that pair.
            for (int i = 0; i < answer.Count; i++)
            {
                WordFormingItem blockObject = answer[i];
                if (blockObject == null || block == blockObject)
                    continue;
                Physics2D.IgnoreCollision(block.coll2D, blockObject.coll2D, ignoreAnswers);
            }

            for (int i = 0; i < choiceObjects.Count; i++)
            {
                WordFormingItem blockObject = choiceObjects[i];
                if (blockObject == null || blockObject == block)
                    continue;
                Physics2D.IgnoreCollision(block.coll2D, blockObject.coll2D, ignoreChoices);
            }
        }

        //puts a block object into the answer slots
        public void MoveToAnswerSlot (WordFormingItem block, int freeAnswerSlot, bool checkAnswer, bool logAnswer)
        {
            Rigidbody2D block2D = block.GetComponent<Rigidbody2D>();
            // Gravity is turned off and velocity zeroed so that only the joint enabled at the end
            // pulls the block. WakeUp makes a sleeping body respond to that joint.
            block2D.gravityScale = 0;
            block2D.velocity = Vector2.zero;
            block2D.WakeUp();
            block.gameObject.layer = slotItemsLayer;

            IgnoreBlockCollisions(block, true, true);

            answerSlots[freeAnswerSlot].GetComponent<Slot>().AttachedBlock = block;
            block.GetComponent<WordFormingItem>().SendToBack();
            answer[freeAnswerSlot] = block;
            block.gameObject.SetInternalData("inslot", true);
            // Once removed from the choices, the block no longer matches typed characters and is
            // skipped by choice collision updates.
            choiceObjects.Remove(block);
            //if all answer slots are filled and not verifying after backspace
            //answer, check if all is correct
            if (checkAnswer)
            {
                HandleAnswerChanging();
                lastChosenObject = block;
                lastChosenObjects.Add(block);

                // fillAnswer becomes true as soon as any slot is still empty.
                bool fillAnswer = false;
                for (int i = 0; i < answer.Count; i++)
                {
                    if (answer[i] == null)
                    {
                        fillAnswer = true;
                        break;
                    }
                }

                if (!fillAnswer)
                {
                    // Input is blocked before checking so that no keys are taken while feedback
                    // plays. WrongAnswerEvent turns it back on later.
                    AllowInteraction = false;
                    CheckAnswer(logAnswer);
                }
            }

            AnchoredJoint2D sJoint = block.GetComponent<AnchoredJoint2D>();
            // The joint is enabled after the check as well, so the block that completes the answer
            // is still pulled into its slot.
            sJoint.connectedAnchor = answerSlots[freeAnswerSlot].transform.position;
            sJoint.enabled = true;
        }

        private bool IsAnswerCorrect()
        {
            //compare the correct answer to the player answer
            if (!GetAnswer().Equals(activeTrial.firstTarget.PlainText.Replace("-", string.Empty), System.StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        //check if player has chosen all the right parts for the word
        protected internal virtual void CheckAnswer (bool logAnswer)
        {
            if (activeTrial == null)
            {
                return;
            }
            bool correct = IsAnswerCorrect();
            string answerText = GetAnswer();
            List<string> answers = new List<string>();
            List<string> actualAnswers = new List<string>();
            answers.Add(answerText.ToString());
            for (int i = 0; i < answerSlots.Count; i++)
            {
                actualAnswers.Add(answerText);
            }
            // Elapsed real time in seconds since GenerateTrial started.
            adaptation.PlayerSelectedAnswer(GetAnswer(), correct, 1, answers, actualAnswers, Time.realtimeSinceStartup - trialStartTime);
            UpdateTrialResult(correct);
            if (logAnswer)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < answer.Count; i++)
                {
                    if (sb.Length > 0) sb.Append('|');
                    // Logged as the parts' loggingName values joined with '|', with "-" for an
                    // empty slot, for example "n|a|-|u".
                    sb.Append(null == answer[i] ? "-" : answer[i].GetComponent<ItemHolder>().item.loggingName);
                }
                ((WordFormingItemBehaviour)itemBehaviour).WordFormed(sb.ToString(), correct);
            }
            //if the word was correct, call the correct answer handling method
            if (correct)
            {
                dontAllowBackSpace = false;
                lastKeyWasBackSpace = false;
                for (int i = 0; i < answer.Count; i++)
                {
                    BaseTrialObject itemObject = answer[i];
                    if (!itemObject.gameObject.activeSelf)
                        continue;
                    itemObject.GetComponent<WordFormingItem>().enabled = false;
                    itemObject.gameObject.SetClickable(false);
                    answerSlots[i].GetComponent<Slot>().enabled = false;
                    itemObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    // Only the block placed last triggers the correct feedback, at its own slot.
                    if (itemObject == lastChosenObject)
                    {
                        CorrectClicked(answerSlots[i]);
                    }
                }
                // The lists are emptied before the trial ends, so keys and backspace no longer
                // reach this trial's blocks. answerSlots is kept.
                answer.Clear();
                choiceObjects.Clear();
                lastChosenObjects.Clear();
                lastChosenObject = null;
                if (correctInstruction != null)
                {
                    float soundwait = 0.5f;
                    // The correct clip waits 0.5 s and is followed by the trial instructions.
                    // EndTrial runs only from the listener after those instructions.
                    trialSoundEngine.QueueSound(correctInstruction, priority: 2, waitTime: soundwait);
                    trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(),
                        (SoundListener)delegate
                        {
                            trialBehaviour.EndTrial();
                        });
                } else
                {
                    trialBehaviour.EndTrial();
                }
            }
            //if wrong call the wrong event handling method
            else
            {
                WrongClicked(slotHolder);
                // With EndShowCorrect, the correct word is filled in and the trial ends as wrong.
                // Otherwise wrong parts go back and the player tries again.
                if (trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
                    StartCoroutine(ShowCorrectAndEndTrial());
                else
                {
                    //schedule instructions to be played in proper ending order
                    if (playWrongWordSound)
                    {
                        // The 1 s pause applies only to the first clip queued. Each queued clip
                        // resets it to 0, so the sequence plays back to back.
                        float soundwait = 1f;
                        RandomSound wordSound = TrialItem.FindItemSound(answerText, this.adaptation.levelSettings.trialSettings.soundFolder);
                        if (wordSound != null)
                        {
                            if (instructionPart1 != null)
                            {
                                trialSoundEngine.QueueSound(instructionPart1, priority: 2, waitTime: soundwait);
                                soundwait = 0;
                            }
                            // The typed word is spoken only if a sound exists for the exact answer
                            // text.
                            trialSoundEngine.LoadAndQueueSound(wordSound, priority: 2, waitTime: soundwait);
                            soundwait = 0;
                        }
                        if (instructionPart2 != null)
                        {
                            trialSoundEngine.QueueSound(instructionPart2, priority: 2, waitTime: soundwait);
                            soundwait = 0;
                        }
                        trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(), waitTime: soundwait);
                    }
                    // Every placed block is frozen until WrongAnswerEvent sends the wrong ones
                    // back.
                    for (int i = 0; i < answer.Count; i++)
                    {
                        BaseTrialObject itemObject = answer[i];
                        if (itemObject != null)
                        {
                            itemObject.gameObject.SetClickable(false);
                            itemObject.GetComponent<WordFormingItem>().enabled = false;
                            answerSlots[i].GetComponent<Slot>().enabled = false;
                            itemObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        }
                    }
                    // Time wrongAnswerEvent to end at the same time
                    // as the instructions play.
                    StartCoroutine(WrongAnswerEvent(1.0f));
                }
            }
        }

        //handling for player clicking the X to cancel a trial
        protected override void CancelTrial()
        {
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;
            //remove answers already given
            for (int i = 0; i < answer.Count; i++)
            {
                // Every slot is disabled, including the empty ones.
                answerSlots[i].GetComponent<Slot>().enabled = false;
                BaseTrialObject itemObject = answer[i];
                if (itemObject == null || !itemObject.gameObject.activeSelf)
                    continue;
                itemObject.GetComponent<WordFormingItem>().enabled = false;
                itemObject.gameObject.SetClickable(false);
                itemObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            }
            answer.Clear();
            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;
            trialResult = TrialResult.Canceled;
            trialBehaviour.EndTrial();
        }

        //handling which shows the expected word before the next trial
        IEnumerator ShowCorrectAndEndTrial(float delay = 1f)
        {
            trialBehaviour.SetTrialItemsClickable(false);
            // Passing false keeps interaction off, so the player cannot move parts while the
            // correct word is being shown.
            yield return StartCoroutine(WrongAnswerEvent(1f, false, delay));
            for (int i = 0; i < answerSlots.Count; i++)
            {
                GameObject slot = answerSlots[i];
                WordFormingItem itemObject = answer[i];
                if (itemObject == null)
                {
                    // Empty slots are filled with the correct part one at a time, 0.1 s apart.
                    itemObject = FindBlock(correctPartsOrder[i]);
                    MoveToAnswerSlot(itemObject, i, false, false);
                    yield return new WaitForSeconds(0.1f);
                }
                itemObject.GetComponent<WordFormingItem>().enabled = false;
                slot.GetComponent<Slot>().enabled = false;
            }

            //if enabled, play trial instruction sound a second time to drive home the point
            //of the correct answer
            if (trialBehaviour.feedback.repeatSoundAfterWrong && activeTrial.GetInstructions().Count > 0)
            {
                // The trial waits for the repeated instruction to finish, signalled by the
                // listener, before it ends.
                bool isPlaying = true;
                SoundListener soundEndedHandler = delegate (QueuedSound sound) { isPlaying = false; };
                PlayTrialInstruction(0.5f, soundEndedHandler, false);
                while (isPlaying)
                {
                    yield return null;
                }
            }
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;
            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject itemObject = answer[i];
                if (itemObject.gameObject.activeSelf)
                {
                    itemObject.GetComponent<WordFormingItem>().enabled = false;
                    itemObject.gameObject.SetClickable(false);
                    answerSlots[i].GetComponent<Slot>().enabled = false;
                    itemObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
            }
            answer.Clear();
            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;
            trialResult = TrialResult.Wrong;
            trialBehaviour.EndTrial();
        }

        //handles wisp positioning when the number of parts changes in the answer
        //slots, not allowing required target offset from mintemplate
        private void HandleAnswerChanging()
        {
            if (WispInstance != null)
                WispInstance.UpdateWispTarget();
        }


        //handling when the phoneme string is not fully created and has incorrect
        //parts
        IEnumerator WrongAnswerEvent(float waitTime, bool allowInteraction = true, float delayBeforeInteractive = 0.5f)
        {
            yield return new WaitForSeconds(waitTime);
            if (activeTrial == null)
            {
                yield break;
            }
            int answerPos = 0;
            int answerSlot = 0;
            //if no blocks to choose from, just leave the parts wherever
            bool movePartsToUnderAnswer = choiceObjects.Count == 0;
            for (int i = 0; i < answer.Count; i++)
            {
                WordFormingItem part = answer[i];
                if (part == null)
                    continue;

                if (movePartsToUnderAnswer)
                    part.gameObject.SetInternalData("oldx", (double)answerSlots[answerSlot].transform.position.x);

                bool isCorrect = false;
                string s = (string)part.gameObject.GetInternalData(OBJECT_TEXT);
                // answerSlot counts only filled slots, so it matches i only while no earlier slot
                // is empty.
                if (correctPartsOrder != null && correctPartsOrder[answerSlot].PlainText.Equals(s, System.StringComparison.OrdinalIgnoreCase))
                {
                    isCorrect = true;
                }

                answerPos += s.Length;
                answerSlot++;

                // With lockCorrectWordParts off, every placed part is sent back, correct or not.
                bool wascorrect = isCorrect && lockCorrectWordParts;
                // Correct parts leave the undo list only when no slot is empty, so backspace
                // cannot take them out afterwards.
                if (isCorrect && !answer.Contains(null))
                {
                    lastChosenObjects.Remove(part);
                    if (lastChosenObject == part)
                    {
                        lastChosenObject = null;
                    }
                }

                //if wrong, move the object to a free answer slot or the last
                //one the player chose
                if (part != null && !wascorrect)
                {
                    WordFormingItem partItem = part.GetComponent<WordFormingItem>();
                    partItem.enabled = true;
                    partItem.StartCoroutine(partItem.RevertToHomeSlot(0.5f));
                    // answerSlot was already incremented above, so subtracting 1 gives the slot
                    // just compared.
                    answerSlots[answerSlot - 1].GetComponent<Slot>().enabled = false;
                    part.gameObject.SetClickable(true);
                }
            }

            // With the call from CheckAnswer, this gives a 1 s wait plus 0.5 + 0.5 s, so
            // interaction returns 2 s after the check.
            yield return StartCoroutine(AllowInteractionAfterDelay(allowInteraction, delayBeforeInteractive + 0.5f));

            HandleAnswerChanging();
        }

        IEnumerator AllowInteractionAfterDelay(bool allow, float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            AllowInteraction = allow;
        }

        //section for key presses in the trial
        protected override void Update()
        {
            if (!Game.Paused)
                HandleKeyboard();
            base.Update();
            if (Game.Paused)
                return;
        }

        //handling of the keys pressed this frame
        protected internal virtual void HandleKeyboard()
        {
            if (!AllowInteraction)
                return;
            IList<char> keysPressed = GInput.inputString.ToCharArray();
            //ignore typing while control is held
            if (GInput.GetKey(KeyCode.LeftControl))
                return;
            // Only one branch runs per frame, in the order Enter, backspace, then typed
            // characters.
            if (GInput.GetKeyDown(KeyCode.Return) || GInput.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (!lastKeyWasEnter)
                    lastKeyWasEnter = true;
                lastKeyWasBackSpace = false;
            }
            //handle backspace key press
            else if (GInput.GetKeyDown(KeyCode.Backspace))
            {
                Debug.Log("backspace");
                HandleBackSpace();
                lastKeyWasEnter = false;
            }
            //handle character key press
            else if (keysPressed != null && keysPressed.Count > 0)
            {
                // Several characters typed in one frame fill successive free slots in order.
                for (int i = 0; i < keysPressed.Count; i++)
                {
                    char c = keysPressed[i];
                    HandleCharacter(c);
                }
                lastKeyWasBackSpace = false;
                lastKeyWasEnter = false;
            }
            else
            {
                lastKeyWasBackSpace = false;
                lastKeyWasEnter = false;
            }
        }

        //handling for use of backspace/delete key
        protected internal virtual void HandleBackSpace()
        {
            //if there is a component in a slot
            if (lastChosenObject != null && (bool)lastChosenObject.gameObject.GetInternalData("inslot"))
            {
                WordFormingItem part = lastChosenObject.GetComponent<WordFormingItem>();
                part.StartCoroutine(part.RevertToHomeSlot(0f));
                dontAllowBackSpace = false;
            }
            
            //if there is no component in a slot, remove the last one added to the list
            else if (!dontAllowBackSpace && lastChosenObjects.Count > 0)
            {
                WordFormingItem part = lastChosenObjects[lastChosenObjects.Count - 1];
                lastChosenObjects.RemoveAt(lastChosenObjects.Count - 1);
                // A popped block that is no longer in the answer is simply dropped, so the next
                // backspace reaches the block placed before it.
                if (answer.IndexOf(part) > -1)
                {
                    WordFormingItem itemObject = answer[answer.IndexOf(part)].GetComponent<WordFormingItem>();
                    itemObject.StartCoroutine(itemObject.RevertToHomeSlot(0f));
                }
            }
        }

        //handling for typing of characters
        protected internal virtual void HandleCharacter(char c)
        {
            //check if any blocks have a value which is the same as the char pressed
            for (int i = 0; i < choiceObjects.Count; i++)
            {
                WordFormingItem part = choiceObjects[i];
                string partValue = (string)part.gameObject.GetInternalData(OBJECT_TEXT);
                // Only single-character blocks can match, and the first matching choice wins. With
                // no free slot the key is ignored.
                if (partValue.Equals(c.ToString(), System.StringComparison.OrdinalIgnoreCase))
                {
                    int slotToFill = GetFreeAnswerSlot();
                    if (slotToFill > -1)
                    {
                        MoveToAnswerSlot(part, slotToFill, true, true);
                    }
                    break;
                }
            }
        }

        void OnEnable()
        {
            ResolutionChange.Instance.AttachListener(resolutionChangeDelegate, now: true);
        }

        void OnDisable()
        {
            ResolutionChange.DetachListener(resolutionChangeDelegate);
        }

        //handles rescaling and repositioning of elements when the phone screen is swapped (i.e. portrait to landscape)
        void ResolutionChanged()
        {
            float newAspect = Camera.main.aspect;
            if (answerSlots == null || answerSlots.Count < 1)
                return;
            // Example: going from an aspect of 1.6 to 1.333 scales by 0.833. Every slot takes the
            // first slot's scale times that ratio.
            Vector3 slotScale = answerSlots[0].transform.localScale * newAspect / previousAspectRatio;
            for (int i = 0; i < answerSlots.Count; i++)
            {
                GameObject slot = answerSlots[i];
                slot.transform.localScale = slotScale;
            }
            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
            {
                var blockTransform = trialItemFactory.activeTrialObjects[i].transform;
                blockTransform.localScale = slotScale;
            }


            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject blockItem = answer[i];
                if (blockItem == null)
                    continue;

                object inSlot = blockItem.gameObject.GetInternalData("inslot");
                // Blocks without an "inslot" value, or with it false, are not in a slot and are
                // skipped.
                if (inSlot == null || inSlot.Equals(false))
                    continue;

                SpringJoint2D jointHolding = blockItem.GetComponent<SpringJoint2D>();
                if (jointHolding.enabled)
                {
                    Vector2 connectAnchor = jointHolding.connectedAnchor;
                    // Only x is scaled, y is left as it is. The block is then snapped onto the
                    // anchor.
                    connectAnchor.x = connectAnchor.x * newAspect / previousAspectRatio;
                    jointHolding.connectedAnchor = connectAnchor;
                }
                var blockRB2D = blockItem.GetComponent<Rigidbody2D>();
                blockRB2D.velocity = Vector2.zero;
                blockRB2D.position = jointHolding.connectedAnchor;
            }

            // Saved so that the next change scales relative to this one.
            previousAspectRatio = newAspect;
        }

        //handling for tracking the number of times the item was missed for later frequency
        //analysis
        protected override void RecordItemMistake()
        {
            //used for activity where children can have multiple go's at figuring it out
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
                return;

            if (trialResultBefore == TrialResult.Wrong)
                return;

            string id = activeTrial.firstTarget.loggingName;
            // TryGetValue leaves 0 when the id is missing, so the first mistake is stored as 1.
            itemMistakes.TryGetValue(id, out int errorCount);
            ++errorCount;
            itemMistakes[id] = errorCount;
        }

        /// <summary>
        /// Returns the block for the first slot that is empty or holds a wrong part, or null when
        /// every slot is right. For an empty slot this is the choice holding the correct part, or
        /// else the next filled slot whose part is wrong.
        /// </summary>
        internal BaseTrialObject GetTargetAnswerObject (bool target)
        {
            for (int i = 0; i < answer.Count; i++)
            {
                BaseTrialObject blockItem = answer[i];
                if (blockItem == null)
                {
                    blockItem = FindBlock(correctPartsOrder[i]);
                    if (blockItem == null)
                    {
                        // Find next non-empty block that isn't wrong to wiggle
                        for (int j = i + 1; j < answer.Count; j++)
                        {
                            if (answer[j] != null && !correctPartsOrder[j].Equals(answer[j].Item))
                            {
                                blockItem = answer[j];
                                break;
                            }
                        }
                    }
                    return blockItem;
                } else
                {
                    if (!correctPartsOrder[i].Equals(blockItem.Item))
                        return blockItem;
                }
            }
            return null;
        }

    }
}
