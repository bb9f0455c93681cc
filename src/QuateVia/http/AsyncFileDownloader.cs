using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.http
{
    /// <summary>
    /// Downloads a list of files one after another on a worker thread. fileDownloaded is called after each file,
    /// the done callback once with true when all files were downloaded, false when one failed (the rest are skipped).
    /// The callbacks run on the main thread when callbackOnMainThread is set, otherwise on the worker thread.
    /// </summary>
    public class AsyncFileDownloader
    {
        private readonly bool callbackOnMainThread;
        private readonly DefaultDelegate fileDownloaded;

        public AsyncFileDownloader(bool callbackOnMainThread, DefaultDelegate fileDownloaded)
        {
            this.callbackOnMainThread = callbackOnMainThread;
            this.fileDownloaded = fileDownloaded;
        }

        /// <summary>
        /// All files share one FileDownloader and download in list order. The first failure is
        /// logged and skips the rest, and an empty list reports true straight away.
        /// </summary>
        public void DownloadFilesAsync(DownloadProgressListener progressListener, List<FileDownload> downloads, BoolDelegate callback)
        {
            Loom.RunAsync(() =>
            {
                bool result = true;
                FileDownloader downloader = new FileDownloader();
                foreach (FileDownload download in downloads)
                {
                    try
                    {
                        downloader.DownloadFile(progressListener, download);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        result = false;
                        break;
                    }
                    // Fires only after a file downloaded without an exception, never for the file
                    // that failed.
                    if (fileDownloaded != null)
                        Invoke(() => fileDownloaded());
                }
                if (callback != null)
                    Invoke(() => callback(result));
            });
        }

        /// <summary>
        /// With callbackOnMainThread the action is queued and the worker goes on without waiting
        /// for it; otherwise the action runs inline on the worker thread.
        /// </summary>
        private void Invoke(Action action)
        {
            if (callbackOnMainThread)
                Loom.QueueOnMainThread(action);
            else
                action();
        }
    }
}
