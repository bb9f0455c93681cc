/*
 * Swings an object about its z axis like a pendulum. Each frame a constant acceleration pushes the
 * angular speed back toward zero angle, and Awake places the object under a new wrapper parent at
 * its own position.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	/// <summary>
	/// Script responsible of the swinging motion of the bell.
	/// </summary>
	public class BellRocker : MonoBehaviour
	{
		readonly float initSpeed = -90f;
		public float angleAcceleration = 180f;

		public float angleSpeed;
		private readonly float initAngle;

		private GameObject wrapper;

		public void Start ()
		{
			this.transform.eulerAngles = new Vector3(0, 0, initAngle);
			this.angleSpeed = initSpeed;
		}

		void Awake()
		{
			this.wrapper = new GameObject("BellRocker");
			this.wrapper.transform.position = this.gameObject.transform.position;
			this.gameObject.transform.parent = this.wrapper.transform;
			this.gameObject.transform.localPosition = Vector3.zero;
		}

		void OnDestroy()
		{
			this.gameObject.transform.parent = this.wrapper.transform.parent;
			this.gameObject.transform.position = this.wrapper.transform.position;
		}

		// Update is called once per frame
		void Update()
		{
			// DeltaAngle maps eulerAngles.z from 0..360 into -180..180, e.g. 350 becomes -10, so
			// the sign gives the direction to accelerate.
			float currAngle = Mathf.DeltaAngle(0, this.transform.eulerAngles.z);
			this.angleSpeed += (currAngle > 0 ? -1 : 1) * this.angleAcceleration * Time.deltaTime;

			this.transform.eulerAngles = new Vector3(0 , 0, currAngle + this.angleSpeed * Time.deltaTime);
		}
	}
}
