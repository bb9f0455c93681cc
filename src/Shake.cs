using UnityEngine;

/// <summary>
/// Shakes the object sideways once each time the component is enabled, then disables itself.
/// </summary>
public class Shake : MonoBehaviour
{
	public float duration = 0.5f;
	public float distance = 10f;
	public float shakesPerSecond = 12f;

	private Vector3 originalPosition;
	private float startTime;

	void OnEnable()
	{
		originalPosition = transform.localPosition;
		startTime = Time.time;
	}

	void Update()
	{
		float elapsed = Time.time - startTime;
		if (elapsed >= duration)
		{
			enabled = false;
			return;
		}

		// Fades linearly from 1 at enable time to 0 at duration, so the swing dies out.
		float strength = 1f - elapsed / duration;
		// One full sine cycle per shake: at 12 shakes per second, 0.25 s covers 3 cycles.
		float offset = Mathf.Sin(elapsed * shakesPerSecond * 2f * Mathf.PI) * distance * strength;
		transform.localPosition = originalPosition + new Vector3(offset, 0f, 0f);
	}

	void OnDisable()
	{
		// Puts the object back even when it is disabled mid-shake.
		transform.localPosition = originalPosition;
	}
}
