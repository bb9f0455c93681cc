/*
 * Base version fields for updaters; parsing always yields the Windows subclass.
 */
namespace QuateVia.updater
{
	public abstract class ServerVersionInfo
	{
		public long gameID;
		public int versionCode;
		public string versionName;

		public static ServerVersionInfo ParseUpdateInfo(string updateInfoStr) {
			return WindowsServerVersion.ParseUpdateInfoInternal(updateInfoStr);
		}
	}
}
