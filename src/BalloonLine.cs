using UnityEngine;

public class BalloonLine : MonoBehaviour {

	SpriteLineRenderer _lineRenderer;
	Transform targetTransform;

	// Use this for initialization
	void Start () {
		_lineRenderer = GetComponent<SpriteLineRenderer>();
		targetTransform = GameObject.Find("CharacterRopeHanger").transform;
	}

	// Update is called once per frame
	void LateUpdate () {
		// Set in LateUpdate so the line ends at the hanger's position after this frame's movement.
		_lineRenderer.endPoint = targetTransform.position;
	}
}
