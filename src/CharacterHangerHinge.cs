/*
 * Ties this object to balloons with DistanceJoint2D components instead of springs, so each balloon
 * is held at a fixed length. AttachToBalloons reuses tracked joints by index, creates the rest
 * through AttachBalloon and destroys leftovers. RemoveBalloon and DestroyJoints remove tracked
 * joints.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterHangerHinge : MonoBehaviour {
    private List<Joint2D> joints;

    void Awake() {
        joints = new List<Joint2D>();
    }

    //for use from trial results etc.
    public void RemoveBalloon(GameObject balloon) {
        var connectedBody = balloon.GetComponent<Rigidbody2D>();
        int jointsCount = joints.Count;
        // Unlike CharacterHanger, the remaining joints keep their lengths.
        for (int i = jointsCount - 1; i >= 0; i--) {
            var joint = joints[i];
            if (joint.connectedBody == connectedBody) {
                joints.RemoveAt(i);
                Destroy(joint);
            }
        }
    }

    public void AttachToBalloons(float radius) {
        var balloonList = GameObject.FindGameObjectsWithTag("TAG_INGAME");
        var balloonArrLen = balloonList.Length;

        int jointsCount = joints.Count;

        for (int i = 0; i < balloonArrLen; i++) {
            var balloon = balloonList[i].gameObject;
            DistanceJoint2D joint = null;
            if (i < jointsCount) {
                // Every entry added by this method comes from AttachBalloon, which only creates
                // DistanceJoint2D, so the cast matches those entries.
                joint = (DistanceJoint2D)joints[i];
            }
            var result = AttachBalloon(balloon, radius, joint);
            if (joint == null) {
                joints.Add(result);
            }
        }

        for (int i = jointsCount -1; i >= balloonArrLen; i--) {
            Destroy(joints[i]);
            joints.RemoveAt(i);
        }
    }

    /// <summary>
    /// A joint made here is tracked only when AttachToBalloons adds it; direct callers keep the
    /// returned joint themselves.
    /// </summary>
    public Joint2D AttachBalloon(GameObject balloon, float radius, DistanceJoint2D joint = null) {
        if (joint == null) {
            joint = this.gameObject.AddComponent<DistanceJoint2D>();
        }
        // The connected anchor lies radius units opposite the balloon's up direction. The length
        // is the centre distance minus the radius, so a balloon 3 units away with radius 0.5 gets
        // 2.5.
        Vector2 localBalloonAnchor = balloon.transform.up.normalized * -radius;
        joint.connectedBody = balloon.transform.GetComponent<Rigidbody2D>();
        joint.connectedAnchor = localBalloonAnchor;
        joint.distance = (balloon.transform.position - this.transform.position).magnitude - radius;
        joint.anchor = Vector2.zero;
        return joint;
    }

    internal void DestroyJoints() {
        for (int i = joints.Count - 1; i >= 0; i--) {
            Destroy(joints[i]);
        }
        joints.Clear();
    }
}
