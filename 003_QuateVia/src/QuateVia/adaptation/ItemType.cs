namespace QuateVia.adaptation
{
	public enum ItemType
	{
		SELECTION,
		DISTRACTOR,
		MODEL,
		PREVIEW,
		TEXT,
		POSTVIEW,
		INSTRUCTION,
		LETTER,
		TARGET = SELECTION,
		NORMAL = SELECTION,
		QUERY = SELECTION
	}
}
