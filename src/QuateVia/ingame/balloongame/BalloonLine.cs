/*
 * Each frame, after movement updates, moves the end of this object's sprite line to the
 * CharacterRopeHanger object, so the rope follows the character.
 */
using UnityEngine;

namespace QuateVia.ingame.balloongame {
	public class BalloonLine : MonoBehaviour {
		private SpriteLineRenderer _lineRenderer;
		private Transform targetTransform;

		private void Start() {
			_lineRenderer = GetComponent<SpriteLineRenderer>();
			targetTransform = GameObject.Find("CharacterRopeHanger").transform;
		}

		private void LateUpdate() {
			_lineRenderer.endPoint = targetTransform.position;
		}
	}
}
