/*
 * Pulls the avatar's rigidbody toward followTarget plus offset by setting its velocity every
 * physics step, and feeds the resulting speed to the animator's Speed parameter.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
    public class AvatarMover : FollowWithOffset
    {                
        public float smoothTime = 0.4f;
        private float zPos;

        private Animator avatarAnimator;
        private static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");

        public float currentSpeed { get; private set; }

        private Rigidbody body;

        private void Start()
        {
            body = GetComponent<Rigidbody>();
            avatarAnimator = GetComponentInChildren<Animator>();
            body.velocity = Vector3.right;
        }

        private void OnEnable()
        {
            zPos = transform.position.z;
            var to = transform.position + offset;
            to.z = zPos;
        }

        private void FixedUpdate()
        {
            Vector3 to = followTarget.position + offset;

            Vector3 dir = to - transform.position;
            // Velocity is the gap divided by smoothTime: 2 units away with 0.4 gives 5 units/s, so
            // the avatar slows as it closes in.
            body.velocity = dir / smoothTime;
            // At 5 units/s the Speed parameter becomes 1.65.
            avatarAnimator.SetFloat(AVATAR_SPEED_ID, body.velocity.magnitude * 0.33f);
        }
    }
}
