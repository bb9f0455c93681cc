/*
 * Checks once per run, on a background thread through Loom, that a 2 MiB temporary file can be
 * written to common storage; if writing throws an IOException, it asks the main game object on the
 * main thread to show a disk space warning.
 */
using System;
using System.IO;
using QuateVia;
using QuateVia.files;
using UnityEngine;

public class DiskSpaceChecker  {

	const int TEST_DATA_SIZE = 2 * 1024 * 1024;

	static bool tested = false;
	
	public static void PerformDiskSpaceCheck() {
		if (tested) {
			Debug.LogWarning("Prevented trying to rerun disk space check.");
			return;
		}
		// Ticks/10000 converts 100-nanosecond ticks to milliseconds, so each run gets a fresh name
		// that FileMode.CreateNew will accept.
		var checkFile = DataStorage.Instance.GetCommonFile("disk_space_check" + (DateTime.Now.Ticks/10000) + ".tmp");
		// Set before the async work starts, so a second call is refused even while the first check
		// is still running.
		tested = true;
		Loom.RunAsync(() => {
			bool shouldWarn = false;
			try {
				if (!checkFile.Directory.Exists) {
					checkFile.Directory.Create();
				}
				using (var fs = new FileStream(checkFile.FullName, FileMode.CreateNew, FileAccess.ReadWrite)) {
					byte[] data = new byte[512*1024];
					// Four 512 KiB writes of zero bytes reach TEST_DATA_SIZE.
					for(int written = 0; written < TEST_DATA_SIZE; written += data.Length) {
						fs.Write(data, 0, data.Length);
					}
				}
			}
			catch (IOException ex) {
				Debug.Log("Disk space check: Writing test data failed! " + ex.Message);
				shouldWarn = true;
			}
			catch(Exception ex) {
				// Only an IOException leads to the warning; any other exception is just logged.
				Debug.LogException(ex);
			}
			finally {
				if (checkFile.Exists) {
					try {
						checkFile.Delete();
					}
					catch (Exception) {
						// Couldn't delete test file, but this isn't critical, so ignore.
					}
				}
				if (shouldWarn) {
					// The warning is shown on the main thread because it runs game code.
					Loom.QueueOnMainThread(() => {
						Ekapeli.EkapeliInstance.DiskSpaceWarning();
					});
				}
			}
		});
	}

}
