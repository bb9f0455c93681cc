namespace QuateVia.ValtaNix.Localization
{
	/// <summary>
	/// Names of the localisation sheets (Resources/Localization/&lt;sheet&gt;.txt) that Language reads.
	/// </summary>
	public static class TK
	{
		/// <summary>
		/// Must match the sheet file names that Language loads.
		/// </summary>
		public const string SHEET_DEFAULT = "Default";
		public const string SHEET_SERVERS = "Servers";
	}
}
