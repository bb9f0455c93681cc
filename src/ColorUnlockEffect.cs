/*
 * Plays a one-shot unlock animation in the color set through the Color property. A sound plays,
 * then particles and tinted sprites zoom in, fly to the avatar button and shrink, and finally the
 * object destroys itself. The stored coroutine and tween ids let OnDestroy cancel whatever is
 * still running.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia;
using QuateVia.sound;

/**
 * A rewarding effect that is shown when a color is unlocked.
 */
[RequireComponent(typeof(ParticleSystem), typeof(Renderer))]
[SelectionBase]
public class ColorUnlockEffect : MonoBehaviour
{
    // A list of sprites that receive the relevant color that was unlocked
    public SpriteRenderer[] coloredSprites;

    public AudioClip unlockSound;

    private UnityEngine.Color color;
    private IEnumerator effectRoutine;
    /// <summary>
    /// tweenId1 is reused for the move tween once the first zoom has finished.
    /// </summary>
    private int tweenId1, tweenId2;

    /**
     * Set the color of the effect
     **/
    public Color Color
    {
        get { return color; }

        set
        {
            color = value;

            for (var i = 0; i < coloredSprites.Length; i++)
            {
                coloredSprites[i].color = color;
            }
        }
    }

    private void Start()
    {
        // Color must be set before Start, since the coroutine copies it into the particle start
        // color before its first yield.
        effectRoutine = EffectRoutine();
        StartCoroutine(effectRoutine);
    }

    private void OnDestroy()
    {
        if (effectRoutine != null)
        {
            StopCoroutine(effectRoutine);
        }
        
        // Stops the tweens so they do not keep animating this destroyed transform, and skips that
        // if GoKitLite is already gone.
        if (GoKitLite.instance)
        {
            GoKitLite.instance.stopTween(tweenId1);
            GoKitLite.instance.stopTween(tweenId2);
        }
    }

    private IEnumerator EffectRoutine()
    {
        if (unlockSound)
        {
            SoundEngine.Instance.Play(unlockSound);
        }

        var parts = GetComponent<ParticleSystem>();
        var partRender = GetComponent<ParticleSystemRenderer>();
        var spriteRender = GetComponent<Renderer>();
        partRender.sortingLayerID = spriteRender.sortingLayerID;
        // Same sorting layer as the sprite, two orders lower, so particles draw behind it.
        partRender.sortingOrder = spriteRender.sortingOrder - 2;
        parts.startColor = Color;

        // Zoom from small to large
        var zeroScale = new UnityEngine.Vector3(0.01f, 0.01f, 0.01f);
        var tween = GoKitLite.instance.scaleFrom(transform, 0.75f, zeroScale)
            .setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);
        tweenId1 = tween.getId();

        // Waits past the 0.75 s zoom, so the flight starts only after it ends.
        yield return new WaitForSeconds(1f);

        // Now move towards the avatar
        var avatarButton = GameObject.Find("AvatarButton");

        if (avatarButton)
        {
            tween = GoKitLite.instance.positionTo(transform, 0.5f, avatarButton.transform.position)
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            tweenId1 = tween.getId();
        }

        // At the same time start zooming towards the origin
        tween = GoKitLite.instance.scaleTo(transform, 0.5f, zeroScale)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        tweenId2 = tween.getId();

        // The 0.75 s wait outlasts both 0.5 s tweens before the object is destroyed.
        yield return new WaitForSeconds(0.75f);

        Destroy(gameObject);
    }
}
