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
		INSTRUCTION
	}
}
