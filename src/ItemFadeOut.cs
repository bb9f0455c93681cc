using UnityEngine;

/// <summary>
/// Fades a trial item out. The component is enabled while it fades and disables itself when done.
/// </summary>
public abstract class ItemFadeOut : MonoBehaviour
{
	/// <summary>Fades the item out in time seconds after waiting wait seconds, then destroys it if destroy is set.</summary>
	internal abstract void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true);

	/// <summary>
	/// Sets the alpha at once, while Fade changes it over time.
	/// </summary>
	internal abstract void SetAlpha(float alpha);
}
