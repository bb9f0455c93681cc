using UnityEngine;

/// <summary>
/// Follow 3D transformation. It should be placed on the object that is wished to follow another.
/// </summary>
public class FollowTransform : FollowWithOffset {
	
	void Update () {
		UpdatePosition ();
	}

	/// <summary>
	/// Updates the position based on target's position; same as transform.position= target.position + offset.
	/// </summary>
	public void UpdatePosition(){

		// With no target assigned, the object keeps its current position every frame.
		if (followTarget != null) {
			transform.position = followTarget.position + offset;
		}
	}
}
