/*
 * Eases this object toward the target plus offset each late frame, keeping the depth it had when
 * enabled.
 */
using UnityEngine;

public class Follow2D : FollowWithOffset {
	public float smoothTime = 0.2f;
	private float zPos;
	private Vector3 speed;

	void OnEnable() {
		zPos = transform.position.z; //make sure this stays the same
	}

	void LateUpdate() {
		Vector3 destination = Vector3.SmoothDamp(transform.position, followTarget.position + offset, ref speed, smoothTime);
		destination.z = zPos;
		transform.position = destination;
	}
}
