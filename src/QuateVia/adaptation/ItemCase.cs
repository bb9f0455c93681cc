namespace QuateVia.adaptation
{
	/// <summary>Letter case of item texts (stored as a byte in player progress); the spellings of one case share a value.</summary>
	public enum ItemCase : byte
	{
		Unspecified = 0,
		Undefined = Unspecified,
		UNDEFINED = Unspecified,
		Unknown = Unspecified,
		None = Unspecified,
		/// <summary>
		/// Aliases compare equal, so ToString or Enum.GetName may return any alias of the same
		/// value.
		/// </summary>
		Preset = 1,
		Item = Preset,
		Lowercase = 2,
		Lower = Lowercase,
		LOWER_CASE = Lowercase,
		LOWERCASE = Lowercase,
		Small = Lowercase,
		SMALL = Lowercase,
		Uppercase = 3,
		Upper = Uppercase,
		UPPER_CASE = Uppercase,
		UPPERCASE = Uppercase,
		CAPITALS_LARGE = Uppercase,
		Both = 4,
		ALL = Both,
		RandomCase = 5,
		Capital = 6,
		Short = 7
	}
}
