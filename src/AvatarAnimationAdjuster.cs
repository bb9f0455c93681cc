/*
 * Drives an avatar toward targetPosition each frame and feeds the Animator's Speed and Direction
 * floats from that movement. Update picks MoveTowards while the target is more than 0.1 units away
 * and Idle otherwise. MoveTowards either jumps the avatar near a far target or steps it with
 * SmoothDamp, turning rotationTransform along the step. Idle turns toward facingTarget and lets
 * Speed decay. The x, y and z flags decide which axes of the facing direction may change.
 */
using UnityEngine;

public class AvatarAnimationAdjuster : MonoBehaviour
{
	private const float DEFAULT_AVATAR_MOVING_SPEED = 30f;
	private const float DEFAULT_AVATAR_ROTATING_SPEED = Mathf.PI * 2f;

	public float avatarMovingSpeed = DEFAULT_AVATAR_MOVING_SPEED;
	public float avatarRotatingSpeed = DEFAULT_AVATAR_ROTATING_SPEED;
	public bool followTarget = true;

	public float maxDistance = 5f;
	private Vector3 previousPosition;

	public Transform positionTransform;
	
	public Transform rotationTransform;
	public Transform facingTarget;

	public Vector3 targetPosition;
	
	private Vector3 velocity;
	/// <summary>
	/// When a flag is false, ApplyAxes copies that component from the current forward, which locks
	/// rotation on that axis.
	/// </summary>
	public bool x;
	public bool y;
	public bool z;
	
	private Animator avatarAnimator;

	private static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");
	private static readonly int AVATAR_DIRECTION_ID = Animator.StringToHash("Direction");

	private void Start()
	{
		avatarAnimator = gameObject.GetComponentInChildren<Animator>();

		if (positionTransform == null)
		{
			positionTransform = transform;
		}

		if (rotationTransform == null)
		{
			rotationTransform = transform;
		}

		previousPosition = positionTransform.position;
	}

	private void Update()
	{
		Vector3 currentPos = positionTransform.position;
		Vector3 restPos = targetPosition;

		// Squared threshold, so the avatar counts as arrived within 0.01 units of the target.
		const float betweenDistanceSqr = 0.0001f;
		if ((restPos - currentPos).sqrMagnitude > betweenDistanceSqr)
		{
			MoveTowards(restPos);
		}
		else
		{
			Idle();
		}
	}

	private void ApplyAxes(Vector3 fromDirection, ref Vector3 targetDirection)
	{
		if (!x)
			targetDirection.x = fromDirection.x;
		if (!y)
			targetDirection.y = fromDirection.y;
		if (!z)
			targetDirection.z = fromDirection.z;
	}

	private void Idle()
	{
		float angle = 0f;

		if (facingTarget != null
			&& rotationTransform != null)
		{
			Vector3 lookDir = rotationTransform.forward;
			Vector3 objectDirection = facingTarget.position - transform.position;
			ApplyAxes(lookDir, ref objectDirection);
			rotationTransform.forward = Vector3.RotateTowards(lookDir, objectDirection, avatarRotatingSpeed * Time.deltaTime, 0f);

			// React to rotation changes
			angle = Vector3.Angle(rotationTransform.forward, objectDirection);
		}

		float oldSpeed = avatarAnimator.GetFloat(AVATAR_SPEED_ID);
		// Turning still to be done keeps a small Speed: 45° left gives 0.5, the cap. Otherwise
		// Speed falls by avatarMovingSpeed per second, which is 0.48 per frame at the default 30
		// and 60 fps.
		float targetSpeed = Mathf.Clamp(angle / 90f, 0f, 0.5f);
		float newSpeed = Mathf.Max(targetSpeed, oldSpeed - avatarMovingSpeed * Time.deltaTime);

		// Skips the Animator write when nothing changed.
		if (Mathf.Abs(newSpeed - oldSpeed) > Mathf.Epsilon)
		{
			avatarAnimator.SetFloat(AVATAR_SPEED_ID, newSpeed);
		}
	}

	public void MoveTowards(Vector3 target)
	{
		// Change the .x for movement because animator root motion also affects position
		Vector3 oldObjPos = positionTransform.position;

		// A maxDistance of zero disables the jump. Otherwise a target 20 units away with
		// maxDistance 5 places the avatar 4.75 units short of it, and leaves the animator
		// untouched that frame.
		if (Mathf.Abs(maxDistance) > Mathf.Epsilon 
			&& Vector3.SqrMagnitude(oldObjPos - target) > maxDistance * maxDistance)
		{
			// Guide the avatar there manually
			positionTransform.position = target - (target - oldObjPos).normalized * maxDistance * 0.95f;
		}
		else
		{
			Vector3 newObjPos = followTarget ? Vector3.SmoothDamp(oldObjPos, target, ref velocity, 0.1f, 3f) : oldObjPos;
			// When not following, nothing moves the transform here, so distanceMoved is how far
			// other code moved it since the previous call.
			Vector3 distanceMoved = newObjPos - (followTarget ? oldObjPos : previousPosition);
			float moveDist = distanceMoved.magnitude;

			Vector3 lookDir = rotationTransform.forward;

			// Update speed
			float step = 2f * Time.deltaTime;
			float oldSpeed = avatarAnimator.GetFloat(AVATAR_SPEED_ID);
			// The wanted speed is min(1, moveDist × avatarMovingSpeed), approached by at most 2
			// units per second, so going from 0 to 1 takes half a second.
			float speedChange = Mathf.Clamp(Mathf.Min(1f, moveDist * avatarMovingSpeed) - oldSpeed, -step, step);
			float newSpeed = oldSpeed + speedChange;
			avatarAnimator.SetFloat(AVATAR_SPEED_ID, newSpeed);

			// The allowed turn grows with distance moved, so a standing avatar does not rotate
			// here.
			Vector3 rotDir = Vector3.RotateTowards(lookDir, distanceMoved, moveDist * avatarRotatingSpeed, 0f);
			ApplyAxes(lookDir, ref rotDir);
			rotationTransform.forward = rotDir;

			float angle = Vector3.Angle(lookDir, distanceMoved);
			// The angle is signed by which side the old look direction lies on. Direction then
			// gets angle/90, for example ±0.5 for 45°.
			angle *= Vector3.Dot(rotationTransform.right, lookDir) >= 0f ? -1 : 1;
			avatarAnimator.SetFloat(AVATAR_DIRECTION_ID, angle / 90f);

			if (followTarget)
			{
				// This local shadows the SmoothDamp velocity field. The step is 5× the smoothed
				// move times the x scale, cut to the remaining gap so the avatar never passes the
				// target.
				Vector3 velocity = distanceMoved * 5f * transform.lossyScale.x;
				if (velocity.sqrMagnitude > Vector3.SqrMagnitude(target - oldObjPos))
				{
					velocity = target - oldObjPos;
				}

				positionTransform.position += velocity;
			}
		}

		previousPosition = oldObjPos;
	}

	internal void SetTargetX(float x)
	{
		targetPosition.x = x;
	}
}
