using UnityEngine;

public class DropShadow: MonoBehaviour
{
    public Transform target;
    public float fadeAmount = 0.4f;

    // How far from the shadow the object can be before the shadow fades completely
    public float fadeDistance = 1.0f;
    
    private SpriteRenderer _renderer;
    Color color;
	void Start()
	{
	    _renderer = GetComponent<SpriteRenderer>();
        // The base colour is captured once, so the fade is always worked out from the starting
        // alpha, not from last frame's.
        color = _renderer.color;
	}
	
	void Update ()
	{
        /*
         * This value should be set by the editor,
         * and can therefore differ
         */
	    Vector3 targetPosition = target.position;
        Vector3 position = transform.position;
        // Only x follows the target; the shadow keeps its own height and depth.
        transform.position = new Vector3(targetPosition.x, position.y, position.z);

	    float distToY = Mathf.Abs(targetPosition.y - position.y);

        // Alpha drops by fadeAmount per unit of vertical gap, capped at fadeDistance: starting
        // alpha 1 with a gap of 2 gives 1 - 1 * 0.4 = 0.6.
        float newAlpha = color.a - Mathf.Clamp(distToY, 0, fadeDistance) * fadeAmount;

        _renderer.color = new Color(color.r, color.g, color.b, newAlpha);
	}
}
