namespace QuateVia
{
	/// <summary>
	/// Characters that the game's fonts can show in names typed by the user.
	/// </summary>
	public static class AvailableChars
	{
		/// <summary>
		/// Matches every character that is not available: anything but letters (with their combining marks),
		/// digits, the plain space and common punctuation, and the special spaces and marks of U+2000-U+206F.
		/// </summary>
		public const string AvailableCharsRegex = @"[^\p{L}\p{M}\p{Nd} \-_.,'!""()&%=@]|[\u2000-\u206F]";
	}
}
