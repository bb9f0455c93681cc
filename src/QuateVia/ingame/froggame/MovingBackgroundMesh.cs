/*
 * Scrolls a background object left in whole widths, easing its world x over a set duration, after
 * Start lines its children up side by side.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
	/// <summary>
	/// Used in the frog game to scroll the background meshes.
	/// </summary>
	public class MovingBackgroundMesh : MonoBehaviour
	{
		private float origX;
		private float startX;
		private float targetX;
		private float movementDuration;
		private float timer = 0;

		private Transform _transform;

		private float width;

		void Start()
		{
			this._transform = this.transform;
			this.origX = this._transform.position.x;
			// Width comes from the first renderer found in the children and is the unit for both
			// layout and movement.
			this.width = this.GetComponentInChildren<Renderer>().bounds.size.x;
			this.startX = this._transform.GetChild(0).localPosition.x;
			// Children from index 1 are placed one width apart from child 0, e.g. width 10 and
			// child 0 at 0 puts children at 10, 20 and so on.
			for (int i = 1; i < this._transform.childCount; ++i) {
				Transform tmp = this._transform.GetChild (i);
				Vector3 lp = tmp.localPosition;
				tmp.localPosition = new Vector3 (this.startX + i * this.width, lp.y, lp.z);
			}
		}

		void Update()
		{
			if ( this.timer > 0 ) {
				this.timer -= Time.deltaTime;
				float x;
				if ( this.timer <= 0 ) {
					this.timer = 0;
					x = this.targetX;
				}
				else {
					x = Mathf.SmoothStep(this.startX, this.targetX, 1 - this.timer / this.movementDuration);
				}

				// take the width offset into account, so that background flows from right to left
				if (origX - x >= width)
				{
					x += width;
				}
				
				Vector3 pos = this._transform.position;
				pos.x = x;
				this._transform.position = pos;
			}
		}

		public void MoveGround(float x, float duration) {
			this.movementDuration = duration;
			this.timer = this.movementDuration;
			this.startX = this._transform.position.x;
			// x counts widths: x 1 moves the object left by one width from where it is now.
			this.targetX = this._transform.position.x - x * width;
		}

	}
}
