using QuateVia;
using UnityEngine;

/// <summary>
/// Tells its listeners when the screen size has changed (checked every frame) or when ForceUpdate is called.
/// Lives on an object of its own through module switches.
/// </summary>
public class ResolutionChange : MonoBehaviour
{
	private static ResolutionChange instance;

	public static ResolutionChange Instance
	{
		get
		{
			if (instance == null)
			{
				var obj = new GameObject("ResolutionChange");
				// Kept across scene loads.
				DontDestroyOnLoad(obj);
				instance = obj.AddComponent<ResolutionChange>();
			}
			return instance;
		}
	}

	private DefaultDelegate listeners;
	private int screenWidth;
	private int screenHeight;

	private void Awake()
	{
		// Starts from the current size, so the first Update reports no change.
		screenWidth = Screen.width;
		screenHeight = Screen.height;
	}

	private void Update()
	{
		if (Screen.width != screenWidth || Screen.height != screenHeight)
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			ForceUpdate();
		}
	}

	private void OnDestroy()
	{
		// Destroying another copy leaves the registered instance in place.
		if (instance == this)
		{
			instance = null;
		}
	}

	public void AttachListener(DefaultDelegate listener, bool now = false)
	{
		listeners += listener;
		if (now)
		{
			// Only the new listener is called at once.
			listener();
		}
	}

	/// <summary>
	/// Static and null-checked, so detaching never creates an instance.
	/// </summary>
	public static void DetachListener(DefaultDelegate listener)
	{
		if (instance != null)
		{
			instance.listeners -= listener;
		}
	}

	/// <summary>Calls the listeners as if the resolution had changed.</summary>
	public void ForceUpdate()
	{
		if (listeners != null)
		{
			listeners();
		}
	}
}
