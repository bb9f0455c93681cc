/*
 * Drives a climbing game in which a ghost moves up a stack of floors. Awake builds the first
 * floors and places the ghost and the camera at the bottom. Each GenerateTrial spawns the trial's
 * items, places them on ladders or in rows, and plays the instruction. Clicks handled by
 * LadderGameItemBehaviour record the clicked item and start avatar and ghost reactions. These set
 * levelAnimPlaying, which the item and trial behaviours wait on before re-enabling items or ending
 * a trial. After the last trial the ghost climbs to a top floor and a bell drives the ending.
 */
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    using adaptation;

    public class LadderGame : BaseTrialGame
    {
        [Header("LadderGame")]
        public TrialResources trialResources;
        public Ghost ghost;
        private Animator avatarAnimator;
        /// <summary>
        /// PlayAvatarReaction picks one trigger at random from this array for a correct answer, or
        /// from the array below for a wrong one.
        /// </summary>
        private string[] correctAnimationTriggers = new string[] { "Correct1", "Correct2", "Correct3" };
        private string[] wrongAnimationTriggers = new string[] { "Wrong1", "Wrong2", "Wrong3" };

        public enum ModuleParams
        {
            [Template(typeof(bool))]
            ClassicLadderGame,
        }

        /// <summary>
        /// CurrentFloorId starts at 0 in InitializeGame. UpdateFloors and PopulateCurrentFloor
        /// create, initialize and recycle floors relative to it.
        /// </summary>
        public int CurrentFloorId { get; internal set; }
        /// <summary>
        /// NumberOfFloors counts the floors created so far, with IDs 0 to NumberOfFloors-1. The
        /// extra floor -1 and recycled floors still count here; recycled floors are no longer in
        /// the list.
        /// </summary>
        public int NumberOfFloors { get; private set; }
        public IList<ItemHolder> CurrentFloorItems { get; private set; }
        public TrialItem TargetItem { get; private set; }
        public ItemHolder ClickedItem { get; set; }

        /// <summary>
        /// cameraVelocity is SmoothDamp's running velocity and must persist between frames.
        /// cameraTrackingSpeed is the smoothing time in seconds.
        /// </summary>
        private float cameraVelocity;
        private float cameraTrackingSpeed = 0.2f;
        /// <summary>
        /// Subtracted from every floor's y and used for the ghost's starting height, so floor 0
        /// sits at a fixed logical height.
        /// </summary>
        private readonly float baseLevelLogicalY = 0.75f;
        public GameObject bellPrefab;
        private GameObject bell;
        /// <summary>
        /// Set by the timeout handler registered in Awake. When true, the ending routine creates no
        /// bell.
        /// </summary>
        private bool timeRanOut = false;
        public AudioClip bellSound;

        /// <summary>
        /// True places items on ladders. False lays them out in one or two rows.
        /// </summary>
        private bool itemsOnLadders;

        /// <summary>
        /// Holds only live floors, because floors far below the ghost are removed. List positions
        /// therefore do not match floor IDs, and GetFloor must search by ID.
        /// </summary>
        private IList<Floor> floors;

        [SerializeField]
        private Transform floorsHolder;
        public GameObject floorPrefab;

        /// <summary>
        /// Builds a standalone test level with pseudo-random adaptation over 12 trials and 2 to 8
        /// items. ladderGameClassic is fixed to false, so the level name is always
        /// LadderGameModern.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            bool ladderGameClassic = false;

            GameLevel level = new GameLevel(ladderGameClassic ? "LadderGame" : "LadderGameModern");
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.trialCount = 12;
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.itemCountMultiplier = 1;
            level.settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;

            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void Awake()
        {
            base.Awake();
            // The default is true, so items sit on ladders unless the parameter is explicitly
            // false.
            itemsOnLadders = GetModuleParam(ModuleParams.ClassicLadderGame, true);
            LevelTimeOutEvent += () => timeRanOut = true;
            UseTemplateBackground();
            floors = new List<Floor>(4);

            // Runs in Awake, so the floors, ghost and camera are in place before Start plays the
            // instructions.
            InitializeGame();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();
            GameObject avatarObj = PlayerAvatar.FindActivePlayerAvatar();
            if (avatarObj != null)
            {
                // The Animator comes from the avatar's model instance. Without an avatar,
                // avatarAnimator stays null and PlayAvatarReaction does nothing.
                avatarAnimator = avatarObj.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            }
            else
            {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            // Limit avatar's body scaling so ladders won't scale with avatar.
            if (bodyPart == AvatarBodyPart.FullBody)
            {
                // Each axis is capped at 1.5, and only for the full body. Other body parts keep
                // their requested scale.
                scaleMul.x = Mathf.Min(scaleMul.x, 1.5f);
                scaleMul.y = Mathf.Min(scaleMul.y, 1.5f);
                scaleMul.z = Mathf.Min(scaleMul.z, 1.5f);
            }

            return true;
        }

        private Floor AddFloor(int trialId, int numItems, bool lastFloor, bool initialize)
        {
            GameObject obj = ObjectPool.Spawn(floorPrefab, floorsHolder);
            Floor floor = obj.GetComponent<Floor>();
            floor.trialResources = trialResources;
            floor.FloorId = trialId;
            // The last floor gets no ladders. A negative item count is clamped to zero before the
            // uint cast.
            floor.LadderCount = (uint)(lastFloor ? 0 : Math.Max(numItems, 0));
            floor.IsLastFloor = lastFloor;
            // Passing initialize as false defers InitFloor until UpdateFloors finds the floor
            // close enough to the ghost.
            if (initialize) floor.InitFloor();

            // Floors are 2/3 unit apart. Floor 0 sits at 0 - 0.75 + 0.333 = -0.417 and floor 1 at
            // 0.667 - 0.75 + 0.333 = 0.25.
            floor.transform.position = new Vector3(0, trialId * 2f / 3f - baseLevelLogicalY + 1f / 3f);

            return floor;
        }

        /// <summary>
        /// Compares only horizontal distance to each ladder on the current floor, and a tie keeps
        /// the first ladder. It returns that ladder's x with the ghost's own y and z. With no
        /// ladders it logs an error and returns the ghost's current position.
        /// </summary>
        public Vector3 FindClosestLadder(Vector3 position)
        {
            float closestDistance = float.MaxValue;
            IList<GameObject> ladders = GetFloor(CurrentFloorId).ladders;
            GameObject closestLadder = null;

            for (int i = 0; i < ladders.Count; i++)
            {
                float dist = Mathf.Abs(ladders[i].transform.position.x - position.x);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestLadder = ladders[i];
                }
            }

            if (closestLadder == null)
            {
                Debug.LogError("Uh oh, didn't find the nearest ladder!");
                return ghost.transform.position;
            }
            else
            {
                return new Vector3(closestLadder.transform.position.x,
                   ghost.transform.position.y,
                   ghost.transform.position.z);
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after Update, so the camera tracks the ghost's position for the
            // current frame.
            UpdateCamera();
        }

        private void UpdateCamera()
        {
            // Eases the camera's y toward a point one third of a unit above the ghost, leaving x
            // and z as they are.
            float newCamPos = Mathf.SmoothDamp(Camera.main.transform.position.y,
                ghost.transform.position.y + 1f / 3f, ref cameraVelocity, cameraTrackingSpeed);
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
                newCamPos, Camera.main.transform.position.z);
        }

        private void InitializeGame()
        {
            CurrentFloorId = 0;
            // With no floors yet, this creates and initializes floors 0 to 3. Its GetFloor(-1)
            // lookup returns null, but createTopFloor is false, so that result is never
            // dereferenced.
            UpdateFloors(false);
            // Adds a ladderless floor -1 below floor 0. It is not counted in NumberOfFloors.
            floors.Add(AddFloor(-1, 0, false, true));
            Floor bottom = GetFloor(0);
            // Centres the ghost between the first two ladders of floor 0. Floor 0 has 2 + 0 % 2 =
            // 2 ladders, so both indexes exist.
            float centerX = (bottom.ladders[0].GetLogicalPositionX() + bottom.ladders[1].GetLogicalPositionX()) * 0.5f;
            float ghostHeight = ghost.gameObject.GetLogicalHeight();
            // The ghost stands on floor 0: its y is baseLevelLogicalY minus half its own height
            // minus three quarters of the floor sprite's height. The camera then snaps to the same
            // offset that UpdateCamera tracks, so the first frame does not pan.
            ghost.gameObject.SetLogicalPosition(centerX, baseLevelLogicalY + ghostHeight * -0.5f - bottom.floor.GetLogicalHeight() * 0.75f);
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
                ghost.transform.position.y + 1f / 3f, Camera.main.transform.position.z);
        }

        /// <summary>
        /// canClick is forced true first, so the inner check always passes and every target or
        /// distractor gets the module's click handler. The factory's ItemAppearEvent listeners are
        /// removed from the new object.
        /// </summary>
        private ItemHolder AddItem(List<ItemHolder> objects, TrialItem item)
        {
            item.canClick = true; // Always force clickable
            var obj = this.trialItemFactory.CreateItem(item);
            obj.gameObject.RemoveEventListeners<ItemAppearEvent>();

            if (item.itemType == ItemType.TARGET || item.itemType == ItemType.DISTRACTOR)
            {
                if (item.canClick)
                {
                    obj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
                }
            }

            ItemHolder holder = obj.ItemHolder;
            objects.Add(holder);
            return holder;
        }

        /// <summary>
        /// Places the bell at x 0 and y = -CurrentFloorId * 2/3 - 0.1 in logical units, and turns
        /// the ghost's eyes toward it. The ghost does not move until the bell is clicked.
        /// </summary>
        internal void CreateBell()
        {
            bell = Instantiate(bellPrefab);
            bell.AddEventListener<MouseClickedEvent>(BellClicked);
            bell.AddComponent<PulseAnimation>();
            bell.SetLogicalPosition(0, -1f * CurrentFloorId * 0.6666667f - 0.1f);
            ghost.eyes.StareAt(bell);
        }

        /// <summary>
        /// Stops the ghost's jump and sends it to the bell. Turning off the pulse and clicking
        /// means the bell rings only once. BellRocker is added on the first ring and re-enabled on
        /// later ones.
        /// </summary>
        private void BellClicked(MouseEvent e)
        {
            ghost.IsJumping = false;
            StartCoroutine(ghost.MoveTo(bell));
            bell.GetComponent<PulseAnimation>().enabled = false;
            bell.SetClickable(false);
            BellRocker rocker = bell.GetComponent<BellRocker>();
            if (!rocker)
            {
                rocker = bell.AddComponent<BellRocker>();
            }
            else
            {
                rocker.enabled = true;
            }
            SoundEngine.Instance.Play(bellSound, 1f, 1f);
        }

        private void PositionOnLadder(GameObject obj, GameObject ladder, float floorY)
        {
            // The item takes the ladder's x. Its y is the floor's y plus the ladder's logical y
            // plus half the ladder's width.
            obj.SetLogicalPosition(
                ladder.GetLogicalPositionX(),
                floorY + ladder.GetLogicalPositionY() + ladder.GetLogicalWidth() * 0.5f);
        }

        public Floor GetFloor(int id)
        {
            // Searches backwards from the newest floor. It returns null for an ID that was never
            // created or has already been recycled.
            for (int i = floors.Count - 1; i >= 0; i--)
            {
                if (floors[i].FloorId == id)
                    return floors[i];
            }

            return null;
        }

        /// <summary>
        /// Keeps four floors at or above the current one. floorsLeft = NumberOfFloors -
        /// CurrentFloorId, and the shortfall from four is created; for example, with 4 floors and
        /// CurrentFloorId 2, floors 4 and 5 are added. With createTopFloor, at least one floor is
        /// added unless the current top is already the last floor, and the highest new floor
        /// becomes the ladderless last floor.
        /// </summary>
        private void UpdateFloors(bool createTopFloor)
        {
            int visibleFloors = 4;
            int floorsLeft = NumberOfFloors - CurrentFloorId;
            int createMoreFloors = visibleFloors - floorsLeft;

            Floor lastFloor = GetFloor(NumberOfFloors - 1);
            if (createTopFloor && createMoreFloors <= 0 && !lastFloor.IsLastFloor)
            {
                createMoreFloors = 1;
            }

            if (createMoreFloors > 0)
            {
                for (int i = NumberOfFloors; i < NumberOfFloors + createMoreFloors; i++)
                {
                    bool topFloor = createTopFloor && i == (NumberOfFloors + createMoreFloors - 1);

                    // 2 + i % 2 gives 2 ladders on even IDs and 3 on odd ones. New floors stay
                    // uninitialized until the loop below.
                    Floor newFloor = AddFloor(i, 2 + (i % 2), topFloor, false);
                    floors.Add(newFloor);
                }
                NumberOfFloors += createMoreFloors;
            }

            // Destroy floors that are behind ghost.
            for (int i = floors.Count - 1; i >= 0; i--)
            {
                // Runs backwards so RemoveAt does not skip entries.
                Floor floor = floors[i];
                if (floor == null) continue;

                // Floors more than two below the current one are cleared and returned to the pool.
                // Floors below CurrentFloorId + 4 are built on demand. With createTopFloor every
                // remaining floor is built, so the final climb has all floors ready.
                if (floor.FloorId < CurrentFloorId - 2)
                {
                    floor.Clear();
                    ObjectPool.Recycle(floor);
                    floors.RemoveAt(i);
                }
                else if (floor.FloorId < (CurrentFloorId + visibleFloors) || createTopFloor)
                {
                    if (!floor.IsInitialized)
                        floor.InitFloor();
                }
            }
        }

        private List<ItemHolder> PopulateCurrentFloor(Trial trial)
        {
            UpdateFloors(false);
            Floor floor = GetFloor(CurrentFloorId);
            Floor nextFloor = null;

            // The next floor's ladders join in only above floor 1, and only when the list holds
            // more than CurrentFloorId + 3 floors. At floor 2, for example, at least 6 live floors
            // are needed.
            if (CurrentFloorId > 1 && (CurrentFloorId + 1) < (floors.Count - 2))
            {
                nextFloor = GetFloor(CurrentFloorId + 1);
            }

            // In ladder mode the slot count is the floor's ladder count; otherwise it is the
            // level's maxItemsOnScreen. It is then capped at targets plus distractors.
            int countItems = (itemsOnLadders ? floor.ladders.Count : currentLevel.moduleSettings.maxItemsOnScreen);
            if (nextFloor != null && itemsOnLadders)
            {
                countItems += nextFloor.ladders.Count;
            }

            List<ItemHolder> itemObjects = new List<ItemHolder>();
            var targets = trial.GetTargets();
            var distractors = trial.GetDistractors();

            TargetItem = trial.firstTarget;

            GameLevel level = currentLevel;

            countItems = Mathf.Min(countItems, distractors.Count + targets.Count);
            // Every target is added exactly once, before any distractor.
            foreach (var target in targets)
            {//note: we don't want to duplicate any targets here to add them multiple times
                AddItem(itemObjects, target);
            }

            int distractorsToAdd;

            // With two or more distractors, the list is shuffled and enough are taken to fill the
            // remaining slots. With zero or one, distractorsToAdd is simply that count.
            if (distractors.Count >= 2)
            {
                distractors.Shuffle();
                distractorsToAdd = countItems - targets.Count;
            }
            else
            {
                //when only 1 id for distractors is found, we can't have multiple different distractor ids -> add as many of this id as prescribed
                distractorsToAdd = distractors.Count;
            }
            //limit to max items of level
            distractorsToAdd = Mathf.Min(level.settings.adaptationSettings.maxItems - targets.Count, distractorsToAdd);

            // distractorsToAdd never exceeds distractors.Count, because countItems was capped at
            // targets plus distractors. If it is zero or negative, for example when there are more
            // targets than slots, the loop is skipped and the modulo is never reached.
            for (int i = 0; i < distractorsToAdd; i++)
            {
                TrialItem item = distractors[i % distractors.Count];
                AddItem(itemObjects, item);
            }

            // Shuffle result
            itemObjects.Shuffle();

            // The placement loops index itemObjects up to countItems, so countItems is lowered
            // when fewer items were created.
            if (itemObjects.Count < countItems)
            {
                countItems = itemObjects.Count;
            }

            // Position items
            if (itemsOnLadders)
            {
                IList<GameObject> ladders = floor.ladders;
                int lowerCount = Math.Min(ladders.Count, countItems);
                for (int i = 0; i < lowerCount; i++)
                {
                    GameObject ladder = ladders[i];
                    ItemHolder obj = itemObjects[i];
                    PositionOnLadder(obj.gameObject, ladder, floor.gameObject.GetLogicalPositionY());
                }

                // Items left over after the current floor's ladders go on the next floor's
                // ladders. A single leftover item on a floor with an odd ladder count takes the
                // middle ladder; with 3 ladders the offset is 1.
                if (lowerCount < countItems && nextFloor != null)
                {
                    ladders = nextFloor.ladders;
                    int upperCount = countItems - lowerCount;
                    int offset = 0;
                    if (upperCount == 1 && (ladders.Count % 2) == 1)
                    {
                        offset = ladders.Count / 2;
                    }
                    for (int i = 0; i < upperCount; i++)
                    {
                        GameObject ladder = ladders[i + offset];
                        ItemHolder obj = itemObjects[i + lowerCount];
                        PositionOnLadder(obj.gameObject, ladder, nextFloor.gameObject.GetLogicalPositionY());
                    }
                }
            }
            else
            {
                // 4 was the number of possible answers at maximum
                int upperCount = Math.Min(4, countItems);
                // The first row sits 2/3 × 1.1 ≈ 0.733 below the floor's y and holds up to four
                // items. Any remaining items go in a second row 2/3 higher.
                float resultsY = floor.gameObject.GetLogicalPositionY() - 2f / 3f * 1.1f;
                LayoutItemRow(itemObjects, upperCount, 0, resultsY);
                if (upperCount < countItems)
                {
                    int lowerCount = countItems - upperCount;
                    resultsY += 2f / 3f;
                    LayoutItemRow(itemObjects, lowerCount, upperCount, resultsY);
                }
            }

            ItemTextResizer.NormalizeTextSize(itemObjects);

            return itemObjects;
        }

        /// <summary>
        /// Item width is the first sprite's on-screen width as a fraction of screen width, doubled,
        /// so itemObjects must not be empty. Rows are centred on x 0 with gaps of 0.1. For a width
        /// of 0.2 and 3 items the row totals 0.8 and the items sit at x -0.3, 0 and 0.3.
        /// </summary>
        private void LayoutItemRow(List<ItemHolder> itemObjects, int numItems, int offset, float floorY)
        {
            // Note: all items should be the same sized
            float itemWidthScreenFraction;
            Bounds bounds = itemObjects[0].gameObject.GetComponent<SpriteRenderer>().bounds;
            Vector3 topLeftScreen = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
            Vector3 bottomRightScreen = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));
            itemWidthScreenFraction = 2 * Mathf.Abs((bottomRightScreen.x - topLeftScreen.x) / Screen.width);

            float itemWidth = itemWidthScreenFraction * numItems + 0.1f * (numItems - 1);
            float positionX = itemWidth * -0.5f + itemWidthScreenFraction * 0.5f;
            for (int i = 0; i < numItems; i++)
            {
                ItemHolder holder = itemObjects[i + offset];
                holder.gameObject.SetLogicalPosition(positionX, floorY);
                positionX += itemWidthScreenFraction + 0.1f;
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // The returned items follow the shuffled, placed order rather than the trial's own
            // order. CurrentFloorItems exposes the holders.
            var itemObjects = PopulateCurrentFloor(activeTrial);
            CurrentFloorItems = itemObjects;
            SetTrialInstruction();
            PlayTrialInstruction();


            List<TrialItem> result = new List<TrialItem>();
            for (int i = 0; i < itemObjects.Count; i++)
            {
                result.Add(itemObjects[i].item);
            }
            return result;
        }

        public void PlayAvatarReaction(bool answerCorrect)
        {
            if (avatarAnimator == null) return;
            string[] animations;
            if (answerCorrect)
            {
                animations = correctAnimationTriggers;
            }
            else
            {
                animations = wrongAnimationTriggers;
            }
            string trigger = animations[UnityEngine.Random.Range(0, animations.Length)];
            // Resetting before setting clears any pending trigger of the same name, so the
            // reaction fires once for this answer.
            avatarAnimator.ResetTrigger(trigger);
            avatarAnimator.SetTrigger(trigger);
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // The bell appears only if the level did not time out and the ghost is within two
            // floors of the top.
            if (!timeRanOut && CurrentFloorId >= NumberOfFloors - 2)
            {
                CreateBell();
            }
            float waitTime = 0.2f;
            WaitForSeconds wait = new WaitForSeconds(waitTime);
            float waitTimer = 0;
            // Polls every 0.2 s while the bell exists and the ghost is idle. The loop exits once a
            // click sets the ghost moving. If the test robot flag is active, the bell is clicked
            // on each poll. Otherwise it is clicked automatically after more than 3 s (16 polls),
            // and the loop then stops.
            while (bell != null && ghost.GhostIdle())
            {
                yield return wait;
                waitTimer += waitTime;
                if (Ekapeli.EkapeliInstance.testRobotActive)
                {
                    bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                }
                if (waitTimer > 3f)
                {
                    bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                    break;
                }
            }
            PlayVictorySequence(true, avatarAnimator, "Dance");
            yield return new WaitForSeconds(3f);
        }

        public IEnumerator PlayGhostCinematics(bool end = false)
        {
            // levelAnimPlaying stays true for the whole coroutine. The item behaviour's re-enable
            // and forced-correct routines and the trial end routine all wait on it.
            levelAnimPlaying = true;
            if (end)
            {
                // With end set, the top floor is created and every floor is built before ClimbTop
                // runs.
                UpdateFloors(true);
                yield return StartCoroutine(ghost.ClimbTop());
                ghost.IsJumping = true;
            }
            else
            {
                bool targetsLeft = itemBehaviour.HasMoreCorrectAnswers();
                // The ghost climbs when the last target has just been found, or when a wrong
                // answer has no wrong-trial feedback. Otherwise a wrong answer makes it fall, then
                // climb back up if no targets remain or clicking after a wrong answer is not
                // allowed. A correct click with targets still left plays no ghost move.
                if ((!targetsLeft && ClickedItem.item.isTarget) || (!trialBehaviour.feedback.HasWrongTrialFeedback && !ClickedItem.item.isTarget))
                {
                    yield return StartCoroutine(ghost.Climb());
                }
                else if (!ClickedItem.item.isTarget)
                {
                    yield return StartCoroutine(ghost.Fall());
                    if (!targetsLeft || !trialBehaviour.feedback.AllowClickingAfterWrong)
                    {
                        yield return StartCoroutine(ghost.Climb());
                    }
                }
            }
            levelAnimPlaying = false;
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            // Starts the base hide with no delay and then reparents every active item; the delay
            // argument is not used. Only a correct first answer waits for the hide to finish.
            // Every path ends with a 0.25 s pause.
            var hideRoutine = StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, 0));
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
            {
                trialItemFactory.SetTrialItemParent(trialItemFactory.activeTrialObjects[i].transform, false, true);
            }
            //Only wait for it to end if it's fast
            if (trialResult == TrialResult.CorrectOnFirst)
                yield return hideRoutine;

            yield return new WaitForSeconds(0.25f);
        }
    }

    public class LadderGameItemBehaviour : BaseItemBehaviour
    {
        /// <summary>
        /// ClickedItem is stored before the base reporting, and before PlayGhostCinematics reads
        /// it. The ghost moves only when it is idle, so a click during a climb or fall gets the
        /// avatar reaction but no ghost move.
        /// </summary>
        internal override void ItemClicked(BaseEvent e)
        {
            var gameModule = (LadderGame)baseModule;
            GameObject obj = e.sender;
            if (baseModule.activeTrial == null)
            {
                Debug.LogWarning("Clicked an item while a trial wasn't active!");
                return;
            }
            var trialObj = obj.GetComponent<BaseTrialObject>();

            gameModule.ClickedItem = trialObj.ItemHolder;

            //everything else is reporting
            base.ItemClicked(e);

            //play ghost and avatar animation
            bool wasTarget = trialObj.Item.isTarget;
            gameModule.PlayAvatarReaction(wasTarget);
            if (gameModule.ghost.GhostIdle())
                StartCoroutine(gameModule.PlayGhostCinematics());
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
        {
            // The item is reparented before the base disables and fades it.
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }

        protected override IEnumerator ShowCorrectAnswersAndEndTrial()
        {
            yield return StartCoroutine(base.ShowCorrectAnswersAndEndTrial());
            // Loops over a copy of activeTrialObjects, so the loop does not depend on the live
            // list while items are reparented.
            List<BaseTrialObject> activeTrialObjects = new List<BaseTrialObject>(this.baseModule.trialItemFactory.activeTrialObjects);
            foreach (BaseTrialObject trialObject in activeTrialObjects)
            {
                baseModule.trialItemFactory.SetTrialItemParent(trialObject.transform, false, true);
            }
        }

        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            // Waits for the delay and then for any level animation. It then calls the base with
            // zero delay, so the delay is not applied twice.
            if (delay > 0) yield return new WaitForSeconds(delay);
            while (baseModule.levelAnimPlaying) yield return null;
            yield return this.StartCoroutine(base.EnableItemsAfterDelay(0f));
        }

        protected override void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
        }

        private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
        {
            // The base after-wrong step runs only after the standard wait and any level animation
            // have both ended.
            baseModule.trialBehaviour.trialAnimPlaying = true; //Lock module for a while here
            yield return new WaitForSeconds(GameSettings.defaultWaitAfterWrong);
            while (baseModule.levelAnimPlaying) yield return null; //Wait for any avatar or ghost reaction to end first
            AfterWrongAnswersFaded();
        }
    }

    public class LadderGameTrialBehaviour : BaseTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            var game = (LadderGame)baseModule;

            while (game.levelAnimPlaying) yield return null;
            // Once no trials are left, the end climb plays before the base end animation, and only
            // after any running ghost animation has finished.
            if (baseModule.trialCountBehaviour.GetTrialsLeft(true) == 0) //Play ending animation
                yield return StartCoroutine(game.PlayGhostCinematics(true));
            yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
        }
    }
}
