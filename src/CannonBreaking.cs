/*
 * Breaks the cannon apart in one call: it frees the rope from the cannon joint, then plays the
 * falling-apart animation, the breaking sound and the particle effect.
 */
using QuateVia.sound;
using UnityEngine;

public class CannonBreaking : MonoBehaviour
{
  private const string cannonFallingApartAnimationName = "Cannon Falling Apart";

  public CannonFiringRope rope;

  public AudioClip breakingSound;
  public ParticleSystem particleEffect;

  public void FallApart()
  {
    this.rope.DetachFromCannon();
    this.GetComponent<Animation>().Play(CannonBreaking.cannonFallingApartAnimationName);
    SoundEngine.Instance.Play(this.breakingSound);
    this.particleEffect.Play();
  }
}
