/*
 * Hangs this object beneath every object tagged TAG_INGAME, with one SpringJoint2D per balloon
 * kept in the joints list. AttachToBalloons runs on every enable: it reuses joints by index, adds
 * any that are missing and destroys extras. RemoveBalloon drops one balloon's joint and retunes
 * the rest. Rest lengths are a fraction of the current distance, and that fraction grows with the
 * balloon count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterHanger : MonoBehaviour {
    List<SpringJoint2D> joints;

    void Awake() {
        joints = new List<SpringJoint2D>();
    }

    void OnEnable() {
        AttachToBalloons();
    }

    void OnDrawGizmos() {
        // OnDrawGizmos can run in the editor before Awake has created the list.
        if (joints == null) {
            return;
        }
        for (int i = 0; i < joints.Count; i++) {
            var joint = joints[i];
            Vector3 connectedAnchor = joint.connectedBody.transform.TransformPoint(joint.connectedAnchor);
            Vector3 worldPos = joint.gameObject.transform.position + (Vector3)joint.anchor;
            Gizmos.DrawLine(worldPos, connectedAnchor);
        }
    }

    public void RemoveBalloon(GameObject balloon) {
        var connectedBody = balloon.GetComponent<Rigidbody2D>();
        int jointsCount = joints.Count;
        // Walks backward so RemoveAt never shifts an entry that has not been visited yet. The
        // remaining joints get a distance computed for the count after one removal.
        for (int i = jointsCount - 1; i >= 0; i--) {
            var joint = joints[i];
            if (joint.connectedBody == connectedBody) {
                joints.RemoveAt(i);
                GameObject.Destroy(joint);
            }
            else {
                SetJointDistance(joints[i], jointsCount - 1);
            }
        }
    }

    private void SetJointDistance(SpringJoint2D joint, int jointsCount) {
        // For example, 1 balloon gives Lerp(0.033, 0.5, 0.1) ≈ 0.08 of the current distance, 10 or
        // more give 0.5, and zero gives 0.033.
        int min = Math.Min(jointsCount, 10);
        var connectedBody = joint.connectedBody;
        var position = connectedBody.transform.position;
        var dist = (position - this.transform.position).magnitude * Mathf.Lerp(0.033f, 0.5f, min / 10f);
        joint.distance = dist;
    }

    public void AttachToBalloons() {
        var balloonList = GameObject.FindGameObjectsWithTag("TAG_INGAME");
        var balloonArrLen = balloonList.Length;

        var character = this.gameObject;
        int jointsCount = joints.Count;

        for (int i = 0; i < balloonArrLen; i++) {
            var balloon = balloonList[i];
            SpringJoint2D joint;
            if (i < jointsCount) {
                joint = joints[i];
            }
            else {
                joint = character.AddComponent<SpringJoint2D>();
                joints.Add(joint);
            }
            var balloonRadius = balloon.GetComponent<CircleCollider2D>().radius;
            // The spring is anchored 0.9 of the collider radius below the balloon's centre, in its
            // local space. A damping ratio of 1 keeps the spring from oscillating.
            Vector2 localBalloonAnchor = new Vector3(0, -balloonRadius * 0.9f);
            joint.connectedBody = balloon.GetComponent<Rigidbody2D>();
            joint.connectedAnchor = localBalloonAnchor;
            joint.frequency = 7f;
            joint.dampingRatio = 1f;
            SetJointDistance(joint, balloonArrLen);
            joint.anchor = Vector2.zero;
        }

        // Only joints beyond the current balloon count are destroyed, highest index first.
        for (int i = jointsCount - 1; i >= balloonArrLen; i--) {
            Destroy(joints[i]);
            joints.RemoveAt(i);
        }
    }

    internal void DestroyJoints() {
        for (int i = joints.Count - 1; i >= 0; i--) {
            Destroy(joints[i]);
        }
        joints.Clear();
    }
}
