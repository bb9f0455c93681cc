using UnityEngine;

public class StayUpright : MonoBehaviour {

    private Transform _transform;

    // Use this for initialization
    void Start () {
        _transform = transform;
    }

    // Late update to run after any physics updates
    void LateUpdate () {
        // This overwrites any tilt applied earlier in the frame.
        _transform.up = Vector3.up;
    }
}
