namespace QuateVia
{
	/// <summary>Where one of the game's servers answers.</summary>
	public class ServerSettings
	{
		public readonly string ServerName;
		public readonly string ServerURL;

		/// <summary>
		/// Both values are fixed once constructed.
		/// </summary>
		public ServerSettings(string serverName, string serverURL)
		{
			ServerName = serverName;
			ServerURL = serverURL;
		}
	}
}
