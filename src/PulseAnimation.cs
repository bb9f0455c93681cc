using UnityEngine;

/// <summary>
/// Pulsing highlight: while enabled the object's scale grows and shrinks around its original scale.
/// </summary>
public class PulseAnimation : MonoBehaviour
{
	public float amplitude = 0.1f;
	public float pulsesPerSecond = 1f;

	private Vector3 originalScale;
	private float startTime;

	void OnEnable()
	{
		originalScale = transform.localScale;
		startTime = Time.time;
	}

	void Update()
	{
		// One full cycle every 1/pulsesPerSecond seconds. With amplitude 0.1 the scale swings
		// between 0.9 and 1.1 times the original.
		float phase = (Time.time - startTime) * pulsesPerSecond * 2f * Mathf.PI;
		transform.localScale = originalScale * (1f + amplitude * Mathf.Sin(phase));
	}

	void OnDisable()
	{
		transform.localScale = originalScale;
	}
}
