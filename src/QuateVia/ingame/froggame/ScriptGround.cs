using UnityEngine;

namespace QuateVia.ingame.froggame
{
	public class ScriptGround : MonoBehaviour
	{
		public float resetTreshold = -3.5f;
		
		//position to move the character to
		private Vector3 movingTo;
		//position to move from
		private Vector3 movingFrom;

		//starting time of the movement in seconds (Time.time)
		private float movementStarted;
		//duration of the movement in seconds
		private float movementDuration;
		
		void Update()
		{
			if (movementStarted + movementDuration > Time.time)
			{
				float x = Mathf.SmoothStep(this.movingFrom.x, this.movingTo.x, (Time.time - this.movementStarted) / this.movementDuration);
				float y = Mathf.SmoothStep(this.movingFrom.y, this.movingTo.y, (Time.time - this.movementStarted) / this.movementDuration);
				this.transform.position = new Vector3(x, y, this.transform.position.z);
			}

			// Past the threshold the ground jumps right by one tile, twice its x scale (scale 5
			// gives 10). Both move endpoints shift with it, so a running move carries on smoothly.
			if ( this.transform.position.x < this.resetTreshold ) {
				float width = this.transform.localScale.x * 2;
				this.transform.position += Vector3.right * width;
				this.movingTo += Vector3.right * width;
				this.movingFrom += Vector3.right * width;
			}
		}
		
		/// <summary>
		/// Moves the ground smoothly towards the target position over the given duration.
		/// </summary>
		public void MoveGround(Vector3 target, float duration)
		{
			this.movementStarted = Time.time;
			this.movementDuration = duration;
			this.movingTo = target;
			this.movingFrom = this.transform.position;
		}

		public Vector3 GetPosition()
		{
			// Returns the last move's target, including any wrap shift, not the current position
			// during a move.
			return this.movingTo;
		}
	}
}
