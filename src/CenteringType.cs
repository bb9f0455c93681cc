/// <summary>
/// Which axes to center on: none, either one, or both.
/// </summary>
public enum CenteringType
{
	NONE,
	VERTICAL,
	HORIZONTAL,
	BOTH
}
