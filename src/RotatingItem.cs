/*
 * Turns the item between a hidden orientation (90 degrees about x) and a visible one using
 * GoKitLite tweens, and reports the end of each turn through a one-shot handler that receives
 * trialObject. Rotate stops earlier tweens, makes the plate kinematic, eases the plate back to
 * square and times the main turn by angle. The animListener callback built in Awake fires the
 * pending handler, and it and ResetRotation both clear it.
 */
using QuateVia.adaptation;
using QuateVia.ingame.shootingpractice;
using Prime31.GoKitLite;
using UnityEngine;

/**
 * Handles rotation of the surprise item
 */
public class RotatingItem : MonoBehaviour 
{
	public delegate void RotatingObjectHandler(ShootingTrialObject trialObject);
    /// <summary>
    /// Add keeps at most one handler: a value is subscribed only while none is pending, so later
    /// adds are ignored until that one fires or is cleared.
    /// </summary>
    public event RotatingObjectHandler rotationDoneEvent
    {
        add
        {
            if(_rotationDoneEvent == null)
            {
                _rotationDoneEvent -= value;
                _rotationDoneEvent += value;
            }
        }

        remove
        {
            _rotationDoneEvent -= value;
        }
    }

	public delegate void RotationChangedHandler(RotatingItem target, RotationPosition from, RotationPosition to);

	public enum RotationPosition
	{
		HIDDEN,
		VISIBLE,
		ROTATING,
	}

	[SerializeField]
	private ParticleSystem sparklesEffect;
	
	private static readonly Vector3 hiddenRotation = new Vector3 (90, 0, 0);
	private static readonly Vector3 visibleRotation = new Vector3 (0, 0, 0);
	private static readonly float rotationSpeed = 180; // degrees per second

	[SerializeField]
	[HideInInspector]
	private bool isHit = false;
	public bool IsHit { get { return isHit; } }
	public RotationPosition CurrentRotation
	{
		get
		{
			// Compares Euler angles within a squared tolerance of 0.0001, so any orientation near
			// neither target reads as ROTATING.
			if (Vector3.SqrMagnitude (transform.eulerAngles - visibleRotation) <= 0.0001f)
			{
				return RotationPosition.VISIBLE;
			}
			else if (Vector3.SqrMagnitude (transform.eulerAngles - hiddenRotation) <= 0.0001f)
			{
				return RotationPosition.HIDDEN;
			}

			return RotationPosition.ROTATING;
		}
	}
	public bool IsRotating
	{
		get { return CurrentRotation == RotationPosition.ROTATING; }
	}

    public GameObject plate;

    public ShootingTrialObject trialObject;
    private RotatingObjectHandler _rotationDoneEvent;

    private int rotationTweenId = -1;
	private int facingTweenId = -1;

    private System.Action<Transform> animListener;

	void Awake () 
	{
        // Completion callback for the main rotation tween; it passes trialObject to the pending
        // handler and then clears it, so each subscription fires once.
        animListener = (trans) => 
        {
            if(_rotationDoneEvent != null)
            {
                _rotationDoneEvent(trialObject);
            }

            _rotationDoneEvent = null;
        };

        ResetRotation ();
	}

	public void ResetRotation()
	{
		StopRotating ();
		// Reset leaves the item hidden and the plate square, and drops any pending handler.
		transform.localRotation = Quaternion.Euler(hiddenRotation);
		plate.transform.localRotation = Quaternion.Euler(Vector3.zero);
		isHit = false;
        _rotationDoneEvent = null;
	}

	void OnDestroy()
	{
		StopRotating ();
	}

	public void PlayEffects()
	{
		sparklesEffect.Play();
	}

	public void Rotate(RotationPosition position)
	{
        // When the item is already at the target, the pending handler fires at once, but this path
        // does not clear it.
        if (CurrentRotation == position)
        {
            // Already there
            if(_rotationDoneEvent != null)
            {
                _rotationDoneEvent(trialObject);
            }

            return;
        }

		plate.GetComponent<Rigidbody>().isKinematic = true;

		StopRotating();

		// A plate tilted away from zero is eased back to zero local rotation over 0.5 seconds
		// while the main turn runs.
		if (plate.transform.localEulerAngles.sqrMagnitude > 0.0001f)
		{
			var tween = GoKitLite.instance.localRotationTo(plate.transform, 0.5f, Vector3.zero)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			this.facingTweenId = tween.getId();
		}

		Vector3 targetRotation;
		switch (position)
		{
		case RotationPosition.HIDDEN:
			targetRotation = hiddenRotation;
			break;
		case RotationPosition.VISIBLE:
			targetRotation = visibleRotation;
			break;
		// Passing ROTATING as a target logs and returns with no tween started, after the older
		// tweens have already been stopped.
		default:
			Debug.LogWarning("Tried to start a plate rotating to an invalid state: " + this.CurrentRotation);
			return;
		}

		var delta = transform.eulerAngles - targetRotation;

        // Duration is the largest per-axis angle difference divided by 180 degrees per second;
        // from hidden to visible that is 90 / 180 = 0.5 s.
        float rotation = Mathf.Max(Mathf.Abs(delta.x), Mathf.Max(Mathf.Abs(delta.y), Mathf.Abs(delta.z)));
		float time = rotation / RotatingItem.rotationSpeed;

		GoKitLite.Tween tween1 = GoKitLite.instance.rotationTo( transform, time, targetRotation)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
        tween1.setCompletionHandler(animListener);
        this.rotationTweenId = tween1.getId();
	}

	public void StopRotating()
	{
		// Stops both tracked tweens, so a new Rotate or Reset does not run against an older one.
		StopAllCoroutines ();
        if (GoKitLite.instance != null)
        {
            GoKitLite.instance.stopTween(rotationTweenId);
            GoKitLite.instance.stopTween(facingTweenId);
        }
	}
}
