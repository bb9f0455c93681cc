/// <summary>
/// Depth layers of the 2D game world; the value is the z position in hundredths (the camera looks from z = -10 towards +z).
/// </summary>
public enum ObjectLayer {
	UI = -5,
	Interactable = -1,
	/// <summary>
	/// TRIAL and BACKGROUND are aliases with the same values as Interactable and Background.
	/// ToString may return either name.
	/// </summary>
	TRIAL = Interactable,
	WORLD = 0,
	ForbiddenArea = 1,
	Background = 5,
	BACKGROUND = Background
}
