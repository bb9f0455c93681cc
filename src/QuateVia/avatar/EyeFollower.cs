/*
 * Drives an avatar's blinking and gaze. A countdown picks a random gap of 1 to 10 seconds; when it
 * runs out, the eyes close through blend shape 0 and the eye meshes hide. After 0.2 seconds a new
 * gap starts and the eyes reopen. Each frame the eyes also shift within the head's plane toward a
 * target transform or a fixed point, and all work pauses while the head is off screen.
 */
using UnityEngine;

namespace QuateVia.avatar
{
public class EyeFollower : MonoBehaviour {
		const float MIN_BLINK_INTERVAL = 1f;
		public const float MAX_BLINK_INTERVAL = 10f;

		public Transform lookAt;
		public float eyeMoveRadius;
		public Vector3 lookAtPosition = Vector3.zero;
		
		public GameObject leftEye;
		public GameObject rightEye;
		public GameObject head;
		public GameObject headModel;
		
		SkinnedMeshRenderer skin;

		float eyeBlinkTime;
		float eyesClosedFactor;
		
		Renderer headRenderer;
		Renderer leftEyeRenderer;
		Renderer rightEyeRenderer;

		public void Start()
		{
			skin = headModel.GetComponent<SkinnedMeshRenderer>();
			eyeBlinkTime = Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);

			headRenderer = headModel.GetComponent<Renderer>();
			if (leftEye != null)
			{
				leftEyeRenderer = leftEye.GetComponent<Renderer>();
			}
			if (rightEye != null)
			{
				rightEyeRenderer = rightEye.GetComponent<Renderer>();
			}
		}

		/// <summary>
		/// Opens the eyes at once and pushes the next blink to the given delay plus a fresh random
		/// gap.
		/// </summary>
		public void DontBlinkNow(float time)
		{
			eyeBlinkTime = time + Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
			RemoveBlink();
		}

		public void OnDisable()
		{
			if (!Game.Exited) {
				RemoveBlink ();
			}
		}

		void RemoveBlink()
		{
			if (skin)
			{
				skin.SetBlendShapeWeight(0, 0);
			}
			if (leftEyeRenderer != null)
			{
				leftEyeRenderer.enabled = true;
			}
			if (rightEyeRenderer != null)
			{
				rightEyeRenderer.enabled = true;
			}
		}
		
		public void Update()
		{
			if (!headRenderer.isVisible)
				return;
				
			float BlinkSpeed = 60f;
			
			eyeBlinkTime -= Time.deltaTime;
			
			if (eyeBlinkTime <= 0f)
			{
				// At 60 per second the factor reaches 1 after about 17 ms, so the eyes stay fully
				// closed for most of the 0.2 seconds before the timer restarts.
				eyesClosedFactor += Time.deltaTime * BlinkSpeed;
				if (eyeBlinkTime <= -0.2f)
				{
					eyeBlinkTime = Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
				}
			}
			else
			{
				eyesClosedFactor -= Time.deltaTime * BlinkSpeed;
			}

			leftEyeRenderer.enabled = eyesClosedFactor < 0.1f;
			rightEyeRenderer.enabled = eyesClosedFactor < 0.1f;

			eyesClosedFactor = System.Math.Min(1f, System.Math.Max(0f, eyesClosedFactor));
			skin.SetBlendShapeWeight(0, eyesClosedFactor * 100f);

			Vector3 headPosition = head.transform.position;
			Vector3 direction = headPosition - (lookAt ? lookAt.position : lookAtPosition);
			// Negating gives the head-to-target direction in head space. It is capped at
			// eyeMoveRadius before z is dropped, so the sideways offset never exceeds the radius.
			Vector3 localDirection = - head.transform.InverseTransformDirection(direction);

			if (localDirection.sqrMagnitude > eyeMoveRadius * eyeMoveRadius)
				localDirection = localDirection.normalized * eyeMoveRadius;
			
			localDirection.z = 0;
			
			leftEye.transform.localPosition = localDirection;
			rightEye.transform.localPosition = localDirection;
		}
	}
}
