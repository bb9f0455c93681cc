using UnityEngine;
using System.Collections;

namespace QuateVia.ingame.froggame
{
	/// <summary>
	/// Script responsible for flower animation and also used to mark the flower correct and to animate it.
	/// </summary>
	public class ScriptFlower : MonoBehaviour
	{
		public float beeAnimationSpeed = 1.0f;
		public Sprite[] beeAnimation;
		public float flowerMoveMul = 0.00003f;

		private GameObject bee;
		//position to move the character to
		private Vector3 movingTo;
		//position to move from
		private Vector3 movingFrom;

		//starting time of the movement in seconds (Time.time)
		private float movementStarted;
		//duration of the movement in seconds
		private float movementDuration;

		private int animationIndex;
		private float timeSinceLastFrame;

		private Vector3 floatingOffset;

		private float floatingIntervalX = 0;
		private float floatingIntervalY = 0;

		private bool beeMoving = false;
		private Vector3 beeMovingTo;
		private Vector3 beeMovingFrom;
		private float beeMovementStarted;
		private float beeMovementDuration;
		private float flowerZ;
		private float beeZ;
		
		// cached as we are using it once per frame.
		private SpriteRenderer beeSpriteRenderer;

		void Start()
		{
			// Starting at the full interval delays the first sprite change by beeAnimationSpeed
			// seconds.
			this.timeSinceLastFrame = this.beeAnimationSpeed;
			// Each flower gets its own frequencies of 0 to 5 rad/s, so flowers do not bob in step.
			this.floatingIntervalX = Random.Range(0f, 5);
			this.floatingIntervalY = Random.Range(0f, 5);
			// Expects a direct child named Bee.
			this.bee = this.transform.FindChild ("Bee").gameObject;
			this.beeSpriteRenderer = bee.GetComponent<SpriteRenderer>();
			this.flowerZ = this.transform.position.z;
			this.beeZ = this.bee.transform.position.z;
			StartBeeMovement ();
		}

		void Update()
		{
			//we act as we are paused in the start of the trial when Time.timeScale is zero
			if (Time.timeScale <= 0)
			{
				return;
			}
			
			this.timeSinceLastFrame -= Time.deltaTime;
	
			if (this.timeSinceLastFrame < 0 && this.bee != null) {
				this.animationIndex++;
				this.timeSinceLastFrame = this.beeAnimationSpeed;
				// Loops the sprite sequence.
				if (this.animationIndex >= this.beeAnimation.Length) {
					this.animationIndex = 0;
				}
				beeSpriteRenderer.sprite = this.beeAnimation [this.animationIndex];
			}
				
			//calculate floating offset with sinusoid signal
			this.floatingOffset = new Vector3(flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalX),
				flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalY), 0);
				
			//handle character movement
			if ( this.movementStarted + this.movementDuration > Time.time ) {
				// The guard keeps t below 1, and a zero duration never reaches this division.
				float x = Mathf.SmoothStep ( this.movingFrom.x, this.movingTo.x, (Time.time - this.movementStarted) / this.movementDuration );
				float y = Mathf.SmoothStep ( this.movingFrom.y, this.movingTo.y, (Time.time - this.movementStarted) / this.movementDuration );
				this.transform.position = new Vector3 (x + floatingOffset.x, y + floatingOffset.y, flowerZ) + floatingOffset;
			}
			else {
				// Added every frame, so the cosine offset sums into a slow sway; flowerMoveMul is
				// kept tiny for that reason.
				this.transform.position += floatingOffset;
			}

			//handle bee movement
			if (this.bee != null && beeMoving && this.beeMovementStarted + this.beeMovementDuration > Time.time) {
				float x = Mathf.SmoothStep(this.beeMovingFrom.x, this.beeMovingTo.x, (Time.time - this.beeMovementStarted) / this.beeMovementDuration);
				float y = Mathf.SmoothStep(this.beeMovingFrom.y, this.beeMovingTo.y, (Time.time - this.beeMovementStarted) / this.beeMovementDuration);
				// Local position, so the bee's path is relative to the flower and follows it.
				this.bee.transform.localPosition = new Vector3(x + floatingOffset.x, y + floatingOffset.y, beeZ) + floatingOffset;
			}
		}

		/// <summary>
		/// Usedin frog game to give the appearance that the flowers are moving
		/// </summary>
		/// 
		/// <param name="target"></param>
		/// <param name="duration"></param>
		public void MoveFlower(Vector3 target, float duration)
		{
			this.movementStarted = Time.time;
			this.movementDuration = duration;
			this.movingTo = target;
			// Starts from where the flower is now, so a call during a move continues without a
			// jump.
			this.movingFrom = this.transform.position;
		}

		/// <summary>
		/// Triggers continuous bee movement
		/// </summary>
		public void StartBeeMovement()
		{
			this.beeMoving = true;
			// Started by name so that StopCoroutine with the same name in StopBeeMovement can stop
			// it.
			StartCoroutine("BeeMovement");
		}

		public void StopBeeMovement()
		{
			this.beeMoving = false;
			StopCoroutine("BeeMovement");
		}

		/// <summary>
		/// Bee starts running away
		/// </summary>
		public void BeeEscape()
		{
			this.beeMoving = true;
			this.beeMovementStarted = Time.time;
			this.beeMovementDuration = Random.Range (2f, 4f);
			// Direction is up and rightward (x 0..1, y 0.5..1), normalised so the bee ends 10
			// units from the flower's origin.
			Vector3 target = new Vector3 (Random.Range(0f, 1f), Random.Range (0.5f, 1), 0);
			this.beeMovingTo = target.normalized * 10f;
			
			this.beeMovingFrom = this.bee.transform.localPosition;

			//rotate towards movement
			if (this.beeMovingFrom.x < this.beeMovingTo.x) {
				// A yaw of 180 mirrors the sprite for rightward flight, and 0 restores the default
				// facing.
				this.bee.transform.rotation = Quaternion.Euler(0, 180, 0);
			} else {
				this.bee.transform.rotation = Quaternion.Euler(0, 0, 0);
			}
		}

		/// <summary>
		/// Each step flies to a point 0.25 from the flower's origin over 1 to 3 s, then rests
		/// another 2 to 5 s.
		/// </summary>
		private IEnumerator BeeMovement()
		{
			if (this.bee == null) {
				yield break;
			}

			this.beeMovementStarted = Time.time;
			this.beeMovementDuration = Random.Range (1f, 3f);
			Vector3 targetDirection = new Vector3 (Random.Range(-1f, 1f), Random.Range (-1f, 1f), 0);
			this.beeMovingTo = targetDirection.normalized * 0.25f;
			
			this.beeMovingFrom = this.bee.transform.localPosition;

			//rotate towards movement
			if (this.beeMovingFrom.x < this.beeMovingTo.x) {
				this.bee.transform.rotation = Quaternion.Euler(0, 180, 0);
			} else {
				this.bee.transform.rotation = Quaternion.Euler(0, 0, 0);
			}
			
			yield return new WaitForSeconds (this.beeMovementDuration + Random.Range (2f, 5f));
			// Restarts itself by name instead of looping, so the name-based stop still ends the
			// chain.
			StartCoroutine ("BeeMovement");
		}
	}
}
