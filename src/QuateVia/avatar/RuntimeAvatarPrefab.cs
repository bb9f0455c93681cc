/*
 * Instantiates the model prefab as a child at startup and applies the configured local position,
 * Euler rotation in degrees and uniform scale.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public class RuntimeAvatarPrefab : MonoBehaviour 
	{
		public GameObject modelPrefab;
		public Vector3 runtimePosition;
		public Vector3 runtimeRotation;
		public float runtimeScale = 1f;
		
		// Use this for initialization
		void Start () 
		{
			GameObject instance = Instantiate(modelPrefab) as GameObject;
			instance.transform.parent = transform;
			instance.transform.localPosition = runtimePosition;
			instance.transform.localRotation = Quaternion.Euler(runtimeRotation);
			instance.transform.localScale = new Vector3(runtimeScale, runtimeScale, runtimeScale);
		}
	}
}
