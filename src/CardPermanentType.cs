/// <summary>
/// Says whether a card is permanent and, if it is, whether it is hidden.
/// </summary>
public enum CardPermanentType
{
	NOT_PERMANENT,
	PERMANENT,
	PERMANENT_HIDDEN
}
