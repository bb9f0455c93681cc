using UnityEngine;

namespace QuateVia.files
{
	/// <summary>
	/// The developer's settings on this device, kept in PlayerPrefs (set them there by hand).
	/// </summary>
	public class DevSettingsManager
	{
		private const string TEST_NOTICES_KEY = "DevTestNotices";

		/// <summary>Whether the timed info notices are looked up in the Editor too.</summary>
		public bool TestNotices()
		{
			// Any non-zero int turns this on. An unset key reads as 0, which is off.
			return PlayerPrefs.GetInt(TEST_NOTICES_KEY, 0) != 0;
		}
	}
}
