/*
 * Eases the camera's orthographic size from its value at the ZoomTo call to the target size over
 * the duration, one SmoothStep step per frame; a new ZoomTo restarts from the current size.
 */
using UnityEngine;

/**
 * Changes the orthographic size of the camera to the given size in the given time.
 */
[RequireComponent(typeof(Camera))]
public class CameraZoom2D : MonoBehaviour
{
    private Camera zoomedCamera;
    private float startSize;
    private float targetSize;
    private float duration;
    private float elapsed;
    private bool zooming;

    public void ZoomTo(float orthographicSize, float duration)
    {
        zoomedCamera = GetComponent<Camera>();
        startSize = zoomedCamera.orthographicSize;
        targetSize = orthographicSize;
        this.duration = duration;
        elapsed = 0;
        zooming = true;
    }

    private void Update()
    {
        if (!zooming)
        {
            return;
        }

        elapsed += Time.deltaTime;
        // Example: start 5, target 3, duration 2; after one second t = 0.5, SmoothStep gives 0.5
        // and the size is 4. A duration of zero or less snaps to the target at once.
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        zoomedCamera.orthographicSize = Mathf.Lerp(startSize, targetSize, Mathf.SmoothStep(0, 1, t));

        if (t >= 1)
        {
            zooming = false;
        }
    }
}
