/*
 * Flies a clickable satellite across the upper screen and blows it up when it is clicked. Awake
 * wraps the object, finds its strobe and explosion particles, listens for clicks and hides it.
 * StartFlying shows it and runs a horizontal tween on the wrapper plus an up-then-down tween on
 * the object's local position, giving an arc, after which it hides again. Enabled controls
 * visibility, clickability and the strobe, and switching it off stops all three tweens. Explode
 * hides it, plays particles and sound, and notifies observers once the longer of the two has
 * finished.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.ingame.stargame;

public class Sputnik : MonoBehaviour {
    public AudioClip explosionSound;
    private GameObject wrapper;
    private ParticleSystem explosionAnimation;
    private ParticleSystem strobeAnimation;
    private Renderer _renderer;

    const float flyOverTime = 6f;
    const float flyOverWaitTime = 2f;
    /// <summary>
    /// Each is -1 until Fly records a tween id.
    /// </summary>
    int horizontalFlyingTweenId = -1;
    int verticalUpFlyingTweenId = -1;
    int verticalDownFlyingTweenId = -1;

    public event AnimationFinishedHandler ExplosionObservers;

    public bool IsExploding {
        // Reports false until Awake has found the particle system.
        get { return explosionAnimation != null ? explosionAnimation.isPlaying : false; }
    }

    public bool Enabled {
        get { return this._renderer.enabled; }
        // Hiding also stops every recorded tween, so a click mid-flight halts the path.
        set {
            gameObject.SetClickable(value);

            _renderer.enabled = value;
            strobeAnimation.gameObject.SetActive(value);

            // Tween stopping is skipped when no tween manager instance exists.
            if (!value && Prime31.GoKitLite.GoKitLite.instance != null) {
                Prime31.GoKitLite.GoKitLite.instance.stopTween(verticalUpFlyingTweenId);
                Prime31.GoKitLite.GoKitLite.instance.stopTween(verticalDownFlyingTweenId);
                Prime31.GoKitLite.GoKitLite.instance.stopTween(horizontalFlyingTweenId);
            }
        }
    }

    /// <summary>
    /// Besides Unity calling it on disable, Fly's final tween invokes it by name to hide the
    /// sputnik after each pass.
    /// </summary>
    void OnDisable() {
        // Stop everything
        Enabled = false;
    }

    void Awake() {
        _renderer = GetComponent<Renderer>();

        // Fly moves the wrapper horizontally while tweening this object's local position
        // vertically.
        wrapper = gameObject.Wrap("Sputnik Animation Wrapper");

        strobeAnimation = transform.FindChild("Strobe Light").GetComponent<ParticleSystem>();
        explosionAnimation = transform.FindChild("Explosion Particle").GetComponent<ParticleSystem>();

        gameObject.AddEventListener<MouseClickedEvent>(HandleClickEvent);
        // Starts hidden and unclickable until StartFlying.
        Enabled = false;
    }

    void Explode() {
        Enabled = false;

        // Toggling the object and then calling Stop and Clear restarts the explosion from empty,
        // even if a previous one is still running.
        explosionAnimation.gameObject.SetActive(false);
        explosionAnimation.gameObject.SetActive(true);
        explosionAnimation.Stop();
        explosionAnimation.Clear();
        explosionAnimation.Play();

        QuateVia.sound.SoundEngine.Instance.Play(explosionSound, 1f, 1f);

        // Any pending notice is replaced, so only the latest explosion reports; the delay is the
        // longer of sound and particle lifetime, so 1.5 s and 2 s wait 2 s.
        CancelInvoke("HandleExplosionFinishing");
        Invoke("HandleExplosionFinishing", Mathf.Max(explosionSound.length, explosionAnimation.startLifetime));
    }

    void HandleExplosionFinishing() {
        if (ExplosionObservers != null) {
            ExplosionObservers();
        }
    }

    public void StartFlyingOnce() {
        StartFlying(false);
    }

    /// <summary>
    /// Starts only while hidden, so repeated calls during a flight do nothing.
    /// </summary>
    public void StartFlying(bool loop) {
        if (!Enabled) {
            Enabled = true;
            Fly();
        }
    }

    public void StartFlying() {
        this.StartFlying(true);
    }

    void HandleClickEvent(MouseEvent e) {
        Explode();
    }

    void Fly() {
        if (!Enabled)
            return;
        Vector3 start = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
        Vector3 end = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, Camera.main.nearClipPlane));
        // Starts one object width left of the screen, at a random height 75% to 90% up the view,
        // at the wrapper's depth.
        Vector3 viewStart = new Vector3(start.x - _renderer.bounds.size.x, start.y + (end.y - start.y) * RandRange.RandFloat(0.75f, 0.9f), wrapper.transform.position.z);
        // Ends one width past the right edge at the same height, so it enters and leaves fully off
        // screen.
        Vector3 viewEnd = new Vector3(end.x + _renderer.bounds.size.x, viewStart.y, wrapper.transform.position.z);

        wrapper.transform.position = viewStart;
        this.horizontalFlyingTweenId = Prime31.GoKitLite.GoKitLite.instance.positionTo(wrapper.transform, flyOverTime, viewEnd).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone).getId();

        /* Vertical movement goes in semi circular motion */
        float verticalMovement = 1f;
        // Tweens toward local y = verticalMovement over half the crossing time, easing out; its
        // completion then tweens toward local y = −verticalMovement, easing in, so both halves
        // together match the 6 s horizontal pass.
        Prime31.GoKitLite.GoKitLite.Tween verticalUpTween = Prime31.GoKitLite.GoKitLite.instance.localPositionTo(transform, flyOverTime / 2, new Vector3(0f, (verticalMovement), 0f)).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseOut);
        verticalUpTween.setCompletionHandler((obj) =>
            {
                Prime31.GoKitLite.GoKitLite.Tween verticalDownTween = Prime31.GoKitLite.GoKitLite.instance.localPositionTo(obj, flyOverTime / 2, new Vector3(0, -verticalMovement, 0)).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Quadratic.EaseIn);
                // Stored when created, so switching Enabled off can stop the descent too.
                this.verticalDownFlyingTweenId = verticalDownTween.getId();
                verticalDownTween.setCompletionHandler((obj2) =>
                {
                    /* The Sputnik is supposed to be hidden for a while */
                    Invoke("OnDisable", 0.1f);
                }
                );
            }
        );
        this.verticalUpFlyingTweenId = verticalUpTween.getId();
    }
}
