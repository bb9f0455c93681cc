/*
 * Keeps a sprite button between 0.5 and 0.8 inches tall on screen by setting its local scale
 * whenever the resolution changes. Start resets the scale, measures the sprite and registers with
 * ResolutionChange; OnDestroy detaches the listener.
 */
using UnityEngine;
using QuateVia;

public class ButtonScaler : MonoBehaviour
{
	private const float MIN_SIZE_INCH = 0.5f;
	private const float MAX_SIZE_INCH = 0.8f;

	private SpriteRenderer spriteRenderer;

	public Camera buttonCam;

	private float spriteHeight;

	void Awake ()
	{
		if (buttonCam == null)
		{
			Camera cam = Game.GetGUICamera();
			if(cam != null)
				buttonCam = cam;
			if (buttonCam == null)
			{
				if (Game.IsDebugBuild)
					Debug.LogWarning ("No camera tagged as GUICamera, using main cam");
				buttonCam = Camera.main;
			}
		}
		
		spriteRenderer = GetComponent <SpriteRenderer>();
	}

	void Start ()
	{
		//Ensure it is valid default value
		transform.localScale = Vector3.one;

		spriteHeight = spriteRenderer.sprite.bounds.extents.y * 2;
		
		ResolutionChange.Instance.AttachListener (ResolutionChanged, true);
	}
	
	void OnDestroy ()
	{
		if (!Game.Exited)
		{
			ResolutionChange.DetachListener (ResolutionChanged);
		}
	}

	private void ResolutionChanged ()
	{
		if (enabled == false || buttonCam == null)
			return;

		float dpi = ScreenDPI.DPI;
		float camHeight = buttonCam.pixelHeight;

		// Converts the sprite height to inches. Example: height 1, orthographicSize 5, 1000
		// pixels, 200 dpi gives 0.1 × 1000 / 200 = 0.5, which is in range, so the scale stays 1.
		float sizeInch = (spriteHeight / (buttonCam.orthographicSize * 2f)) * camHeight / dpi;

		if ( sizeInch < MIN_SIZE_INCH || sizeInch > MAX_SIZE_INCH )
		{
			float minSize = Mathf.Clamp (sizeInch, MIN_SIZE_INCH, MAX_SIZE_INCH);
			// Also capped at a fifth of the camera height in inches; 400 pixels at 200 dpi caps
			// the size at 0.4.
			minSize = Mathf.Min (minSize, (camHeight * 0.2f) / dpi);
			float ratio = (minSize / sizeInch);
			transform.localScale = new Vector3 (ratio, ratio, 1);
		}
		else
		{
			transform.localScale = Vector3.one;
		}
	}
}
