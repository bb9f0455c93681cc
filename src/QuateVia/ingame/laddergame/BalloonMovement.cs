/*
 * Makes a balloon follow a target vertically while swaying sideways around its starting x and
 * yawing gently back and forth.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	public class BalloonMovement : MonoBehaviour
	{

		public Transform followTarget;
		public float trackingSpeed = 0.5f;
		public float swayDistance = 0.1f;
		public float swaySpeed = 1.0f;
		
		private Vector3 targetDistance;
		private Transform _transform;
		private Vector3 origPosition;
		private float velocity;
		private float swayTimer;

		private Vector3 origForward;
		private Vector3 origRight;
		private float yawCounter;
		
		

		void Start()
		{
			this._transform = this.transform;
			// The offset from the target is taken once, so followTarget must be set before Start;
			// only its y is used afterwards.
			this.targetDistance = this._transform.position - this.followTarget.position;
			this.origPosition = this._transform.position;
			// Random start phases keep several balloons from swaying in step.
			this.swayTimer = Random.value;
			this.yawCounter = Random.value;
			this.origForward = this._transform.forward;
			this.origRight = this._transform.right;
		}

		// Update is called once per frame
		void Update()
		{
			// SmoothDamp eases toward the target's y plus the stored offset; trackingSpeed is the
			// smoothing time, so larger values lag more.
			float curY = Mathf.SmoothDamp( this._transform.position.y, this.followTarget.position.y + this.targetDistance.y,
				ref this.velocity, this.trackingSpeed);

			this.swayTimer += this.swaySpeed * Time.deltaTime;
			float x = Mathf.Cos(this.swayTimer) * this.swayDistance;
			this._transform.position = new Vector3(
				this.origPosition.x + x,
				curY,
				this.origPosition.z);

			this.yawCounter += Time.deltaTime * 1.1f;
			Vector3 target = this._transform.position + this.origForward;
			// The look point swings up to 0.275 either way along the original right axis, which
			// turns the balloon about its up axis.
			target += Mathf.Cos(this.yawCounter) * 0.275f * origRight;
			this._transform.LookAt(target, this._transform.up);
		}
	}
}
