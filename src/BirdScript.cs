/*
 * Drives a 2D bird character. It picks a random tint once, chirps at random intervals, turns to
 * face its current target, cycles flight frames and bobs its sprite while flying. Normal flight
 * moves it through an Interpolation component between points that alternate left and right of an
 * idle position. Dash and EndDash take over movement to swoop to a balloon or to an end point. The
 * flags flying, dashing, cinematicRunning and wrongAnswerAnimationOn are shared between Update and
 * the coroutines, and they decide what Update applies each frame.
 */
using System;
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;

public class BirdScript : MonoBehaviour {

    public AudioClip[] chirps;
    public float minTimeBeforeChirp = 1.0f;
    public float maxTimeBeforeChirp = 3.0f;
    public bool constantFacingUpdate;

    public Sprite[] birdAnimation;
    public Sprite birdDash;

    public float dashTime = 1.0f;
    public float birdRotationSpeed = 1.0f;
    public float dazedAfterWrong = 1.0f;
    public float animationSpeed;

    public float flyTimeInDirectionMax = 2.0f;
    public float flyTimeInDirectionMin = 2.0f;

    public float flightBoundMaxY = 0.9f;
    public float flightBoundMinY = 0.7f;
    public float flightBoundX = 1.0f;

    public bool Dashing {
        get { return dashing; }
    }

    public bool Flying {
        get { return flying; }
        // Turning flight on also shows the face and restarts the animation from the first frame.
        // Turning it off only clears the flag, so the face and sprite stay as they are.
        set {
            if (value) {
                flying = true;
                face.SetActive(true);
                spriteRenderer.sprite = birdAnimation[0];
            }
            else {
                flying = false;
            }
        }
    }

    public float yMotionRange = 0.1f;
    public float yMotionInterval = 0.2f;
    public float blinkRate = 0.4f;
    public float dazedBounceDistance = 0.3f;

    [SerializeField]
    private GameObject exclamationPrefab;

    private float timeSinceLastTurn = 0;
    private float dazedTimeLeft = 0;
    private Vector3 targetPosition;

    private bool wrongAnswerAnimationOn;

    private int animationIndex;
    /// <summary>
    /// Starts true, so Update skips the dazed spin and target-facing logic until SetCinematicState
    /// or CinematicStateChange sets it false.
    /// </summary>
    private bool cinematicRunning = true;

    private bool dashing;
    public GameObject face;

    private float targetX;
    private float timeToChangeFrame = 0.25f;
    private SpriteRenderer spriteRenderer;
    private bool flipped;
    private bool flying;

    private Vector3 birdIdlePosition;
    private float timeToFly;

    void Start() {
        StartCoroutine(BirdChirping());
    }

    void Awake() {
        timeToChangeFrame = animationSpeed;
        birdIdlePosition = transform.position;
        // The first target sits flightBoundX to the right of the idle point, at a random height
        // between the two Y bounds.
        targetPosition = birdIdlePosition + new Vector3(flightBoundX, UnityEngine.Random.Range(flightBoundMinY, flightBoundMaxY), 0);
        spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
        Color color;
        float luminance = 0.0f;
        // Draws random tints until the luminance, weighted with the Rec. 709 coefficients, lies
        // between 0.3 and 0.9. For example, r=g=b=0.2 gives 0.2 and is drawn again, so the bird is
        // never near-black or near-white.
        do {
            float r = UnityEngine.Random.value;
            float g = UnityEngine.Random.value;
            float b = UnityEngine.Random.value;
            luminance = 0.2126f*r + 0.7152f*g + 0.0722f*b;
            color = new Color(r, g, b);
        } while (luminance < 0.3f || luminance > 0.9f);
        spriteRenderer.color = color;
    }

