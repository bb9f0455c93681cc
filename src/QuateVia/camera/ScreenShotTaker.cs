using UnityEngine;

namespace QuateVia.camera
{
	/// <summary>
	/// Keeps one screenshot of the screen: LoadScreenshot reads the screen the first time it is called
	/// and returns the same texture until FreeScreenShot releases it.
	/// </summary>
	public static class ScreenShotTaker
	{
		private static Texture2D screenshot;

		public static Texture2D LoadScreenshot()
		{
			if (screenshot == null)
			{
				// The size is taken from the screen on the first call, so after a resolution
				// change FreeScreenShot must run first.
				screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
				screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
				screenshot.Apply();
			}
			return screenshot;
		}

		public static void FreeScreenShot()
		{
			if (screenshot != null)
			{
				// Textures are not freed by garbage collection, so the texture is destroyed, not
				// just dropped.
				Object.Destroy(screenshot);
				screenshot = null;
			}
		}
	}
}
