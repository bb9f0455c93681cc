/*
 * Moves its object from where it was to a target over a fixed duration, using one of three modes
 * chosen by Lerp, Slerp or Smoothstep. Each starter records the start time and position and clears
 * the other mode flags. Update then sets the position from t = elapsed / duration each frame. A
 * later call restarts from the current position.
 */
using UnityEngine;

public class Movement : MonoBehaviour {
    
    private Vector3 movingTo;
    private Vector3 movingFrom;
    private float movementStarted = -10;
    private float movementDuration = 1.0f;
    private bool moved;
    private bool lerp;
    private bool slerp;
    private bool smoothstep;

    void Update() {
        if (moved) {
            if (lerp) {
                transform.position = Vector3.Lerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            }
            else if (smoothstep) {
                // For example, duration 2 with 0.5 s elapsed gives t = 0.25. SmoothStep then
                // yields 3t²-2t³ ≈ 0.156 of the way, against 0.25 for Lerp. t is clamped, so the
                // object stays on the target afterward.
                float x = Mathf.SmoothStep(movingFrom.x, movingTo.x, ((Time.time - movementStarted) / movementDuration));
                float y = Mathf.SmoothStep(movingFrom.y, movingTo.y, ((Time.time - movementStarted) / movementDuration));
                float z = Mathf.SmoothStep(movingFrom.z, movingTo.z, ((Time.time - movementStarted) / movementDuration));
                transform.position = new Vector3(x, y, z);
            }
            else if (slerp) {
                // Slerp treats both positions as vectors from the world origin, so the path arcs
                // about the origin rather than running straight.
                transform.position = Vector3.Slerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            }
        }
    }

    public void Lerp(Vector3 target, float duration) {
        moved = true;
        lerp = true;
        smoothstep = false;
        slerp = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }
    public void Slerp(Vector3 target, float duration) {
        moved = true;
        slerp = true;
        lerp = false;
        smoothstep = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }
    public void Smoothstep(Vector3 target, float duration) {
        moved = true;
        smoothstep = true;
        slerp = false;
        lerp = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }
}