    void Update() {
        if (flying) {
            timeToFly -= Time.deltaTime;

            // timeToFly starts at zero, so the first flying frame picks a target at once. targetX
            // also starts at zero, so that first target keeps the idle point's x, and later
            // targets alternate between +flightBoundX and -flightBoundX.
            if (timeToFly < 0) {
                var newTarget = birdIdlePosition + new Vector3(targetX, UnityEngine.Random.Range(flightBoundMinY, flightBoundMaxY), 0);
                targetPosition = newTarget;
                timeToFly = UnityEngine.Random.Range(flyTimeInDirectionMin, flyTimeInDirectionMax);
                GetComponent<Interpolation>().SmoothStep(newTarget, timeToFly);
                if (targetX > 0)
                    targetX = -flightBoundX;
                else
                    targetX = flightBoundX;
            }
        }
        if (!cinematicRunning) {
            if (wrongAnswerAnimationOn == true) {
                timeSinceLastTurn -= Time.deltaTime;
                dazedTimeLeft -= Time.deltaTime;
                // During the first half of the daze the bird spins about z. During the second half
                // it flips its facing every blinkRate seconds.
                if (dazedTimeLeft > dazedAfterWrong / 2) {
                    transform.Rotate(Vector3.forward, birdRotationSpeed * Time.deltaTime);
                }
                else if (timeSinceLastTurn < 0) {
                    timeSinceLastTurn = blinkRate;
                    SetFlipped(!flipped);
                }
            }
            else if (!dashing) {
                // The flipped state is chosen whenever the target lies to the right of the bird.
                if (transform.position.x < targetPosition.x) {
                    SetFlipped(true);
                }
                else {
                    SetFlipped(false);
                }
            }
        }
        if (!dashing) {
            FlightAnimation();
        }
        // When set, this overrides the facing chosen above on every frame, even while dashing or
        // dazed.
        if (constantFacingUpdate) {
            SetFlipped(transform.position.x <= targetPosition.x);
        }
    }
    
    void OnDrawGizmosSelected() {
        Gizmos.DrawSphere(targetPosition, 0.05f);
    }
    
    public void SetFlipped(bool value) {
        // Mirrors the bird with a 180-degree turn about y. The early return stops a repeated call
        // with the same value from turning it back.
        if (value == flipped)
            return;
        
        flipped = value;
        this.transform.Rotate(new Vector3(0, 180, 0));
    }

    private void FlightAnimation() {
        // Advances one frame every animationSpeed seconds and wraps by modulo: with 4 frames the
        // index shows 1, 2, 3, 0, 1 and so on.
        if (timeToChangeFrame < 0) {
            timeToChangeFrame = animationSpeed;
            spriteRenderer.sprite = birdAnimation[++animationIndex % (birdAnimation.Length)];
        }
        timeToChangeFrame -= Time.deltaTime;
    }

