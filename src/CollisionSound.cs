/*
 * Plays the assigned clip through SoundEngine whenever a collision starts, if a clip is set.
 */
using QuateVia.sound;
using UnityEngine;

public class CollisionSound : MonoBehaviour
{
  public AudioClip sound;

  void OnCollisionEnter(Collision c)
  {
    if (this.sound != null)
    {
      SoundEngine.Instance.Play(this.sound);
    }
  }
}
