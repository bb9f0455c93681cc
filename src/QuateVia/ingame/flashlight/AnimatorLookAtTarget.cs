/*
 * During the animator's IK pass, turns the head toward target and pins the left hand to the
 * position and rotation of the scene object FlashlightIKPosition, all at full weight.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
    public class AnimatorLookAtTarget : MonoBehaviour
    {
        public Transform target;
        public Animator animator;

        private Transform flashlightIKPosition;

        void Start()
        {
            // Looked up by name once; without that object in the scene, the .transform access
            // throws.
            flashlightIKPosition = GameObject.Find("FlashlightIKPosition").transform;
        }

        void OnAnimatorIK(int layerIndex)
        {
            // OnAnimatorIK is called by Unity only for animator layers with IK Pass enabled.
            animator.SetLookAtPosition(target.position);
            animator.SetLookAtWeight(1);
            animator.SetIKPosition(AvatarIKGoal.LeftHand, flashlightIKPosition.position);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, flashlightIKPosition.rotation);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
        }
    }
}
