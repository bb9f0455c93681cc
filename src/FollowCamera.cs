/*
 * On Start, parents this object under the cached camera or, if none, the main camera.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {

	private Camera _camera;

	public Camera Camera{
		get{
			return _camera;
		}
	}

	// Use this for initialization
	void Start () {
		Camera cam = (_camera==null) ? Camera.main : _camera;

		gameObject.transform.parent = cam.transform;

	}
	
}
