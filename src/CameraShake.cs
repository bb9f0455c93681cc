using UnityEngine;

/// <summary>
/// Shakes the camera (or any object) around its position while ShakeTimer runs.
/// </summary>
public class CameraShake : MonoBehaviour
{
	public float amount = 0.1f;

	/// <summary>
	/// Seconds of shaking left; callers may keep raising it while the shake should go on.
	/// </summary>
	public float ShakeTimer { get; set; }

	private bool fadeOut;
	private bool shaking;
	private Vector3 originalPosition;

	/// <summary>
	/// Shakes for the given seconds. With fadeOut the shake weakens during the last second.
	/// </summary>
	public void Shake(float duration, bool fadeOut)
	{
		ShakeTimer = duration;
		this.fadeOut = fadeOut;
	}

	void Update()
	{
		if (ShakeTimer > 0f)
		{
			if (!shaking)
			{
				// The rest position is captured only when a shake starts, so extending ShakeTimer
				// or calling Shake during a shake keeps the same center.
				originalPosition = transform.localPosition;
				shaking = true;
			}
			// Strength is the remaining seconds capped at 1; for example, 0.25 s left gives a
			// quarter of the amount.
			float strength = fadeOut ? Mathf.Min(1f, ShakeTimer) : 1f;
			transform.localPosition = originalPosition + Random.insideUnitSphere * amount * strength;
			ShakeTimer -= Time.deltaTime;
		}
		else if (shaking)
		{
			ShakeTimer = 0f;
			// Restores the captured position, overwriting any move made to the object while it
			// shook.
			transform.localPosition = originalPosition;
			shaking = false;
		}
	}
}
