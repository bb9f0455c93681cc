/*
 * Downloads a Windows update archive and then the updater files on one named background thread,
 * exposing progress through a DownloadProgress object that the thread writes and the UI polls. The
 * result reaches downloadFinishedEvent through Loom on the main thread, with the archive as the
 * only file on success. If a cancellation reaches the thread as OperationCanceledException, it
 * reports RESULT_CANCEL and shows a dialog.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using QuateVia;
using QuateVia.http;

namespace QuateVia.updater
{
	public class PCUpdateDownloader
	{
		public delegate void DownloadFinishedDelegate (ProcessDoneResult result, params FileInfo[] downloadedFiles);

		public event DownloadFinishedDelegate downloadFinishedEvent;
		
		/// <summary>
		/// Written from the download thread and polled by the UI; its message and sizes change
		/// between the two download phases.
		/// </summary>
		public DownloadProgress downloadProgress = new DownloadProgress (string.Empty, 0, 0, 0);
		
		private WindowsServerVersion updateInfo;
		
		private FileDownloader fileDownloader;
		
		private Thread updaterThread;

		private DownloadProgressListener downloadProgressListener;

		private static string FILE_COPIER_URL { get { return LaunchConfig.UpdateServer + "/files/unity_windows/Updater.exe"; } }
		
		private static string FILE_COPIER_ADMIN_URL { get { return LaunchConfig.UpdateServer + "/files/unity_windows/FileCopyAdmin.exe"; } }
		
		private const string UPDATE_THREAD_NAME = "GGUpdaterThread";
		
		public PCUpdateDownloader (WindowsServerVersion windowsUpdateInfo)
		{
			updateInfo = windowsUpdateInfo;
			
			downloadProgressListener = new DownloadProgressListener (DownloadProgressUpdate);
		}
		
		public bool IsRunning ()
		{
			return updaterThread != null && updaterThread.IsAlive;
		}
		
		private void DownloadProgressUpdate (long downloadedBytes, long totalBytes)
		{
			downloadProgress.downloadedSize = downloadedBytes;
			downloadProgress.totalSize = totalBytes;
			// Example: 2,500,000 of 10,000,000 bytes gives 0.25.
			downloadProgress.progress = (float)downloadedBytes / (float)totalBytes;
		}
		
		public void DownloadUpdateInThread (FileInfo downloadFile)
		{
			// Without server info no thread starts and no finished event fires.
			if (updateInfo == null) {
				Debug.LogWarning ("updateInfo is null, this probably shouldn't happen?");
				return;
			}
			
			Debug.Log ("Downloading " + updateInfo.updateFileURL);
			downloadProgress.message = "Downloading update";
			
			fileDownloader = new FileDownloader ();
			FileDownload fd = new FileDownload ();
			// The server's expected size and checksum travel with the URL in the file list entry.
			fd.downloadInfo = new FileListEntry (updateInfo.updateFileURL, updateInfo.fileSize, updateInfo.checksum);
			fd.destinationFilePath = downloadFile.FullName;
			
			// Initialized on the calling thread before the worker needs to queue its result back
			// through Loom.
			Loom.Initialize ();
			updaterThread = new Thread (() => {
				try {
					FileInfo downloadFilePath = fileDownloader.DownloadFile (downloadProgressListener, fd);
					
					Debug.Log ("Update file downloaded");
					
					// Progress is reset so the button restarts from 0% for the second phase.
					downloadProgress.message = "Downloading updater files";
					downloadProgress.totalSize = 0;
					downloadProgress.downloadedSize = 0;
					downloadProgress.progress = 0;
					
					WindowsUpdaterEXE.DownloadUpdaterFiles ();
					Debug.Log ("Updater files downloaded");
					// Cleared before reporting success, so IsRunning and Cancel treat the work as
					// finished.
					updaterThread = null;
					OnDownloadFinished (ProcessDoneResult.RESULT_OK, downloadFilePath);
				} catch (System.OperationCanceledException) {
					Debug.Log ("Update canceled");
					OnDownloadFinished (ProcessDoneResult.RESULT_CANCEL);
					GUIHandler.ShowMessageDialog ("Canceled", "Update canceled", DialogType.POSITIVE);
				} catch (Exception e) {
					Debug.LogException (e);
					OnDownloadFinished (ProcessDoneResult.RESULT_ERROR);
					GUIHandler.ShowMessageDialog ("Error", e.Message, DialogType.POSITIVE);
				}
			});
			
			updaterThread.Name = UPDATE_THREAD_NAME;
			updaterThread.Start ();
		}
		
		private void OnDownloadFinished (ProcessDoneResult processDoneResult, params FileInfo[] downloadedFiles)
		{
			// With no subscriber, nothing is queued.
			if (downloadFinishedEvent != null) {
				Loom.QueueOnMainThread (() => {
					downloadFinishedEvent (processDoneResult, downloadedFiles);
				});
			}
		}
		
		internal void Cancel ()
		{
			if (updaterThread != null && updaterThread.IsAlive) {
				fileDownloader.Cancel ();
				updaterThread = null;
			}
		}
	}
}
