using UnityEngine;

/// <summary>
/// Makes the Canvas on this object override the sorting of its parent canvas.
/// </summary>
public class CanvasRenderOrderSetter : MonoBehaviour
{
    void Awake()
    {
        var canvas = GetComponent<Canvas>();

        // Without overrideSorting this canvas would take its sorting order from the parent canvas.
        canvas.overrideSorting = true;
    }
}
