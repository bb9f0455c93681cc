/*
 * Runs a trial game in which a cannon fires at hot-air balloons carrying trial items, and the
 * pirate captain's balloon is the final target. Start passes the on-screen item limit to the
 * factory and subscribes to the item behaviour's balloon clicks, then PlayIntro waits for the
 * background scene before it starts the instructions. Each click goes through HandleBalloonClicked
 * into HandleTrialSelectionCinematics. That coroutine shares the levelAnimPlaying flag with
 * PlayEndingAnimationRoutine, so a cinematic that starts while another runs is refused. At level
 * end the correct and wrong trial counts decide between the winning and the losing sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.GoKitLite;

using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;

using EasingFunction = Prime31.GoKitLite.GoKitLiteEasing.Sinusoidal;

using Linq = System.Linq.Enumerable;

public class PirateGame : BaseTrialGame
{
	[Header("PirateGame")]
	public Cannon cannon;
	public CannonFiringRope rope;
	public Transform avatar;
	public HotAirBalloon pirateCaptain;
	/// <summary>
	/// Set on every balloon click; the losing sequence prefers this balloon as the one that shoots
	/// back.
	/// </summary>
	internal HotAirBalloon lastSelectedTrialTarget;

	[Header("Sounds")]
	public AudioClip[] tauntSounds;
	public AudioClip[] disappointmentSounds;
	public AudioClip gaspSound;
	public AudioClip laughSound;
	public AudioClip accordionSound;
	public AudioClip explosionSound;
	public AudioClip fuseBurningSound;
	public AudioClip balloonExplosionSound;

	/// <summary>
	/// Set by BackgroundSceneLoaded; PlayIntro polls it every frame and keeps the camera tween
	/// paused until it is true.
	/// </summary>
	private bool proceedWithIntro;
	/// <summary>
	/// Hashed once so animator calls compare integers. The two state hashes are full paths because
	/// WaitForAnimatorStateChange compares them against fullPathHash.
	/// </summary>
	private static readonly int AVATAR_LOSE_TRIGGER_ID = Animator.StringToHash("Lose");
	private static readonly int AVATAR_FACE_TARGETS_FLAG_ID = Animator.StringToHash("Face Targets");
	private static readonly int AVATAR_WINNING_STATE_ID = Animator.StringToHash("Base Layer.Winning");
	private static readonly int AVATAR_LOSING_STATE_ID = Animator.StringToHash("Base Layer.Losing");

	/// <summary>Current particle tint color fetched from LightmapManager.</summary>
	public Color ParticleTintColor { get; private set; }

	/// <summary>
	/// Builds a standalone level with pseudo-random adaptation, at least two items, an item
	/// multiplier of 1 and six trials, then applies the feedback test settings.
	/// </summary>
	public override GameLevel GetLevelForTesting() {
		GameLevel testLevel = new GameLevel("PirateGame");
		testLevel.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
		testLevel.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
		testLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
		testLevel.settings.adaptationSettings.minItems = 2;
		testLevel.adaptationSettings.itemCountMultiplier = 1;
		testLevel.adaptationSettings.trialCount = 6;
		ApplyFeedbackTestSettings(testLevel);

		Debug.Log("Using adaptation: " + testLevel.settings.adaptationSettings.adaptation);

		return testLevel;
	}

	protected override void Awake()
	{
		base.Awake();

		// The tint is white until the lighting manager reports a change. From then on it follows
		// the global tint, and the winning sequence copies it onto the captain's particles.
		ParticleTintColor = Color.white;
		LightmapManager.OnLightingChanged += (LightmapManager lm) => {
			ParticleTintColor = lm.globalTint;
		};
	}

	protected override void Start()
	{
		base.Start();

		((PirateGameItemFactory) trialItemFactory).maxBalloonLimit = this.currentLevel.settings.moduleSettings.maxItemsOnScreen;
		((PirateGameItemBehaviour) this.itemBehaviour).BalloonClickedListeners += HandleBalloonClicked;

		StartCoroutine(PlayIntro());
	}

	private void HandleBalloonClicked(HotAirBalloon balloon, bool wasCorrect)
	{
		lastSelectedTrialTarget = balloon;
		StartCoroutine(HandleTrialSelectionCinematics(balloon, wasCorrect));
	}

	protected override void BackgroundSceneLoaded()
	{
		proceedWithIntro = true;
	}

	public IEnumerator PlayIntro()
	{
		Transform camTr = Camera.main.transform;
		// The camera moves over 3 seconds from a point 5 units up and 5 units along z back to its
		// current position. The tween is paused at once so the move waits until the background
		// scene has loaded.
		GoKitLite.Tween tween = GoKitLite.instance.positionFrom(camTr, 3f, camTr.position + new Vector3(0f, 5, 5),
			false).setEaseFunction(EasingFunction.EaseInOut);
		GoKitLite.instance.setTweenPauseState(tween.getId(), true);

		while (!proceedWithIntro) {
			yield return null;
		}

		GoKitLite.instance.setTweenPauseState(tween.getId(), false);
		SoundEngine.Instance.Play(accordionSound);
		// The instructions start only after the whole accordion clip has played.
		yield return new WaitForSeconds(accordionSound.length);

		this.PlayLevelInstructionsAndStartTrial(0.2f);
	}

	/// <summary>
	/// A correct pick, or a wrong pick when there is no wrong-trial feedback, makes the cannon hit
	/// the balloon. Any other wrong pick makes the cannon miss, after which the balloon taunts and
	/// shoots back.
	/// </summary>
	internal IEnumerator HandleTrialSelectionCinematics(HotAirBalloon balloon, bool trialWasCorrect)
	{
		if (levelAnimPlaying) {
			Debug.LogWarning("Unable to play trial selection cinematics since the preceding animation is still playing!");
			yield break;
		}

		levelAnimPlaying = true;
		// Clicking is locked only for a correct pick in a multiple-choice trial. The same flag
		// unlocks it at the end, so the lock and unlock must stay paired.
		bool disableClickingDuringMultipleChoiceAnimations = this.activeTrial.IsMultipleChoice && trialWasCorrect;

		if (this.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && disableClickingDuringMultipleChoiceAnimations) {
			this.trialBehaviour.SetTrialItemsClickable(false);
		}

		if (trialWasCorrect || !trialBehaviour.feedback.HasWrongTrialFeedback)
		{
			balloon.enableDrifting = false;

			// Once the trial is no longer active, every other balloon is faded out. Targets are
			// kept on screen when wrong-trial feedback exists.
			if (this.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active) {
				List<BaseTrialObject> itemsToDisable = new List<BaseTrialObject>();

				foreach (BaseTrialObject trialObject in trialItemFactory.activeTrialObjects) {
					if (balloon.gameObject == trialObject.gameObject) continue;
					if (trialBehaviour.feedback.HasWrongTrialFeedback && trialObject.Item != null && trialObject.Item.isTarget) continue;
					itemsToDisable.Add(trialObject);
				}

				foreach (BaseTrialObject itemObj in itemsToDisable) {
					itemBehaviour.DisableTrialItem(itemObj, 0.6f, 0f);
				}
			}

			balloon.enableCollisions = true;
			this.cannon.FireAt(balloon.CenterArea(), balloon, false);

			// Wait until the cannon ball hits the balloon
			float timeout = Time.timeSinceLevelLoad + 2.5f;
			while (!balloon.isHit) {
				if (Time.timeSinceLevelLoad >= timeout) {
					Debug.Log("Cannonball physics didn't hit, invoked safety system.");
					balloon.HandleCannonBallHit();
					break;
				}
				yield return null;
			}

			// We just want to hide the item... so disable() works here. fadeOut is also default here, so 0 --> fadeOutTime;
			this.itemBehaviour.DisableTrialItem(balloon.GetComponent<TrialObject>(), 0, 0f);
		}
		else {
			// Here the cannon is called with true, and the code then waits for the ball to finish
			// firing instead of waiting for balloon.isHit.
			this.cannon.FireAt(balloon.CenterArea(), balloon, true);

			yield return new WaitForSeconds(1f);

			// Wait until the cannon ball hits the ground
			float timeout = Time.timeSinceLevelLoad + 5f;
			while (cannon.IsStillFiring) {
				if (Time.timeSinceLevelLoad >= timeout) {
					Debug.LogWarning("Waiting for the cannon ball to miss the enemy timed out.");
					break;
				}
				yield return null;
			}

			// The flag is cleared before the taunt, so a new selection cinematic can start while
			// this balloon taunts and shoots back. It is cleared again at the end.
			levelAnimPlaying = false;

			// Taunt
			if (this.tauntSounds != null && this.tauntSounds.Length > 0) {
				AudioClip taunt = tauntSounds[RandRange.RandInt(0, tauntSounds.Length)];
				SoundEngine.Instance.Play(taunt);

				yield return new WaitForSeconds(taunt.length);
			}
			else {
				yield return new WaitForSeconds(1f);
			}

			// Shoot the projectile
			Arrow projectile = balloon.Shoot(missTarget: false);

			if (projectile != null) {
				// Only proceed if the projectile didn't inherently miss
				if (trialBehaviour.feedback.wrong != TrialWrongFeedback.ForceCorrect) {
					// Wait until the projectile has landed
					timeout = Time.timeSinceLevelLoad + 5f;
					while (projectile.IsFlying) {
						if (Time.timeSinceLevelLoad >= timeout) {
							Debug.LogWarning("Waiting for the projectile to hit the ground timed out.");
							break;
						}
						yield return null;
					}

					yield return new WaitForSeconds(1f);

					// Show some disappointment
					if (this.disappointmentSounds != null && this.disappointmentSounds.Length > 0) {
						AudioClip disappointment = disappointmentSounds[RandRange.RandInt(0, disappointmentSounds.Length)];
						SoundEngine.Instance.Play(disappointment);

						yield return new WaitForSeconds(disappointment.length);
					}
				}
			}
			else {
				Debug.LogError("Projectile was not instantiated for some reason!");
			}
		}

		// A short pause before the flag is cleared and clicking is restored.
		yield return new WaitForSeconds(0.2f);
		levelAnimPlaying = false;

		if (disableClickingDuringMultipleChoiceAnimations) {
			this.trialBehaviour.SetTrialItemsClickable(true);
		}
	}

	/// <summary>
	/// Picks a shooter and has it shoot a deliberate miss, then lights the nearest barrel, breaks
	/// the cannon and plays the avatar's losing animation. The shooter is the last clicked balloon
	/// if it is not hit, otherwise the first unhit visible balloon, otherwise a newly ejected one.
	/// </summary>
	private IEnumerator PlayLosingCinematics(HotAirBalloon shootingBalloon)
	{
		if (shootingBalloon == null || shootingBalloon.isHit) {
			List<HotAirBalloon> visibleBalloons = ((PirateGameItemFactory) trialItemFactory).VisibleBalloons;

			// Select the balloon to be shot
			int i = 0;
			while (i < visibleBalloons.Count) {
				if (!visibleBalloons[i].isHit) {
					shootingBalloon = visibleBalloons[i];
					break;
				}
				i++;
			}

			// No balloons available on the scene, so eject one
			if (shootingBalloon == null || shootingBalloon.isHit) {
				PirateGameItemFactory factory = (PirateGameItemFactory) trialItemFactory;
				List<BaseTrialObject> createdBalloons = factory.InitializeBalloons(1);

				shootingBalloon = createdBalloons[0].GetComponent<HotAirBalloon>();

				// Wait until the ejected balloon has reached the cloud level
				while (shootingBalloon.IsRising) {
					yield return null;
				}
			}

			// Taunt before trying again
			if (tauntSounds != null && tauntSounds.Length > 0) {
				AudioClip tauntSound = tauntSounds[RandRange.RandInt(0, tauntSounds.Length)];
				SoundEngine.Instance.Play(tauntSound);

				yield return new WaitForSeconds(tauntSound.length);
			}
		}

		// Shoot down a balloon
		Arrow projectile = shootingBalloon.Shoot(missTarget: true);

		if (projectile) {
			// Wait until the arrow has landed
			while (projectile.IsFlying) {
				yield return null;
			}
		}

		// Search nearest unlit barrel
		Barrel[] barrels = FindObjectsOfType(typeof(Barrel)) as Barrel[];
		Vector3 projPos = (projectile == null) ? Vector3.zero : projectile.transform.position;
		Barrel nearestBarrel = System.Linq.Enumerable.Aggregate(barrels, (Barrel c, Barrel d) => Vector3.Distance(c.transform.position, projPos) < Vector3.Distance(d.transform.position, projPos) ? c : d);

		// Burn fuse...
		nearestBarrel.sparkEffect.Play();
		PlayingSound fuseBurning = SoundEngine.Instance.Play(fuseBurningSound);
		nearestBarrel.GetComponent<Animation>().Play();
		// The fuse burns for the length of the barrel's animation clip before the explosion step.
		yield return new WaitForSeconds(nearestBarrel.GetComponent<Animation>().clip.length);

		// Explode barrel
		fuseBurning.Stop();
		nearestBarrel.sparkEffect.Stop();

		CannonBreaking cannonBreakingScript = this.cannon.GetComponent<CannonBreaking>();
		if (cannonBreakingScript != null) {
			cannonBreakingScript.FallApart();
		}
		this.rope.DetachFromAvatar();

		yield return new WaitForSeconds(0.5f);

		this.pirateCaptain.PlayYarrSound();

		// The summary appears before the avatar's lose animation starts.
		if (GameSettings.showLevelSummary) {
			ShowLevelSummary();
		}

		Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();

		avatarAnimator.SetTrigger(AVATAR_LOSE_TRIGGER_ID);
		// Waits until the avatar has passed through the losing state and left it, then turns it
		// toward the targets.
		yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_LOSING_STATE_ID));

		avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);

		yield return new WaitForSeconds(2f);
	}

	/// <summary>
	/// Sends the unhit balloons away, turns the cannon to a random point on the captain's balloon
	/// and fires until it is hit. It then deploys the parachute if there is one and plays the
	/// avatar's win sequence.
	/// </summary>
	private IEnumerator PlayWinningCinematics()
	{
		List<HotAirBalloon> visibleBalloons = ((PirateGameItemFactory) trialItemFactory).VisibleBalloons;

		// Make the balloons flee
		for (int i = 0; i < visibleBalloons.Count; i++) {
			HotAirBalloon b = visibleBalloons[i];
			if (!b.isHit) {
				// Balloons left of x = 0 flee left and the rest flee right.
				HotAirBalloon.Direction dir = b.transform.position.x < 0f ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT;
				b.StartFleeingAnimation(dir, false);
			}
		}

		// Aim to the captain
		cannon.manualAiming = false;
		Vector3 targetPosition = this.pirateCaptain.CenterArea().RandomPosition();
		this.cannon.AimAt(targetPosition);

		// Wait until the cannon has turned
		float timeout = Time.timeSinceLevelLoad + 5f;
		while (cannon.IsStillAiming) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.LogWarning("Aiming at the enemy timed out.");
				break;
			}
			yield return null;
		}

		// Shoot!
		this.pirateCaptain.enableDrifting = false;
		this.pirateCaptain.ParticleTintColor = this.ParticleTintColor;
		this.pirateCaptain.enableCollisions = true;
		cannon.FireAt(targetPosition, this.pirateCaptain);

		// Wait until the cannon ball hits the balloon
		timeout = Time.timeSinceLevelLoad + 2.5f;
		while (!this.pirateCaptain.isHit) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.Log("Cannonball physics didn't hit, invoked safety system.");
				this.pirateCaptain.HandleCannonBallHit();
				break;
			}
			yield return null;
		}

		// Deploy the parachute, if found
		Parachute capatainsParachute = this.pirateCaptain.GetComponentInChildren<Parachute>();
		if (capatainsParachute != null) {
			yield return new WaitForSeconds(0.25f);
			capatainsParachute.Deploy();

			yield return new WaitForSeconds(0.5f);

			this.pirateCaptain.PlayYarrSound();
		}

		this.rope.DetachFromAvatar();

		Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();
		// The win sequence starts first, then the routine waits for the avatar to leave the
		// winning state before it faces the targets.
		PlayVictorySequence(true, avatarAnimator, "Win");
		yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_WINNING_STATE_ID));
		avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);

		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Waits until layer 0 is neither in a transition nor in the given state, which means the
	/// animator has left stateId, for at most 5 seconds. The first yield gives the animator a frame
	/// to act on the trigger or bool set just before the call.
	/// </summary>
	private IEnumerator WaitForAnimatorStateChange(Animator animator, int stateId)
	{
		yield return null; // Sometimes the animator is not yet in the state change check

		// Wait until the animation state transition has completed
		float timeout = Time.timeSinceLevelLoad + 5f;
		while (animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).fullPathHash == stateId) {
			if (Time.timeSinceLevelLoad >= timeout) {
				Debug.LogWarning("WaitForAnimatorStateChange(" + animator + ", " + stateId + ") timed out.");
				break;
			}
			yield return null;
		}
	}

	protected override IEnumerator PlayEndingAnimationRoutine()
	{
		levelAnimPlaying = true;

		// A tie counts as losing: 3 correct and 3 wrong trials play the losing sequence.
		bool winning = correctTrialsInLevel > wrongTrialsInLevel;

		if (winning) {
			yield return StartCoroutine(PlayWinningCinematics());
		} else {
			yield return StartCoroutine(PlayLosingCinematics(lastSelectedTrialTarget));
		}

		levelAnimPlaying = false;
	}

	/// <summary>
	/// The balloons are created before the instruction is set. ShowBalloons is started on the trial
	/// behaviour, so that coroutine belongs to that component.
	/// </summary>
	internal protected override List<TrialItem> GenerateTrial()
	{
		this.trialItemFactory.GenerateTrial(this.activeTrial, this.itemBehaviour.ItemClicked);
		SetTrialInstruction();

		PirateGameTrialBehaviour pirateTrialBehaviour = (PirateGameTrialBehaviour) this.trialBehaviour;
		pirateTrialBehaviour.StartCoroutine(pirateTrialBehaviour.ShowBalloons());

		return this.activeTrial.Items;
	}
}
