using System;
using UnityEngine;

namespace QuateVia.files
{
	/// <summary>
	/// The settings of this device (not of a player), kept in PlayerPrefs. A change is stored at once;
	/// SaveChanges writes the stored settings to disk.
	/// </summary>
	public class LocalSettingsManager
	{
		private const string MUSIC_ENABLED_KEY = "MusicEnabled";
		private const string USE_OPTIMAL_RESOLUTION_KEY = "UseOptimalResolution";
		private const string MUSIC_VOLUME_KEY = "MusicVolume";
		private const string EFFECTS_VOLUME_KEY = "EffectsVolume";
		private const string UPDATE_CHANNEL_KEY = "UpdateChannel";

		private static LocalSettingsManager instance;

		public static LocalSettingsManager Instance
		{
			get
			{
				if (instance == null)
					instance = new LocalSettingsManager();
				return instance;
			}
		}

		public bool MusicEnabled
		{
			// An unset key reads as enabled.
			get { return PlayerPrefs.GetInt(MUSIC_ENABLED_KEY, 1) != 0; }
			set { PlayerPrefs.SetInt(MUSIC_ENABLED_KEY, value ? 1 : 0); }
		}

		public bool UseOptimalResolution
		{
			get { return PlayerPrefs.GetInt(USE_OPTIMAL_RESOLUTION_KEY, 1) != 0; }
			set { PlayerPrefs.SetInt(USE_OPTIMAL_RESOLUTION_KEY, value ? 1 : 0); }
		}

		public float MusicVolume
		{
			// An unset volume reads as 1.
			get { return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1f); }
			set { PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, value); }
		}

		public float EffectsVolume
		{
			get { return PlayerPrefs.GetFloat(EFFECTS_VOLUME_KEY, 1f); }
			set { PlayerPrefs.SetFloat(EFFECTS_VOLUME_KEY, value); }
		}

		/// <summary>The channel whose updates this device gets (default Publish, the released game).</summary>
		public UpdateChannel updateChannel
		{
			// Reads the stored member name, or Publish when the key is unset. A string that is no
			// UpdateChannel member throws ArgumentException.
			get { return (UpdateChannel)Enum.Parse(typeof(UpdateChannel), PlayerPrefs.GetString(UPDATE_CHANNEL_KEY, UpdateChannel.Publish.ToString())); }
		}

		public void SaveChanges()
		{
			// Changes made by the setters reach disk only when this runs.
			PlayerPrefs.Save();
		}
	}
}
