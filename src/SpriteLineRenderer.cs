using UnityEngine;

/// <summary>
/// Draws a line (e.g. a balloon's rope) by stretching the sprite of this object from its position to endPoint.
/// The sprite is laid along its local up axis from its pivot, so the pivot sits at the start of the line.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteLineRenderer : MonoBehaviour
{
    public Vector3 endPoint;

    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        Vector3 line = endPoint - transform.position;
        // Z is dropped so the line stays in the XY plane.
        line.z = 0;

        float angle = Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg;
        // Atan2 measures from the x axis while the sprite runs along local up, hence minus 90; an
        // end point straight above gives rotation 0.
        transform.rotation = Quaternion.Euler(0, 0, angle - 90);

        float spriteLength = spriteRenderer.sprite.bounds.size.y;
        float parentScale = transform.parent != null ? transform.parent.lossyScale.y : 1f;
        Vector3 scale = transform.localScale;
        // Stretches the sprite to the distance, e.g. sprite 2 units, parent scale 0.5, distance 3
        // gives 3 / (2 * 0.5) = 3. Only the parent's y scale is taken into account.
        scale.y = line.magnitude / (spriteLength * parentScale);
        transform.localScale = scale;
    }
}
