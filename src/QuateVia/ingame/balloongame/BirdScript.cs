/*
 * Drives a bird sprite in the balloon game. Awake gives it a random color within a brightness
 * range and a first flight target. While flying, Update sends it on legs that alternate sides of
 * its idle position at random heights. Outside cinematics it either spins and blinks while dazed
 * or turns to face its target. The dash coroutines fly it to a balloon, tell a listener, then
 * resume flying or stun it. Shared flags (flying, dashing, cinematicRunning,
 * wrongAnswerAnimationOn) decide what Update and LateUpdate do each frame, while a background
 * coroutine chirps at random intervals.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia.sound;

namespace QuateVia.ingame.balloongame{

	public class BirdScript : MonoBehaviour {
		/// <summary>
		/// The listener gets the balloon and the direction from the bird to its previous target,
		/// with z zeroed.
		/// </summary>
		public delegate void DashListener(GameObject target, Vector2 direction);

		public AudioClip[] chirps;
		public bool constantFacingUpdate = false;

		public float minTimeBeforeChirp = 1.0f;
		public float maxTimeBeforeChirp = 3.0f;
		public float dashTime = 1.0f;
		
		public float birdRotationSpeed = 1.0f;
		public float dazedAfterWrong = 1.0f;

		public Sprite[] birdAnimation;
		public Sprite  birdDash;
		public float 	animationSpeed;

		[SerializeField]
		private GameObject exclamationPrefab = null;
		
		/// <summary>
		/// Overwritten with animationSpeed in Awake.
		/// </summary>
		private float timeToChangeFrame = 0.25f;
		private float timeSinceLastTurn;
		private float dazedTimeLeft;

		public float flyTimeInDirectionMax = 2f;
		public float flyTimeInDirectionMin = 2f;
		public float flightBoundMaxY = 0.9f;
		public float flightBoundMinY = 0.7f;
		public float flightBoundX = 1f;

		public float yMotionRange = 0.1f;
		public float yMotionInterval = 0.2f;

		public float blinkRate = 0.4f;
		public float dazedBounceDistance = 0.3f;

		private Vector3 targetPosition;
		private bool wrongAnswerAnimationOn = false;
		private int animationIndex = 0;
		private bool dashing = false;
		public GameObject face;
		private float targetX;
		
		/// <summary>
		/// Starts true, so the facing and daze logic in Update stays off until
		/// SetCinematicState(false) or CinematicStateChange clears it.
		/// </summary>
		private bool cinematicRunning = true;
		private SpriteRenderer spriteRenderer;
		
		private bool flipped;
		private bool flying = false;

		private Vector3 birdIdlePosition;

		private float timeToFly;

		public bool Dashing {
			get { return this.dashing; }
		}

		public bool Flying {
			get { return this.flying; }
			// Setting true also shows the face and resets the sprite to the first flight frame,
			// while false only clears the flag.
			set {
				if (value) {
					this.flying = true;
					this.face.SetActive(true);
					this.spriteRenderer.sprite = this.birdAnimation [0];
				}
				else {
					this.flying = false;
				}

			}
		}

		// Use this for initialization
		void Start() {
			// EndDash calls StopAllCoroutines, which also ends this chirping loop.
			this.StartCoroutine(BirdChirping());
		}

		void Awake() {
			timeToChangeFrame = animationSpeed;

			birdIdlePosition = transform.position;
			// The first target lies flightBoundX to the right of the idle position, at a random
			// height in the flight band.
			targetPosition = birdIdlePosition + new Vector3(flightBoundX, Random.Range(flightBoundMinY, flightBoundMaxY), 0);
			spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
			Color birdColor;

			// Loop until we hit a color that suits the bird
			float lum = 0.0f;
			// Colors are drawn until luminance falls in [0.3, 0.9]; the weights sum to 1, so gray
			// 0.2 is rejected and gray 0.5 accepted.
			do {
				float r = Random.value;
				float g = Random.value;
				float b = Random.value;

				// Luminance as per https://www.w3.org/TR/WCAG20/#relativeluminancedef
				lum = 0.2126f * r + 0.7152f * g + 0.0722f * b;
				birdColor = new Color(r, g, b);
			} while (( lum < 0.3f) || (lum > 0.9f));
			spriteRenderer.color = birdColor;
		}

		void Update() {
			if (flying) {
				// timeToFly starts at 0, so the first flying frame goes negative and picks a leg
				// right away.
				timeToFly -= Time.deltaTime;
				if (timeToFly < 0) {
					
					// targetX starts at 0, so with flightBoundX 1 the legs go to x offsets 0, +1,
					// -1, +1, and so on.
					Vector3 moveTo = birdIdlePosition + new Vector3(targetX, Random.Range(flightBoundMinY, flightBoundMaxY), 0);
					targetPosition = moveTo;

					timeToFly = Random.Range(flyTimeInDirectionMin, flyTimeInDirectionMax);
					GetComponent<Interpolation>().SmoothStep(moveTo, timeToFly);

					if (targetX > 0) {
						targetX = -flightBoundX;
					}
					else {
						targetX = flightBoundX;
					}
				}
			}
			if (!cinematicRunning) {
				if (wrongAnswerAnimationOn) {
					timeSinceLastTurn -= Time.deltaTime;
					dazedTimeLeft -= Time.deltaTime;

					// With dazedAfterWrong 1, the bird spins for the first 0.5 s, then flips every
					// blinkRate seconds for the rest.
					if (dazedTimeLeft > (dazedAfterWrong / 2f)) {
						transform.Rotate(Vector3.forward, birdRotationSpeed * Time.deltaTime);
					}
					else {
						if (timeSinceLastTurn < 0.0f) {
							timeSinceLastTurn = blinkRate;
							SetFlipped(!flipped);
						}
					}
				}
				else if (!dashing) {
					// Faces the target by flipping when the target lies to the right.
					if (transform.position.x < targetPosition.x) {
						SetFlipped(true);
					}
					else {
						SetFlipped(false);
					}
				}
			}

			if (!dashing) {
				FlightAnimation();
			}
			
			if (constantFacingUpdate) {
				// Applies whatever the cinematic state; equal x counts as flipped.
				SetFlipped(transform.position.x <= targetPosition.x);
			}
		}

		private void OnDrawGizmosSelected() {
			Gizmos.DrawSphere(targetPosition, 0.05f);
		}

		public void SetFlipped(bool value) {
			// The early return keeps the 180° yaw from toggling when the same value is set every
			// frame.
			if (value == flipped) return;
			flipped = value;
			transform.Rotate(new Vector3(0, 180, 0));
		}

		private void FlightAnimation() {
			if (timeToChangeFrame < 0.0f) {
				timeToChangeFrame = animationSpeed;
				// Pre-increment shows the next frame; with 4 sprites the index cycles 1, 2, 3, 0.
				spriteRenderer.sprite = this.birdAnimation[++animationIndex % this.birdAnimation.Length];
			}
			timeToChangeFrame -= Time.deltaTime;

		}

		public IEnumerator EndDash(Vector3 position, float duration, int birdFacingEnd) {
			this.flying = false;
			// This also stops chirping and any running dash routine; disabling Interpolation
			// leaves the GoKit tween as the only mover.
			this.StopAllCoroutines();
			this.face.SetActive(false);

			this.dashing = true;
			cinematicRunning = true;
			this.spriteRenderer.sprite = this.birdDash;
			GetComponent<Interpolation>().enabled = false;
			GoKitLite.instance.positionTo(this.transform, duration, position, false).setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
			yield return new WaitForSeconds(duration);
			this.dashing = false;
			this.face.SetActive(true);
			// A negative birdFacingEnd ends unflipped, and zero or positive ends flipped.
			if (birdFacingEnd < 0) {
				this.SetFlipped( false ); 
			}
			else {
				this.SetFlipped( true );
			}
		}

		public void Dash(GameObject balloon, bool correct, DashListener listener, float delay = 0.0f) {
			Flying = false;
			StartCoroutine(DashRoutine(balloon, correct, listener, delay));

		}

		private IEnumerator DashRoutine(GameObject balloon, bool correct, DashListener dashDoneListener, float delay) {
			if (balloon == null) {
				yield break;
			}
			// Direction is taken before the dash, from the bird to its previous target.
			Vector3 direction = targetPosition - this.transform.position;
			direction.z = 0;

			yield return StartCoroutine(DashRoutine(() => balloon.transform.position, delay));
			// The balloon may have been destroyed during the dash; Unity's null check catches
			// that.
			if (balloon == null) {
				yield break;
			}

			if (dashDoneListener != null) {
				dashDoneListener(balloon, direction);
			}

			if (correct) {
				// Return to flying state if answer was correct
				Flying = true;
			}
			else {
				// Else stun bird
				face.SetActive(true);
				// Clears any offset the LateUpdate bobbing put on the Sprite child.
				transform.FindChild("Sprite").localPosition = Vector3.zero;
				// The bounce offset has x in [-1, 1] and y in [0, 1], scaled by
				// dazedBounceDistance, e.g. at most 0.3 sideways and 0.3 up.
				GetComponent<Interpolation>().SmoothStep(transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f), 0)*dazedBounceDistance, dazedAfterWrong / 2f);
				yield return new WaitForSeconds(dazedAfterWrong / 2f);
				ResetRotation();
				yield return new WaitForSeconds(dazedAfterWrong / 2f);
				Flying = true;
				this.wrongAnswerAnimationOn = false;
			}
		}
		
		private IEnumerator DashRoutine(System.Func<Vector3> positionReader, float delay) {
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}

			this.face.SetActive(false);
			this.spriteRenderer.sprite = this.birdDash;
			// The idle position moves to the balloon, so later flight legs are centered there.
			targetPosition = positionReader();
			birdIdlePosition = targetPosition;
			// Keeps the bird's own depth so that only x and y change.
			targetPosition.z = this.transform.position.z;
			dashing = true;
			
			GetComponent<Interpolation>().SmoothStep(targetPosition, dashTime);
			yield return new WaitForSeconds(dashTime);
			face.SetActive(true);
			dashing = false;
		}
		
		public IEnumerator WrongAnswerAnimation() {
			GetComponent<Interpolation>().Lerp(this.transform.position, dazedAfterWrong);
			this.dazedTimeLeft = dazedAfterWrong;
			this.wrongAnswerAnimationOn = true;
			this.spriteRenderer.sprite = this.birdAnimation[0];

			yield return new WaitForSeconds(this.dazedAfterWrong);
			ResetRotation();
			this.wrongAnswerAnimationOn = false;
		}

		void ResetRotation() {
			// Uprights the bird while keeping its facing: 180° about y when flipped.
			this.transform.rotation = Quaternion.Euler(new Vector3(0, flipped ? 180 : 0, 0));
		}
		
		public void CinematicStateChange(){
			this.cinematicRunning = !this.cinematicRunning;
		}

		public void SetCinematicState(bool running) {
			this.cinematicRunning = running;
		}
		
		IEnumerator BirdChirping() {
			while (true) {
				ChirpOnce();

				float timeUntilNext = Random.Range(this.minTimeBeforeChirp, this.maxTimeBeforeChirp);
				yield return new WaitForSeconds(timeUntilNext);
			}
		}

		internal void ChirpOnce() {
			int chirpIndex = Random.Range(0, chirps.Length);
			// A chirp is skipped whenever the sound engine reports something playing.
			if (!SoundEngine.Instance.IsPlaying()) {
				SoundEngine.Instance.Play(this.chirps[chirpIndex], 0.25f, 1.0f);
			}
		}

		// http://knowyourmeme.com/memes/leeeeeeeeeeeeeeeeeeeeeeeeeeroooooooooooooooooy-jenkins
		public IEnumerator LeeroyJenkins() {
			Interpolation moving = GetComponent<Interpolation>();
			// Viewport point 30% across and 60% up the screen.
			Vector3 screenCenter = Camera.main.ViewportToWorldPoint(new Vector3(0.3f, 0.6f, this.transform.position.z));

			yield return StartCoroutine(DashRoutine(() => screenCenter, 0.5f));
			constantFacingUpdate = false;

			// Turns around and holds still with Interpolation disabled while it chirps and shows
			// the exclamation mark.
			SetFlipped(!flipped);
			Flying = false;
			moving.enabled = false;

			yield return new WaitForSeconds(0.5f);
			ChirpOnce();
			ShowExclamationMark();
			yield return new WaitForSeconds(1.5f);

			Flying = true;
			moving.enabled = true;
		}

		private void ShowExclamationMark() {
			var prefab = (GameObject) GameObject.Instantiate(exclamationPrefab);
			prefab.transform.SetParent(transform, false);
			// Parented without keeping world position, then raised by half its vertical extent and
			// set at local z -0.5.
			prefab.transform.localPosition = new Vector3(0, prefab.GetBounds(true).extents.y * .5f, -.5f);
		}

		void LateUpdate() {
			float yFrequency = 15f;
			// Adding sin(15t)·0.15·dt each frame integrates to about 0.01·cos(15t): a bob of
			// roughly ±0.01 units every 0.42 s.
			float ySpeed = 0.15f * Time.deltaTime;
			if (flying) {
				spriteRenderer.transform.position = spriteRenderer.transform.position + (Vector3.up * Mathf.Sin(Time.time * yFrequency) * ySpeed);
			}

		}
	}
}
