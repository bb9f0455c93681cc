using UnityEngine;

/// <summary>
/// The screen's pixel density. DPI is 0 when the device does not tell it; sizes in pixels
/// are scaled with DPIMultiplier, which is 1 at the reference density.
/// </summary>
public static class ScreenDPI
{
	public const float REFERENCE_DPI = 96f;

	public static float DPI { get { return Screen.dpi; } }

	/// <summary>
	/// Falls back to 1 when the device reports no density (0); for example, 192 DPI gives 2.
	/// </summary>
	public static float DPIMultiplier { get { return DPI > 0 ? DPI / REFERENCE_DPI : 1f; } }
}
