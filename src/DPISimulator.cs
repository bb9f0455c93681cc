using UnityEngine;

/// <summary>
/// Debug helper: a DPI set here overrides the screen's DPI for the UI scaling (GraphoResolution).
/// </summary>
public class DPISimulator : MonoBehaviour
{
	public static DPISimulator Instance { get; private set; }

	public float forceTestingDPI;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		// Only clears when no newer instance has replaced this one in the meantime.
		if (Instance == this)
			Instance = null;
	}
}
