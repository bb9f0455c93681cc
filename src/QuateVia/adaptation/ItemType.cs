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
		LETTER = SELECTION, // a word part (WordFormifyTool), as the level content gives it
		/// <summary>
		/// These aliases equal SELECTION, so a switch can name only one of them.
		/// </summary>
		TARGET = SELECTION,
		NORMAL = SELECTION,
		QUERY = SELECTION
	}
}
