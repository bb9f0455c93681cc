/*
 * Holds the target and offset that follow components add together.
 */
using UnityEngine;

public abstract class FollowWithOffset : MonoBehaviour {

	public Transform followTarget;
	public Vector3 offset;
}
