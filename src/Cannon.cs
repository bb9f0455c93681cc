/*
 * Drives a cannon through two coroutine jobs, aiming and firing. Each job is guarded by its
 * Coroutine field, so a second request made while one is running is logged and ignored. Aiming
 * tweens the tube's pitch, the carriage's yaw and both wheels toward a target while drag effects
 * play. Firing waits for any aim, aims at the target's centre and yanks the rope. A quarter second
 * later it either plays a misfire or plays the firing effects and launches a projectile from the
 * child Shooter, optionally tied to a balloon's hit handler.
 */
using System;
using System.Collections;

using UnityEngine;

using QuateVia;
using QuateVia.sound;

using Prime31.GoKitLite;

public class Cannon : MonoBehaviour
{
  private const string tubeAngleTweenName = "tube_angle_rotation";
  private const string carriageAngleTweenName = "carriage_angle_rotation";

  public AudioClip firingSound;

  public GameObject cannonCarriage;
  public GameObject cannonTube;

  public GameObject wheelRight;
  public GameObject wheelLeft;

  public CannonFiringRope rope;

  public ParticleSystem firingFailParticleEffect;
  public AudioClip firingFailAudioClip;

  public bool manualAiming = true;

  ParticleSystem dragEffectTail;
  ParticleSystem dragEffectRightWheel;
  ParticleSystem dragEffectLeftWheel;
  ParticleSystem dragDustCloud;

  GameObject carriage;

  Shooter shooter;

  Coroutine firingRoutine;
  Coroutine aimingRoutine;

  float _verticalAimingAngle;

  public float ShootingVelocity 
  { 
    get { return this.shooter.shootingVelocity; }
    set { this.shooter.shootingVelocity = value; }
  }

  public bool IsStillFiring
  {
    get { return this.firingRoutine != null; }
  }

  public bool IsStillAiming
  {
    get { return this.aimingRoutine != null; }
  }

  /// <summary>
  /// Holds the pitch in degrees and writes its negation to the tube's x Euler angle. The aiming
  /// tween sets this property by its name as a string, so renaming it breaks aiming. Changes
  /// smaller than Mathf.Epsilon are ignored.
  /// </summary>
  public float VerticalAimingAngle
  {
    get { return this._verticalAimingAngle; }
    set
    {
      if (Mathf.Abs(_verticalAimingAngle - value) < Mathf.Epsilon)
      {
        return;
      }

      _verticalAimingAngle = value;

      var eulerAngles = this.cannonTube.transform.eulerAngles;
      eulerAngles.x = -value;
      this.cannonTube.transform.eulerAngles = eulerAngles;
    }
  }

  void Awake()
  {
    if (this.cannonCarriage == null)
    {
      this.cannonCarriage = this.transform.FindChild("Carriage").gameObject;
    }

    if (this.cannonTube == null)
    {
      this.cannonTube = this.cannonCarriage.transform.FindChild("Cannon Tube").gameObject;
    }

    if (this.wheelRight == null)
    {
      this.wheelRight = this.transform.FindChild("Right Wheel").gameObject;
    }

    if (this.wheelLeft == null)
    {
      this.wheelLeft = this.transform.FindChild("Left Wheel").gameObject;
    }

    if (this.dragEffectTail == null)
    {
      this.dragEffectTail = this.transform.FindChild("Drag Effect Tail").GetComponent<ParticleSystem>();
    }

    if (this.dragEffectRightWheel == null)
    {
      this.dragEffectRightWheel = this.transform.FindChild("Drag Effect Right Wheel").GetComponent<ParticleSystem>();
    }

    if (this.dragEffectLeftWheel == null)
    {
      this.dragEffectLeftWheel = this.transform.FindChild("Drag Effect Left Wheel").GetComponent<ParticleSystem>();
    }

    if (this.dragDustCloud == null)
    {
      this.dragDustCloud = this.dragEffectTail.transform.FindChild("Drag Dust Cloud").GetComponent<ParticleSystem>();
    }

    this.shooter = this.GetComponentInChildren<Shooter>();

    // Awake must run before aiming, because the yaw tween rotates carriage, the object that Wrap
    // returns here.
    this.carriage = this.gameObject.Wrap(this.name + " Wrapper");
    this.wheelLeft.Wrap();
    this.wheelRight.Wrap();
  }

  IEnumerator InternalAimAt(Vector3 targetPosition)
  {
    yield return this.StartCoroutine(this.AimTowards(targetPosition, 0.5f));

    // Clearing the handle only after the aim completes is what ends IsStillAiming and unblocks
    // InternalAimAndFire.
    this.aimingRoutine = null;
  }

  void OnDestroy()
  {
    // Stops every GoKitLite tween, not only this cannon's, unless Game.Exited is set.
    if (!Game.Exited)
    {
      GoKitLite.instance.stopAllTweens();
    }
  }

