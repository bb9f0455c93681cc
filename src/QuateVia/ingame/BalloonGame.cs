/*
 * Runs a choice game in which each trial item rides on a balloon that holds up a hanging
 * character, and each popped balloon lowers the character toward a ground target. Start sizes the
 * balloon count and the per-balloon descent, then lays the balloons out in rings above the anchor;
 * the ring layout and balloon radius are computed once and cached. GenerateTrial hands items to
 * balloons ordered farthest first, and clicks go through ClickCinematic: either an immediate pop
 * or red tint, or a bird dash whose listeners call CorrectItemAnim or WrongItemAnim. Each pop adds
 * to CharacterHangerOffsetPosition, which Update eases the hanger toward, and levelAnimPlaying
 * makes the ending cinematic wait for a running dash. When regeneration is on, each correct answer
 * spawns a replacement balloon instead of lowering the character.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.sound;
using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.levels;
using TMPro;
using QuateVia.avatar;
using Prime31.GoKitLite;
using QuateVia.ingame.balloongame;

namespace QuateVia.ingame
{
	public class BalloonGame : BaseTrialGame
	{

		#region editor variables
		/// <summary>
		/// Range of balloon radii tried by CalculateBalloonRowStructure, scanned from the largest
		/// down in steps of 0.01, so the first radius whose rows hold every balloon wins.
		/// </summary>
		private const float minBalloonRadiusLimit = 0.1f;
		private const float maxBalloonRadiusLimit = 0.22f;
		private const int LOWEST_BALLOON_ROW_1ST_LIMIT = 7;
		private const int LOWEST_BALLOON_ROW_2ND_LIMIT = 13;

		/// <summary>
		/// Outer bound for ring placement: a ring is dropped once its distance from the anchor
		/// exceeds this value minus one balloon radius.
		/// </summary>
		public float maxBalloonDistance = 1.5f;
		/// <summary>
		/// Lower bound for the innermost ring distance, used when it is larger than one balloon
		/// diameter.
		/// </summary>
		public float minBalloonDistance = 0.5f;

		/// <summary>
		/// Replaced in StartLevel by the MinimumTrialEndingDelay module parameter; BirdDash waits
		/// so the dash ends no earlier than this many seconds after a click.
		/// </summary>
		private float minimumTrialEndingDelay = 0.75f;
		public float MinimumTrialEndingDelay
		{
			get
			{
				return minimumTrialEndingDelay;
			}
		}


		public bool showStartCinematic = true;

		public float characterReactionTime = 2f;

		private int characterDirectionMultiplier = 1;


		/// <summary>
		/// Both flags keep these defaults unless StartLevel finds the matching module parameter;
		/// regenerateBalloons switches the game to the mode where popped balloons are replaced.
		/// </summary>
		private bool regenerateBalloons = false;
		private bool requireMinimumItemCount = false;

		#region BalloonGame
		[Header("BalloonGame")]
		public GameObject groundPrefab;

		public GameObject character;
		private Animator avatarAnimator;

		public GameObject characterAnchor;
		public GameObject explosionPrefab;

		public GameObject groundLevelTarget;

		[SerializeField]
		private BalloonGameCinematic cinematic;
		/// <summary>
		/// Set by InitializeTrialCount; drives both the initial layout and the descent per popped
		/// balloon, so it must be known before either is computed.
		/// </summary>
		private int balloonsAtStart;

		public GameObject characterHanger;
		/**
		 * holds a reference for the balloon we clicked
		 */
		internal GameObject targetBalloon { get; set; }

		/**
		 *  holds a reference to all balloons 
		 */
		internal List<GameObject> balloons;
		/// <summary>
		/// Angle in degrees that each ring of balloons may span, centred on straight up from the
		/// anchor.
		/// </summary>
		private float balloonGroupAngle = 130f;

		public BirdScript aidingBird;
        /// <summary>
        /// Built once in Start and kept in fields, so every dash and every scheduled event is
        /// handed the same delegate instance.
        /// </summary>
        private BirdScript.DashListener correctDashListener;
        private BirdScript.DashListener wrongDashListener;
        private ScheduledEventMethod setClickableAfterWrongListener;
		/**
		 * the default level sound for the game level
		 */
		public AudioClip balloonPop;
		public AudioClip boingSound;
		#endregion

		//how far from the tale (z = characterAnchor.transform.position.z) will the balloons be generated.
		public float balloonZOffset = 0f;

		/// <summary>
		/// Starts white and is replaced by the global tint whenever the lighting setup changes;
		/// CreateBalloon multiplies it into every balloon colour and StartLevel applies its square
		/// to the bird.
		/// </summary>
		private Color balloonColorTint;
		internal int CharacterDir
		{
			get
			{
				return characterDirectionMultiplier;
			}
		}
		#endregion

		#region internal variables

		private float _balloonScale = 1f;

		/**
		 * the ground object for this level, if enabled
		 */
		internal GameObject ground { get; private set; }

		#endregion

		#region public variables

		/**
		 * Callback for when this game is over, and the player has gotten the wrong answer too many times.
		 * For example, in Balloon Game, the balloons should fall on the ground.
		 * If an invalid delegate is passed, no animations will be played, and the game will run immediately.
		 * The method cannot be relied on to exit, as the only given parameter is a delegate.
		 */
		public DefaultDelegate afterWrongAnwerAnimations { get; set; }

		#endregion

		#region properties
		/// <summary>
		/// The getter derives the radius on first use from the prefab's circle collider radius
		/// times BalloonScale; the setter works backwards, e.g. a collider radius of 0.2 and a new
		/// radius of 0.15 give a scale of 0.75, so scale and radius stay consistent.
		/// </summary>
		private float BalloonRadius
		{
			get
			{
				if (_radius <= 0f)
				{
					_radius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius * BalloonScale;
				}
				return _radius;
			}
			set
			{
				// Reading BalloonRadius here runs the lazy getter first, so _radius is filled
				// before the comparison.
				if (Mathf.Abs(BalloonRadius - value) > Mathf.Epsilon)
				{
					float baseRadius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius;
					BalloonScale = value / baseRadius;

					_radius = value;
				}
			}
		}

		private float BalloonScale
		{
			get
			{
				return _balloonScale;
			}
			set
			{
				_balloonScale = value;
			}
		}

		/// <summary>
		/// Cached ring layout, innermost ring first; filled on the first call of
		/// GetBalloonRowStructure and returned unchanged afterwards, whatever balloon count later
		/// calls pass.
		/// </summary>
		private List<int> _balloonRowStructure;
		private float _radius;
		/// <summary>
		/// Vertical step of the hanger target per popped balloon; negative when the ground target
		/// is below the hanger, and zero in regeneration mode until the end cinematic sets it.
		/// </summary>
		private float movementPerBalloon;
		#endregion

		/// <summary>
		/// Builds a self-contained test level: the name depends on the launched game ID, and
		/// pseudo-random adaptation with exactly 20 items over 3 trials plus the minimum-item
		/// module flag give a predictable balloon count.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			GameLevel newTestLevel = null;
			if (LaunchConfig.Instance.gameID == GameID.BalloonGame)
			{
				newTestLevel = new GameLevel("BalloonGame");
			}
			else
			{
				newTestLevel = new GameLevel("BalloonGameContinuous");
			}
			//configure default level to work also as test case
			newTestLevel.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
			newTestLevel.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
			newTestLevel.settings.adaptationSettings.minItems = 20;
			newTestLevel.settings.adaptationSettings.maxItems = 20;
			newTestLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
			newTestLevel.settings.adaptationSettings.trialCount = 3;
			//given module must be in seperate level settings within Module, not adaptation
			newTestLevel.settings.moduleSettings.AddModuleParam(ModuleParams.RequireMinimumItemCount, true);
			newTestLevel.adaptationSettings.itemCountMultiplier = 1;
			newTestLevel.settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;

			ApplyFeedbackTestSettings(newTestLevel);
			return newTestLevel;
		}
		/// <summary>
		/// Keys for per-level module settings read in StartLevel; each attribute declares the value
		/// type the key carries.
		/// </summary>
		public enum ModuleParams
		{
			[TemplateAttribute(typeof(bool))]
			RequireMinimumItemCount,
			[TemplateAttribute(typeof(bool))]
			RegenerateBalloons,
			[TemplateAttribute(typeof(float))]
			MinimumTrialEndingDelay
		}

		#region implemented abstract members of BaseTrialGame

		/// <summary>
		/// The lighting handler is registered before any balloon is created, so a lighting change
		/// that fires early already sets the tint CreateBalloon will use.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			balloonColorTint = new Color(1f, 1f, 1f); // default value until OnLightingChanged is called
			LightmapManager.OnLightingChanged += delegate (LightmapManager lm) {
				balloonColorTint = lm.ActiveLightingSetup.globalTint;
			};
		}

		/// <summary>
		/// Each module parameter falls back to the current field value, so a level that omits a key
		/// keeps the default.
		/// </summary>
		protected override void StartLevel()
		{
			base.StartLevel();

			requireMinimumItemCount = adaptation.levelSettings.moduleSettings.GetModuleParam(
				ModuleParams.RequireMinimumItemCount, requireMinimumItemCount);
			regenerateBalloons = adaptation.levelSettings.moduleSettings.GetModuleParam(
				ModuleParams.RegenerateBalloons, regenerateBalloons);

			minimumTrialEndingDelay = adaptation.levelSettings.moduleSettings.GetModuleParam(
				ModuleParams.MinimumTrialEndingDelay, minimumTrialEndingDelay);
			
			if (cinematic == null)
			{
				cinematic = GetComponent<BalloonGameCinematic>();
			}

			// Squaring the tint darkens the bird more than the balloons; a tint channel of 0.8
			// multiplies the bird's sprite colour by 0.64.
			Color balloonBirdColor = balloonColorTint * balloonColorTint;
			SpriteRenderer[] aidingBirdRenderers = aidingBird.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < aidingBirdRenderers.Length; ++i)
			{
				aidingBirdRenderers[i].color = aidingBirdRenderers[i].color * balloonBirdColor;
			}
		}

		/// <summary>
		/// Works out how many balloons to spawn. The base count is the trials left, then the
		/// level's trial count, then 10, taking the first that is positive. In regeneration mode it
		/// becomes maxItems times itemCountMultiplier, capped at maxItemsOnScreen, and trials need
		/// no minimum. Otherwise, with minimum item counts on, minItems - 1 extra balloons are
		/// added so the last trial still shows minItems: 3 trials with minItems 20 give 22
		/// balloons, leaving 20 for the third trial after two pops. A positive maximumTrialCount
		/// caps the result.
		/// </summary>
		private void InitializeTrialCount()
		{
			int trialCount = trialCountBehaviour.GetTrialsLeft();
			if (trialCount <= 0)
			{
				trialCount = currentLevel.settings.adaptationSettings.trialCount;
			}
			if (trialCount <= 0)
			{
				trialCount = 10;
			}

			BalloonGameTrialBehaviour trialBehaviourMy = trialBehaviour as BalloonGameTrialBehaviour;
			if (regenerateBalloons)
			{
				trialBehaviourMy.minimumItemsPerTrial = 0;
				trialCount = currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier;

				if (trialCount > currentLevel.settings.moduleSettings.maxItemsOnScreen)
				{
					Debug.LogWarning(string.Format("BalloonGame can only show {0} balloons, limiting from {1}",
						currentLevel.settings.moduleSettings.maxItemsOnScreen, trialCount));
					trialCount = currentLevel.settings.moduleSettings.maxItemsOnScreen;
				}
			}
			else
			{
				if (requireMinimumItemCount)
				{
					trialBehaviourMy.minimumItemsPerTrial = currentLevel.settings.adaptationSettings.minItems;
					trialCount += trialBehaviourMy.minimumItemsPerTrial - 1;
				}

				if (currentLevel.settings.adaptationSettings.maximumTrialCount > 0)
				{
					trialCount = Mathf.Min(trialCount, currentLevel.settings.adaptationSettings.maximumTrialCount);
				}
			}
			this.balloonsAtStart = trialCount;
		}
		
		/// <summary>
		/// InitializeTrialCount must run before the descent step, which divides by balloonsAtStart,
		/// and before SetupBalloons.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			InitializeTrialCount();

			if (regenerateBalloons)
			{
				movementPerBalloon = 0f;
			}
			else
			{
				// Spreads the full height difference evenly over all balloons: hanger at y 3,
				// ground target at y -2 and 10 balloons give -0.5 per pop.
				movementPerBalloon = (groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / (float)balloonsAtStart;
			}

			// Captured before any movement; Update always aims at this position plus the
			// accumulated offset.
			characterHangerOriginalPosition = characterHanger.transform.position;
            correctDashListener = new BirdScript.DashListener(CorrectItemAnim);
            wrongDashListener = new BirdScript.DashListener(WrongItemAnim);
			setClickableAfterWrongListener = new ScheduledEventMethod(SetClickableAfterWrong);

			SetupBalloons();
			
			if(showStartCinematic && cinematic != null)
			{
				// With the cinematic shown, instructions and the first trial start from its
				// completion callback.
				cinematic.ShowStartCinematic(delegate
				                             {
					PlayLevelInstructionsAndStartTrial(0.2f, 0.2f);
				});
			}
			else
			{
				aidingBird.CinematicStateChange();
				aidingBird.StopAllCoroutines();
			}


			// The avatar is looked up by its Player tag; its model's Animator receives the Correct
			// and Wrong triggers.
			character = GameObject.FindGameObjectWithTag("Player");

			characterAnchor.GetComponent<CharacterHangerHinge>().enabled = true;
			avatarAnimator = character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
		}

		/// <summary>
		/// Outside regeneration mode the level ends half a second after the last balloon is gone;
		/// in regeneration mode the ending is left to the base class.
		/// </summary>
		public override void CheckToEndLevel()
		{
			base.CheckToEndLevel();

			if (!levelEnded && !regenerateBalloons) //if there are no balloons left, and balloons aren't regenerated
			{
				if (balloons == null || balloons.Count == 0)
				{
					EndLevel(0.5f);
				}
			}
		}

		/// <summary>
		/// Caps each axis of the body's scale multiplier at 1.25 and leaves other body parts
		/// unchanged.
		/// </summary>
		public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
		{
			if (bodyPart == AvatarBodyPart.Body)
			{
				scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
				scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
				scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
			}
			return true;
		}

		protected override void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.VERTICAL)
		{
			base.InitCardHolderPanel(panelOrientation);
		}
		#endregion



		//distance between horizontal stubs
		private float GetBalloonDistanceForRow(int row, float balloonRadius)
		{
			return Mathf.Max(minBalloonDistance, balloonRadius * 2f) + balloonRadius * 2f * (float)row;
		}

		private int GetBalloonRowCount(int balloonCount)
		{
			List<int> balloonRowStructure = GetBalloonRowStructure(balloonCount);
			return balloonRowStructure.Count;
		}


		/// <summary>
		/// Screen width is measured at the anchor's depth between the viewport's left and right
		/// edges at mid-height. The first radius whose capacity reaches balloonCount is kept, and
		/// balloons are shared out in proportion to each ring's capacity, rounded up, with the
		/// outermost ring taking the remainder. Example: capacities 4, 7, 10 (21) for 14 balloons
		/// give ratio 0.667, so ceil(2.67)=3 and ceil(4.67)=5, then ceil(6.67)=7 would exceed 14,
		/// so the last ring gets 6: rows 3, 5, 6.
		/// </summary>
		private void CalculateBalloonRowStructure(int balloonCount, out float maxFoundRadius, out List<int> rows)
		{
			List<int> testRows = new List<int>(1);
			rows = null;

			maxFoundRadius = 0f;

			Camera mainCamera = Camera.main;
				
			float zDist = Mathf.Abs(mainCamera.transform.position.z - characterAnchor.transform.position.z);
			Vector3 leftEdge = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, zDist));
			Vector3 rightEdge = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, zDist));

			//attempt to find the best possible balloon radius, while fitting them all on screen.
			//go from the maximum, and see if they fit
			for (float i = maxBalloonRadiusLimit; i >= minBalloonRadiusLimit; i -= 0.01f)
			{
				int maxBalloonsOnThisRadius = GetMaxBalloonCount(ref testRows, i, rightEdge.x - leftEdge.x, balloonCount);
				if (maxBalloonsOnThisRadius >= balloonCount)
				{
					maxFoundRadius = i;

					rows = new List<int>(testRows.Count);

					//distribute the balloons to rows
					int distributedBalloons = 0;
					float ratio = (float)balloonCount / (float)maxBalloonsOnThisRadius;
					for (int j = 0; j < testRows.Count; ++j)
					{
						// Once every balloon is placed, the remaining rings are kept with zero
						// balloons so ring indices still match ring distances.
						if (distributedBalloons == balloonCount)
						{
							rows.Add(0);
						}
						else
						{
							int thisRowBalloons = Mathf.CeilToInt((float)testRows[j] * ratio);

							if ((distributedBalloons + thisRowBalloons) > balloonCount)
							{
								rows.Add(balloonCount - distributedBalloons); //just enough balloons to finish 
								distributedBalloons = balloonCount;
							}
							else
							{
								if (j == (testRows.Count - 1) && (distributedBalloons + thisRowBalloons) < balloonCount)
								{
									//the topmost row, try to fill it all
									thisRowBalloons = balloonCount - distributedBalloons;
									if (thisRowBalloons > testRows[j])
									{
										throw new Exception("Trying to place too many balloons on the topmost row!");
									}
								}

								distributedBalloons += thisRowBalloons;
								rows.Add(thisRowBalloons);

							}
						}
					}
					break;
				}
			}
			// No radius in the scanned range fits balloonCount.
			if (rows == null)
			{
				throw new InvalidOperationException("Unable to find proper balloon radius for balloon count: " + balloonCount);
			}
		}


		/// <summary>
		/// Fills rows with each ring's capacity at the given radius, up to 11 rings, and returns
		/// their sum. Neighbouring balloons touch when their centres are 2*asin(r/d) apart as seen
		/// from the anchor, and a ring takes as many as fit in balloonGroupAngle plus one step.
		/// Example r 0.2, d 0.5: step 0.823 rad, (2.269 + 0.823) / 0.823 = 3.76, so 3 balloons. The
		/// ring's estimated width (chord plus one diameter, about 1.34 here) is then reduced one
		/// balloon at a time until it fits maxTopRowWidth.
		/// </summary>
		private int GetMaxBalloonCount(ref List<int> rows, float balloonRadius, float maxTopRowWidth, int maxBalloonCount)
		{
			if (rows == null)
			{
				rows = new List<int>(1);
			}
			else
			{
				rows.Clear();
			}

			int totalBalloonCount = 0;
			for (int row = 0; row <= 10; ++row)
			{
				float rowDistance = GetBalloonDistanceForRow(row, balloonRadius);
				if (rowDistance > (maxBalloonDistance - balloonRadius))
				{
					break;
				}

				float angleBetweenBalloons = Mathf.Asin(balloonRadius / rowDistance) * 2f;

				int maximumBalloonsForRow = (int)(((balloonGroupAngle * Mathf.Deg2Rad) + angleBetweenBalloons) / angleBetweenBalloons);

				//check if this row is not too wide to be accepted
				float rowWidth = Mathf.Sin(angleBetweenBalloons * maximumBalloonsForRow * 0.5f) * rowDistance * 2f + 2f * balloonRadius;
				while (rowWidth > maxTopRowWidth && maximumBalloonsForRow > 0)
				{
					rowWidth = Mathf.Sin(angleBetweenBalloons * --maximumBalloonsForRow * 0.5f) * rowDistance * 2f + 2f * balloonRadius;
				}
				// A ring that cannot hold a single balloon ends the search, since outer rings are
				// larger still.
				if (maximumBalloonsForRow <= 0)
				{
					break; //no new rows can be added
				}

				totalBalloonCount += maximumBalloonsForRow;
				rows.Add(maximumBalloonsForRow);
			}

			return totalBalloonCount;
		}


		/// <summary>
		/// Gets the balloon row structure, nearest balloons first
		/// </summary>
		/// <returns>The balloon row structure.</returns>
		/// <param name="balloonCount">Balloon count.</param>
		private List<int> GetBalloonRowStructure(int balloonCount)
		{
			if (_balloonRowStructure == null)
			{
				float maxRadius = 0f;
				CalculateBalloonRowStructure(balloonCount, out maxRadius, out _balloonRowStructure);

				BalloonRadius = maxRadius;
			}
			return _balloonRowStructure;
		}

		/// <summary>
		/// Indices outside the cached layout report zero slots instead of throwing.
		/// </summary>
		private int GetBalloonCountForRow(int row, int balloonCount)
		{
			List<int> rows = GetBalloonRowStructure(balloonCount);

			if (row < 0 || row >= rows.Count)
			{
				return 0;
			}
			return rows[row];
		}

		/// <summary>
		/// Places balloons ring by ring from the outermost inwards. Within a ring they are centred
		/// on straight up: with 3 balloons and step a the angles are -a, 0 and a, and the position
		/// is sin(angle)*d to the side and cos(angle)*d up from the anchor. The item factory's own
		/// layout is switched off by a custom layout so these positions stand.
		/// </summary>
		private void SetupBalloons()
		{
			balloons = new List<GameObject>();

			//override the automatic layouting done by the item factory. We don't need that here, and the balloons will use this to sort themselves
			LayoutParameter customLayout = new LayoutParameter();
			customLayout.customLayout = true;
			((PositioningItemFactory)trialItemFactory).lastLayout = customLayout;

			int remainingBalloons = balloonsAtStart;
			
			int rowNumber = GetBalloonRowCount(balloonsAtStart) - 1;

			while (remainingBalloons > 0)
			{
				if (rowNumber < 0)
				{
					throw new InvalidOperationException("Invalid row index: " + rowNumber);
				}
				
				int maxRowBalloons = GetBalloonCountForRow(rowNumber, balloonsAtStart);
				// A ring with no slots while balloons remain stops placement and logs an error;
				// fewer balloons than balloonsAtStart then exist.
				if (maxRowBalloons <= 0 && remainingBalloons > 0)
				{
					Debug.LogError("Row " + rowNumber + " doesn't have \"slots\" for balloons. Left: " + remainingBalloons);
					break;
				}
				int balloonsToDistribute = Mathf.Min(maxRowBalloons, remainingBalloons);
				float distance = GetBalloonDistanceForRow(rowNumber, BalloonRadius);
				float angleBetweenBalloons = Mathf.Asin(BalloonRadius / distance) * 2f;
				float startAngle = ((float)balloonsToDistribute - 1f) * -0.5f * angleBetweenBalloons;

				for (int balloonNum = 0; balloonNum < balloonsToDistribute; ++balloonNum)
				{
					float angle = startAngle + balloonNum * angleBetweenBalloons;
					float x = (Mathf.Sin(angle)) * distance;
					float y = (distance) * Mathf.Cos(angle);

					BaseTrialObject newBalloon = CreateBalloon();
					newBalloon.transform.position = characterAnchor.transform.position + new Vector3(x, y, balloonZOffset);

					--remainingBalloons;
				}
				--rowNumber;
			}
			
			// Runs after every balloon exists, so the hinge attaches to the complete set.
			characterAnchor.GetComponent<CharacterHangerHinge>().AttachToBalloons(BalloonRadius);
		}

		/// <summary>
		/// Each balloon joins the balloons list, reports clicks to the item behaviour, and starts
		/// disabled with hidden text until GenerateTrial assigns it an item. The tinted colour is
		/// written back as its original colour, so later colour changes start from the tinted
		/// value.
		/// </summary>
		private BaseTrialObject CreateBalloon()
		{
			BaseTrialObject newBalloon = trialItemFactory.CreateItem(null);
			balloons.Add(newBalloon.gameObject);

			newBalloon.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			newBalloon.ItemState = BaseTrialObject.TrialItemState.DISABLED;
			newBalloon.TextEnabled = false;
			trialItemFactory.SetTrialItemParent(newBalloon.transform, false, true);

			Balloon balloon = newBalloon.GetComponent<Balloon>();
			SpriteColorHighlighter sprite = newBalloon.GetComponent<SpriteColorHighlighter>();
			sprite.baseColor = balloon.OriginalColor * balloonColorTint;
			balloon.OriginalColor = sprite.baseColor;
			balloon.Color = sprite.baseColor;
			balloon.Scale = BalloonScale;
			return newBalloon;
		}

		protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f, float timeBetweenSounds = 0.2f)
		{
			// The bird starts flying before the instructions and first trial begin.
			aidingBird.Flying = true;
			base.PlayLevelInstructionsAndStartTrial(delay, timeBetweenItemSounds);
		}

		#region Procedural balloons

		/// <summary>
		/// Accumulated vertical offset of the hanger target; every pop adds movementPerBalloon, and
		/// LastItemAnim sets it to the full drop to the ground.
		/// </summary>
		private float CharacterHangerOffsetPosition = 0f;

		/// <summary>
		/// Adds one balloon next to existing ones. Balloons are sorted into rings by squared
		/// distance from the anchor, using the midpoint between neighbouring rings' squared
		/// distances as the boundary: rings at 0.5 and 0.9 give 0.25 and 0.81, boundary 0.53, so a
		/// balloon at distance 0.7 (0.49) counts as ring 0. Each ring's list is kept ordered by x.
		/// Rings are then checked from the outermost inwards for the first with a free slot, and
		/// the new balloon is placed beside that ring's leftmost or rightmost balloon, picked at
		/// random.
		/// </summary>
		private BaseTrialObject GenerateNewBalloon()
		{
			if (balloons.Count == 0)
			{
				throw new Exception("Invalid amount of balloons!");
			}

			int balloonCountWithNewBalloon = balloons.Count + 1;

			//get row structure for next amount of balloons
			int newBalloonRows = GetBalloonRowCount(balloonCountWithNewBalloon);

			// FIRST check which balloon is closest, and in which row it is
			List<float> rowSqrtDistances = new List<float>(newBalloonRows);
			for (int i = 0; i < newBalloonRows; ++i)
			{
				float balloonRowDistance = GetBalloonDistanceForRow(i, BalloonRadius);
				float distanceSquare = balloonRowDistance * balloonRowDistance;
				rowSqrtDistances.Add(distanceSquare);
			}

			Dictionary<int, List<GameObject>> balloonsByRow = new Dictionary<int, List<GameObject>>();

			foreach (GameObject balloon in balloons)
			{
				float distanceSquare = (balloon.transform.position - characterAnchor.transform.position).sqrMagnitude;

				int rowIndex = -1; //find row index by distance
				for (int i = 0; i < rowSqrtDistances.Count; ++i)
				{
					//calculate the middle distance of two rows, to make sure we have a proper center
					float rowMaxDistance = (i == rowSqrtDistances.Count - 1) ?
						float.PositiveInfinity : (rowSqrtDistances[i] + (rowSqrtDistances[i + 1] - rowSqrtDistances[i]) * 0.5f);
					float rowMinDistance = (i == 0) ?
						float.NegativeInfinity : (rowSqrtDistances[i] - ((rowSqrtDistances[i] - rowSqrtDistances[i - 1]) * 0.5f));

					if (distanceSquare >= rowMinDistance && distanceSquare < rowMaxDistance)
					{
						rowIndex = i;
						break;
					}
				}
				//ordered by x-axis
				List<GameObject> thisRowBalloons = null;
				if (!balloonsByRow.TryGetValue(rowIndex, out thisRowBalloons))
				{
					thisRowBalloons = new List<GameObject>();
					balloonsByRow[rowIndex] = thisRowBalloons;
				}

				bool placed = false;
				for (int i = 0; i < thisRowBalloons.Count; ++i)
				{
					if (balloon.transform.position.x < thisRowBalloons[i].transform.position.x)
					{
						thisRowBalloons.Insert(i, balloon);
						placed = true;
						break;
					}
				}
				if (!placed)
				{
					thisRowBalloons.Add(balloon);
				}
			}

			List<GameObject> outerRowBalloons = balloonsByRow.ContainsKey(newBalloonRows - 1) ? balloonsByRow[newBalloonRows - 1] : new List<GameObject>();

			GameObject bigBalloonGapLeft = null;
			GameObject bigBalloonGapRight = null;
			if (outerRowBalloons.Count > 0)
			{
				//only the outer row have gaps that can exceed the critical value of 2 * balloon radius
				bigBalloonGapRight = outerRowBalloons[0];
			}

			//find the row with the smallest amount of balloons, to add new ones to, set valid flag to those rows which can't have more balloons
			int newRowIndex = newBalloonRows - 1;
			// Inner rings are skipped when neither they nor the next ring out hold any balloon, so
			// new balloons attach next to existing ones.
			for (int i = newBalloonRows - 1; i >= 0; --i) //top down
			{
				if (i < (newBalloonRows - 1) && !balloonsByRow.ContainsKey(i) && !balloonsByRow.ContainsKey(i + 1))
				{
					continue;
				}

				int maxBalloonsOnRow = GetBalloonCountForRow(i, balloons.Count + 1);
				List<GameObject> balloonsOnRow = null;
				if (balloonsByRow.TryGetValue(i, out balloonsOnRow))
				{
					if (balloonsOnRow.Count >= maxBalloonsOnRow)
					{
						continue;
					}
					if (RandRange.RandBool())
					{
						bigBalloonGapLeft = null;
						bigBalloonGapRight = balloonsOnRow[0];
					}
					else
					{
						bigBalloonGapLeft = balloonsOnRow[balloonsOnRow.Count - 1];
						bigBalloonGapRight = null;
					}
				}

				newRowIndex = i;
				break;
			}

			BaseTrialObject newBalloon = CreateBalloon();
			float distance = GetBalloonDistanceForRow(newRowIndex, BalloonRadius);
			Vector3 newPosition = Vector3.up;
			// The new balloon goes one radius beyond the chosen edge balloon along that balloon's
			// Stub axis, outward away from the ring, and is turned to point along the resulting
			// direction from the anchor. With no neighbour it goes straight up.
			if (bigBalloonGapLeft != null || bigBalloonGapRight != null)
			{
				GameObject gapStartBalloon = bigBalloonGapLeft ?? bigBalloonGapRight;
				Vector3 dir = gapStartBalloon.transform.FindChild("Stub").right * (((bigBalloonGapLeft != null) ? 1 : -1));
				Vector3 g = gapStartBalloon.transform.position + dir.normalized * BalloonRadius;

				newPosition = g - characterAnchor.transform.position;
				newPosition.z = 0;
				newPosition.Normalize();

				newBalloon.transform.up = newPosition;
			}

			newBalloon.transform.position = characterAnchor.transform.position + (newPosition * distance) + new Vector3(0f, 0f, balloonZOffset);
			Balloon newBalloonComp = newBalloon.GetComponent<Balloon>();
			// The balloon grows from the minimum radius limit to its layout scale over 0.75
			// seconds instead of appearing at full size.
			StartCoroutine(newBalloonComp.Inflate(minBalloonRadiusLimit, newBalloonComp.Scale, 0.75f));

			characterAnchor.GetComponent<CharacterHangerHinge>().AttachBalloon(newBalloon.gameObject, BalloonRadius, null);
			
			return newBalloon;
		}
		#endregion

		/// <summary>
		/// Stops any running GoKitLite tweens before the base teardown.
		/// </summary>
		protected override void OnDestroy()
		{
			if (GoKitLite.instance != null)
			{
				GoKitLite.instance.stopAllTweens(false);
			}
			base.OnDestroy();
		}
	

		#region implemented abstract members of BaseTrialGame

		
		/// <summary>
		/// Assigns the active trial's items to balloons. Outside regeneration mode the first target
		/// is moved to the front of the item list. Balloons are sorted by squared distance from the
		/// anchor, farthest first, so item i lands on the i-th farthest balloon and the first
		/// target on the farthest. Balloons beyond the item count keep their previous state, and
		/// all labels are then sized together.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial()
		{
			#region TrialBehaviours browser specific code

			SetTrialInstruction();
			#endregion

			List<TrialItem> items = activeTrial.Items;
			int oldItemCount = items.Count;

			if (!regenerateBalloons)
			{
				TrialItem selectedItem = activeTrial.firstTarget;
				if (items.IndexOf(selectedItem) != 0)
				{
					items.Remove(selectedItem); //balloons are sorted by distance, so make sure first item is first
					items.Insert(0, selectedItem);
				}
			}

			balloons.Sort(delegate (GameObject c1, GameObject c2)
			{
				Vector3 c2dir = c2.transform.position - characterAnchor.transform.position;
				float sqrMagnitude = c2dir.sqrMagnitude;
				return sqrMagnitude.CompareTo((c1.transform.position - characterAnchor.transform.position).sqrMagnitude);
			});

			List<TextMeshPro> textLabels = new List<TextMeshPro>();

			for (int i = 0; i < balloons.Count && i < items.Count; ++i)
			{
				if (i < oldItemCount)
				{
					GameObject balloon = balloons[i];
					TrialObject trialObject = balloon.GetComponent<TrialObject>();
					trialObject.Item = items[i];
					textLabels.Add((TextMeshPro)trialObject.text);
					trialObject.text.text = trialObject.Item.RichText;
					((ItemFactory)trialItemFactory).SetTrialItemEnabled(trialObject, true);
					balloon.name = trialObject.Item.name;
				}
			}
			// An empty label list means no balloons remain although a trial was requested; the
			// error is logged and the trial still starts.
			if (textLabels.Count == 0)
			{
				Debug.LogError("Balloongame has 0 balloons left, and we're still trying to start a new trial. The level should already have ended.");
			}

			ItemTextResizer.NormalizeTextSize(textLabels);

			PlayTrialInstruction();
            
			return items;
		}

		#endregion

		internal void ClickCinematic(GameObject clickedBalloon, bool answerWasCorrect)
		{
			StartCoroutine(ClickCinematicRoutine(clickedBalloon, answerWasCorrect));
		}

		/// <summary>
		/// A correct balloon leaves the list before the one-frame wait, so the balloon count
		/// already excludes it when a replacement is generated. In multiple-choice trials the pop
		/// or red tint happens immediately; otherwise levelAnimPlaying stays set until
		/// CorrectItemAnim clears it after the bird reaches the balloon.
		/// </summary>
		private IEnumerator ClickCinematicRoutine(GameObject clickedBalloon, bool answerWasCorrect)
		{
			trialItemFactory.SetTrialItemParent(clickedBalloon.transform, false, true);
			if (answerWasCorrect)
			{
				balloons.Remove(clickedBalloon);
			}

			yield return null;

			targetBalloon = clickedBalloon;

			if (activeTrial.IsMultipleChoice)
			{
				if (answerWasCorrect)
				{
					avatarAnimator.ResetTrigger("Correct");
					avatarAnimator.SetTrigger("Correct");
					
					DestroyBalloon(targetBalloon);
					GenerateBalloonAfterCorrectAnswer();
					CharacterHangerOffsetPosition += movementPerBalloon;
				}
				else
				{
					avatarAnimator.ResetTrigger("Wrong");
					avatarAnimator.SetTrigger("Wrong");
					
					StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, 0.75f));
					// Clicking is re-enabled through the after-wrong callback one second later.
					EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, 1f);
				}
			}
			else
			{
				//birds take flight and dash at the balloon
				levelAnimPlaying = true;
				StartCoroutine(BirdDash(answerWasCorrect));
			}
		}

		/// <summary>
		/// Waits so the dash ends at the minimum trial ending delay: a delay of 0.75 and a dash
		/// time of 0.5 give a 0.25-second wait, and no wait when the dash is longer.
		/// </summary>
		private IEnumerator BirdDash(bool answerWasCorrect)
		{
			float delayBeforeDash = MinimumTrialEndingDelay - aidingBird.dashTime;

			if (delayBeforeDash > 0f) {
				yield return new WaitForSeconds (delayBeforeDash);
			}

			if (answerWasCorrect)
			{
				// The replacement is generated before the dash, while the popped balloon is
				// already out of the list.
				GenerateBalloonAfterCorrectAnswer();
				aidingBird.Dash(targetBalloon, true, correctDashListener);
			}
			else
			{
				StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, aidingBird.dashTime));
				aidingBird.Dash(targetBalloon, false, wrongDashListener);
			}
		}

		/// <summary>
		/// Spawns only in regeneration mode, before the level ends, while at most maxItems times
		/// itemCountMultiplier balloons exist: with 20 and 1, a list of 19 after a pop gets a new
		/// balloon.
		/// </summary>
		private void GenerateBalloonAfterCorrectAnswer()
		{
			if (regenerateBalloons && !levelEnded &&
				(balloons.Count <= (currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier)))
			{
				GenerateNewBalloon();
			}
		}

		/// <summary>
		/// Instantiates an Explosion prefab (so the balloon slowly rises from ashes), 
		/// while destroying the original balloon itself.
		/// </summary>
		/// <param name="targetBalloon">Target balloon.</param>
		private void DestroyBalloon(GameObject targetBalloon, bool applyExplosionForce = true)
		{
			Vector3 targetPos = targetBalloon.transform.position;

			balloons.Remove(targetBalloon);

			CharacterHangerHinge hinge = characterAnchor.GetComponent<CharacterHangerHinge>();
			hinge.RemoveBalloon(targetBalloon);
			
			if (balloons.Count == 0)
			{
				hinge.gameObject.SetActive(false);
			}

			GameObject explosion = (GameObject)Instantiate(explosionPrefab,
														   targetPos,
														   targetBalloon.transform.rotation);
			SoundEngine.Instance.Play(balloonPop, 1f, 1f);

			Destroy(explosion, 1);
			
			((ItemFactory)trialItemFactory).RemoveItemObject(targetBalloon.GetComponent<BaseTrialObject>());
			Destroy(targetBalloon);

			// send other balloons flying away from the target
			if (applyExplosionForce)
			{
				float forceSquare = Mathf.Pow(0.6f, 2f);
				for (int i = 0; i < balloons.Count; ++i)
				{
					GameObject b = balloons[i];

					Vector2 dir = b.transform.position - targetPos;
					float distSquare = dir.sqrMagnitude;
					if (distSquare > forceSquare)
					{
						continue;
					}
					float scale = 1f - (distSquare / forceSquare);

					dir.Normalize();
					b.GetComponent<Rigidbody2D>().AddForce(dir * 10f * scale);
				}
			}
		}

			/// <summary>
			/// Velocity state that SmoothDamp carries between frames in Update.
			/// </summary>
			private Vector3 CharacterHangerSpeed = Vector3.zero;
			private Vector3 characterHangerOriginalPosition;

			/// <summary>
			/// Dash listener for correct answers; it requires the balloon hit to match
			/// targetBalloon. It pops the balloon, lowers the hanger target one step and clears
			/// levelAnimPlaying, which lets PlayEndingAnimationRoutine proceed.
			/// </summary>
			public void CorrectItemAnim(GameObject target, Vector2 direction)
			{
				if (targetBalloon != target)
				{
					throw new ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
				}
				DestroyBalloon(targetBalloon);

				avatarAnimator.ResetTrigger("Correct");
				avatarAnimator.SetTrigger("Correct");

				CharacterHangerOffsetPosition += movementPerBalloon;

				levelAnimPlaying = false;
			}

			/// <summary>
			/// Each frame eases the hanger toward the original position plus the accumulated offset
			/// with about 0.2 seconds of smoothing, so offset changes move it gradually.
			/// </summary>
			protected override void Update()
			{
				base.Update();

				characterHanger.transform.position = Vector3.SmoothDamp(characterHanger.transform.position, characterHangerOriginalPosition + (new Vector3(0f, CharacterHangerOffsetPosition, 0f)), ref CharacterHangerSpeed, 0.2f);
			}


			/// <summary>
			/// Dash listener for wrong answers: the balloon survives but shrinks and is pushed from
			/// the bird's position. With the ForceCorrect feedback mode, clicking returns after the
			/// bird's dazed time; otherwise it returns at once.
			/// </summary>
			public void WrongItemAnim(GameObject target, Vector2 direction)
			{
				if (targetBalloon != target)
				{
					throw new ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
				}

				StartCoroutine(aidingBird.GetComponent<BirdScript>().WrongAnswerAnimation());
				SoundEngine.Instance.Play(boingSound, 1f, 1f);
				StartCoroutine(targetBalloon.GetComponent<Balloon>().BalloonDownScaling());

				avatarAnimator.ResetTrigger("Wrong");
				avatarAnimator.SetTrigger("Wrong");

				targetBalloon.GetComponent<Rigidbody2D>().AddForceAtPosition(direction * 10, aidingBird.gameObject.transform.position);

				if (trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
				{
					EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, aidingBird.dazedAfterWrong);
				}
				else
				{
					SetClickableAfterWrong();
				}
			}

			/// <summary>
			/// Invokes the after-wrong callback only when one has been assigned.
			/// </summary>
			private void SetClickableAfterWrong()
			{
				if (afterWrongAnwerAnimations != null)
				{
					afterWrongAnwerAnimations();
				}
			}
        #region implemented abstract members of BaseTrialGame

        /// <summary>
        /// Waits for any running click animation, then sets levelAnimPlaying so later animations
        /// wait for the ending. A skipped level or missing cinematic yields a single frame. With
        /// balloons still attached, the bird-flock variant runs and reports each hit to
        /// BalloonHitHandler.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
		{
			while (levelAnimPlaying)
			{
				yield return null;
			}
			
			levelAnimPlaying = true;
			if (!(levelWasSkipped || cinematic == null))
			{


				if (balloons.Count == 0)
				{
					yield return StartCoroutine(cinematic.LevelEndCinematic());
				}
				else
				{
					yield return StartCoroutine(cinematic.LevelEndCinematicWithBirdFlock(BalloonHitHandler));
				}
			}
            else
			{
				yield return null;
			}
		}

		/// <summary>
		/// Pops flock-hit balloons without explosion force. In regeneration mode the descent step
		/// is still zero, so it is computed here from the balloons remaining, letting them carry
		/// the character down evenly. The last balloon goes to LastItemAnim instead.
		/// </summary>
		public void BalloonHitHandler(GameObject balloon, Vector2 direction)
		{
			if (balloons.Count > 1)
			{
				if (regenerateBalloons && movementPerBalloon <= 0f)
				{
					movementPerBalloon = (groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / (float)balloons.Count;
				}
				DestroyBalloon(balloon, false);

				CharacterHangerOffsetPosition += movementPerBalloon;
			}
			else
			{
				LastItemAnim(balloon, direction);
			}
        }

        public void LastItemAnim(GameObject target, Vector2 direction)
        {
            DestroyBalloon(target, false);
            // The offset is set to the exact drop to the ground target, so the character lands
            // there whatever the earlier steps added up to.
            CharacterHangerOffsetPosition = groundLevelTarget.transform.position.y - characterHangerOriginalPosition.y;
        }
        #endregion
    }
}
