/*
 * Accepts UI hits only inside the circle whose diameter is the rect's width, so corner clicks are
 * ignored by this element.
 */
using UnityEngine;

public class CircleButton : MonoBehaviour, ICanvasRaycastFilter
{
    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = (RectTransform)transform;
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector2 pointerPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out pointerPos);

        Rect r = rectTransform.rect;

        Vector2 pivotShift = rectTransform.pivot - new Vector2(0.5f, 0.5f);
        Vector2 adjustedCenter = Vector2.Scale(r.size, pivotShift);
        // Shifting by size × (pivot − 0.5) moves the origin to the rect centre. With pivot (0,0)
        // and size 100, point (50,50) becomes (0,0).
        Vector2 rel = pointerPos + adjustedCenter;

        float radius = r.width * 0.5f;
        // Squared radius (50 → 2500) is compared with sqrMagnitude, so no square root is taken.
        radius *= radius;

        if (rel.sqrMagnitude <= radius)
        {
            return true;
        }

        return false;
    }

    [System.Obsolete("Use ClickSounds.PlayClickSound instead")]
    public void ClickSound()
    {
        QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
    }
}
