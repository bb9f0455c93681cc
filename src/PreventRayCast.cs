/*
 * Rejects every UI raycast on this object, so pointer hits ignore it.
 */
using UnityEngine;
using QuateVia.sound;

public class PreventRayCast : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
