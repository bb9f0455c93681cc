/*
 * Links a firing rope between the cannon and an avatar, and drives the avatar's firing animation.
 * Start reparents the rope's player-end rigidbody to the avatar's "RightHand" transform at zero
 * offset, so that end follows the hand. Detaching from either end cuts that joint's connection and
 * enables every child collider, inactive ones included, so the loose rope can collide.
 */
using UnityEngine;

public class CannonFiringRope : MonoBehaviour
{
  private static readonly int AVATAR_FIRING_TRIGGER_ID = 
    Animator.StringToHash("Fire");

  private Animator avatarAnimator;

  [SerializeField]
  private Joint cannonJointToRope;

  [SerializeField]
  private Joint ropeJointToAvatar;

  [SerializeField]
  private Rigidbody ropePlayerJoint;

  public Transform avatar;

  void Start()
  {
    this.avatarAnimator = this.avatar.GetComponentInChildren<Animator>();

    var rightHand = TransformExtensions.FindTransformInChildren(this.avatar, "RightHand");
    this.ropePlayerJoint.transform.parent = rightHand;
    this.ropePlayerJoint.transform.localPosition = Vector3.zero;
  }

  public void DetachFromCannon()
  {
    this.cannonJointToRope.connectedBody = null;
    this.EnableColliders();
  }

  public void DetachFromAvatar()
  {
    this.ropeJointToAvatar.connectedBody = null;
    GameObject.Destroy(this.ropeJointToAvatar);
    this.EnableColliders();
  }

  void EnableColliders()
  {
    var colliders = this.GetComponentsInChildren<Collider>(true);

    foreach (var collider in colliders)
    {
      collider.enabled = true;
    }
  }

  public void Yank()
  {
    // Resets the trigger before setting it, so a trigger still pending from an earlier yank is not
    // left queued.
    this.avatarAnimator.ResetTrigger(CannonFiringRope.AVATAR_FIRING_TRIGGER_ID);
    this.avatarAnimator.SetTrigger(CannonFiringRope.AVATAR_FIRING_TRIGGER_ID);
  }
}
