/*
 * Fades and shrinks a flare sprite according to how directly it faces the camera. Awake caches the
 * starting color and scale and hides the sprite. Start picks a camera, or disables the component
 * if there is none. LateUpdate then derives a lightness each frame and applies it to alpha and
 * scale.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FlareSprite : MonoBehaviour
{
    private SpriteRenderer flareSprite;
    private Transform _transform;
    private Color flareColor;
    private Vector3 scale;
    private Transform mainCamTr;

    private void Awake()
    {
        _transform = transform;
        flareSprite = GetComponent<SpriteRenderer>();
        flareSprite.enabled = false;
        flareColor = flareSprite.color;
        scale = _transform.localScale;
    }

    void Start()
    {
        Camera mainCam = Camera.main;
        if (mainCam == null && Camera.allCamerasCount > 0)
        {
            mainCam = Camera.allCameras[0];
        }
        if (mainCam == null)
        {
            enabled = false;
        }
        else
        {
            mainCamTr = mainCam.transform;
        }
    }

    private void LateUpdate()
    {
        // Negating the dot product gives 1 when the flare faces straight back at the camera and 0
        // at 90 degrees or more.
        float lightness = Mathf.Clamp01(-Vector3.Dot(_transform.forward, mainCamTr.forward));
        // Squaring sharpens the falloff: a dot of -0.5 gives 0.25.
        lightness *= lightness;
        if (lightness < 0.001f)
        {
            flareSprite.enabled = false;
        }
        else
        {
            flareSprite.enabled = true;
            flareSprite.color = new Color(flareColor.r, flareColor.g, flareColor.b, flareColor.a * lightness);
            // Only scale.x is used, so a non-uniform starting scale becomes uniform.
            float curScale = scale.x * lightness;
            _transform.localScale = new Vector3(curScale, curScale, curScale);
        }
    }
}
