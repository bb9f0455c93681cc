/*
 * Pops a balloon by hiding its renderer and playing a tinted particle burst at its position;
 * ResetExploder shows the balloon again. Effects come from a static ring of four that all
 * exploders share, filled lazily from the calling exploder's prefab. Each effect is parented under
 * this exploder's poolGroup, which defaults to one shared "Balloon Explosion Pool" object.
 */
using UnityEngine;

public class BalloonExploder : MonoBehaviour 
{
  private const string POOL_GROUP_NAME = "Balloon Explosion Pool";
  private const int EXPLOSION_EFFECT_POOL_SIZE = 4;

  private static Transform defaultPoolGroup = null;

  private static ParticleSystem[] explosionEffectPool;
  private static int explosionEffectPoolIndex = 0;

  public Transform poolGroup;

  public Renderer balloonRenderer;
  public ParticleSystem explosionEffectPrefab;

  void Awake()
  {
    if (BalloonExploder.explosionEffectPool == null)
    {
      BalloonExploder.explosionEffectPool = new ParticleSystem[BalloonExploder.EXPLOSION_EFFECT_POOL_SIZE];
    }

    if (BalloonExploder.defaultPoolGroup == null)
    {
      BalloonExploder.defaultPoolGroup = new GameObject(BalloonExploder.POOL_GROUP_NAME).transform;
    }

    if (this.poolGroup == null)
    {
      this.poolGroup = BalloonExploder.defaultPoolGroup;
    }
  }

  ParticleSystem GetFromPool()
  {
    var effect = BalloonExploder.explosionEffectPool[BalloonExploder.explosionEffectPoolIndex];

    // An empty slot is filled once and later visits return the same instance, so the fifth
    // explosion reuses the first effect; Explode clears it before replaying.
    if (effect == null)
    {
      effect = GameObject.Instantiate(this.explosionEffectPrefab) as ParticleSystem;
      BalloonExploder.explosionEffectPool[BalloonExploder.explosionEffectPoolIndex] = effect;
    }

    BalloonExploder.explosionEffectPoolIndex = (BalloonExploder.explosionEffectPoolIndex + 1) % 
      BalloonExploder.explosionEffectPool.Length;

    return effect;
  }

  public void ResetExploder()
  {
    this.balloonRenderer.enabled = true;
  }

  public void Explode(Color particleTint)
  {
    var explosionEffect = GetFromPool();
    explosionEffect.Clear();

    var randomMeshColor = this.transform.parent.GetComponentInChildren<RandomMeshColor>();

    if (randomMeshColor != null)
    {
      // The balloon colour is darkened to 75% per channel, or white is used without a
      // RandomMeshColor, and the result is then multiplied by particleTint; e.g. (1, 0.8, 0.4)
      // becomes (0.75, 0.6, 0.3) and stays so under a white tint.
      Color balloonColor = randomMeshColor.color32; 
      var darkerColor = new Color(balloonColor.r * 0.75f, balloonColor.g * 0.75f, balloonColor.b * 0.75f);
      explosionEffect.startColor = darkerColor;
    }
    else
    {
      explosionEffect.startColor = Color.white;
    }

    explosionEffect.startColor *= particleTint;

    if (this.poolGroup != null)
    {
      explosionEffect.transform.parent = this.poolGroup;
    }

    explosionEffect.transform.position = this.transform.position;

    explosionEffect.gameObject.SetActive(false);
    explosionEffect.transform.position = explosionEffect.transform.position;
    explosionEffect.gameObject.SetActive(true);

    explosionEffect.Play();

    this.balloonRenderer.enabled = false;
  }
}
