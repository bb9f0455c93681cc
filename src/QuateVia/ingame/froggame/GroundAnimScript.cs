/*
 * Scrolls this object's material texture sideways by easing mainTextureOffset.x to a target over a
 * set duration.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
	public class GroundAnimScript : MonoBehaviour
	{
		private float startX;
		private float targetX;
		private float movementDuration;
		private float timer = 0;

		private Material material;

		void Start()
		{
			this.material = this.GetComponent<Renderer>().material;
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

				this.material.mainTextureOffset = new Vector2(x, 0);
			}
		}

		public void MoveGround(float x, float duration) {
			this.movementDuration = duration;
			this.timer = this.movementDuration;
			// The start is reduced modulo the texture scale, and x is divided by that scale, e.g.
			// scale 2 and x 1 give a shift of 0.5; Start must have run so material is set.
			this.startX = this.material.mainTextureOffset.x % this.material.mainTextureScale.x;
			this.targetX = this.startX + x / this.material.mainTextureScale.x;
		}
	}
}