    /// <summary>
    /// Moves the bird to a final position. Stopping all coroutines also stops chirping and any
    /// running dash. Disabling Interpolation leaves the GoKitLite tween as the only mover.
    /// Afterwards a negative birdFacingEnd leaves the bird unflipped, and any other value flips it.
    /// </summary>
    public IEnumerator EndDash(Vector3 position, float duration, int birdFacingEnd) {
        flying = false;
        StopAllCoroutines();
        face.SetActive(false);
        dashing = true;
        cinematicRunning = true;
        spriteRenderer.sprite = birdDash;

        var moving = GetComponent<Interpolation>();
        moving.enabled = false;
        GoKitLite.instance.positionTo(transform, duration, position, false).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Sinusoidal.EaseInOut);
        yield return new WaitForSeconds(duration);
        dashing = false;
        face.SetActive(true);
        if (birdFacingEnd < 0) {
            SetFlipped(false);
        }
        else {
            SetFlipped(true);
        }
    }

    public delegate void DashListener(GameObject target, Vector2 direction);

    public void Dash(GameObject balloon, bool correct, DashListener listener, float delay = 0) {
        // Only clears the flying flag; the routine swaps the sprite and face itself.
        Flying = false;
        StartCoroutine(DashRoutine(balloon, correct, listener, delay));
    }

    private IEnumerator DashRoutine(GameObject balloon, bool correct, DashListener dashDoneListener, float delay) {
        if (balloon == null)
            yield break;

        // The direction handed to the listener points from the bird to its previous target and is
        // measured before the delay, not toward the balloon.
        Vector3 direction = targetPosition - this.transform.position;
        direction.z = 0;

        //Note: reading the balloon position with the function, means it is read *after* the delay, so we can continue to move.
        yield return StartCoroutine(DashRoutine(() => { return balloon.transform.position; }, delay));

        // The balloon can be destroyed during the dash. Unity's null comparison then reports it as
        // null, and the listener is not called.
        if (balloon == null)
            yield break;
        
        if (dashDoneListener != null) {
            dashDoneListener((GameObject) balloon, (Vector2)direction);
        }

        if (correct) {
            Flying = true;
        }
        else {
            // On a wrong answer, the sprite child's accumulated bob offset is cleared. The bird
            // then bounces up to dazedBounceDistance sideways and only upward, straightens halfway
            // through dazedAfterWrong, and resumes flying at the end.
            face.SetActive(true);
            this.transform.FindChild("Sprite").localPosition = Vector3.zero;
            GetComponent<Interpolation>().SmoothStep(transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, 1f), 0) * dazedBounceDistance, dazedAfterWrong / 2);
            yield return new WaitForSeconds(dazedAfterWrong / 2);
            ResetRotation();
            yield return new WaitForSeconds(dazedAfterWrong / 2);
            Flying = true;
            wrongAnswerAnimationOn = false;
        }
    }
    
    /// <summary>
    /// Shared by Dash and LeeroyJenkins. The position is read only after the delay. The reached
    /// point becomes the new idle position, so later flight circles around it. z is taken from the
    /// bird so the move stays in its own depth plane.
    /// </summary>
    private IEnumerator DashRoutine(Func<Vector3> positionReader, float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        face.SetActive(false);
        spriteRenderer.sprite = birdDash;
        targetPosition = positionReader.Invoke();
        birdIdlePosition = targetPosition;
        targetPosition.z = transform.position.z;
        dashing = true;
        GetComponent<Interpolation>().SmoothStep(targetPosition, dashTime);

        yield return new WaitForSeconds(dashTime);

        face.SetActive(true);
        dashing = false;
    }

    public IEnumerator WrongAnswerAnimation() {
        GetComponent<Interpolation>().Lerp(transform.position, dazedAfterWrong);
        // dazedTimeLeft drives Update's spin-then-blink phases, which only run while
        // cinematicRunning is false.
        dazedTimeLeft = dazedAfterWrong;

        wrongAnswerAnimationOn = true;
        spriteRenderer.sprite = birdAnimation[0];
        yield return new WaitForSeconds(dazedAfterWrong);
        ResetRotation();
        wrongAnswerAnimationOn = false;
    }

    private void ResetRotation() {
        // Removes the daze spin but keeps the current facing, since the flipped state is a
        // 180-degree turn about y.
        transform.rotation = (Quaternion.Euler(new Vector3(0, flipped ? 180 : 0, 0)));
    }

    public void CinematicStateChange() {
        cinematicRunning = !cinematicRunning;
    }

    public void SetCinematicState(bool running) {
        cinematicRunning = running;
    }

    private IEnumerator BirdChirping() {
        // Runs until the object is disabled or EndDash stops all coroutines, waiting a random time
        // between the min and max before each next chirp.
        while (true) {
            ChirpOnce();
            float timeUntilNext = UnityEngine.Random.Range(minTimeBeforeChirp, maxTimeBeforeChirp);
            yield return new WaitForSeconds(timeUntilNext);
        }
    }

    internal void ChirpOnce() {
        // The integer Random.Range excludes its upper bound, so the index lies in 0 to Length-1.
        // No chirp is started while the sound engine reports it is already playing.
        var chirpIndex = UnityEngine.Random.Range(0, chirps.Length);
        if (!QuateVia.sound.SoundEngine.Instance.IsPlaying())
            QuateVia.sound.SoundEngine.Instance.Play(chirps[chirpIndex], 0.25f);
    }

    public IEnumerator LeeroyJenkins() {
        var moving = GetComponent<Interpolation>();
        // The viewport point (0.3, 0.6) is converted once here, so the dash target does not follow
        // the camera during the half-second delay.
        var screenCenter = Camera.main.ViewportToWorldPoint(new Vector3(0.3f, 0.6f, transform.position.z));

        yield return StartCoroutine(DashRoutine(() => { return screenCenter; }, 0.5f));
        constantFacingUpdate = false;
        // After arriving, the bird turns around and stops flying and Interpolation movement for
        // about two seconds. It chirps and shows the exclamation mark, then flies again.
        SetFlipped(!flipped);
        Flying = false;
        moving.enabled = false;

        yield return new WaitForSeconds(0.5f);

        ChirpOnce();
        ShowExclamationMark();

        yield return new WaitForSeconds(1.5f);

        Flying = true;
        moving.enabled = true;
    }

    private void ShowExclamationMark() {
        var exclamation = Instantiate(exclamationPrefab);
        exclamation.transform.SetParent(this.transform, false);
        // Parented without keeping its world position, then raised by half the vertical extent
        // GetBounds reports and offset by -0.5 in z.
        exclamation.transform.localPosition = new Vector3(0, exclamation.GetBounds().extents.y * 0.5f, -0.5f);
    }

    private void LateUpdate() {
        // Each frame adds sin(15t)*0.15*dt, so the summed offset is about -0.01*cos(15t). That is
        // a bob of roughly 0.01 units at about 2.4 cycles per second, applied to the sprite child
        // only.
        float bounce = 15f;
        float dist = 0.15f * Time.deltaTime;
        
        if (flying) {
            spriteRenderer.transform.position += Vector3.up * Mathf.Sin(Time.time * bounce) * dist;
        }
    }
}
