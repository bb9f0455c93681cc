/*
 * Builds, on first access, a single record of this build's version code and build date, read from
 * KEY=value lines in the VersionInfo resource, and of the GamePlatform matching the running
 * platform.
 */
using System;
using System.Globalization;
using QuateVia.updater;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// The version stamp of this build: version code and build date from the file "VersionInfo" in Resources
	/// (KEY=value lines), and the platform the build runs as.
	/// </summary>
	public class VersionInfo
	{
		/// <summary>
		/// Used both to parse BUILD_DATE and to print it, so the printed form matches the stored
		/// one.
		/// </summary>
		private const string DATE_FORMAT = "dd.MM.yyyy";

		private static VersionInfo instance;

		public static VersionInfo Instance
		{
			get
			{
				if (instance == null)
					instance = new VersionInfo();
				return instance;
			}
		}

		public readonly int versionCode;
		public readonly DateTime buildDate;
		public readonly GamePlatform platform;

		private VersionInfo()
		{
			TextAsset file = Resources.Load<TextAsset>("VersionInfo");
			// Without the resource, versionCode stays 0 and buildDate stays DateTime.MinValue.
			if (file != null)
			{
				foreach (string line in file.text.Split('\n'))
				{
					int split = line.IndexOf('=');
					// Lines starting with '#' and lines without '=' are skipped; the split is at
					// the first '=', so a value may itself contain '='.
					if (line.TrimStart().StartsWith("#") || split < 0)
						continue;
					string key = line.Substring(0, split).Trim();
					string value = line.Substring(split + 1).Trim();
					// Trim also drops a trailing '\r'; unknown keys are ignored, while a bad
					// number or date throws out of the constructor and so out of Instance.
					if (key == "VERSION_CODE")
						versionCode = int.Parse(value, CultureInfo.InvariantCulture);
					else if (key == "BUILD_DATE")
						buildDate = DateTime.ParseExact(value, DATE_FORMAT, CultureInfo.InvariantCulture);
				}
			}

			// Editor and player of one OS map to the same platform; any other runtime, such as
			// WebGL, throws.
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					platform = GamePlatform.unity_windows;
					break;
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
					platform = GamePlatform.unity_osx;
					break;
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
					platform = GamePlatform.unity_linux;
					break;
				case RuntimePlatform.Android:
					platform = GamePlatform.unity_android;
					break;
				case RuntimePlatform.IPhonePlayer:
					platform = GamePlatform.unity_ios;
					break;
				default:
					throw new NotSupportedException("No build platform for " + Application.platform);
			}
		}

		public string BuildDateString()
		{
			return buildDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
