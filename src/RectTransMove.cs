/*
 * Moves the object each frame by moveSpeed world units per second.
 */
using UnityEngine;

public class RectTransMove : MonoBehaviour {
	public Vector3 moveSpeed;

	void Update() {
		transform.position += moveSpeed * Time.deltaTime;
	}
}
