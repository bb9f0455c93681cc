namespace QuateVia
{
	/// <summary>
	/// What the launch screen sets up once a run, before the first module: the saving of changed player
	/// data (on pause, focus loss and quit) and the check that the disk has room for the player's data.
	/// </summary>
	public static class EkapeliInitializer
	{
		private static bool initialized;

		public static void Initialize()
		{
			// Game calls this on every start of its parts, so the flag makes later calls do
			// nothing and keeps one saver and one disk check per run.
			if (initialized)
				return;
			initialized = true;

			PlayerDataSaver.CreateInstance();
			DiskSpaceChecker.PerformDiskSpaceCheck();
		}
	}
}
