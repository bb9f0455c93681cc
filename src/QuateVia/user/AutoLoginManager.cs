/*
 * Keeps one auto-login record per game as a protobuf file in the common data directory, with a
 * cached copy. GetAutoLogin reads the file only when nothing is cached and local-only mode is off.
 * A stored record for another game is thrown away and its file deleted. SaveAutoLogin writes the
 * record or deletes the file, and updates the cache either way.
 */
using QuateVia.files;
using QuateVia.game;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.User;
using System.IO;
using UnityEngine;

namespace QuateVia.user
{
	public class AutoLoginManager
	{
		private ProtoUserAutoLogin currentAutoLogin;

		public ProtoUserAutoLogin GetAutoLogin()
		{
			if (currentAutoLogin == null && !GameSettings.forceLocalModeOnly)
			{
				FileInfo file = GetAutoLoginFile(LaunchConfig.Instance.gameID);
				if (file.Exists)
				{
					byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(file);
					currentAutoLogin = ProtoSerializer.DeserializeProtoObject<ProtoUserAutoLogin>(bytes);

					// A mismatch clears the cache and deletes the file through
					// SaveAutoLogin(null).
					if(currentAutoLogin.gameID != (long)LaunchConfig.Instance.gameID)
					{
						Debug.LogError("Invalid game ID!");
						currentAutoLogin = null;
						SaveAutoLogin(null);
					}
				}
			}
			return currentAutoLogin;
		}

		public void SaveAutoLogin(ProtoUserAutoLogin autoLogin)
		{
			FileInfo file = GetAutoLoginFile(LaunchConfig.Instance.gameID);

			if (autoLogin != null)
			{
				byte[] bytes = ProtoSerializer.SerializeProtoObject(autoLogin);
				FileOperations.WriteBinaryFileAuto(bytes, file, QuateVia.files.FileFlags.CommonDataDir);

				currentAutoLogin = autoLogin;
			}
			else
			{
				file.Delete();

				currentAutoLogin = null;
			}
		}

		private static FileInfo GetAutoLoginFile(GameID gameID)
		{
			// The file name includes the numeric game ID, so game ID 3 maps to
			// "autologin_3.proto".
			return DataStorage.Instance.GetCommonFile("autologin_" + (long)gameID + ".proto");
		}
	}
}
