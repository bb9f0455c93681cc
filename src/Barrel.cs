/*
 * On Awake, finds the child "Spark Effect" particle system, replacing any assigned one.
 */
using UnityEngine;

public class Barrel : MonoBehaviour
{
  public ParticleSystem sparkEffect;

  void Awake()
  {
    this.sparkEffect = this.transform.FindChild("Spark Effect").GetComponent<ParticleSystem>();
  }
}
