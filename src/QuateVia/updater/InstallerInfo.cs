/*
 * Declares the supported platform identifiers, the key names for installer data, and a struct
 * carrying an installer's download URL, size and checksum.
 */
using QuateVia.files;

namespace QuateVia.updater
{
    public enum GamePlatform {
        unity_windows,
        unity_android,
        unity_ios,
        unity_linux,
        unity_osx,
    }

    public enum InstallerKeyValues {
        INSTALLER_FILE_URL, 
        INSTALLER_CHECKSUM, 
        INSTALLER_SIZE
    }

    public struct InstallerInfo{
        public string installerFileURL;
        public long installerSize;
        public string installerChecksum;
    }
}
