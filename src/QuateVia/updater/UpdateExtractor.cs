/*
 * Extracts update zip archives into a destination folder, either one full archive or many per-file
 * archives listed in a signed filelist.txt. The InThread variants run the work through
 * Loom.RunAsync and report RESULT_OK, RESULT_CANCEL or RESULT_ERROR to an optional listener on the
 * main thread. Cancellation is cooperative: Cancel clears the volatile running flag, which the
 * file-list loop checks, and passes the stop to the ZipFileExtractor if one exists.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using QuateVia;
using QuateVia.files;
using QuateVia.compression;

namespace QuateVia.updater
{
	public class UpdateExtractor
	{
		/// <summary>
		/// Volatile because Cancel and the Running setter write it from another thread while the
		/// extraction thread reads it.
		/// </summary>
		private volatile bool running;
		
		public bool Running {
			set {
				running = value;
				if (!running && extractor != null) {
					extractor.Running = false;
				}
			}
		}
    
		private ZipFileExtractor extractor;

		public UpdateExtractor ()
		{
		}
		
		public void ExtractFullUpdate (FileInfo updateArchive, DirectoryInfo destinationFolder, ExtractionProgressDelegate progressListener)
		{
			running = true;
			// A null or missing archive throws, which the threaded wrapper turns into
			// RESULT_ERROR.
			if (updateArchive == null) {
				throw new System.ArgumentException ("No source file");
			}
			if (!updateArchive.Exists) {
				throw new System.IO.IOException ("Update file " + updateArchive.FullName + " does not exist");
			}
			
			ExtractInfo extractInfo = new ExtractInfo ();
			extractInfo.archiveFile = updateArchive.FullName;
			extractInfo.destinationDir = destinationFolder.FullName;
			
			extractor = new ZipFileExtractor ();
			
			Debug.Log("extracting files");
			extractor.ExtractFiles (progressListener, extractInfo);
		}
		
		public void ExtractUpdate (DirectoryInfo sourceFolder, DirectoryInfo destinationFolder, ExtractionProgressDelegate progressListener)
		{
			running = true;
			if (sourceFolder == null || !sourceFolder.Exists) {
				throw new ArgumentException ("Source folder does not exist");
			}
			
			// The source folder must hold filelist.txt. Load throws if the list's signature fails,
			// and the run then ends as an error.
			FileInfo fileList = new FileInfo (Path.Combine (sourceFolder.FullName, "filelist.txt"));
			if (!fileList.Exists) {
				throw new IOException ("No file list found at " + sourceFolder.FullName);
			}
			
			UpdateFileList updateFileList = new UpdateFileList ();
			updateFileList.Load (fileList);
			
			// create ExtractInfos from file list
			List<ExtractInfo> extractInfos = new List<ExtractInfo> ();
			for (int i = 0; i < updateFileList.Count && running; i++) {
				UpdateFileListEntry fileListEntry = updateFileList [i];
				FileInfo updateFile = new FileInfo (Path.Combine (sourceFolder.FullName, fileListEntry.fileURI));
				// Archives that are listed but absent from the folder are skipped without error.
				if (!updateFile.Exists) {
					continue;
				}
				string destinationRelPath = string.Empty;
				// Only the directory part of the target path is kept. For a/b/c.txt the archive
				// goes to destination/a/b; for c.txt, or /c.txt with its separator at index 0, it
				// goes to the destination itself.
				int pathSepIndex = fileListEntry.uncompressedRelativePath.LastIndexOf ('/');
				if (pathSepIndex > 0) {
					destinationRelPath = fileListEntry.uncompressedRelativePath.Substring (0, fileListEntry.uncompressedRelativePath.LastIndexOf ('/'));	
				}
				ExtractInfo extractInfo = new ExtractInfo ();
				extractInfo.archiveFile = Path.Combine (sourceFolder.FullName, fileListEntry.fileURI);
				extractInfo.destinationDir = Path.Combine (destinationFolder.FullName, destinationRelPath);
				extractInfos.Add (extractInfo);
			}

			// A cancel during list building raises OperationCanceledException, which the threaded
			// wrapper reports as RESULT_CANCEL.
			if (!running) {
				throw new System.OperationCanceledException();
			}
			extractor = new ZipFileExtractor ();
			extractor.ExtractFiles (progressListener, extractInfos.ToArray ());
		}
		
		public Thread ExtractFullUpdateInThread (FileInfo updateArchive, DirectoryInfo destinationFolder, ProcessDoneDelegate doneListener, ExtractionProgressDelegate progressListener)
		{
			Debug.Log ("Start updater thread");
			Loom.Initialize ();
			// Returns the worker thread created by Loom.RunAsync.
			return Loom.RunAsync (() => {
				try {
					ExtractFullUpdate (updateArchive, destinationFolder, progressListener);
					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
								doneListener (ProcessDoneResult.RESULT_OK);
							});
					}
				} catch (System.OperationCanceledException) {
					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
								doneListener (ProcessDoneResult.RESULT_CANCEL);
							});
					}
				} catch (Exception e) {
					Debug.LogException (e);
					if (doneListener != null) {
						Loom.QueueOnMainThread (() => {
								doneListener (ProcessDoneResult.RESULT_ERROR);
							});
					}
				}
			});	
		}
		
		/// <summary>
		/// Same wrapper as ExtractFullUpdateInThread, but for the file-list form.
		/// </summary>
		public Thread ExtractUpdateInThread (DirectoryInfo sourceFolder, DirectoryInfo destinationFolder, ProcessDoneDelegate listener, ExtractionProgressDelegate progressListener)
		{
			Loom.Initialize ();
			return Loom.RunAsync (() => {
				try {
					ExtractUpdate (sourceFolder, destinationFolder, progressListener);
					if (listener != null) {
						Loom.QueueOnMainThread (() => {
								listener (ProcessDoneResult.RESULT_OK);
							});
					}
				} catch (System.OperationCanceledException) {
					if (listener != null) {
						Loom.QueueOnMainThread (() => {
								listener (ProcessDoneResult.RESULT_CANCEL);
							});
					}
				} catch (Exception e) {
					Debug.LogException (e);
					if (listener != null) {
						Loom.QueueOnMainThread (() => {
								listener (ProcessDoneResult.RESULT_ERROR);
							});
					}
				}
			});
		}

		internal void Cancel ()
		{
			// The flag is cleared even when no ZipFileExtractor exists yet.
			running = false;
			if (extractor != null) {
				extractor.Running = false;
			}
		}
	}
}
