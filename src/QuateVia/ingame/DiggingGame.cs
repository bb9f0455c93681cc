/*
 * A word-item trial game where each trial's items sit on dirt blocks around the avatar's grid
 * cell, and clicking an item makes the avatar dig toward it or strike a rock. DiggingGame builds
 * each trial by choosing undug neighbouring blocks in a fixed nearest-first order, placing one
 * item object over a new item block for each item, and routing clicks to DiggingGameItemBehaviour.
 * The behaviour records the clicked block's coordinate and drives the shared digger sideways, then
 * downward. Both classes poll digger.IsActive so that hiding items, re-enabling clicks and the
 * ending cinematic wait for the dig to finish. DiggingGameAvatar plays the tool animations,
 * particles and idle eye movement, and DiggingGameCinematic digs down to a diamond once the level
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.ingame.digging;
using Prime31.GoKitLite;
using TMPro;

namespace QuateVia.ingame
{

	/// <summary>
	/// Trial module that owns the block grid, the digger and the avatar, and keeps per-trial lists
	/// of item blocks and target objects.
	/// </summary>
	public class DiggingGame : BaseTrialGame
	{
		[Header("DiggingGame")]
		public GameObject prefabRockHitParticles;
		public DiggingGameTheme[] themes;
        public DiggingGameSounds sounds;
        public DiggingGameAvatar avatarScript;
		public GameObject haloPrefab;
		public Sprite sparkSprite;
        
		public Blocks blocks;
        public BlockDigger digger;

        

        /// <summary>
        /// Both lists are reused from trial to trial. The blocks are recycled and both lists are
        /// cleared at the start of the next GenerateTrial.
        /// </summary>
        private List<ItemBlock> currentTrialBlocks = new List<ItemBlock>(5);
        private List<BlockTrialObject> targetObjects = new List<BlockTrialObject>(5);

        /// <summary>
        /// Exposes the live target list, so its contents change whenever a trial is generated. The
        /// item behaviour walks it to un-gray target texts.
        /// </summary>
        public IList<BlockTrialObject> TargetObjects
        {
            get
            {
                return targetObjects;
            }
        }

        /// <summary>
        /// Reads true while the digger is active even if the base flag is false. The setter only
        /// writes the base flag, so setting false does not make the getter false until digging
        /// stops.
        /// </summary>
        internal override bool levelAnimPlaying
        {
            get
            {
                return base.levelAnimPlaying || digger.IsActive;
            }

            set
            {
                base.levelAnimPlaying = value;
            }
        }

        /// <summary>
        /// Builds a standalone level with pseudo-random adaptation, at least three items and six
        /// trials, then applies the feedback test settings.
        /// </summary>
        public override GameLevel GetLevelForTesting()
		{
			var testLevel = new GameLevel("DiggingGame");

			// Change the adaptation
			testLevel.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
			testLevel.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

		    testLevel.settings.adaptationSettings.minItems = 3;
		    testLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
			testLevel.adaptationSettings.itemCountMultiplier = 2;
			testLevel.settings.adaptationSettings.trialCount = 6;
			
			ApplyFeedbackTestSettings(testLevel);
				
			return testLevel;
		}

        protected override void Awake()
        {
            base.Awake();

            SelectTheme();
            // Scales the avatar by the block width and lifts it by half a block height, so its
            // size and placement follow the grid's block size.
            avatarScript.transform.localScale = avatarScript.gameObject.transform.localScale * blocks.Grid.BlockSize.x;
            avatarScript.transform.Translate(0f, blocks.Grid.BlockSize.y / 2f, 0f);
        }

        protected override void Start()
        {
            base.Start();

            // Starts one row above row 0. WaitAtBeginning then digs down into the block below, so
            // the first trial starts from a dug cell.
            blocks.Center = new BlockGrid.Coordinate(-1, 0);
            StartCoroutine(WaitAtBeginning(1f));
        }

        private IEnumerator WaitAtBeginning(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            // Row + 1 is the block directly below, because DigStep.Down always goes to the next
            // higher row index in this code.
            Transform secondBlockGroup = blocks.Grid.GetBlockGroup(blocks.Center.row + 1, blocks.Center.column);
            blocks.CreateForegroundBlock(secondBlockGroup);

            // Instructions and the first trial wait until this opening dig has finished.
            yield return StartCoroutine(digger.MoveThrough(secondBlockGroup, DigStep.Down, true));

            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        private void SelectTheme()
        {
            var player = PlayerHandler.CurrentPlayer;
            // The theme cycles with the number of times the level was passed. For example, with 3
            // themes and 4 passes, index 4 % 3 = 1 is chosen.
            int themeIndex = player.playedLevels.GetTimesPassed(currentLevel) % blocks.Themes.Length;
            blocks.SelectedThemeIndex = themeIndex;

            // Set the dirt color
            avatarScript.SetDirtColor(blocks.BlockColor);
        }


        /// <summary>
        /// Candidate cells relative to the center, listed nearest first: directly below, the two
        /// sides, the two lower diagonals, two cells to each side, then the row two below. No
        /// offset points upward, so item blocks are never above the avatar.
        /// </summary>
        private static readonly BlockGrid.Coordinate[] blockOffsets = { new BlockGrid.Coordinate(1, 0), 
            new BlockGrid.Coordinate(0, -1), new BlockGrid.Coordinate(0, 1), 
            new BlockGrid.Coordinate(1, -1), new BlockGrid.Coordinate(1, 1),
            new BlockGrid.Coordinate(0, -2), new BlockGrid.Coordinate(0, 2), 
            new BlockGrid.Coordinate(1, -2), new BlockGrid.Coordinate(1, 2),
            new BlockGrid.Coordinate(2, 0), new BlockGrid.Coordinate(2, -1), 
            new BlockGrid.Coordinate(2, 1), new BlockGrid.Coordinate(2, -2), 
            new BlockGrid.Coordinate(2, 2) };

        /// <summary>
        /// Walks blockOffsets in order and keeps each existing group whose background block is not
        /// yet dug, stopping once count groups are found. Example: center (0,3), count 3, with
        /// (1,3) already dug, gives (0,2), (0,4), (1,2).
        /// </summary>
        private List<Transform> GetSurroundingBlockGroups(int count, BlockGrid.Coordinate center)
        {
            var blockGroups = new List<Transform>(count);
            for (int i = 0; i < blockOffsets.Length; i++)
            {
                var offset = blockOffsets[i];
                Transform blockGroup = blocks.Grid.GetBlockGroup(center.row + offset.row, center.column + offset.column);
                if (blockGroup != null)
                {
                    var block = blocks.GetBlock<BackgroundBlock>(blockGroup);
                    if (block != null && !block.IsDigged)
                    {
                        blockGroups.Add(blockGroup);

                        if (blockGroups.Count == count)
                        {
                            break;
                        }
                    }
                }
            }

            if (count > blockGroups.Count)
            {
                // Fewer undug candidates than items is treated as an error rather than producing a
                // trial with missing items.
                throw new InvalidOperationException(string.Format("Unable to fetch {0} blocks since only {1} are available!", count, blockGroups.Count));
            }

            return blockGroups;
        }

		/// <summary>
		/// Tears down the previous trial's blocks, picks one undug block per active item, and
		/// places each item object in front of its block. Targets are recorded for the click logic,
		/// text sizes are equalised, and the instruction is played. The returned list is the active
		/// trial's own item list.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial () 
		{
			// Clear old block-related items if available
		    foreach (var block in currentTrialBlocks)
		    {
		        // Recycling has to happen before the Clear below; otherwise the old blocks would
		        // no longer be reachable.
		        block.Recycle();
		    }

            currentTrialBlocks.Clear();
            targetObjects.Clear();

		    trialItemFactory.ResetTrialItems();

			// Supply the needed texts from the trial
			var activeTrialItems = activeTrial.Items;

			SetTrialInstruction();

		    // Throws InvalidOperationException if the surroundings hold fewer undug blocks than
		    // the trial has items.
		    var usedBlockGroups = GetSurroundingBlockGroups(activeTrialItems.Count, blocks.Center);

		    var allTmPros = new List<TextMeshPro>(activeTrialItems.Count);

			for (int i = 0; i < activeTrialItems.Count; i++)
			{
			    // Items and blocks are paired by index, so the first item gets the nearest free
			    // block in blockOffsets order.
			    var blockGroup = usedBlockGroups[i];
				TrialItem item = activeTrialItems[i];

				// Create the target (text and sounds)
				BlockTrialObject gameObj = trialItemFactory.CreateItem(item) as BlockTrialObject;

                // Only targets are tracked here. ItemClicked later un-grays their texts once no
                // correct answers remain.
                if (item.isTarget)
                {
                    targetObjects.Add(gameObj);
                }

                // Create a block item that the player needs to click
			    
                var itemBlock = blocks.CreateItemBlock(blockGroup);
                currentTrialBlocks.Add(itemBlock);

                // Links the item to its block so that ItemClicked can read the block's grid
                // coordinate.
                gameObj.Block = itemBlock;

		        var tmPro = gameObj.gameObject.GetComponentInChildren<TextMeshPro>();
                allTmPros.Add(tmPro);

				// Vector3.back shifts the item one unit along negative z from the block, so it
				// sits in front of it, and matching the scale keeps the item the same size as the
				// block.
				gameObj.transform.position = itemBlock.transform.position + Vector3.back;
				gameObj.transform.localScale = itemBlock.transform.localScale;
				gameObj.GetComponent<Collider2D> ().enabled = true;

				// Make sure the event behaviour is connected
				gameObj.gameObject.RemoveEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
				gameObj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			}
		    // Normalised together, so every item's text ends up at a shared size.
		    ItemTextResizer.NormalizeTextSize(allTmPros);
			PlayTrialInstruction (0f);

		    return activeTrialItems;
		}

		// Hide trial items after specific amount of seconds
		internal override IEnumerator HideTrialItemsAfterDelay (bool showCorrect, float delay) 
        {
            // Caps the delay just under the digging duration. Example: DiggingDuration 1.0 and
            // delay 2 give 0.7 s.
            float removeTime = Math.Min(digger.DiggingDuration - 0.3f, delay);

            if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                // After a wrong first answer with wrong-trial feedback the wait doubles; in the
                // example, 0.7 s becomes 1.4 s.
                removeTime *= 2;
                // Wait for dumptruck
            }

            // Hide not wanted items
            if (trialItemFactory != null)
            {
                List<BaseTrialObject> delayedTrialObjects = new List<BaseTrialObject>();

                for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
                {
                    BaseTrialObject trialObject = trialItemFactory.activeTrialObjects[i];

                    // Skips items that are already hidden and POSTVIEW items, which this routine
                    // leaves alone.
                    if (!trialObject.gameObject.activeSelf || (trialObject.Item != null && trialObject.Item.itemType == ItemType.POSTVIEW))
                    {
                        continue;
                    }

                    if (showCorrect && trialObject.Item != null && trialObject.Item.isTarget)
                    {
                        // Because of the thrill effect, we need to delay this until Truck has arrived
                        delayedTrialObjects.Add(trialObject);
                    }
                    else
                    {
                        FadeAndResetTrialItem(trialObject.gameObject, false, 0.6f, 0f);
                    }
                }

                if (delayedTrialObjects.Count > 0)
                {
                    var diggingItemBehaviour = itemBehaviour as DiggingGameItemBehaviour;

                    // Lets the target fade start during the final dig step instead of after the
                    // whole dig.
                    while (digger.IsActive && !diggingItemBehaviour.IsDiggingLastBlock)
                    {
                        yield return null;
                    }

                    foreach (var trialObject in delayedTrialObjects)
                    {
                        FadeAndResetTrialItem(trialObject.gameObject, false, 0.3f, removeTime);
                    }
                }
            }

            // The caller's hide delay ends only after this wait, whether or not any items were
            // delayed.
            yield return new WaitForSeconds(removeTime);
        }

        /// <summary>
        /// The ending cinematic starts only when neither the trial nor the level, including the
        /// digger, is still animating.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
		{
            while (trialBehaviour.trialAnimPlaying || levelAnimPlaying)
            {
                yield return null;
            }

		    // The cinematic is expected on the same GameObject as this module.
		    var cinematic = GetComponent<DiggingGameCinematic>();
		    yield return StartCoroutine(cinematic.EndCinematic(this));
		}

        /// <summary>
        /// Serializable so that theme data can be edited in the inspector.
        /// </summary>
        [Serializable]
        public class DiggingGameTheme
        {
            public GameObject groundPrefab;
            public Color[] colors;
        }
    }
}

namespace QuateVia.ingame.digging
{
    /// <summary>
    /// Presentation of the digging avatar: animator parameters, shovel and pick visibility, dig and
    /// rock particles, and a random idle gaze.
    /// </summary>
    public class DiggingGameAvatar : MonoBehaviour
    {
        public Animator avatarAnimator;

        /// <summary>
        /// Parameter hashes are computed once. Dig and Rock are used as bools, Wrong as a trigger,
        /// and Walking as a bool.
        /// </summary>
        static readonly int DIG = Animator.StringToHash("Dig");
		static readonly int ROCK = Animator.StringToHash("Rock");
		static readonly int WRONG = Animator.StringToHash("Wrong");
        static readonly int WALKING = Animator.StringToHash("Walking");

        private avatar.EyeFollower avatarEyes;
        private Transform shovel;
        private Transform pick;
        private Transform rightHand;
        private ParticleSystem diggingParticles;
        /// <summary>
        /// Original particle values cached at Start, so DigDirt always scales from them and
        /// repeated digs do not compound.
        /// </summary>
        private float diggingParticleStartSize;
        private float diggingParticleStartSpeed;
        private float diggingParticleStartGravity;

        [SerializeField]
        private ParticleSystem rockHitParticles;
        [SerializeField]
        private ParticleSystem rockDestroyParticles;

        /// <summary>
        /// Seconds left before Update picks a new gaze target. Dig sets it to 0 to force a new pick
        /// on the next frame.
        /// </summary>
        private float lookAtTime;

        void Awake()
        {
        }

        void Start()
        {
            // The Animator sits on the spawned model instance, not on this object, so it is looked
            // up through PlayerAvatar.
            avatarAnimator = transform.GetComponent<avatar.PlayerAvatar>().ModelInstance.GetComponent<Animator>();

            // Tool and hand transforms are found by their child names. The pick stays hidden until
            // DigRock shows it.
            pick = transform.FindTransformInChildren("Pick(Clone)");
            pick.gameObject.SetActive(false);

            shovel = transform.FindTransformInChildren("Shovel(Clone)");
            rightHand = transform.FindTransformInChildren("RightHandIndex2");

            diggingParticles = shovel.GetComponentInChildren<ParticleSystem>();
            diggingParticleStartSize = diggingParticles.startSize;
            diggingParticleStartSpeed = diggingParticles.startSpeed;
            diggingParticleStartGravity = diggingParticles.gravityModifier;

            avatarEyes = GetComponent<avatar.EyeFollower>();
        }

        void Update()
        {
            // While the shovel is visible it is turned toward the right hand each frame.
            if (shovel != null && shovel.gameObject.activeSelf)
            {
                shovel.LookAt(rightHand);
                shovel.transform.localRotation.SetLookRotation(rightHand.transform.position, Vector3.up);
            }

            // Idle gaze: when the timer runs out, a coin flip (Range(0, 2) gives 0 or 1) chooses
            // between a random point and a tagged object.
            lookAtTime -= Time.deltaTime;
            if (lookAtTime < 0f)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    avatarEyes.lookAtPosition = transform.position + new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), 0);

                    // The integer Range overload excludes its upper bound, so this holds for 2, 3
                    // or 4 seconds.
                    lookAtTime = UnityEngine.Random.Range(2, 5);
                } else
                {
                    GameObject[] ObjectsWithSpecifiedTag = GameObject.FindGameObjectsWithTag("TAG_INGAME");
                    if (ObjectsWithSpecifiedTag.Length > 0)
                    {
                        avatarEyes.lookAtPosition = ObjectsWithSpecifiedTag[UnityEngine.Random.Range(0, ObjectsWithSpecifiedTag.Length)].transform.position;

                        lookAtTime = UnityEngine.Random.Range(0.7f, 2f);
                    } else
                    {
                        // With no tagged objects the choice is retried 0.2 s later.
                        lookAtTime = 0.2f;
                    }
                }

            }
        }

        /// <summary>
        /// Sets a transform for the eyes to follow, as opposed to the single positions chosen in
        /// Update.
        /// </summary>
        public void LookAt(Transform lookTarget)
        {
            avatarEyes.lookAt = lookTarget;
        }

        /// <summary>
        /// Show some kind of hit animation and particles
        /// </summary>
        /// <param name="obstacle"></param>
        public IEnumerator HitObstacle(Transform obstacle, float obstacleSize, Color obstacleColor)
        {
            // The Wrong trigger is reset after the particles stop, so a trigger that was not
            // consumed cannot fire later.
            avatarAnimator.SetTrigger(WRONG);
            // The hit particles are moved to the obstacle, scaled by its size and tinted with its
            // color before playing, and run for 2 seconds.
            rockHitParticles.transform.localScale = Vector3.one * obstacleSize;
            rockHitParticles.transform.position = obstacle.position;
            rockHitParticles.startColor = obstacleColor;

            rockHitParticles.gameObject.SetActive(true);
            rockHitParticles.Play();

            // Stop after few seconds
            yield return new WaitForSeconds(2f);
            rockHitParticles.Stop();

            avatarAnimator.ResetTrigger(WRONG);
        }

        // Walk the given distance in direction (in seconds)
        public IEnumerator Walk(DigStep direction, float movementTime)
        {
            // Set walking to true
            avatarAnimator.SetBool(WALKING, true);

            // Move the avatar to the given position in x axis
            var targetPosition = transform.position + (int)direction * Vector3.right;
            transform.LookAt(targetPosition);

            yield return new WaitForSeconds(movementTime);

            transform.LookAt( Camera.main.transform );

            // Stop walking
            avatarAnimator.SetBool(WALKING, false);
        }

        // Dig the dirt in given direction (in seconds)
        public IEnumerator DigDirt(DigStep direction, float movementTime, float blockSize)
        {
            // Particle size, speed and gravity are scaled by the ratio of blockSize to a fixed
            // reference size. At that reference size the cached values are used unchanged; at
            // twice it they double.
            float particleSizeMultiplier = blockSize / 0.2857143f;
            diggingParticles.startSize = diggingParticleStartSize * particleSizeMultiplier;
            diggingParticles.startSpeed = diggingParticleStartSpeed * particleSizeMultiplier;
            diggingParticles.gravityModifier = diggingParticleStartGravity * particleSizeMultiplier;

            // Dirt is dug with the shovel, while DigRock shows the pick instead.
            shovel.gameObject.SetActive(true);
            pick.gameObject.SetActive(false);

            int animationId = DIG;
            yield return StartCoroutine(Dig(animationId, direction, movementTime, blockSize, diggingParticles));
        }

        // Dig the rock in given direction (in seconds)
        public IEnumerator DigRock(Transform rock, DigStep direction, float movementTime, float blockSize, Color rockColor)
        {
            // Move particle effect to the rock
            rockDestroyParticles.transform.localScale = Vector3.one * blockSize;
            // The destroy particles are moved to the rock and scaled to the block size before Dig
            // plays them.
            rockDestroyParticles.transform.position = rock.position;

            shovel.gameObject.SetActive(false);
            pick.gameObject.SetActive(true);

            int animationId = ROCK;
            yield return StartCoroutine(Dig(animationId, direction, movementTime, blockSize, rockDestroyParticles));
        }

        // Do whatever at the new position with the defined animation
        private IEnumerator Dig(int animationId, DigStep direction, float movementTime, float blockSize, ParticleSystem particles)
        {
            // Look at the rock/dirt and turn on particles
            lookAtTime = 0f;
            if (particles != null)
            {
                particles.Play();
            }

            // Play the dig animation
            avatarAnimator.SetBool(animationId, true);

            // Unlike Walk, the facing offset is scaled by blockSize.
            var targetPosition = transform.position + ( (int)direction ) * Vector3.right * blockSize;
            transform.LookAt(targetPosition);

            yield return new WaitForSeconds(movementTime);
            transform.LookAt(Camera.main.transform);

            // Stop particles    
            if (particles != null)
            {
                particles.Stop();
            }

            // Stop the digging animation
            avatarAnimator.SetBool(animationId, false);

            // Resetting again makes the idle gaze pick a new target right after the dig.
            lookAtTime = 0f;
        }

        /// <summary>
        /// Does nothing while the particle reference is still unset, which is the case before Start
        /// has run.
        /// </summary>
        public void SetDirtColor(Color32 color)
        {
            if (diggingParticles != null)
            {
                diggingParticles.startColor = color;
            }
        }

        internal void Smile()
        {
	        // Reuses an existing expressions component or adds one, then sets full happiness with
	        // a hold value of 5.
	        var expressions = gameObject.AddOrGetComponent<avatar.AvatarExpressions>();
	        expressions.Happiness = 1f;
	        expressions.HoldExpressionFor = 5;
        }
    }
}

namespace QuateVia.ingame.digging
{
    /// <summary>
    /// Level-end sequence: wait for the digger, dig down into a diamond, then move, grow and spin
    /// it while the victory sequence and music play.
    /// </summary>
    public class DiggingGameCinematic : MonoBehaviour
    {
        public GameObject diamondPrefab;
        public float diamondEndScale;
        public float diamondEndGrowthTime;

        private GameObject diamond;

        public IEnumerator EndCinematic(DiggingGame module)
        {
            // The cinematic cannot place blocks while a dig is still moving the center.
            while (module.digger.IsActive)
            {
                yield return null;
            }

            Transform secondBlockGroup = module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 1, module.blocks.Center.column);
            // Reuses the block below the center if one is there; otherwise a foreground block is
            // created so the dig has something to go through.
            var endBlock = module.blocks.GetBlock<DiggableBlock>(secondBlockGroup);

            if (endBlock == null)
            {
                endBlock = module.blocks.CreateForegroundBlock(secondBlockGroup);
            }

            // A second block two rows below exists only during the final dig and is recycled right
            // after it.
            var extraEndBlock = module.blocks.CreateForegroundBlock(module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 2, module.blocks.Center.column));
            

            // Create diamond after the last block to be dug.
            diamond = Instantiate(diamondPrefab);
            diamond.transform.SetParent(module.blocks.transform);
            diamond.transform.localScale = diamond.transform.localScale * module.blocks.Grid.BlockSize.y;
            // Placed half a block below the end block's center and 0.25 units further along z, so
            // it sits behind the block.
            diamond.transform.position = endBlock.transform.position + Vector3.forward * 0.25f + Vector3.down * module.blocks.Grid.BlockSize.y * 0.5f;
            diamond.SetActive(true);

            // Digging down through the end block's group uncovers the diamond.
            yield return StartCoroutine(module.digger.MoveThrough(endBlock.transform.parent, DigStep.Down, true));

            // Recycle even the extra block
            extraEndBlock.Recycle();

            module.avatarScript.LookAt(diamond.transform);
            module.avatarScript.Smile();

            // Grow the diamond!
            diamond.GetComponent<global::Diamond>().GrowHighlights(diamondEndGrowthTime / 2.0f);

            var beginPos = Camera.main.transform.position;

            // Moves to the camera's x and y while keeping its own z, and scales up over the same
            // duration.
            GoKitLite.instance.positionTo(diamond.transform, diamondEndGrowthTime, new Vector3(beginPos.x, beginPos.y, diamond.transform.position.z))
                        .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseInOut);

            GoKitLite.instance.scaleTo(diamond.transform, diamondEndGrowthTime, Vector3.one * diamondEndScale)
                        .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseInOut);

            // Try to turn other but model
            for (int i = 0; i < diamond.transform.childCount; i++)
            {
                var child = diamond.transform.GetChild(i);
                if (child.name == "Model")
                {
                    GoKitLite.instance.localRotationTo(child, diamondEndGrowthTime, Vector3.right * -100f)
                        .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseIn);

                    GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime, new Vector3(0, 0.05f, child.transform.localPosition.z))
                        .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseInOut);
                } else
                {
                    GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime, new Vector3(0, 0f, child.transform.localPosition.z))
                        .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseInOut);
                }
            }
            
            // Timing example: a growth time of 4 s starts the victory at 1 s, the spin at 4 s, and
            // ends the routine at 6 s.
            yield return new WaitForSeconds(diamondEndGrowthTime / 4.0f);

            module.PlayVictorySequence(true, module.avatarScript.avatarAnimator, "Dance");
            module.sounds.PlayDiamondFoundMusic();

            // Wait for 3/4 dgrow time
            yield return new WaitForSeconds(3.0f * diamondEndGrowthTime / 4.0f);
            GoKitLite.instance.localRotationTo(diamond.transform.GetChild(0), 4f, new Vector3(0, 0, 150), true)
                .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone);
            yield return new WaitForSeconds(2f);
        }
    }
}

namespace QuateVia.ingame
{
    /// <summary>
    /// Click handling for digging items: it records which block was clicked and turns the answer
    /// into a dig, a rock hit or a grayed-out text.
    /// </summary>
    public class DiggingGameItemBehaviour : BaseItemBehaviour
    {
        private DiggingGame _module;
        /// <summary>
        /// Coordinate of the most recently clicked item block. IsDiggingLastBlock compares it with
        /// the current center.
        /// </summary>
        private BlockGrid.Coordinate _lastClickedCoordinate = BlockGrid.Coordinate.zero;

        /// <summary>
        /// The module is resolved from baseModule on first use and cached.
        /// </summary>
        public DiggingGame Module
        {
            get
            {
                if (_module == null)
                {
                    _module = this.baseModule as DiggingGame;
                }

                return _module;
            }
        }

        public BlockGrid.Coordinate LastClickedCoordinate
        {
            get
            {
                return _lastClickedCoordinate;
            }
        }

        /// <summary>
        /// True while the digger is busy and the center already equals the clicked cell, meaning
        /// the final move is under way. The waits in DiggingGame and EnableItemsAfterDelay use this
        /// to stop waiting early.
        /// </summary>
        public bool IsDiggingLastBlock
        {
            get
            {
                return Module.digger.IsActive && Module.blocks.Center.Equals(_lastClickedCoordinate);
            }
        }

        /// <summary>
        /// A wrong item, or a target once no correct answers remain, starts a dig. A target while
        /// others remain only grays out its text, and only with correct-trial feedback.
        /// </summary>
        internal override void ItemClicked(BaseEvent e)
        {
            base.ItemClicked(e);

            var trialObject = e.sender.GetComponent<BlockTrialObject>();
            _lastClickedCoordinate = trialObject.Block.Coordinate;
            
            bool hasMoreCorrectAnswers = HasMoreCorrectAnswers();

            if (!trialObject.Item.isTarget || !hasMoreCorrectAnswers)
            {
                // When the last correct answer is given, all target texts are un-grayed again.
                if (!hasMoreCorrectAnswers)
                {
                    foreach (var correctBlock in Module.TargetObjects)
                    {
                        correctBlock.GrayOutText = false;
                    }
                }

                // A wrong answer without wrong-trial feedback still digs to the clicked block
                // instead of striking a rock.
                bool hitObstacle = !trialObject.Item.isTarget && Module.trialBehaviour.feedback.HasWrongTrialFeedback;

                StartCoroutine(Dig(_lastClickedCoordinate, hitObstacle));
            }
            else if (trialObject.Item.isTarget && Module.trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                trialObject.GrayOutText = true;
            }
        }

        /// <summary>
        /// Keeps levelAnimPlaying set for the whole routine. A hit strikes a side block or the
        /// block below; otherwise the digger walks to the target one cell at a time.
        /// </summary>
        private IEnumerator Dig(BlockGrid.Coordinate targetCoordinate, bool hitObstacle)
        {
            Module.levelAnimPlaying = true;

            if (hitObstacle)
            {
                var direction = DigStep.Down;
                Transform blockGroup = null;

                // For a same-row target the strike goes toward its side. Example: center (0,3) and
                // target (0,1) give Left and group (0,2).
                if (Module.blocks.Center.row == targetCoordinate.row)
                {
                    direction = targetCoordinate.column < Module.blocks.Center.column ? DigStep.Left : DigStep.Right;
                    blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row, Module.blocks.Center.column + (direction == DigStep.Left ? -1 : 1));

                    // Hit downwards instead if the side block is already dug
                    if (blockGroup != null && Module.blocks.GetBlock<BackgroundBlock>(blockGroup).IsDigged)
                    {
                        blockGroup = null;
                    }
                }

                if (blockGroup == null)
                {
                    // Used when the target is in another row, or when the side block is missing or
                    // already dug.
                    blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);
                    direction = DigStep.Down;
                }

                yield return StartCoroutine(HitObstacle(blockGroup, direction));
            }
            else
            {
                // First correct in row
                while (Module.blocks.Center.column != targetCoordinate.column)
                {
                    var nextCoordinate = Module.blocks.Center;

                    DigStep direction;

                    if (targetCoordinate.column < Module.blocks.Center.column)
                    {
                        nextCoordinate.column--;
                        direction = DigStep.Left;
                    }
                    else
                    {
                        nextCoordinate.column++;
                        direction = DigStep.Right;
                    }

                    var blockGroup = Module.blocks.Grid.GetBlockGroup(nextCoordinate.row, nextCoordinate.column);
                    yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, direction, true));
                }

                // Then correct in column
                while (Module.blocks.Center.row != targetCoordinate.row)
                {
                    var blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);
                    yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, DigStep.Down, true));
                }
            }

            Module.levelAnimPlaying = false;
        }

        
        /// <summary>
        /// Places a hidden rock in the group if none is present, then lets the digger play the hit
        /// on that group.
        /// </summary>
        private IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
        {
            // Spawn the rock
            if (Module.blocks.GetBlock<RockBlock>(blockGroup) == null)
            {
                var rock = Module.blocks.CreateRock(blockGroup);
				rock.IsVisible = false;
            }

            yield return StartCoroutine(Module.digger.HitObstacle(blockGroup, direction));
        }

        /// <summary>
        /// After the delay, items are re-enabled only once the digger is idle or on its final step.
        /// </summary>
        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }

            // Wait for as long as it takes
            while (Module.digger.IsActive && !IsDiggingLastBlock)
            {
                yield return null;
            }

            yield return base.EnableItemsAfterDelay(0.0f);
        }

        protected override void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
        }

        /// <summary>
        /// The forced correct answer waits the standard post-wrong time and then until the digger
        /// stops, so it never starts during a dig.
        /// </summary>
        private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
        {
            yield return new WaitForSeconds(GameSettings.defaultWaitAfterWrong);
            while ( Module.digger.IsActive )
            {
                yield return null;
            }

            base.ScheduleForceCorrectAfterWrong();
        }
    }
}
