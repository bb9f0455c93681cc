/*
 * Drives a balloon object: a floating label, shooting through a child Shooter, the reaction to
 * cannon-ball hits, and a set of GoKitLite position and alpha tweens. Awake moves every child
 * under a new wrapper object. The idle vertical bob in FixedUpdate moves only that wrapper, while
 * the drop, rise and flee tweens move the root, and bobbing pauses while any of those three is
 * active. Each started tween's id is kept in a field so its state can be queried or the tween
 * stopped later. Text fades store their parameters so a stopped fade can be resumed with the delay
 * and duration it had left.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.sound;
using QuateVia;
using QuateVia.adaptation;

public class HotAirBalloon : MonoBehaviour
{
    // Tween names of the GoKitLite tweening scripts
    private const string BALLOON_DRIFTING_TWEEN_NAME = "balloon_drifting";
    public enum Direction
	{
		LEFT,
		RIGHT
	}

	/// <summary>
	/// Snapshot of the last FadeText call; endTime is filled in only when StopTextFade interrupts
	/// the fade, and RestartTextFade uses it to work out how much of the fade has already passed.
	/// </summary>
	private struct TextFadingParameters
	{
		public bool hide;
		public float startTime;
		public float duration;
		public float delay;
		public float endTime;
	}

	public bool enableCollisions = false;
    public bool isHit;
    public bool playInflatingSound;
    public bool playYarrSoundWhenHit;
	public AudioClip[] yarrSounds;
	public AudioClip[] impactSounds;
	public AudioClip deflateSound;
    public BalloonExploder exploder;
	/// <summary>
	/// Passed to Shooter.Shoot on every shot, including repeated ones; only Shoot changes it.
	/// </summary>
	private bool missTarget = true;

    public float droppingSpeed = 40;
    public bool enableDrifting = true;
    private Transform text;
    private Transform balloon;
    private Shooter shooter;
    private bool repeatShooting = false;
    private ItemHolder itemHolder;
    private GameObject contentWrapper;

    private TMPro.TextMeshPro m_textMesh;
    private TextFadingParameters lastTextFading;

    // ID's of the tweening operations
    private int m_fadeTextTweenId = -1; // GoKitLite tweening id for fading text
    private int m_droppingTweenId = -1; // GoKitLite tweening id for balloon dropping
    private int m_fleeingTweenId = -1; // GoKitLite tweening id for dodging
    /// <summary>
    /// Ids of the rise and the idle bob tweens; like the ones above they stay -1 until a tween
    /// starts and keep the old id after it ends, so activity is always checked through
    /// isTweenActive.
    /// </summary>
    private int m_risingTweenId = -1;
    private int m_driftingTweenId = -1;


    public TMPro.TextMeshPro tmp
    {
        get { return m_textMesh; }
    }

    public Color ParticleTintColor { get; set; }

    /// <summary>
    /// Setting true fires one shot at once, and HandleShootingRequest then re-schedules itself
    /// every 5 to 10 seconds while the flag stays set; setting false cancels the pending Invoke.
    /// </summary>
    public bool Shooting
	{
		set
		{
			repeatShooting = value;
			if (value) {
				HandleShootingRequest();
			} 
			else {
				CancelInvoke("HandleShootingRequest");
			}
		}
		get
		{
			return repeatShooting;
		}
	}

    public TrialItem Item
    {
        set
        {
            itemHolder.item = value;
            enableCollisions = false; // disable collisions until the game scene enables them
        }
        get
        {
            return itemHolder.item;
        }
    }

    public string Text
    {
        get
        {
            return m_textMesh.text;
        }
        set
        {
            m_textMesh.text = value;
        }
    }

    public bool IsFleeing
    {
        get
        {
            return GoKitLite.instance.isTweenActive(m_fleeingTweenId);
        }
    }
 
    public bool IsRising
    {
        get
        {
            return GoKitLite.instance.isTweenActive(m_risingTweenId);
        }
    }

    public bool IsDropping
    {
        get
        {
            return GoKitLite.instance.isTweenActive(m_droppingTweenId);
        }
    }

    /// <summary>
    /// Writing replaces only the alpha channel; FadeText tweens this property by its name string,
    /// so renaming it breaks the fade.
    /// </summary>
    public float TextAlpha 
    {
        get
        {
            return m_textMesh.color.a;
        }
        set
        {
            m_textMesh.color = new Color(m_textMesh.color.r, m_textMesh.color.g, m_textMesh.color.b, value);
        }
    }

    public bool IsTextFading
    {
        get { return GoKitLite.instance.isTweenActive(m_fadeTextTweenId); }
    }
    
    public void SetText(string newText)
    {
        m_textMesh.text = newText;
    }

	/// <summary>
	/// Returns a region a third of the balloon's bounds in width and height, centred on the bounds;
	/// e.g. bounds 3 by 6 give about 1 by 2.
	/// </summary>
	public Shooter.ShootingArea CenterArea()
	{
		Bounds bounds = balloon.gameObject.GetBounds();
		float scale = 0.333f;
		Shooter.ShootingArea area = new Shooter.ShootingArea(
				bounds.center, bounds.size.x * scale, bounds.size.y * scale
		);
		return area ;
	}

    /// <summary>
    /// Stamps endTime so RestartTextFade can compute what is left, and resets the id to -1 so the
    /// fade is no longer seen as running.
    /// </summary>
    public void StopTextFade()
    {
        if(m_fadeTextTweenId > 0 && GoKitLite.instance.isTweenActive(m_fadeTextTweenId))
        {
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
            m_fadeTextTweenId = -1;
            lastTextFading.endTime = Time.timeSinceLevelLoad;
        }
    }

    /// <summary>
    /// Resumes the last stopped fade from the current alpha. Example: delay 1 and duration 0.5
    /// started at 10 s; stopped at 10.6 it resumes with delay 0.4 and the full 0.5, stopped at 11.2
    /// the delay is -0.2 so it runs 0.3 s with no delay. A fade whose time had already run out is
    /// logged and not restarted.
    /// </summary>
    public void RestartTextFade()
    {
        if (!IsTextFading)
        {

            float timeFaded = lastTextFading.endTime - lastTextFading.startTime;
            float remainingDuration = lastTextFading.duration;
            float remainingDelay = lastTextFading.delay - timeFaded;

            // We will have either negative or positive delay time left. If we have any delay left, keep it along with the full duration.
            // Otherwise subtract the delay time from the remaining duration to compensate.
            if (remainingDelay < 0)
            {
                remainingDuration += remainingDelay;
                remainingDelay = 0;
                if (remainingDuration < 0)
                {
                    Debug.LogError("Trying to restart a text fading operation that should have ended already! Start time: " + lastTextFading.startTime + ", end time: " + lastTextFading.endTime);
                    return;
                }
            }

            FadeText(lastTextFading.hide, remainingDuration, remainingDelay);
        }
    }

    /// <summary>
    /// Tweens TextAlpha linearly to 0 (hide) or 1 (show), cancelling any earlier fade first;
    /// nothing is recorded or started if alpha already equals the target, and a duration of 0 or
    /// less sets the alpha at once.
    /// </summary>
    public void FadeText(bool hide, float duration = 0.25f, float delay = 0f)
	{
        StopTextFade();
		float newAlpha = hide ? 0f : 1f;
        float currentAlpha = TextAlpha;

        if (currentAlpha != newAlpha)
        {
            lastTextFading.hide = hide;
            lastTextFading.delay = delay;
            lastTextFading.duration = duration;
            lastTextFading.startTime = Time.timeSinceLevelLoad;
            // Clears the label when the balloon holds no item: on a show it runs right away, on a
            // timed hide only once the tween completes.
            System.Action<UnityEngine.Transform> destroyTextIfHidden = (obj) => {
                if (Item == null)
                {
                    Text = string.Empty;
                }
            };
            
            if (duration > 0)
            {
                var tween = GoKitLite.instance
                    .propertyTween(new FloatTweenProperty(this, "TextAlpha", newAlpha), duration)
                    .setDelay(delay)
                    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

                if (newAlpha > 0)
                {
                    destroyTextIfHidden(transform);
                }
                else
                {
                    tween.setCompletionHandler(destroyTextIfHidden);
                }

                m_fadeTextTweenId = tween.getId();
            }
            else
            {
                destroyTextIfHidden(transform);
                TextAlpha = newAlpha;
            }
        }
    }

	/// <summary>
	/// Caches the children and the item holder, then builds the wrapper that the bob moves; clicks
	/// are registered but the object starts unclickable.
	/// </summary>
	void Awake()
	{
        itemHolder = gameObject.AddComponent<ItemHolder>();
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClick);
        gameObject.SetClickable(false);
		balloon = transform.FindChild("Balloon");
		shooter = GetComponentInChildren<Shooter>();
		text = transform.Find("Text");
        if (text != null)
        {
            m_textMesh = text.GetComponent<TMPro.TextMeshPro>();
        }
        contentWrapper = new GameObject("Balloon Content Wrapper");
        contentWrapper.transform.parent = transform;
        contentWrapper.transform.localPosition = Vector3.zero;
        // Walks backwards because each SetParent removes a child from this list and shifts later
        // indices; the wrapper is itself a child by now, hence the skip, and world positions are
        // kept.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i);
            if(child != contentWrapper.transform)
            {
                child.SetParent(contentWrapper.transform, true);
            }
        }
        if (text != null)
        {
            var color = m_textMesh.color;
            // The label starts fully transparent, so the first FadeText(false) has something to
            // fade in.
            color.a = 0f;
            m_textMesh.color = color;
            text.SetParent(contentWrapper.transform, true);
          
        }
    }

    /// <summary>
    /// Stops the drop, flee and fade tweens that target this object, guarded in case the GoKitLite
    /// instance is already gone.
    /// </summary>
    void OnDestroy()
    {
        // Stop all GoKitLite tweening operations
        if (GoKitLite.instance != null)
        {
            GoKitLite.instance.stopTween(m_droppingTweenId, false);
            GoKitLite.instance.stopTween(m_fleeingTweenId, false);
            GoKitLite.instance.stopTween(m_fadeTextTweenId, false);
        }
    }
	/// <summary>
	/// Fires one shot if the object is active and has a Shooter, returning its Arrow component or
	/// null. While repeatShooting is set it re-arms itself with a random 5 to 10 s Invoke, so
	/// repeating continues even when a shot yields nothing.
	/// </summary>
	private Arrow HandleShootingRequest()
	{
        Arrow retValue = null;
        if (gameObject.activeSelf && shooter != null)
        {
            GameObject arrow = shooter.Shoot(missTarget);
            if (arrow != null)
            {
                retValue = arrow.GetComponent<Arrow>();
            }
        }

        if (repeatShooting)
		{
			Invoke("HandleShootingRequest", RandRange.RandFloat(5, 10));
		}

        return retValue;
	}

    /// <summary>
    /// Sets miss mode and the repeat flag before the first shot, so later repeats reuse them.
    /// </summary>
    public Arrow Shoot(bool missTarget=true, bool repeating=false)
	{
        this.missTarget = missTarget;
		repeatShooting = repeating;
		return HandleShootingRequest();
	}

    /// <summary>
    /// Clicking a balloon whose item is a target stops its repeated shooting.
    /// </summary>
    private void HandleMouseClick(MouseEvent e)
    {
        if(Item != null && Item.isTarget)
        {
            Shooting = false;
        }
    }

	/// <summary>
	/// isHit makes a second hit a no-op. The label is hidden at once, sounds play, particles burst
	/// in ParticleTintColor, and the collider is disabled before the drop starts.
	/// </summary>
	public void HandleCannonBallHit()
    {
        if (!isHit && gameObject.activeInHierarchy)
        {
            isHit = true;
            if (m_textMesh != null)
            {
                StopTextFade();
                TextAlpha = 0;
            }

            if (playYarrSoundWhenHit)
            {
                PlayYarrSound();
            }
            
            if(impactSounds != null && impactSounds.Length > 0)
            {
                SoundEngine.Instance.Play(impactSounds[RandRange.RandInt(0, impactSounds.Length)], 1f);
            }
            exploder.Explode(ParticleTintColor);

            GetComponent<Collider>().enabled = false;
            DropBalloon();
        }
    }

	public void PlayYarrSound()
	{
		if (yarrSounds != null && yarrSounds.Length > 0)
		{
			SoundEngine.Instance.Play(yarrSounds[RandRange.RandInt(0, yarrSounds.Length)], 1f);
		}
	}

    public void DropBalloon()
    {
        StartCoroutine(DropBalloonRoutine());
    }

	/// <summary>
	/// Drops 20 units with a quadratic ease-in over 20 / droppingSpeed seconds, 0.5 s at the
	/// default 40. On completion a TrialObject on the balloon, if present, is marked DEACTIVATED;
	/// the deflate sound plays 0.2 s after the drop begins, only when playInflatingSound is set.
	/// </summary>
	IEnumerator DropBalloonRoutine()
	{
        var newPosition = gameObject.transform.position + new Vector3(0, -20f, 0);
		float dropDuration = 20 / droppingSpeed;
		var tween = GoKitLite.instance.
			positionTo(gameObject.transform, dropDuration, newPosition)
			.setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

        tween.setCompletionHandler((t) => {
            var balloon = t.GetComponent<TrialObject>();
            if (balloon != null)
            {
                balloon.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
            }
        });
        m_droppingTweenId = tween.getId();
		if (playInflatingSound)
		{
			yield return new WaitForSeconds(0.2f);
			SoundEngine.Instance.Play(deflateSound, 1.0f);
		}
	}

	/// <summary>
	/// positionFrom places the balloon at y = -10 with the same x and z, and eases it up to its
	/// current position over duration.
	/// </summary>
	public void StartRisingAnimation(float duration)
	{
		Vector3 destinationPosition = new Vector3(transform.position.x, -10, transform.position.z);
		var tween = GoKitLite.instance.positionFrom(this.transform, duration, destinationPosition)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		
		m_risingTweenId = tween.getId();
	}

	/// <summary>
	/// Moves to local x -50 or +50 and y -10 over 3 s; on completion the TrialObject is deactivated
	/// and reset. With destroy, the object is removed after 6 s, once the 3 s tween has finished.
	/// </summary>
	public void StartFleeingAnimation(Direction direction, bool destroy=false)
	{
        const float TARGET_X = 50;
		Vector3 destinationPosition = new Vector3(
            TARGET_X * (direction == Direction.LEFT ? -1 : 1),
            -10,
			transform.position.z);
		var tween = GoKitLite.instance.localPositionTo(this.transform, 3, destinationPosition)
			.setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
		
        tween.setCompletionHandler((t) => {
            var balloon = t.GetComponent<TrialObject>();
            balloon.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
            balloon.ResetTrialObject();
        });

        m_fleeingTweenId = tween.getId();

        if (destroy)
		{
			Destroy(gameObject, 6f);
		}
	}

	/// <summary>
	/// After delay, switches the object on or off, stopping the fade, flee and drop tweens before
	/// turning it off.
	/// </summary>
	private IEnumerator SetActiveRoutine(bool active, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Already in the requested state
		if (active == gameObject.activeSelf)
			yield break;

		if (!active)
		{
			// Stop all GoKitLite tweening operations
            GoKitLite.instance.stopTween(m_fadeTextTweenId, false);
			GoKitLite.instance.stopTween(m_fleeingTweenId, false);
			GoKitLite.instance.stopTween(m_droppingTweenId, false);
		}
		gameObject.SetActive(active);
	}
	
	/// <summary>
	/// Starts one bob step whenever none runs and no rise, flee or drop is active. The 0.25 to 0.5
	/// amplitude points back towards local y 0, and duration is amplitude over 0.25 units/s, so 1
	/// to 2 s. Example: wrapper at y 0.3 with amplitude 0.4 moves to -0.1 over 1.6 s, so it stays
	/// within half a unit of zero.
	/// </summary>
	private void FixedUpdate () {
		if (enableDrifting && !GoKitLite.instance.isTweenActive(m_driftingTweenId) && !IsRising && !IsFleeing && !IsDropping)
		{
			float amplitude = RandRange.RandFloat(0.25f, 0.5f) * (contentWrapper.transform.localPosition.y < 0f ? 1f : -1f);
			Vector3 destinationPosition = contentWrapper.transform.localPosition + new Vector3(0f, amplitude, 0f);
			float duration = Mathf.Abs(amplitude) / 0.25f; //0.25f is the speed (units / second)
			var tween = GoKitLite.instance.localPositionTo(contentWrapper.transform, duration, destinationPosition)
				.setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
			
			m_driftingTweenId = tween.getId();
		}
	}
}
