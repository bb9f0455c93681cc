using UnityEngine;

/**
 * Moves the object from its current position to a target position
 * in the given time. Disabling the component pauses the move.
 */
public class Interpolation : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 targetPosition;
    private float duration;
    private float elapsed;
    private bool smooth;
    private bool moving;

    /**
     * Move at constant speed to the target in the given time
     */
    public void Lerp(Vector3 target, float duration)
    {
        StartMove(target, duration, false);
    }

    /**
     * Move to the target in the given time, easing in and out
     */
    public void SmoothStep(Vector3 target, float duration)
    {
        StartMove(target, duration, true);
    }

    /// <summary>
    /// Starts from the current position, so a call during a move restarts from there with a fresh
    /// timer.
    /// </summary>
    private void StartMove(Vector3 target, float duration, bool smooth)
    {
        startPosition = transform.position;
        targetPosition = target;
        this.duration = duration;
        this.smooth = smooth;
        elapsed = 0;
        moving = true;
        // Re-enables the component, so a paused (disabled) mover resumes.
        enabled = true;
    }

    private void Update()
    {
        if (!moving)
        {
            return;
        }

        elapsed += Time.deltaTime;
        // Zero or negative duration snaps to the target. Example: elapsed 0.5 s of 2 s gives t =
        // 0.25.
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        if (smooth)
        {
            t = Mathf.SmoothStep(0, 1, t);
        }

        transform.position = Vector3.Lerp(startPosition, targetPosition, t);

        // t is clamped to 1, so the last frame lands exactly on the target.
        if (elapsed >= duration)
        {
            moving = false;
        }
    }
}
