/*
 * Base for update checkers. The constructor starts a background check when the custom autoupdater
 * is enabled, and a subclass fetches the info in DownloadUpdateInfo. SaveUpdateInfo stores that
 * info in PlayerPrefs, parses it and compares the server's version code with the local one.
 * Assigning UPDATE_AVAILABLE or NO_UPDATE is what fires checkingDoneListener, queued to the main
 * thread through Loom.
 */
using UnityEngine;
using System;
using System.Threading;
using QuateVia;
using QuateVia.updater;

public abstract class UpdaterBase
{
	private const string UPDATE_INFO_KEY = "updateInfo";
	
	public enum UpdateState
	{
		NONE,
		NEED_CHECKING,
		CHECKING_FOR_NEW_VERSION,
		NO_UPDATE,
		UPDATE_AVAILABLE
	}
	
	public event DefaultDelegate checkingDoneListener;

	private UpdateState _updateState;
	/// <summary>
	/// Every assignment of a final state fires the listener again, even if the state was already
	/// final.
	/// </summary>
	public UpdateState updateState {
		get { 
			return _updateState;
		}
		set {
		  switch (value) {
			case UpdateState.UPDATE_AVAILABLE:
				_updateState = value;
				OnCheckingDone ();
				break;
			
			case UpdateState.NO_UPDATE:
				_updateState = value;
				OnCheckingDone ();
				break;
			default:
				_updateState = value;
				break;
			}
		}
	}

	protected bool infoParsed = false;
	
	protected ServerVersionInfo updateInfo;

	public UpdaterBase ()
	{
		if (!GameConstants.USE_CUSTOM_AUTOUPDATER) {
			return;
		}
		// A new instance is always in NONE here, so this branch runs whenever the feature is on.
		if (updateState == UpdateState.NONE || updateState == UpdateState.NEED_CHECKING) {
        	updateState = UpdateState.NEED_CHECKING;
			CheckForUpdatesInThread ();
        }
    }
	
	protected void OnCheckingDone ()
	{
		if (checkingDoneListener != null) {
			Loom.QueueOnMainThread (() => {
				checkingDoneListener ();
			});
		}
	}

	protected void SaveUpdateInfo (string updateInfoStr)
	{
		// An empty response counts as no update and still fires the done event.
		if (string.IsNullOrEmpty (updateInfoStr)) {
			Debug.Log ("No update info found");
			updateState = UpdateState.NO_UPDATE;
			return;
		}
		PlayerPrefs.SetString (UPDATE_INFO_KEY, updateInfoStr);
		updateInfo = ServerVersionInfo.ParseUpdateInfo (updateInfoStr);
		infoParsed = true;
		// The comparison is strict: server 12 against local 12 gives NO_UPDATE, while 13 against
		// 12 gives UPDATE_AVAILABLE.
		if (updateInfo.versionCode > VersionInfo.Instance.versionCode) {
			Debug.Log ("New version " + updateInfo.versionCode + ", " + updateInfo.versionName + " available!");
			updateState = UpdateState.UPDATE_AVAILABLE;
		} else {
			if (Game.IsDebugBuild) {
				Debug.Log ("Game up to date.");
			}
			updateState = UpdateState.NO_UPDATE;
		}
	}
	
	public Thread CheckForUpdatesInThread ()
	{
		// Without a connection this returns null and the state stays NEED_CHECKING, so no done
		// event fires.
		if (!Ekapeli.EkapeliInstance.InternetReachable ()) {
			Debug.Log ("no net");
			return null;
		}

		if (Game.IsDebugBuild) {
			Debug.Log ("Checking for updates");
		}
      updateState = UpdateState.CHECKING_FOR_NEW_VERSION;
		Loom.Initialize ();
		return Loom.RunAsync (() => {
			DownloadUpdateInfo ();
		});
	}
	
	protected abstract void DownloadUpdateInfo ();
	
	protected void ParseUpdateInfo ()
	{
		// Reloads the info that SaveUpdateInfo last stored in PlayerPrefs.
		String updateInfoStr = PlayerPrefs.GetString (UPDATE_INFO_KEY);
		if (updateInfoStr != null) {
			updateInfo = ServerVersionInfo.ParseUpdateInfo (updateInfoStr);
			infoParsed = true;
			if (Game.IsDebugBuild) {
				Debug.Log ("Saved info: " + updateInfo.ToString ());
			}
		}
	}	
}
