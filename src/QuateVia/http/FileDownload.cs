/*
 * Pairs a FileListEntry with a local destination path; the four-argument constructor builds the
 * entry from a URL, size and checksum and passes it on.
 */
namespace QuateVia.http
{
    /// <summary>What to download (downloadInfo) and where to write it.</summary>
    public class FileDownload
    {
        public FileListEntry downloadInfo;
        public string destinationFilePath;

        public FileDownload()
        {
        }

        /// <summary>
        /// Size and checksum are kept unchanged for FileDownloader, which skips the size check when
        /// size is 0 or less and the checksum check when checksum is null or empty.
        /// </summary>
        public FileDownload(string url, string destinationFilePath, long size, string checksum)
            : this(destinationFilePath, new FileListEntry(url, size, checksum))
        {
        }

        public FileDownload(string destinationFilePath, FileListEntry info)
        {
            this.destinationFilePath = destinationFilePath;
            downloadInfo = info;
        }
    }
}
