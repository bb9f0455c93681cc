/*
 * Progress update that adds a total size and a downloaded size to the base message and progress
 * value.
 */
namespace QuateVia.updater
{
    public class DownloadProgress : ProgressUpdate
    {
        public long totalSize;
        public long downloadedSize;

        public DownloadProgress(string message, float progress, long totalSize, long downloadedSize) : base(message, progress)
        {
            this.totalSize = totalSize;
            this.downloadedSize = downloadedSize;
        }
    }
}
