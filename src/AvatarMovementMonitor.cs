using UnityEngine;

/// <summary>
/// Monitors the given avatar and controls its animations as well as it's rotation when moving.
/// </summary>
public class AvatarMovementMonitor : MonoBehaviour {

	private const float avatarWalkAnimationSpeed = 3f;
	private bool m_walking = false;
	private const float minCompareInterval = 0.005f;

	/// <summary>
	/// The animaton speed id in animator.
	/// </summary>
	private int m_avatarAnimationSpeedId = -1;

	private const float AVATAR_ROTATING_SPEED = 360;

	public Transform lookAtTarget;
	
	/// <summary>
	/// Whether to turn towards lookAtTarget while there is no movement
	/// </summary>
	public bool faceTargetWhenIdling = true;

	/// <summary>
	/// Whether to rotate to movement direction or not
	/// </summary>
	public bool controlRotation = true;

	private Vector3 m_lastPosition;
	private float m_lastCompareTime = 0f;

    private Animator _avatarController;
    public Animator AvatarController
    {
        get
        {
            // A null result is not cached, so the search runs again on every access until an
            // Animator exists.
            if (_avatarController == null)
            {
                _avatarController = gameObject.GetComponentInChildren<Animator>();
            }
            return _avatarController;
        }
    }

    // Use this for initialization
    void Start () {
        ResetMonitor();
	}

	/// <summary>
	/// Will update $direction with given rotating speed.
	/// </summary>
	private void LookAt(Vector3 direction, float maxDeltaAngle = 360)
	{
	    if (controlRotation)
	    {
	        // This drops the part of the direction along the avatar's up axis, so vertical motion
	        // never asks for a tilt.
	        Vector3 horizontalDirection = direction - Vector3.Project(direction, transform.up);

            // Vector3.Angle has no sign. The dot product with transform.right picks the turn
            // direction, and a positive value turns right.
            float horizontalAngleToTurn = Mathf.Min(maxDeltaAngle, Vector3.Angle(transform.forward, horizontalDirection)) 
                * Mathf.Sign(Vector3.Dot(transform.right, horizontalDirection));

	        // Turns this small are skipped, so the rotation is not rewritten when the avatar is
	        // already facing the target.
	        if (Mathf.Abs(horizontalAngleToTurn) > 0.001f)
	        {
                transform.localEulerAngles += transform.up * horizontalAngleToTurn;
            }
        }
	}

    public void ResetMonitor()
    {
        // The hash is cached here because Update sets Speed by id. Start calls this before the
        // first Update.
        m_avatarAnimationSpeedId = Animator.StringToHash("Speed");
        m_lastPosition = transform.position;
        m_walking = false;

        // The getter returns null when no child Animator exists.
        if (AvatarController != null)
        {
            AvatarController.SetFloat("Speed", 0);
        }
        if (lookAtTarget != null)
        {
            LookAt(lookAtTarget.position - transform.position, AVATAR_ROTATING_SPEED);
        }
    }

    // Update is called once per frame
    void Update ()
	{
		// Time.fixedTime only advances in fixed steps, so this check passes at most once per fixed
		// step and at least every 0.005 s.
		if (Time.fixedTime - m_lastCompareTime >= minCompareInterval)
		{
			Vector3 currentPosition = transform.position;
			float distance = Vector3.Distance(m_lastPosition, currentPosition);
			// Moves of 1E-05 or less count as standing still. m_lastPosition is left unchanged
			// then, so slow drift adds up until it passes the threshold.
			if (distance > 1E-05)
			{
			    Vector3 headingDir = currentPosition - m_lastPosition;
                LookAt(headingDir, AVATAR_ROTATING_SPEED);


			    // The Speed parameter is written only when walking starts or stops, not on every
			    // check.
			    if (!m_walking)
			    {
			        AvatarController.SetFloat(m_avatarAnimationSpeedId, 1f);
			        m_walking = true;
			    }

			    m_lastPosition = currentPosition;
			}
			else
			{
			    if (m_walking)
			    {
			        AvatarController.SetFloat(m_avatarAnimationSpeedId, 0);
			        m_walking = false;
			    }

			    if (lookAtTarget != null && faceTargetWhenIdling)
			    {
			        Vector3 lookVec = lookAtTarget.position - currentPosition;
			        // Idle turning is limited to 360 degrees per second, for example 6 degrees per
			        // frame at 60 fps. While moving, the full 360 lets the avatar snap to its
			        // heading.
			        LookAt(lookVec, Time.deltaTime * AVATAR_ROTATING_SPEED);
			    }
			}

			m_lastCompareTime = Time.fixedTime;
		}
	}
}
