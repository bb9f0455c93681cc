using UnityEngine;

/**
 * Keeps the camera on the followed object (plus an offset) in the xy plane;
 * the camera's own z stays as it is.
 */
public class CameraFollow2D : FollowWithOffset
{
    public void Follow(Transform target, Vector3 offset)
    {
        followTarget = target;
        this.offset = offset;
        enabled = true;
    }

    /// <summary>
    /// LateUpdate runs after the target has moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (followTarget == null)
        {
            return;
        }

        Vector3 position = followTarget.position + offset;
        // The camera keeps its own z, so the target's and the offset's z never move it.
        position.z = transform.position.z;
        transform.position = position;
    }
}
