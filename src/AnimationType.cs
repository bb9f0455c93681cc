/// <summary>
/// Picks one of five animation styles, numbered from zero in declared order.
/// </summary>
public enum AnimationType
{
	PULSE,
	FADE,
	PICTURES,
	BRIGHT,
	BLINK
}
