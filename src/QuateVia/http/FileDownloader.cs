/*
 * Streams one HTTP response body straight into the destination file, then checks the finished
 * file. If the status is not a success, it throws before the file is created. After streaming, the
 * checks run in a fixed order: cancellation, then size, then checksum. Any failed check deletes
 * the file and then throws. AsyncFileDownloader runs one instance through a list of downloads and
 * stops at the first exception.
 */
using System;
using System.IO;
using System.Net.Http;
using QuateVia.encryption;

namespace QuateVia.http
{
    /// <summary>
    /// Downloads files one at a time on the calling thread, reporting the bytes downloaded, and checks the size and
    /// checksum given in the FileListEntry (an MD5 hex string or a base64 SHA1, as EncryptionTool makes them).
    /// A file that fails a check is deleted.
    /// </summary>
    public class FileDownloader
    {
        private const int BUFFER_SIZE = 64 * 1024;
        private const int MD5_HEX_LENGTH = 32;

        /// <summary>
        /// One HttpClient is shared by every FileDownloader instance and reused for all requests.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Volatile so that a Cancel call from another thread is seen by the read loop running on
        /// the downloading thread.
        /// </summary>
        private volatile bool canceled;

        public FileDownloader()
        {
        }

        /// <summary>
        /// Makes the running and any later DownloadFile throw OperationCanceledException.
        /// </summary>
        public void Cancel()
        {
            canceled = true;
        }

        public FileInfo DownloadFile(DownloadProgressListener progressListener, FileDownload download)
        {
            FileListEntry info = download.downloadInfo;
            FileInfo file = new FileInfo(download.destinationFilePath);
            // Creates any missing parent folders, so a destination path may point into folders
            // that do not exist yet.
            if (!file.Directory.Exists)
                file.Directory.Create();

            // With ResponseHeadersRead the call returns once the headers arrive, and the body is
            // read chunk by chunk below instead of being buffered whole; GetResult blocks the
            // calling thread.
            using (var response = client.GetAsync(info.fileURI, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                    throw new IOException("Downloading " + info.fileURI + " failed: " + (int)response.StatusCode + " " + response.ReasonPhrase);

                // The expected total comes from the entry's size when that is positive, otherwise
                // from Content-Length, otherwise it is 0. For example, fileSize 0 with
                // Content-Length 5000 reports progress out of 5000.
                long totalBytes = info.fileSize > 0 ? info.fileSize : response.Content.Headers.ContentLength ?? 0;
                long downloadedBytes = 0;
                using (Stream input = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                using (Stream output = file.Create())
                {
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked after each read and before the write, so the chunk just read is
                        // dropped once the download is canceled.
                        if (canceled)
                            break;
                        output.Write(buffer, 0, read);
                        downloadedBytes += read;
                        if (progressListener != null)
                            progressListener(downloadedBytes, totalBytes);
                    }
                }
            }
            // FileInfo caches its attributes, so it is refreshed here to make Length report the
            // size actually written.
            file.Refresh();

            if (canceled)
            {
                file.Delete();
                throw new OperationCanceledException("Download of " + info.fileURI + " canceled");
            }
            long size = file.Length;
            // A positive expected size must match exactly. A size of 0 or less skips this check,
            // and the file is then judged by its checksum alone.
            if (info.fileSize > 0 && size != info.fileSize)
            {
                file.Delete();
                throw new IOException("Downloaded " + info.fileURI + " has size " + size + ", expected " + info.fileSize);
            }
            if (!string.IsNullOrEmpty(info.fileCheckSum) && !ChecksumMatches(file, info.fileCheckSum))
            {
                file.Delete();
                throw new IOException("Checksum of downloaded " + info.fileURI + " does not match");
            }
            return file;
        }

        private static bool ChecksumMatches(FileInfo file, string checksum)
        {
            // A checksum of exactly 32 characters is compared with the MD5 hex digest, ignoring
            // letter case. A checksum of any other length goes to ValidateFileHash.
            if (checksum.Length == MD5_HEX_LENGTH)
                return string.Equals(EncryptionTool.CalculateFileMD5Hash(file), checksum, StringComparison.OrdinalIgnoreCase);
            return EncryptionTool.ValidateFileHash(file, checksum);
        }
    }
}
