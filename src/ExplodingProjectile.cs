/*
 * A projectile that stops short of its target and, on landing, plays a particle effect from
 * effectPrefab in place before destroying itself. Without a prefab it is destroyed at once.
 */
using UnityEngine;

public class ExplodingProjectile : BaseProjectile
{
  [SerializeField]
  private GameObject effectPrefab;

  [SerializeField]
  private float endPointOffset = 1.0f;

  public override void ShootProjectile(
    Vector3 startPos, 
    Vector3 endPos, 
    float flightDuration, 
    AnimationCurve trajectory, 
    float trajectoryHeightMul, 
    bool adjustForElevation)
  {
    // Pulls the end point back toward the start by endPointOffset; e.g. start (0,0,0), end
    // (0,0,10) and offset 1 give an end of (0,0,9). When the start equals the end, the direction
    // is zero and the end point is unchanged.
    var endPosDiff = (endPos - startPos).normalized;
    endPos -= endPosDiff * this.endPointOffset;

    base.ShootProjectile(
      startPos, 
      endPos, 
      flightDuration, 
      trajectory, 
      trajectoryHeightMul, 
      adjustForElevation);
  }

  protected override void FlightFinished()
  {
    base.FlightFinished();

    this.HandleCollision();
  }

  private void HandleCollision()
  {
    if (this.effectPrefab != null)
    {
      var effect = GameObject.Instantiate(this.effectPrefab) as GameObject;
      effect.transform.parent = this.transform;
      effect.transform.localPosition = Vector3.zero;
      this.GetComponent<Renderer>().enabled = false;

      this.gameObject.SetActive(false);
      this.gameObject.SetActive(true);

      effect.GetComponent<ParticleSystem>().Play();

      // The destroy delay is the effect's start delay plus its particle lifetime, so the burst can
      // finish. The effect is a child, so it is removed together with the projectile.
      GameObject.Destroy(
        this.gameObject,
        effect.GetComponent<ParticleSystem>().startDelay + 
          effect.GetComponent<ParticleSystem>().startLifetime);
    }
    else
    {
      GameObject.Destroy(this.gameObject);
    }
  }
}
