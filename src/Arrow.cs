/*
 * An arrow projectile that flies along the base trajectory, turns each frame to face along its
 * path and, on landing, stops its flame, plays the hit sound and a wiggle animation. On wake it
 * plays the bow sound and joins a static ring of the five newest arrows, kept under a shared
 * "Arrows" object.
 */
using QuateVia.sound;
using UnityEngine;

public class Arrow : BaseProjectile
{
  private const string WIGGLE_ANIMATION_NAME = "Arrow Wiggle";

  private const int arrowPoolCount = 5;

  static Arrow[] arrowPool = null;
  static int arrowPoolIndex = 0;

  Vector3 lastPosition;

  public ParticleSystem flamingEffect;

  public AudioClip bowFireSound;
  public AudioClip arrowHitSound;

  void Awake()
  {
    if (this.flamingEffect == null)
    {
      this.flamingEffect = this.transform.FindChild("Fire Effect").GetComponent<ParticleSystem>();
    }

    if (Arrow.arrowPool == null)
    {
      Arrow.arrowPool = new Arrow[Arrow.arrowPoolCount];
    }

    var arrowContainer = GameObject.Find("Arrows");

    if (arrowContainer == null)
    {
      arrowContainer = new GameObject("Arrows");
    }

    this.transform.parent = arrowContainer.transform;

    // When the ring wraps, the arrow in the slot being reused is destroyed after five seconds;
    // e.g. the sixth arrow to wake schedules the first one for removal.
    if (Arrow.arrowPool[Arrow.arrowPoolIndex] != null)
    {
      Destroy(Arrow.arrowPool[Arrow.arrowPoolIndex].gameObject, 5);
    }

    Arrow.arrowPool[Arrow.arrowPoolIndex] = this;
    Arrow.arrowPoolIndex = (Arrow.arrowPoolIndex + 1) % Arrow.arrowPoolCount;

    SoundEngine.Instance.Play(this.bowFireSound);
  }

  public override void ShootProjectile(
    Vector3 startPos,
    Vector3 endPos,
    float flightDuration,
    AnimationCurve trajectory,
    float trajectoryHeightMul,
    bool adjustForElevation)
  {
    base.ShootProjectile(
      startPos,
      endPos,
      flightDuration,
      trajectory,
      trajectoryHeightMul,
      adjustForElevation);

    // Set after the base call so the first Update measures movement from the launch point.
    this.lastPosition = startPos;
  }

  void HandleArrowHit()
  {
    this.flamingEffect.Stop();

    SoundEngine.Instance.Play(this.arrowHitSound);
    this.GetComponent<Animation>().Play(Arrow.WIGGLE_ANIMATION_NAME);
  }

  protected override void Update()
  {
    base.Update();

    if (this.IsFlying)
    {
      var deltaPosition = this.transform.position - lastPosition;

      // Skips frames with no movement, whose normalized vector would be zero; forward is set
      // opposite to the movement direction.
      if (deltaPosition.magnitude > 0.0f)
      {
        this.transform.forward = deltaPosition.normalized * -1;
      }

      this.lastPosition = this.transform.position;
    }
  }

  protected override void FlightFinished()
  {
    base.FlightFinished();

    this.HandleArrowHit();
  }
}
