/*
 * Animates a star that flies in from a screen edge to a target, then bursts, with an optional
 * explosion later. Shoot picks a start on the left, top or right viewport edge and tweens to the
 * target in 0.5 s. On completion, Burst notifies the flying observers and plays the burst and
 * twinkle particles. Explode hides the halo and mesh and plays the explosion particles. Each
 * particle monitor reports to HandleAnimationFinishing, which recomputes the busy flag and
 * forwards burst or explosion completions to the matching events.
 */
using UnityEngine;

public class ShootingStar : MonoBehaviour {

    /// <summary>
    /// Its y also bounds the side start heights in Shoot, where it is compared with viewport
    /// coordinates.
    /// </summary>
    public Vector3 targetPosition;

    private ParticleAnimationMonitor burstEffect;

    private ParticleAnimationMonitor twinkleEffect;

    private ParticleAnimationMonitor explosionEffect;

    private Vector3 direction;

    public delegate void StarAnimationFinishedHandler(ShootingStar star);

    public event StarAnimationFinishedHandler BurstAnimationFinishedObservers;
    public event StarAnimationFinishedHandler ExplosionAnimationFinishedObservers;
    public event StarAnimationFinishedHandler FlyingAnimationFinishedObservers;

    private bool playing = false;
    public bool IsAnimating {
        get { return playing; }
    }

    /// <summary>
    /// Child objects with these exact names must exist, each with a ParticleAnimationMonitor; all
    /// three report to the same handler.
    /// </summary>
    void Awake() {
        burstEffect = transform.Find("Star Burst").GetComponent<ParticleAnimationMonitor>();
        burstEffect.AnimationFinishedObservers += HandleAnimationFinishing;

        twinkleEffect = transform.Find("Star Twinkle").GetComponent<ParticleAnimationMonitor>();
        twinkleEffect.AnimationFinishedObservers += HandleAnimationFinishing;

        explosionEffect = transform.Find("Star Explosion").GetComponent<ParticleAnimationMonitor>();
        explosionEffect.AnimationFinishedObservers += HandleAnimationFinishing;
    }

    public void Shoot(Vector3 targetPosition) {
        this.targetPosition = targetPosition;
        Shoot();
    }

    public void Shoot() {
        Vector3 startViewport = Vector3.zero;
        // The switch handles 0 as left edge, 1 as top and 2 as right.
        int leftRightTop = RandRange.RandInt(0, 3);
        // A top start lies anywhere from 0 to 1 across; side starts lie in the upper half.
        float pos = RandRange.RandFloat(leftRightTop == 1 ? 0 : 0.5f, 1f);
        switch (leftRightTop) {
            case 0:
                // Side starts stay at least 0.1 above the target's y, capped at 1; target y 0.7
                // with pos 0.6 yields 0.8.
                startViewport = new Vector3(0, Mathf.Clamp(pos, targetPosition.y + 0.1f, 1f), Camera.main.nearClipPlane);
                break;

            case 1:
                startViewport = new Vector3(pos, 1, Camera.main.nearClipPlane);
                break;
            case 2:
                startViewport = new Vector3(1, Mathf.Clamp(pos, targetPosition.y + 0.1f, 1f), Camera.main.nearClipPlane);
                break;

            default:
                break;
        }

        Vector3 startPosition = Camera.main.ViewportToWorldPoint(startViewport);
        // Depth is taken from the target, so the flight stays in the target's plane.
        startPosition.z = targetPosition.z;
        this.transform.position = startPosition;
        // Stored so Burst can aim the burst particles along the flight.
        this.direction = (targetPosition - startPosition).normalized;

        Prime31.GoKitLite.GoKitLite.Tween tween = Prime31.GoKitLite.GoKitLite.instance.positionTo(transform, 0.5f, targetPosition).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone);
        tween.setCompletionHandler((obj) => {
            Burst();
        }
        );
        // Busy from launch; Burst keeps it set and the particle handler later recomputes it.
        playing = true;
    }

    private void Burst() {
        if (FlyingAnimationFinishedObservers != null) {
            FlyingAnimationFinishedObservers(this);
        }

        // With no burst effect, the flying event still fires but no particles play.
        if (this.burstEffect == null) {
            return;
        }

        this.burstEffect.transform.forward = this.direction;

        this.burstEffect.MonitoredPlay();
        this.twinkleEffect.MonitoredPlay();

        playing = true;
    }

    /// <summary>
    /// The halo is looked up by type name and is disabled only if it is a Behaviour.
    /// </summary>
    public void Explode() {
        Component halo = this.gameObject.GetComponent("Halo");
        if (halo != null && halo is Behaviour) {
            ((Behaviour)halo).enabled = false;
        }

        MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer != null) {
            meshRenderer.enabled = false;
        }

        if (this.explosionEffect != null) {
            this.explosionEffect.MonitoredPlay();
        }

        playing = true;
    }

    private void HandleAnimationFinishing(ParticleAnimationMonitor effect) {
        // Busy only while the explosion or burst particles still play; a twinkle completion also
        // recomputes this flag but is otherwise ignored.
        playing = this.explosionEffect.IsPlaying || this.burstEffect.IsPlaying;

        if (effect == this.explosionEffect) {
            if (ExplosionAnimationFinishedObservers != null) {
                ExplosionAnimationFinishedObservers(this);
            }
        } else if (effect == this.burstEffect && BurstAnimationFinishedObservers != null) {
            BurstAnimationFinishedObservers(this);
        }
    }
}
