namespace QuateVia
{
	/// <summary>Which line of builds the PC updater follows.</summary>
	public enum UpdateChannel
	{
		/// <summary>
		/// Dev is the value 0, the default of an unset field.
		/// </summary>
		Dev,
		Stable,
		Publish
	}
}
