/*
 * Each frame, moves this object to the world point under the screen fraction (x, y) of _camera, at
 * the target's depth.
 */
using UnityEngine;

public class WallPositioner : MonoBehaviour {
    public Camera _camera;
    [Range(0,1)]
    public float x;
    [Range(0,1)]
    public float y;

    public Transform target;

    void Update () {
        Vector3 point = _camera.ScreenToWorldPoint(new Vector3(Screen.width * x, Screen.height * y, target.position.z - _camera.transform.position.z));
        point.z = target.position.z;
        transform.position = point;
    }

}
