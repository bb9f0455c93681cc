/*
 * Eases the transform from its position at the MoveTo call to the target over the duration with
 * SmoothStep; a new MoveTo restarts from wherever the object is at that moment.
 */
using UnityEngine;

/**
 * Moves the camera to a position in the given time.
 */
public class CameraMove2D : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 targetPosition;
    private float duration;
    private float elapsed;
    private bool moving;

    public void MoveTo(Vector3 position, float duration)
    {
        startPosition = transform.position;
        targetPosition = position;
        this.duration = duration;
        elapsed = 0;
        moving = true;
    }

    private void Update()
    {
        if (!moving)
        {
            return;
        }

        elapsed += Time.deltaTime;
        // A duration of zero or less gives t = 1, so the object jumps to the target on the next
        // frame and the move ends.
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        transform.position = Vector3.Lerp(startPosition, targetPosition, Mathf.SmoothStep(0, 1, t));

        if (t >= 1)
        {
            moving = false;
        }
    }
}
