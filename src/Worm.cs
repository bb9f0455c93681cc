/*
 * Drives a worm made of a head and trailing parts: each unpaused fixed step steers the head toward
 * the pointer or an item, updates every part and plays a digestion bulge. Eating is a state
 * machine: EatItem sets EATING, reaching the item switches to EATEN and hides it, and after the
 * digest time progress may grow before IDLE. Every state change fires stateHandler, and progress
 * decides how many tail parts exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;

public delegate void WormStateChangeHandler(Worm worm, Worm.WormState stateFrom, Worm.WormState stateTo);

public class Worm : MonoBehaviour {
	public const int MAX_WORM_LENGTH = 10;
	public const int WORM_GROWTH_RATE = 3;

	public const float DEFAULT_WOBBLE = 0.2f;
	public const float DEFAULT_TRACKING_SPEED = 1.25f;
	public const float DEFAULT_EATING_SPEED = 1.3f;
	public const float FOOD_DIGEST_TIME = 0.15f;

	public AudioClip eatingSound;
	public AudioClip failingSound;

	public WormPart head;
	public GameObject face;
	public Sprite faceIdle;
	public Sprite faceEating;
	public Sprite faceEaten;
	public Sprite faceFailed;

	public WormPart tailPrefab;
	
	float foodDigestLength = 0;
	float foodDigestTimer = 0;
	/// <summary>
	/// Index 0 is the head; each appended tail follows the part before it.
	/// </summary>
	List<WormPart> wormParts;

	float timerX, timerY;
	float speedX, speedY;

	WormState state = WormState.IDLE;
	GameObject target;
	BaseTrialObject eatingTarget;
	Vector3 targetPosition;
	SpriteRenderer faceRenderer;

	bool paused = false;

	public event WormStateChangeHandler stateHandler;

	int nextProgressIncrement = 1;
	bool nextProgressCorrectAnim = true;
	
	public float targetWobble = DEFAULT_WOBBLE;
	public float trackingSpeed = DEFAULT_TRACKING_SPEED;

	int progress = 0;
	public int Progress {
		get { return progress; }
		// Setting it grows the tail to match the new Level; tails are never removed.
		set {
			progress = value;
			UpdateProgress();
		}
	}

	public int Level {
		get {
			// Example: progress 9 gives index 3, and log base 1.75 of 4 is about 2.48, so Level 2;
			// progress below 3 gives Level 0.
			int index = (progress) / WORM_GROWTH_RATE;
			return Mathf.RoundToInt(Mathf.Log(index + 1, 1.75f));
		}
	}

	public void UpdateProgress() {
		if (wormParts == null) {
			return;
		}
		// Appends parts while the count is at most the clamped Level, ending with Level plus one
		// parts; from the head alone at Level 2 it adds two tails.
		for (int i = Mathf.Clamp(Level, 0, MAX_WORM_LENGTH), n = wormParts.Count; i >= n; n++) {
			WormPart part = Instantiate(tailPrefab);
			part.gameObject.SetScale(0.01f);
			part.worm = this;
			part.wormPartRenderer.enabled = true;
			part.PartId = wormParts.Count - 1;
			part.name = "WormTail_" + part.PartId;
			part.Target = wormParts[n - 1];
			part.transform.position = part.Target.transform.position;
			part.transform.position += new Vector3(0, 0, 0.001f);
			wormParts.Add(part);
		}	
	}

	public int TailLength {
		get { return wormParts.Count - 1; }
	}

	public bool Paused {
		get { return paused; }
		set { paused = value; }
	}

	public Vector3 HeadDirection {
		get { return face.transform.right; }
		set {
			face.transform.right = value;
			head.fins.transform.right = value;
		}
	}

	public Vector3 TargetLogicalPosition {
		get {
			if (target) return new Vector3(target.GetLogicalPositionX(), target.GetLogicalPositionY(), target.transform.position.z);
			return targetPosition;
		}
		set { 
			if (target) target.SetLogicalPosition(value.x, value.y);
			targetPosition = value;
		}
	}

	public GameObject Target {
		get { return target; }
		set { target = value; }
	}

	/// <summary>
	/// Queues the animation and progress to apply when the item is reached; assigning EatingTarget
	/// switches to EATING.
	/// </summary>
	public void EatItem(BaseTrialObject target, bool correct, int deltaProgress) {
		EatingTarget = target;
		nextProgressCorrectAnim = correct;
		nextProgressIncrement = deltaProgress;
	}

	public BaseTrialObject EatingTarget {
		get { return eatingTarget; }
		set {
			eatingTarget = value;
			if (value == null) {
				State = WormState.IDLE;
				Target = null;
			} else {
				State = WormState.EATING;
				Target = eatingTarget.gameObject;
			}
		}
	}

	public enum WormState { IDLE, EATING, EATEN };

	public WormState State {
		get { return state; }
		set {
			if (value != state) {
				WormState stateFrom = state;
				state = value;
				// Listeners run after the new state is stored but before its face, speed and
				// digest settings below are applied.
				if (stateHandler != null) {
					stateHandler(this, stateFrom, state);
				}
				
				switch (state) {
					case WormState.EATING: {
						faceRenderer.sprite = faceEating;
						trackingSpeed = 40;
						targetWobble = 0.025f;
						break;
					}
					case WormState.EATEN: {
						faceRenderer.sprite = nextProgressCorrectAnim ? faceEaten : faceFailed;
						SoundEngine.Instance.Play(nextProgressCorrectAnim ? eatingSound : failingSound);
						targetWobble = DEFAULT_WOBBLE;
						trackingSpeed = DEFAULT_TRACKING_SPEED;
						// 0.15 s per part clamped to 0.7–4 s: three parts give 0.45, raised to
						// 0.7.
						foodDigestLength = Mathf.Clamp(FOOD_DIGEST_TIME * wormParts.Count, 0.7f, 4);
						foodDigestTimer = foodDigestLength;
						break;
					}
					default: { // WormState.IDLE
						faceRenderer.sprite = faceIdle;
						targetWobble = DEFAULT_WOBBLE;
						trackingSpeed = DEFAULT_TRACKING_SPEED;
						break;
					}
				}
			}
		}
	}

	void Awake() {
		wormParts = new List<WormPart>(MAX_WORM_LENGTH + 1);
		wormParts.Add(head);
		faceRenderer = face.GetComponent<SpriteRenderer>();
	}

	IEnumerator FinishedEating(float digestionTime, bool wasCorrect) {
		yield return new WaitForSeconds(digestionTime);
		if (wasCorrect) {
			Progress += nextProgressIncrement;
		}
		State = WormState.IDLE;
	}
	
	protected void UpdateWormMovement(float deltaTime) {
		if (!target) {
			// Maps the pointer to -1..1 on each axis, with y flipped relative to screen
			// coordinates.
			float mousePosX = Mathf.Clamp((GInput.mousePosition.x / Screen.width) * 2.0f - 1.0f, -1.0f, 1.0f);
			float mousePosY = Mathf.Clamp((GInput.mousePosition.y / Screen.height) * -2.0f + 1, -1, 1);

			float dot = mousePosX * mousePosX + mousePosY * mousePosY;
			float maxStray = 0.4f;

			// Keeps the goal within radius 0.4 of the centre: a pointer at (1, 0) becomes (0.4,
			// 0).
			if (dot > maxStray * maxStray) {
				dot = Mathf.Sqrt(dot);
				mousePosX = mousePosX / dot * maxStray;
				mousePosY = mousePosY / dot * maxStray;
			}

			TargetLogicalPosition = new Vector3(mousePosX, mousePosY, TargetLogicalPosition.z);
		}

		// Different rates on x and y make the goal wander in a looping path whose size is
		// targetWobble.
		timerX += deltaTime * 2;
		timerY += deltaTime * 1.2f;
		float targetPosX = TargetLogicalPosition.x + targetWobble * Mathf.Sin(timerX) * Camera.main.aspect;
		float targetPosY = TargetLogicalPosition.y + targetWobble * Mathf.Cos(timerY);

		float posX = gameObject.GetLogicalPositionX();
		float posY = gameObject.GetLogicalPositionY();
	
		// x is scaled by the aspect ratio so steering works in even units, and divided back out
		// when moving.
		float directionX = (targetPosX - posX) * Camera.main.aspect;
		float directionY = (targetPosY - posY);
		
		float mag = Mathf.Sqrt(directionX * directionX + directionY * directionY);
		if (mag > Mathf.Epsilon) {
			directionX /= mag;
			directionY /= mag;
		} else {
			directionX = directionY = 0;
		}
		
		float force = trackingSpeed * mag;
		speedX += directionX * force * deltaTime;
		speedY += directionY * force * deltaTime;

		float speed = speedX * speedX + speedY * speedY;
		float maxSpeed = state == WormState.EATING ? DEFAULT_EATING_SPEED : 0.35f;

		if (speed > maxSpeed * maxSpeed) {
			speed = Mathf.Sqrt(speed);
			speedX = speedX / speed * maxSpeed;
			speedY = speedY / speed * maxSpeed;
		}
		
		posX += (speedX / Camera.main.aspect) * deltaTime;
		posY += speedY * deltaTime;

		Vector3 prevPos = transform.position;
		gameObject.SetLogicalPosition(posX, posY);

		// Turns toward the actual movement made this step, limited by the head's turn speed.
		head.TurnTowards(transform.position - prevPos, head.turnSpeed * deltaTime);

		face.transform.rotation = head.fins.transform.rotation;
	}

	void FixedUpdate() {
		if (!Paused) {
			// Inside FixedUpdate, Time.deltaTime returns the fixed step length.
			UpdateWormMovement(Time.deltaTime);

			int wormParsCount = wormParts.Count;
			// Head first, so each tail reads positions its target recorded earlier in the same
			// step.
			for (int i = 0; i < wormParsCount; i++) {
				var part = wormParts[i];
				part.UpdatePart(Time.deltaTime, head, i, wormParsCount);
			}
			
			// Runs after UpdatePart has set this step's scales, so the bulge is added fresh each
			// step rather than accumulating.
			if (foodDigestTimer > 0) {
				if (wormParsCount > 1) {
					float width = 0.25f;
					// The bulge moves from head (0) to tail end (1) as the timer runs down.
					float position = 1 - foodDigestTimer / foodDigestLength;
					float headScale = this.head.transform.localScale.x;
					for (int i = 0; i < wormParsCount; i++) {
						float wormPartPosition = (float)i / (float)(wormParsCount - 1);
						float dist = Mathf.Abs(wormPartPosition - position);
						if (dist > width) {
							continue;
						}
						// Growth fades with distance from the bulge and toward the tail; with five
						// parts and the bulge at 0.5, the middle part grows by 0.0625 times the
						// head scale.
						float growBy = 0.5f * (width - dist) * (1 - wormPartPosition) * headScale;
						if (wormParts[i] == head) {
							growBy *= 2.5f;
						}
						Transform t = wormParts[i].transform;
						Vector3 scale = t.localScale;
						t.localScale = new Vector3(scale.x + growBy, scale.y + growBy, scale.z + growBy);
					}
				}
				foodDigestTimer -= Time.deltaTime;
			} else {
				if (state == WormState.EATING) {
					// If target became invalid we weren't able to eat it, and just cancel here
					if (target == null) {
						State = WormState.EATEN;
						return;
					}

					var distance = Vector3.Distance(head.transform.position, target.transform.position);
					var radius = head.wormPartRenderer.bounds.extents.x;
					// Eaten once the head is within 1.2 of its half-width; within 6 half-widths,
					// tracking speeds up for the final approach.
					if (distance <= radius * 1.2f) {
						// Setting EATEN computes foodDigestLength first, which the coroutine below
						// then reads.
						State = WormState.EATEN;

						var mr = target.GetComponentInChildren<MeshRenderer>();
						if (mr != null) {
							mr.enabled = false;
						}
						target   = null;
						
						StartCoroutine(FinishedEating(foodDigestLength, nextProgressIncrement > 0));
					} else if (distance <= radius * 6) {
						trackingSpeed = 80;
					}
				}
			}
		}
	}
}
