/*
 * Signature of progress callbacks that receive the bytes downloaded so far and the expected total.
 */
namespace QuateVia.http
{
    public delegate void DownloadProgressListener(long downloadedBytes, long totalBytes);
}
