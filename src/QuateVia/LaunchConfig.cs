/*
 * Parses the LaunchConfig text resource into a key-to-value map and exposes named settings from
 * it. The lazy Instance builds it for GameConstants.GAME_ID. The constructor reads every line,
 * then resolves the fixed settings and servers through Get, which tries the game-prefixed key
 * before the plain one and turns empty values into null. GetServer makes a ServerSettings only
 * when an address is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// The launch configuration of a game: its name, locale and the addresses of its servers.
	/// Read from the settings file "LaunchConfig" in Resources (KEY=value lines; a line
	/// "&lt;GameID&gt;.KEY=value" overrides KEY for that game). A server without an address is off.
	/// </summary>
	public class LaunchConfig
	{
		private static LaunchConfig instance;

		public static LaunchConfig Instance
		{
			get
			{
				if (instance == null)
					instance = new LaunchConfig(GameConstants.GAME_ID);
				return instance;
			}
		}

		public static string ExecutableName { get { return Instance.Get("EXECUTABLE_NAME"); } }
		public static string UpdateServer { get { return Instance.Get("UPDATE_SERVER"); } }
		public static string UpdateInfoURL { get { return Instance.Get("UPDATE_INFO_URL"); } }
		public static string UpdaterPublicKey { get { return Instance.Get("UPDATER_PUBLIC_KEY"); } }
		public static string RobotReportServer { get { return Instance.Get("ROBOT_REPORT_SERVER"); } }
		public static string LogServerName
		{
			// Only the host part of the log server's URL; null when that server is off.
			get { return Instance.LogServerSettings != null ? new Uri(Instance.LogServerSettings.ServerURL).Host : null; }
		}

		public readonly GameID gameID;
		public readonly string GameName;
		public readonly string Locale;
		public readonly string infoURL;
		public readonly ServerSettings AuthServerSettings;
		public readonly ServerSettings GameServerSettings;
		public readonly ServerSettings LogServerSettings;
		public readonly ServerSettings FeedbackServerSettings;
		public readonly ServerSettings LicenseServerSettings;

		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public LaunchConfig(GameID gameID)
		{
			this.gameID = gameID;
			TextAsset file = Resources.Load<TextAsset>("LaunchConfig");
			if (file != null)
			{
				foreach (string line in file.text.Split('\n'))
				{
					int split = line.IndexOf('=');
					// Lines starting with # after leading whitespace, and lines without '=', are
					// skipped; splitting at the first '=' lets a value contain more '=' signs.
					if (line.TrimStart().StartsWith("#") || split < 0)
						continue;
					// A later line with the same key overwrites an earlier one; trimming also
					// drops the '\r' of Windows line ends.
					values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
			}
			GameName = Get("GAME_NAME");
			Locale = Get("LOCALE");
			infoURL = Get("INFO_URL");
			AuthServerSettings = GetServer("auth", "AUTH_SERVER");
			GameServerSettings = GetServer("game", "GAME_SERVER");
			LogServerSettings = GetServer("log", "LOG_SERVER");
			FeedbackServerSettings = GetServer("feedback", "FEEDBACK_SERVER");
			LicenseServerSettings = GetServer("license", "LICENSE_SERVER");
		}

		private string Get(string key)
		{
			string value;
			// Example: for gameID Words and key LOCALE, "Words.LOCALE" wins over "LOCALE"; if the
			// prefixed value is empty, null is returned with no fallback to the plain key.
			if (!values.TryGetValue(gameID + "." + key, out value) && !values.TryGetValue(key, out value))
				return null;
			return value.Length > 0 ? value : null;
		}

		private ServerSettings GetServer(string name, string key)
		{
			string url = Get(key);
			return url != null ? new ServerSettings(name, url) : null;
		}
	}
}
