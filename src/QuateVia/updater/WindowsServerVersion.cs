/*
 * Parses a KEY=value text block from the update server into version fields. Blank lines and lines
 * starting with // are skipped. Lines with no key before the first = are logged and skipped. Each
 * key must name a VersionInfoKey member, or Enum.Parse throws and the whole parse fails.
 */
using System;
using UnityEngine;
using QuateVia;

namespace QuateVia.updater
{
	public class WindowsServerVersion : ServerVersionInfo
	{	 	
		public enum VersionInfoKey
		{
			GAME_ID,
			VERSION_CODE,
			VERSION_NAME,
			UPDATE_FILE,
			UPDATE_URL,
			UPDATE_SIZE,
			UPDATE_MD5
		}
		
		public string updateFileURL;
		public int fileSize;
		public string checksum;

		internal static WindowsServerVersion ParseUpdateInfoInternal (string updateInfoStr)
		{
			WindowsServerVersion serverVersion = new WindowsServerVersion ();
			string[] lines = updateInfoStr.Split('\n');
			foreach (string line in lines) {
				if (line == null || line.Trim ().Length <= 0 || line.StartsWith ("//")) {
					continue;
				}
				int equalSignIndex = line.IndexOf ('=');
				if (equalSignIndex <= 0) {
					Debug.LogError("Invalid line: " + line);
					continue;
				}
				string key = line.Substring (0, equalSignIndex);
				// Everything after the first = is the value, so values may contain =:
				// UPDATE_URL=a=b stores a=b.
				string value = line.Substring (equalSignIndex + 1, line.Length - (equalSignIndex+1));
				VersionInfoKey versionInfoKey = (VersionInfoKey)Enum.Parse (typeof(VersionInfoKey), key);
				switch (versionInfoKey) {
				case VersionInfoKey.GAME_ID:
					serverVersion.gameID = long.Parse (value);
					break;
				case VersionInfoKey.VERSION_CODE:
					serverVersion.versionCode = int.Parse (value);
					break;
				case VersionInfoKey.VERSION_NAME:
					serverVersion.versionName = value;
					break;
				case VersionInfoKey.UPDATE_SIZE:
					serverVersion.fileSize = int.Parse (value);
					break;
				case VersionInfoKey.UPDATE_MD5:
					serverVersion.checksum = value;
					break;
				case VersionInfoKey.UPDATE_URL:
					serverVersion.updateFileURL = value;
					break;
				case VersionInfoKey.UPDATE_FILE:
					// UPDATE_FILE is accepted, but its value is not stored.
					break;
				default:
					Debug.LogError (versionInfoKey + " not implemented");
					break;
				}
			}
            return serverVersion;
		}
	}
}
