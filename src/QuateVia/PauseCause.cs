namespace QuateVia
{
	/// <summary>Why the game was paused (logged with the pause).</summary>
	public enum PauseCause
	{
		Default,
		MENU,
		/// <summary>
		/// An alias with the same value as MENU, so the two compare equal and ToString may give
		/// either name.
		/// </summary>
		Menu = MENU,
		PauseMenu,
		SYSTEM,
		Tutorial
	}
}
