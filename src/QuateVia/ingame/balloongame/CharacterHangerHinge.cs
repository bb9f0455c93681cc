/*
 * Keeps a list of DistanceJoint2D components on this object that hang it from the balloons in the
 * scene. AttachToBalloons matches joints to balloons by index: it reuses existing joints, adds new
 * ones and destroys the surplus. RemoveBalloon drops joints tied to one balloon's body, and
 * DestroyJoints drops all of them. Joints are disabled while the game is paused, and the pause
 * handler is removed on destroy unless the game has exited.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuateVia.ingame.balloongame
{
	public class CharacterHangerHinge : MonoBehaviour
	{

		//List of connections
		List<Joint2D> joints;
		void Awake()
		{
			joints = new List<Joint2D>();
			Game.Instance.PauseEvent += OnPause;
		}

		void OnPause(bool value, PauseCause cause) {
			for (int i = joints.Count - 1; i >= 0; i--) {
				Joint2D joint = joints[i];
				joint.enabled = !value;
			}
		}

		void OnDestroy()
		{
			if (Game.Exited ) {
				return;
			}
			Game.Instance.PauseEvent -= OnPause;
		}

		public void RemoveBalloon(GameObject balloon)
		{
			Rigidbody2D rb = balloon.GetComponent<Rigidbody2D>();
			int count = joints.Count;
			// Walks backwards so that RemoveAt does not shift entries still to be visited.
			for (int i=count-1; i>=0; --i)
			{
				Joint2D j = joints[i];
				if (j.connectedBody == rb)
				{
					joints.RemoveAt(i);
					Destroy(j);
				}
			}
		}

		public void AttachToBalloons(float radius)
		{
			GameObject[] balloons = GameObject.FindGameObjectsWithTag("TAG_INGAME");
			int count = joints.Count;
			int balloonCount = balloons.Length;
			for (int i = 0; i < balloonCount; i++) {
				GameObject balloon = balloons[i].gameObject;
				DistanceJoint2D joint = null;

				if (i < count) {
					// The list is only filled from AttachBalloon, which creates DistanceJoint2D,
					// so the cast holds.
					joint = (DistanceJoint2D) joints[i];
				}

				Joint2D result = AttachBalloon(balloon, radius, joint);
				if (joint == null) {
					joints.Add(result);
				}
			}
			// E.g. 5 joints and 3 balloons destroys indices 4 then 3.
			for (int i = count - 1; i >= balloons.Length; --i) {
				Destroy(joints[i]);
				joints.RemoveAt(i);
			}
		}

		public Joint2D AttachBalloon( GameObject balloon, float radius, DistanceJoint2D joint = null ) {

			if( joint == null ) {
				joint = gameObject.AddComponent<DistanceJoint2D>();
			}
			// Calculate hinge position on the balloon
			Vector2 distanceFromBalloonCenter = balloon.transform.up.normalized * -radius;

			// Link to the balloon body
			joint.connectedBody = balloon.transform.GetComponent<Rigidbody2D>();
			// The balloon-side anchor is the balloon's up axis scaled by -radius.
			joint.connectedAnchor = distanceFromBalloonCenter;
			// E.g. a balloon 3 units away with radius 0.5 gives a rope length of 2.5.
			joint.distance = (balloon.transform.position - transform.position).magnitude - (radius);

			// Anchor at this transforms center
			joint.anchor = Vector2.zero;

			// Stops Unity from recalculating the distance set above.
			joint.autoConfigureDistance = false;

			return joint;
		}

		internal void DestroyJoints() {
			for (int i = joints.Count - 1; i >= 0; --i) {
				Destroy(joints[i]);
			}
			joints.Clear();
		}
	}
}
