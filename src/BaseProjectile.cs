/*
 * Base for projectiles that fly from a start point to an end point over a set duration.
 * ShootProjectile stores the flight and enables the component. Update then moves the projectile
 * along a straight line plus a curve-driven height offset. On arrival the flight stops and
 * FlightFinished calls ProjectileFlightFinishedListener; subclasses extend FlightFinished.
 */
using UnityEngine;

using QuateVia;

public abstract class BaseProjectile : MonoBehaviour
{
  protected AnimationCurve trajectory;
  protected float trajectoryHeightMultiplier;

  protected float flightDuration;
  protected float time;

  protected Vector3 startPos;
  protected Vector3 endPos;

  public bool IsFlying { get; private set; }

  public DefaultDelegate ProjectileFlightFinishedListener;

  public virtual void ShootProjectile(Vector3 startPos,
    Vector3 endPos,
    float flightDuration,
    AnimationCurve trajectory,
    float trajectoryHeightMul,
    bool adjustForElevation)
  {
    this.startPos = startPos;
    this.endPos = endPos;
    this.flightDuration = flightDuration;
    this.trajectory = trajectory;
    this.trajectoryHeightMultiplier = trajectoryHeightMul;

    this.time = 0.0f;

    this.IsFlying = true;
    this.enabled = true;

    // Scales by the rise to the target over 2.5 units, clamped to 0..1; e.g. a rise of 1.25 halves
    // the duration and multiplies the arc height by 0.5^1.5, about 0.35. A target at or below the
    // start zeroes both.
    if (adjustForElevation)
    {
      var deltaY = (endPos - startPos).y;
      var distanceFactor = Mathf.Clamp01(deltaY / 2.5f);

      this.trajectoryHeightMultiplier *= Mathf.Pow(distanceFactor, 1.5f);
      this.flightDuration *= distanceFactor;
    }
  }

  protected virtual void FollowTrajectory()
  {
    this.time += Time.deltaTime;

    // The final frame is clamped to the full duration, stops the flight and reports the landing,
    // then still places the projectile at the end point.
    if (this.time > this.flightDuration)
    {
      this.time = this.flightDuration;
      this.StopFlight();

      this.FlightFinished();
    }

    var timeFraction = this.flightDuration > 0.0f ? this.time / this.flightDuration : 1.0f;
    var currentPos = this.startPos + ((this.endPos - this.startPos) * timeFraction);

    if (this.trajectory != null)
    {
      currentPos.y += this.trajectory.Evaluate(timeFraction) * this.trajectoryHeightMultiplier;
    }

    this.transform.position = currentPos;
  }

  public void StopFlight()
  {
    this.IsFlying = false;
    this.enabled = false;
  }

  protected virtual void FlightFinished()
  {
    if (this.ProjectileFlightFinishedListener != null)
    {
      this.ProjectileFlightFinishedListener();
    }
  }

  protected virtual void Update()
  {
    if (this.IsFlying)
    {
      this.FollowTrajectory();
    }
  }
}
