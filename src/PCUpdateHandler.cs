/*
 * Runs the Windows self-update flow. Awake starts a version check, and when the checker reports an
 * available update the handler downloads the archive on a worker thread, extracts it into a
 * temporary cache folder, and asks the player to install once the main menu is showing. The static
 * UpdateState records the stage. It decides whether a progress button is built on each scene start
 * and whether the install dialog appears. The downloader, extractor and checker deliver their
 * callbacks through Loom onto the main thread. Installing hands the extracted folder and the game
 * root to an external updater and then exits the game.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.files;
using QuateVia.updater;

[DisallowMultipleComponent]
public class PCUpdateHandler : MonoBehaviour
{
	public enum PCUpdateState
	{
		NONE,
		CHECKING_FOR_UPDATE,
		NO_UPDATE,
		DOWNLOADING_UPDATE,
		EXTRACTING_UPDATE,
		READY_TO_INSTALL,
		CANCELED,
		DONE
	}
	
	/// <summary>
	/// Starts at NONE and is set only by this class; CreateProgressButton builds nothing until it
	/// is DOWNLOADING_UPDATE or EXTRACTING_UPDATE.
	/// </summary>
	public static PCUpdateState UpdateState { get; private set; }

	/// <summary>
	/// Points at the handler whose Awake ran most recently.
	/// </summary>
	public static PCUpdateHandler instance;
	private PCUpdateChecker updateChecker;
	private PCUpdateDownloader downloader;
	private GameObject buttonCanvasObject;
	private ProgressButton progressButton;
	
	/// <summary>
	/// Set when extraction starts and read again by DoInstallation as the source folder passed to
	/// the external updater.
	/// </summary>
	private DirectoryInfo extractDir;
	
	/// <summary>
	/// Created once in Start and reused by SparseUpdate, so each 0.2 s poll does not allocate a new
	/// wait object.
	/// </summary>
	private WaitForSeconds waitFor;
	private UpdateExtractor extractor;
 
	/// <summary>
	/// The progress shown on the button: it takes the downloader's object during download, then a
	/// new object whose progress the extraction callback writes.
	/// </summary>
	private ProgressUpdate progressUpdate; 

	void Awake ()
	{
		instance = this;
		// The checker's constructor may already start a background check, so the listener is
		// attached immediately after construction.
		updateChecker = new PCUpdateChecker ();
		updateChecker.checkingDoneListener += UpdateChecked;
	}

	private void UpdateChecked ()
	{
		if (updateChecker.updateState == UpdaterBase.UpdateState.UPDATE_AVAILABLE) {
			WindowsServerVersion serverVersion = updateChecker.pcUpdateInfo;
			// The checker is dropped once its version info has been taken.
			updateChecker = null;

			// prepare temp dir
			DirectoryInfo downloadDir = new DirectoryInfo (Path.Combine (DataStorage.temporaryCachePath,
				String.Format ("{0}/{1}", LaunchConfig.Instance.gameID, serverVersion.versionCode
			)));
			// Example: with server game 5 and version 12 the file is update_5_12.zip inside a
			// folder named from LaunchConfig's game id and version 12, under the temporary cache
			// path.
			FileInfo downloadFile = new FileInfo (Path.Combine (downloadDir.FullName, String.Format ("update_{0}_{1}.zip", serverVersion.gameID, serverVersion.versionCode)));
			
			UpdateState = PCUpdateState.DOWNLOADING_UPDATE;
			Debug.Log ("Update available, downloading");

			
			downloader = new PCUpdateDownloader (serverVersion);
			downloader.downloadFinishedEvent += DownloadFinished;
			downloader.DownloadUpdateInThread (downloadFile);
			// Builds the button now if the main menu is current; otherwise SceneLoadListener
			// builds it when the main menu starts.
			CreateProgressButton ();
		} else {
            UpdateState = PCUpdateState.NO_UPDATE;
			// With nothing to download the handler removes itself, and OnDestroy detaches the game
			// event listeners.
			Destroy (this.gameObject);
		}
	}
	
	private void DownloadFinished (ProcessDoneResult result, params FileInfo[] downloadedFiles)
	{
		if (result == ProcessDoneResult.RESULT_OK) {
			UpdateState = PCUpdateState.EXTRACTING_UPDATE;
			downloader = null;
			Debug.Log ("Update downloaded, extracting");
			// On success the downloader passes the update archive as its only file.
			FileInfo updateArchive = downloadedFiles [0];
			
			ExtractUpdateFiles (updateArchive);
		} else {
			Debug.LogError ("Downloading update failed");
			// CANCELED stops CreateProgressButton from building a button on later scene loads.
			UpdateState = PCUpdateState.CANCELED;
		}
	}
	
	private void ExtractUpdateFiles (FileInfo updateArchive)
	{
		// A new progress object replaces the downloader's, so the button switches to extraction
		// progress starting at 0.
		progressUpdate = new ProgressUpdate ("Extracting update...", 0);
		// Example: archive update_5_12.zip with launch game id 7 gives the folder
		// gg_extracted_update_7_update_5_12 under the temporary cache path.
		extractDir = new DirectoryInfo (
			Path.Combine (DataStorage.temporaryCachePath,
			              string.Format ("{0}_{1}_{2}", "gg_extracted_update", QuateVia.LaunchConfig.Instance.gameID, Path.GetFileNameWithoutExtension (updateArchive.Name))
			)
		);
        // A leftover folder from an earlier run is handed to FileOperations.DelTree; a missing one
        // is created.
        if (extractDir.Exists) { 
            FileOperations.DelTree(false, new DirectoryInfo[] { extractDir });
        } else {
            extractDir.Create();
        }
        // Refresh reloads the cached state of the DirectoryInfo after the delete or create.
        extractDir.Refresh();
		extractor = new UpdateExtractor ();
		extractor.ExtractFullUpdateInThread (updateArchive, extractDir, ExtractionDone, ExtractionUpdate);
	}
	
	private void ExtractionUpdate (float progress)
	{
		// The value is only stored here; SparseUpdate pushes it to the button on its next poll.
		progressUpdate.progress = progress;
	}

	private void ExtractionDone (ProcessDoneResult result)
	{
        // Input is switched back on whatever the result.
        GInput.inputEnabled = true;

		Destroy (buttonCanvasObject);
		
		extractor = null;
		
        if (result == ProcessDoneResult.RESULT_OK) {
            UpdateState = PCUpdateState.READY_TO_INSTALL;
            Debug.Log("Update extracted to " + extractDir.FullName);
			
            // If another scene is active, SceneLoadListener shows the dialog when the main menu
            // next starts.
            if (QuateVia.Game.Instance.CurrentModuleIs(SceneName.MAIN_MENU)) {
                ShowInstallConfirmation();
            }
		} else {
            Debug.LogError("Failed to extract update to " + extractDir.FullName);
            UpdateState = PCUpdateState.CANCELED;
        }
	}

	/// <summary>
	/// Runs after Awake. The CreateProgressButton call does nothing unless a download or extraction
	/// is already under way.
	/// </summary>
	private void Start ()
	{
		waitFor = new WaitForSeconds (0.2f);
		Game.Instance.QuitEvent += QuitListener;
		Game.Instance.SceneStartedEvent += SceneLoadListener;
		CreateProgressButton ();
	}
	
	private void OnDestroy ()
	{
		// The Game events are detached only while the game has not exited.
		if (!Game.Exited) {
			Game.Instance.QuitEvent -= QuitListener;
			Game.Instance.SceneStartedEvent -= SceneLoadListener;
		}
	}

	private void SceneLoadListener (string moduleName)
	{
		// Called on every scene start; CreateProgressButton itself limits this to the main menu
		// during download or extraction.
		CreateProgressButton ();
		if (UpdateState == PCUpdateState.READY_TO_INSTALL && moduleName == SceneName.MAIN_MENU.ToString()) {
            ShowInstallConfirmation();
		}
	}

    private void ShowInstallConfirmation() {
        GUIHandler.ShowConfirmDialog("Update ready", "Game update ready to install, do you want to install it now?", InstallConfirmed);
    }
	
	private void CreateProgressButton ()
	{
        if (UpdateState == PCUpdateState.DOWNLOADING_UPDATE || UpdateState == PCUpdateState.EXTRACTING_UPDATE)
        {
            if (Game.Instance.CurrentModuleIs(SceneName.MAIN_MENU))
			{
				buttonCanvasObject = Instantiate (Resources.Load ("UpdaterButtonCanvas")) as GameObject;
				progressButton = buttonCanvasObject.GetComponentInChildren<ProgressButton> ();
				// Seeds the new button with the downloader's progress while the downloader still
				// exists, otherwise with the extraction progress.
				progressButton.UpdateProgress (downloader != null ? downloader.downloadProgress : progressUpdate);
				progressButton.StopListener += StopUpdate;
			
				// Each button that is created starts its own polling loop.
				StartCoroutine (SparseUpdate ());
			}
		}
	}

	private void StopUpdate()
	{
		// Only the worker that matches the current stage is cancelled. Destroying the object
		// afterwards also stops its coroutines.
		if (UpdateState == PCUpdateState.EXTRACTING_UPDATE) {
			extractor.Cancel ();
		}
		if (UpdateState == PCUpdateState.DOWNLOADING_UPDATE) {
			downloader.Cancel ();
		}
		Destroy (buttonCanvasObject);
		Destroy (gameObject);
	}

	private void InstallConfirmed (object sender, EventArgs e)
	{
		// A true Result means the player accepted the install.
		if (((ConfirmDialogArgs)e).Result) {
			UpdateState = PCUpdateState.DONE;
			DoInstallation ();
		} else {
			UpdateState = PCUpdateState.CANCELED;
		}
	}
	
	private void DoInstallation ()
	{
		// The game root is the parent folder of Application.dataPath.
		DirectoryInfo gameDir = GetGameRootDir ();
		Debug.LogWarning ("Start installing update from " + extractDir.FullName + " to " + gameDir);
		Debug.Log (String.Format ("Start update from {0} to {1}", extractDir.FullName, gameDir.FullName));
		try {
			// The game exits only if starting the external updater does not throw; on an error the
			// stage becomes CANCELED and the message is shown to the player.
			WindowsUpdaterEXE.StartUpdate (extractDir, gameDir);
			Ekapeli.ExitGame ();
		} catch (Exception e) {
			Debug.LogException (e);
			UpdateState = PCUpdateState.CANCELED;
			GUIHandler.ShowMessageDialog ("Error", e.Message, DialogType.POSITIVE);
		}
	}

	private IEnumerator SparseUpdate ()
	{
		// Polls every 0.2 s until the component is disabled or its object destroyed.
		while (enabled) {
			UpdateProgress ();
			yield return waitFor;
		}
	}
	
	private void UpdateProgress ()
	{
		if (UpdateState == PCUpdateState.DOWNLOADING_UPDATE) {
			progressUpdate = downloader.downloadProgress;
		}
		if (progressButton != null) {
			progressButton.UpdateProgress (progressUpdate);
		}
	}

	private void QuitListener ()
	{
		// Cancels whichever worker is still active when the game quits.
		if (downloader != null && downloader.IsRunning ())	{
			Debug.Log ("Canceling");
			downloader.Cancel ();
		}
		if (extractor != null) {
			extractor.Cancel ();
		}
	}          
	
    private static DirectoryInfo GetGameRootDir() {
        DirectoryInfo gameDir = null;
        gameDir = new DirectoryInfo(Application.dataPath).Parent;
        return gameDir;
    }
}