  IEnumerator AimTowards(Vector3 targetPosition, float rotationDuration)
  {
    var direction = Vector3.Normalize(targetPosition - this.cannonTube.transform.position);

    // Estimates the muzzle point as the shooter's relativeShootingPoint length, scaled by its
    // world z scale, measured out from the tube along the aim direction.
    var shootingPosition = (direction * 
      this.shooter.relativeShootingPoint.magnitude *
      this.shooter.transform.lossyScale.z) +
      this.cannonTube.transform.position;

    // The result is in radians and is converted for the tween. An infinite or NaN result fails the
    // check below, so the pitch stays as it is while the yaw still turns.
    var verticalAimingAngle = Shooter.ShootingAngle(
      shootingPosition,
      targetPosition,
      this.shooter.shootingVelocity,
      this.shooter.directFire);

    // Yaw is the angle between the direction and its copy with x removed, signed by x; e.g. a
    // level direction (0.707, 0, 0.707) gives +45. It is then clamped to ±90.
    var horizontalAimingAngle = Vector3.Angle(
      direction, new Vector3(0, direction.y, direction.z)) *
        (direction.x <= 0 ? -1 : 1);

    var horizontalAimingAngleClamped = Mathf.Clamp(horizontalAimingAngle, -90, 90);

    if (verticalAimingAngle < float.PositiveInfinity && verticalAimingAngle > float.NegativeInfinity)
    {
      GoKitLite.instance.propertyTween(
        new FloatTweenProperty(
        this, "VerticalAimingAngle", verticalAimingAngle * Mathf.Rad2Deg, false),
        rotationDuration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
    }

    const bool local = false;

    var tweenCarriage = GoKitLite.instance.localRotationTo(
      this.carriage.transform,
      rotationDuration,
      new Vector3(0, horizontalAimingAngleClamped, 0),
      local)
      .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

    // The wheels turn about x by the yaw angle in opposite senses, over the same duration as the
    // carriage.
    var tweenWheelLeft = GoKitLite.instance.localRotationTo(
      this.wheelLeft.transform,
      rotationDuration,
      new Vector3(horizontalAimingAngleClamped, 0, 0),
      local)
      .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

    var tweenWheelRight = GoKitLite.instance.localRotationTo(
      this.wheelRight.transform,
      rotationDuration,
      new Vector3(-horizontalAimingAngleClamped, 0, 0),
      local)
      .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();

    this.dragEffectTail.Play();
    this.dragEffectRightWheel.Play();
    this.dragEffectLeftWheel.Play();

    // Polls each frame until the three rotation tweens end. The pitch tween is not waited on, but
    // it has the same duration.
    while (GoKitLite.instance.isTweenActive(tweenCarriage) ||
      GoKitLite.instance.isTweenActive(tweenWheelLeft) ||
      GoKitLite.instance.isTweenActive(tweenWheelRight))
    {
      yield return null;
    }

    this.dragEffectTail.Stop();
    this.dragEffectRightWheel.Stop();
    this.dragEffectLeftWheel.Stop();
  }

  public void AimAt(Vector3 targetPosition)
  {
    if (this.IsStillAiming)
    {
      Debug.LogWarning("The cannon is still aiming.");
      return;
    }

    this.aimingRoutine = this.StartCoroutine(this.InternalAimAt(targetPosition));
  }

  public void FireAt(Shooter.ShootingArea target, HotAirBalloon balloon, bool fail = false)
  {
    if (this.IsStillFiring)
    {
      Debug.LogWarning("The cannon is still firing.");
      return;
    }

    this.firingRoutine = this.StartCoroutine(this.InternalAimAndFire(target, balloon, fail));
  }

  public void FireAt(Vector3 targetPosition, HotAirBalloon balloon)
  {
    var shootingArea = new Shooter.ShootingArea(targetPosition, 0, 0);
    this.FireAt(shootingArea, balloon, false);
  }


  IEnumerator InternalAimAndFire(Shooter.ShootingArea target, HotAirBalloon balloon, bool fail)
  {
    // Waits out any aim that is already running, since AimAt would otherwise reject the new
    // target.
    while (this.IsStillAiming)
    {
      yield return null;
    }

    this.AimAt(target.Center);

    while (this.IsStillAiming)
    {
      yield return null;
    }

    this.rope.Yank();

    yield return new WaitForSeconds(0.25f);

    if (fail)
    {
      SoundEngine.Instance.Play(this.firingFailAudioClip);
      this.firingFailParticleEffect.Play();
    }
    else
    {
      this.GetComponent<Animation>().Play("Firing Cannon");

      var smokeRingEffect = this.cannonTube.transform.Find("Smoke Ring Effect").GetComponent<ParticleSystem>();
      var fireEffect = this.cannonTube.transform.Find("Fire Effect").GetComponent<ParticleSystem>();
      var dustPuffEffect = this.transform.Find("Dust Puff Effect").GetComponent<ParticleSystem>();

      smokeRingEffect.Play();
      fireEffect.Play();
      dustPuffEffect.Play();

      // This lifetime stays set on the dust cloud for later drag effects too.
      this.dragDustCloud.startLifetime = 2;
      this.dragEffectTail.Emit(4);

      SoundEngine.Instance.Play(this.firingSound);

      var projectile = this.shooter.Shoot(target);

      if (balloon != null)
      {
        // Assigning replaces any listener the projectile already had, so the balloon is notified
        // when the flight ends.
        projectile.GetComponent<BaseProjectile>().ProjectileFlightFinishedListener = () =>
        {
          balloon.HandleCannonBallHit();
        };
      }

      // The projectile is destroyed three seconds after firing, whether or not its flight has
      // finished.
      Destroy(projectile.gameObject, 3);
    }

    // Cleared only after a full run, so IsStillFiring stays true through the delay and the
    // misfire.
    this.firingRoutine = null;
  }
}
