/*
 * Maps the game's data locations to FileInfo and DirectoryInfo objects without touching the disk.
 * Every path is built from Application.persistentDataPath through GetCommonDir. The game-specific
 * paths add GameDirName, which is read from the launch configuration on each call. Callers share
 * one object through Instance.
 */
using System.IO;
using UnityEngine;

namespace QuateVia.files
{
	/// <summary>
	/// The game's data folders, all under Application.persistentDataPath:
	/// common/ (files shared by all games), common/&lt;gameID&gt;/, common/users/&lt;userID&gt;/&lt;gameID&gt;/,
	/// common/playergroups/, common/players/&lt;playerID&gt;/ (the player file) and its &lt;gameID&gt;/ folder
	/// (the player's game files and logs_unsynched/, logs_synched/, minilogs/...); public/&lt;name&gt;/ for files the
	/// user handles. The folders are not created here: the writes in FileOperations create them.
	/// </summary>
	public class DataStorage
	{
		/// <summary>
		/// These are the folder names under the data root. Changing one moves where existing saves
		/// and logs are looked for.
		/// </summary>
		private const string COMMON_DIR = "common";
		private const string USERS_DIR = "users";
		private const string PLAYERS_DIR = "players";
		private const string PLAYER_GROUPS_DIR = "playergroups";
		private const string PUBLIC_DIR = "public";
		private const string UNSYNCHED_LOGS_DIR = "logs_unsynched";
		private const string SYNCHED_LOGS_DIR = "logs_synched";

		/// <summary>
		/// Created on the first use of Instance and kept for the rest of the run.
		/// </summary>
		private static DataStorage instance;

		public static DataStorage Instance
		{
			get
			{
				if (instance == null)
					instance = new DataStorage();
				return instance;
			}
		}

		/// <summary>
		/// The static and instance properties both return the same Unity path.
		/// </summary>
		public static string temporaryCachePath
		{
			get { return Application.temporaryCachePath; }
		}

		public string TemporaryCachePath
		{
			get { return Application.temporaryCachePath; }
		}

		/// <summary>
		/// The game ID as a decimal string, so each game gets its own folder under a user or
		/// player.
		/// </summary>
		private static string GameDirName
		{
			get { return ((long)LaunchConfig.Instance.gameID).ToString(); }
		}

		public DirectoryInfo GetCommonDir()
		{
			return new DirectoryInfo(Path.Combine(Application.persistentDataPath, COMMON_DIR));
		}

		public FileInfo GetCommonFile(string name)
		{
			return new FileInfo(Path.Combine(GetCommonDir().FullName, name));
		}

		public DirectoryInfo GetPublicDir(string name)
		{
			return new DirectoryInfo(Path.Combine(Application.persistentDataPath, PUBLIC_DIR, name));
		}

		public DirectoryInfo GetUsersDir()
		{
			return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, USERS_DIR));
		}

		/// <summary>
		/// For example, user 7 and name a.dat give common/users/7/&lt;gameID&gt;/a.dat under
		/// persistentDataPath.
		/// </summary>
		public FileInfo GetUserGameFile(long userID, string name)
		{
			return new FileInfo(Path.Combine(GetUsersDir().FullName, userID.ToString(), GameDirName, name));
		}

		public DirectoryInfo GetPlayerGroupsDir()
		{
			return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, PLAYER_GROUPS_DIR));
		}

		public DirectoryInfo GetPlayersDir()
		{
			return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, PLAYERS_DIR));
		}

		public DirectoryInfo GetPlayerDir(long playerID)
		{
			return new DirectoryInfo(Path.Combine(GetPlayersDir().FullName, playerID.ToString()));
		}

		/// <summary>
		/// Points straight into the player's folder, not into a game folder as GetPlayerGameFile
		/// does.
		/// </summary>
		public FileInfo GetPlayerFile(long playerID, string name)
		{
			return new FileInfo(Path.Combine(GetPlayerDir(playerID).FullName, name));
		}

		/// <summary>
		/// For example, player 42 with subDir minilogs gives
		/// common/players/42/&lt;gameID&gt;/minilogs. The two log-folder methods below are built on
		/// this.
		/// </summary>
		public DirectoryInfo GetPlayerGameDir(long playerID, string subDir)
		{
			return new DirectoryInfo(Path.Combine(GetPlayerDir(playerID).FullName, GameDirName, subDir));
		}

		public FileInfo GetPlayerGameFile(long playerID, string name)
		{
			return new FileInfo(Path.Combine(GetPlayerDir(playerID).FullName, GameDirName, name));
		}

		public DirectoryInfo GetUnsynchedLogsDir(long playerID)
		{
			return GetPlayerGameDir(playerID, UNSYNCHED_LOGS_DIR);
		}

		public DirectoryInfo GetSynchedLogsDir(long playerID)
		{
			return GetPlayerGameDir(playerID, SYNCHED_LOGS_DIR);
		}
	}
}
