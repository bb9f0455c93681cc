using UnityEngine;
using Prime31.GoKitLite;
using UnityEngine.UI;

/**
 * Rewarding color unlock effect.
 */
[SelectionBase]
public class ColorUnlockEffectUGUI : MonoBehaviour
{
    // A list of sprites that receive the relevant color that was unlocked
    public Image[] coloredImages;

    private UnityEngine.Color color = UnityEngine.Color.white;

    public AudioClip unlockSound;

    private int tweenId1, tweenId2; // Store tween ids so we can cancel a tween on destruction

    private Vector3 zeroScale;
    private Canvas canvas;
    private RectTransform panel;

    private Camera guiCamera;

    /**
     * Set the color of the effect
     **/
    public Color Color
    {
        get { return color; }

        set
        {
            color = value;

            for (var i = 0; i < coloredImages.Length; i++)
            {
                coloredImages[i].color = color;
            }
        }
    }

    private void Start()
    {
        canvas = GetComponent<Canvas>();
        panel = (RectTransform)transform.GetChild(0);

        // Set the same canvas as used by the components that were animated 
        guiCamera = QuateVia.Game.GetGUICamera();

        if (guiCamera != null)
        {
            canvas.worldCamera = guiCamera;
        }
        else
        {
            // Fallback to using screen space
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        // A thousandth of the panel's scale, so a scale of 1 becomes 0.001.
        zeroScale = panel.transform.localScale * 0.001f;

        StartEffect();
    }

    private void OnDestroy()
    {
        // Skips stopping when the tween instance is missing or already destroyed.
        if (GoKitLite.instance)
        {
            GoKitLite.instance.stopTween(tweenId1);
            GoKitLite.instance.stopTween(tweenId2);
        }
    }

    private void StartEffect()
    {
        if (unlockSound)
        {
            QuateVia.sound.SoundEngine.Instance.Play(unlockSound);
        }

        // scaleFrom starts at the tiny scale and grows back to the panel's current scale over
        // 0.75s.
        var tween = GoKitLite.instance.scaleFrom(panel, 0.75f, zeroScale)
                 .setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);
        tweenId1 = tween.getId();

        tween.setCompletionHandler(trans =>
        {
            Completed();
        });
    }

    private void Completed()
    {
        var avatarButton = GameObject.Find("AvatarButton");

        Prime31.GoKitLite.GoKitLite.Tween tween;

        if (avatarButton)
        {
            var avatarPos = avatarButton.transform.position;
            avatarPos.z = panel.position.z;
            tween = GoKitLite.instance.positionTo(panel, 0.5f, avatarPos)
                            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            // Overwrites the grow tween's id, which has already completed by this point.
            tweenId1 = tween.getId();
        }

        // At the same time start zooming towards the origin
        tween = GoKitLite.instance.scaleTo(panel, 0.46f, zeroScale)
                        .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        tweenId2 = tween.getId();

        // Destroy the effect after the color has reached the avatar button
        tween.setCompletionHandler(trans =>
        {
            // Destroys the parent, so the effect has to sit under an object that owns the whole
            // effect.
            Destroy(transform.parent.gameObject);
        });
    }
}
