/*
 * Runs the screen where the current user picks one of their group's players, shows each player as
 * an animated avatar in a horizontally scrolling list, and then moves on to the level selector.
 * Start calls LoadPlayers, which first lays out the locally known players through
 * ShowCurrentPlayerGroupPlayers and the CreatePlayers coroutine, then, for server users, fetches
 * group membership and profiles with squared-backoff retry coroutines and redraws the list when
 * profiles arrive. Players whose game data or logs are not yet synchronised are queued, and Update
 * drains those queues one player at a time. PlayerClicked leads to PlayerSelected, which loads the
 * chosen player's data on a thread-pool thread while ModuleEndRoutine polls
 * selectedPlayerDataLoaded before switching modules. Exiting is delayed while uploads or server
 * calls are still pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using UnityEngine.UI;
using System.Threading;

using QuateVia.ValtaNix.Localization;
using QuateVia.player;
using QuateVia.ui;
using System.IO;
using System;
using QuateVia.sound;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.connection;
using QuateVia.user;
using System.Text;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.levelselector;
using QuateVia.playerregistration;
using QuateVia.RobotRunner;
using Prime31.GoKitLite;

namespace QuateVia.playerselector {
	public class PlayerSelector : GameModule {
		/// <summary>
		/// Name of the per-user binary file that holds the most-recently-selected player IDs,
		/// newest first.
		/// </summary>
		private const string latestPlayersFileName = "LatestPlayers";
		/// <summary>
		/// Line length at which SplitName breaks long names; SendPendingGameData and
		/// SendPendinLogData also use this value (20) as the cap on playerDataSendFailedCount.
		/// </summary>
		private const int MAX_TEXTLINE_CHARS = 20;
		/// <summary>
		/// Most-recently-used player IDs, newest at index 0, loaded in
		/// ShowCurrentPlayerGroupPlayers and rewritten by SetLatestPlayer.
		/// </summary>
		private List<long> storedLatestPlayers;

		/// <summary>
		/// Upload queues with no duplicates; the head of each is the next player sent, and a player
		/// leaves its queue only when the send callback finds nothing left unsynchronised.
		/// </summary>
		private List<Player> playersWithDataToSend = new List<Player>();
		private List<Player> playersWithLogsToSend = new List<Player>();


		/// <summary>
		/// playersList and playerAvatars are appended together in AddToPlayersPanel/AddPlayer, so
		/// an index into one refers to the same player in the other, which DeletePlayer and
		/// RegisterCheatPlayerCallback rely on.
		/// </summary>
		List<Player> playersList;
		List<Player> searchedPlayers;
		/// <summary>
		/// Keeps its entries and order across refreshes; AddPlayer replaces entries by player ID
		/// rather than rebuilding the list.
		/// </summary>
		List<SelectablePlayer> allSelectablePlayers;

		List<PlayerAvatar> playerAvatars;

		[Header("PlayerSelector")]
		public Canvas playersCanvas;
		[SerializeField] RectTransform playersHolder;
		[SerializeField] ScrollRect playersScroll;
		public SelectablePlayer playerPrefab;
		public GameObject avatarPrefab;
		public GameObject newPlayerParticles;
		public GameObject playerSelectedParticles;
		public GameObject spotlightSprite;

		bool searchUpdated;

		public Camera playersCamera;
		public Camera thumbNailCamera;

		[SerializeField] GameObject searchField;
		[SerializeField] GameObject newPlayerTooltipPrefab;
		[SerializeField] Renderer background;

		/// <summary>
		/// Scale range for the list entries: x at the screen edge, y at the centre, interpolated in
		/// UpdateAvatarScale.
		/// </summary>
		public Vector2 minMaxSize = new Vector2(0.7f, 1.1f);

		public AudioClip chosenSound;

		public RuntimeAnimatorController avatarAnimator;

		/// <summary>
		/// Set elsewhere to make PlayersAdded animate visibleSelectablePlayers[0] with particles;
		/// PlayersAdded clears it after one use.
		/// </summary>
		internal static bool highlightNewPlayer;
		List<long> playerIDs;

		float playerElementWidth;

		/// <summary>
		/// loading from ShowCurrentPlayerGroupPlayers until CreatePlayers has added every player;
		/// Update keeps the loading icon on while it is loading.
		/// </summary>
		private enum PlayerShowingStatusType { none, loading, loaded }

		PlayerShowingStatusType playerShowingStatus;

		internal List <SelectablePlayer> visibleSelectablePlayers { get; set; }

		/// <summary>
		/// Written by the selection thread and network callbacks and polled by ModuleEndRoutine;
		/// loading or loaded also blocks any further list refresh through PlayerAlreadySelected.
		/// </summary>
		private enum PlayerDataLoadedState { unknown, loading, loaded, failed }
		PlayerDataLoadedState selectedPlayerDataLoaded;
		[SerializeField] GameObject loadingIcon;
		private Coroutine PlayerCreationCoroutine;
		public GameObject PlayerManagerButton;
		public GameObject expirationInfo;
		private GameObject firstPlayerHint;
		public GameObject GiveLicenseCodeButton;
		[SerializeField] ServerAnimation serverAnimation;
		[SerializeField] GameObject exitInfoText;
		public GameObject unsentDataWarning;

		public ScrollRectAutoScroll autoScroll { get; private set; }
		private int minilogsDownloaded = 0;

		public bool UnableToLoadPlayerProfilesFromServer = false;
		public bool UnableToSendPlayerDataToServer = false;
		public bool UnableToSendLogDataToServer = false;

		/// <summary>
		/// The two Sending flags allow only one game-data send and one log send in flight;
		/// waitSecondsBeforeSendingMore and playerDataSendFailedCount are shared by both queues, so
		/// a failure in either delays and counts against the other too.
		/// </summary>
		bool SendingPlayerDataNow = false;
		bool SendingLogDataNow = false;
		float waitSecondsBeforeSendingMore = 0;
		private int playerDataSendFailedCount;

		/// <summary>
		/// Static so it survives leaving and re-entering the module; LoadPlayers only asks the
		/// server again once more than a minute has passed since it.
		/// </summary>
		private static DateTime lastServerLoad = new DateTime(0);
		/// <summary>
		/// Shared by both backoff coroutines and both send methods to detect the moment the
		/// internet becomes reachable again, which cuts any pending wait short.
		/// </summary>
		bool internetReachableLastTime = false;
		/// <summary>
		/// fixedDeltaTime saved in Start so OnDestroy can restore it.
		/// </summary>
		private float physicsDeltaTimeWas;

		/// <summary>
		/// Start from a place that might have cached the player IDs loaded
		/// from an earlier visit to prevent connection spam.
		/// </summary>
		public static void StartPlayerSelector() {
			// Test-robot mode follows whether a batch robot run is active, and it is set before
			// the module is activated.
			if (RobotBatchRunner.isRunning) {
				((QuateVia.Ekapeli)Game.Instance).SetTestRobotActive(true);
			} else {
				((QuateVia.Ekapeli)Game.Instance).SetTestRobotActive(false);
			}
			Game.Instance.ActivateModule(SceneName.PLAYER_SELECTOR);
		}

		/// <summary>
		/// Forces a player reload from servers.
		///
		/// This should be called when something has changed that the player selector should know
		/// about, e.g. a new player has been created.
		/// </summary>
		public static void ForcePlayersReload() {
			// Moving the last load back to the start of time makes the next LoadPlayers see more
			// than a minute elapsed and query the server.
			lastServerLoad = new DateTime (0);
		}


		/// <summary>
		/// Static and read by the player-loading thread in PlayerSelected, which waits while it is
		/// Loading.
		/// </summary>
		public static LoadingStatus loadingStatus { get; set; }

		private void LoadPlayers() {
			loadingStatus = LoadingStatus.Loading;

			User user = UserHandler.Instance.CurrentUser;

			// Runs before the list is drawn so that local players missing from every group appear
			// in it.
			ConvertGrouplessPlayers ();

			// The list is first built from what is stored locally; for server users it is rebuilt
			// once UpdatePlayerProfilesFromServer2 succeeds.
			ShowCurrentPlayerGroupPlayers();

			// Example: a return 30 seconds after a successful load gives TotalMinutes 0.5, so no
			// server call is made and only the upload queues are refilled.
			TimeSpan elapsedSinceLastServerLoad = DateTime.Now - lastServerLoad;

			if (GameSettings.useServers && !user.isLocal) {
				if (elapsedSinceLastServerLoad.TotalMinutes > 1) {
					StartCoroutine(UpdatePlayerProfilesFromServer(user, 0));
				} else {
					// This means that we are returning to player selector so
					// no loading is needed. The waiting icon is irritating in
					// this case as it just means an extra 2 seconds to wait
					// for what should be instantaneous.
					loadingStatus = LoadingStatus.Loaded;
					foreach (Player player in UserHandler.Instance.CurrentUser.CurrentGroup.Players) {
						QueuePlayerDataSendIfNeeded (player);
					}
				}
			} else {
				loadingStatus = LoadingStatus.Loaded;
				// Local users and server-less builds never reach the server callbacks, so the hint
				// for an empty list is shown here instead.
				ShowNewPlayerHint ();
			}
		}

		// In as future refactoring step this should be refactored to do the server side effect from User since it
		// is the only thing that directly uses it.
		private IEnumerator UpdatePlayerProfilesFromServer (User user, int tryCount) {
			// Increasing backoff to reduce spam AND deal with temporary outages
			float waitSeconds = tryCount * tryCount;
			// Wait is tryCount squared in one-second steps: try 0 waits nothing, try 3 waits 9
			// seconds.
			while (waitSeconds > 0) {
				yield return new WaitForSeconds(1f);
				waitSeconds -= 1;

				// When the internet has just come back, the wait ends at once and tryCount resets,
				// so the next failure backs off again from 1 second.
				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					tryCount = 0;
					waitSeconds = 0;
				}
				internetReachableLastTime = CheckConnection.InternetReachable;
			}

			// Without both server connections nothing is sent and the attempt is rescheduled with
			// a longer wait.
			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable) {
				// Get IDs first
				Debug.Log("Fetching player groups for user " + user.UserName);
				GameServer.Instance.QueueNetworkCall(
					() => GameServer.Instance.GetGroupsAndPlayers((result, onlinePlayerIDs, onlineGroupNames) => {
						// Unity's overloaded == reports a destroyed object as null, so a reply
						// that arrives after the module is gone is dropped.
						if (this == null) {
							return;//we've exited and no longer exist, this is a thread handing back something whenever it usually would
						}

						// Cleared on every reply; the NoConnection branch sets it again through
						// RetryUpdatePlayerProfilesFromServer.
						UnableToLoadPlayerProfilesFromServer = false;

						if (result == GraphoStatusCode.OK) {
							Debug.Log(String.Format("Loading players from server, user {0}, group {1}", user.UserName, user.CurrentGroup.groupName));
							OnlineIDsLoaded(onlinePlayerIDs, onlineGroupNames);
						} else if (result == GraphoStatusCode.NoConnection) {
							Debug.Log("No server connection");
							RetryUpdatePlayerProfilesFromServer (user, tryCount);
						} else if (result == GraphoStatusCode.InvalidRefreshToken) {
							Debug.Log("Invalid refresh token, logging out");
							Ekapeli.EkapeliInstance.ActivateModule(SceneName.LOGIN_SCREEN);
						} else if (result == GraphoStatusCode.InvalidLogin) {
							// The connection manager already informed the user
						} else {
							Debug.Log("Failed to get player groups");
							GUIHandler.ShowMessageDialog(null, Language.Get("playerGroupLoadingFailed",TK.SHEET_SERVERS) 
							                              + result);

							// This failure is not retried; loadingStatus stays FailedFromServer
							// until the module is reloaded.
							loadingStatus = LoadingStatus.FailedFromServer;
						}
					}), 10
				);
			} else {
				RetryUpdatePlayerProfilesFromServer (user, tryCount);
			}
		}

		/// <summary>
		/// Starts the next attempt with tryCount + 1 and flags the failure so the selection thread
		/// in PlayerSelected stops waiting for profiles.
		/// </summary>
		private void RetryUpdatePlayerProfilesFromServer (User user, int tryCount) {
			// Connection not available. Retry but wait a bit.
			StartCoroutine(UpdatePlayerProfilesFromServer(user, tryCount + 1));
			UnableToLoadPlayerProfilesFromServer = true;
		}

		private void OnlineIDsLoaded(
			List<long> onlinePlayerIDs,
			List<string> groupNames
		) {
			try {
				// Set before the loop, so even a partly failed update counts as a load for the
				// one-minute rule in LoadPlayers.
				lastServerLoad = DateTime.Now;

				var playerIdsToUpdate = new List<Player> ();
				// Server IDs with no matching local player are only logged and skipped; they
				// neither get profiles updated nor get queued for upload.
				for (int ix = 0; ix < onlinePlayerIDs.Count; ix++) {
					long onlinePlayerID = onlinePlayerIDs [ix];
					Player player = UserHandler.Instance.CurrentUser.GetPlayer (onlinePlayerID);
					if (player == null) {
						Debug.LogWarning ("Local player " + onlinePlayerID + " not found");
						continue;
					}

					playerIdsToUpdate.Add (player);

					QueuePlayerDataSendIfNeeded (player);
				}

				// With no known players, loading completes here and the list drawn from local data
				// stays as it is.
				if (playerIdsToUpdate.Count > 0) {
					Debug.Log ("Updating " + playerIdsToUpdate.Count + " player profiles");
					StartCoroutine (UpdatePlayerProfilesFromServer2 (playerIdsToUpdate, 0));
				} else {
					Debug.Log ("All profiles up to date");
					loadingStatus = LoadingStatus.Loaded;
				}


				// Register local players in these groups on server if they are not
				// registered
				if (!UserHandler.Instance.CurrentUser.isLocal) {
					// Local players that were never registered on the server are registered now,
					// with the callback sending their data once registration succeeds.
					foreach (Player player in UserHandler.Instance.CurrentUser.CurrentGroup.Players) {
						if (!player.IsRegistered) {
							player.LoadLocalData ();
							PlayerHandler.RegisterLocalPlayer (player, player.playerID, player.ResearchCode, AutoRegisterLocalPlayerCallback);
						}
					}

					// Receives the number of server-side player IDs.
					PlayerAdopter.OpenPlayerAdopterIfRequired(onlinePlayerIDs.Count);
				}
			} catch (Exception e) {
				// Any exception here is logged only; loadingStatus may then stay Loading.
				Debug.LogException (e);
			}
		}

		private IEnumerator UpdatePlayerProfilesFromServer2 (List<Player> playersToUpdate, int tryCount) {
			// Same squared backoff and early reset on reconnect as UpdatePlayerProfilesFromServer.
			float waitSeconds = tryCount * tryCount;
			while (waitSeconds > 0) {
				yield return new WaitForSeconds (1f);
				waitSeconds -= 1;

				if (CheckConnection.InternetReachable && !internetReachableLastTime) {
					tryCount = 0;
					waitSeconds = 0;
				}
				internetReachableLastTime = CheckConnection.InternetReachable;
			}
			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable) {
				GameServer.Instance.QueueNetworkCall(() =>
					GameServer.Instance.UpdatePlayerProfiles( playersToUpdate, (result, updatedPlayers) => {
						if (this == null) {
							return;//we've exited and no longer exist, this is a thread handing back something whenever it usually would
						}

						// Success redraws the list with the new profiles;
						// ShowCurrentPlayerGroupPlayers does nothing if a player has already been
						// picked.
						if (result == GraphoStatusCode.OK) {
							loadingStatus = LoadingStatus.Loaded;
							ShowCurrentPlayerGroupPlayers();
							ShowNewPlayerHint ();
						} else if (result == GraphoStatusCode.InvalidRefreshToken) {
							Debug.Log("Invalid refresh token, logging out");
							Ekapeli.EkapeliInstance.ActivateModule(SceneName.LOGIN_SCREEN);
						} else if (result == GraphoStatusCode.NoConnection) {
							// Only NoConnection is retried; other failures just set the failure
							// flags.
							loadingStatus = LoadingStatus.FailedFromServer;
							// Connection not available. Retry but wait a bit.
							StartCoroutine(UpdatePlayerProfilesFromServer2(playersToUpdate, tryCount + 1));
							UnableToLoadPlayerProfilesFromServer = true;
						} else {
							Debug.LogError("Failed to load player profiles! " + result);
							loadingStatus = LoadingStatus.FailedFromServer;
							UnableToLoadPlayerProfilesFromServer = true;
						}
					}), 10
				);
			} else {
				// Missing connections retry without setting loadingStatus or the failure flag.
				StartCoroutine(UpdatePlayerProfilesFromServer2(playersToUpdate, tryCount + 1));
			}
		}

		/// <summary>
		/// Some stuff can be handled when data is loaded from local
		/// </summary>
		/// <param name="localPlayer"></param>
		private void QueuePlayerDataSendIfNeeded(Player localPlayer) {
			// Queue data to be sent to server if needed
			if (localPlayer.HasUnsynchedGameData()) {
				// Let's send it
				if (!playersWithDataToSend.Contains(localPlayer))
					playersWithDataToSend.Add (localPlayer);
			}

			// Logs are checked separately from game data, so a player can be in either queue or in
			// both.
			if (localPlayer.HasUnSynchedLogs(true)) {
				if (!playersWithLogsToSend.Contains(localPlayer))
					playersWithLogsToSend.Add (localPlayer);
			}
		}

		/// <summary>
		/// Because of/fixing groupless players
		///
		/// If some player(s) are in no player group, add them to the local one.
		/// </summary>
		private static void ConvertGrouplessPlayers()
		{
			// Everything runs inside try/catch; a failure is logged and the rest of loading goes
			// on.
			try {
				// User 0 is the local user, which receives every player found outside all groups.
				User localUser = UserHandler.Instance.GetUser (0);

				var localPlayerIDs = PlayerHandler.GetAllLocalPlayerIDs ();
				if (localPlayerIDs != null && localPlayerIDs.Count > 0) {
					var playersInGroups = PlayerGroup.GetAllPlayersInGroups ();
					for( int i=0; i<localPlayerIDs.Count; i++) {
						long localPlayerID = localPlayerIDs [i];
						// Example: local IDs [4, 9] with only 4 in a group adds player 9 to the
						// local user's current group.
						if (!playersInGroups.Contains (localPlayerID)) {
							// Add to player group & save groups
							Player localPlayer = PlayerHandler.LoadPlayer (localPlayerID);
							if (localPlayer != null) {
								localUser.CurrentGroup.Players.Add (localPlayer);
								Debug.Log ("Added player " + localPlayerID + " to local user");
							} else {
								Debug.LogError ("Player ID "+localPlayerID + " was listed by PlayerGroup.GetAllPlayersInGroups but couldn't be loaded");
							}
						}
					}
					// The group file is only written when the group is not empty.
					if (localUser.CurrentGroup.Players.Count > 0) {
						localUser.CurrentGroup.SaveToFile ();
					}
				}
			} catch(Exception e) {
				Debug.LogException (e);
			}
		}

		/// <summary>
		/// On success the player is reloaded from local storage and its data is sent; any other
		/// result is ignored.
		/// </summary>
		void AutoRegisterLocalPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID) {
			if (result == GraphoStatusCode.OK) {// Reload local player data with the new ID
				player.LoadLocalData ();
				PlayerHandler.SendPlayerData (player, false, null);
			}
		}

		void Awake(){
			// Clears any current player, since this screen starts a new selection.
			PlayerHandler.ExitPlayer ();

			PlayerAvatar.restoreScalerEffect = false;

			// A leftover TimedAvatarScaler from an earlier scene is destroyed so it cannot act on
			// the avatars here.
			TimedAvatarScaler timedScaler = FindObjectOfType<TimedAvatarScaler>();

			if(timedScaler != null)
				Destroy (timedScaler);
		}

		/// <summary>
		/// Starts to create the players
		/// </summary>
		void ShowCurrentPlayerGroupPlayers()
		{

			//Avoid refreshing the player selector if the user is already choosing a player
			if (PlayerAlreadySelected ())
				return;

			// Restarting cancels any unfinished CreatePlayers pass before the lists it fills are
			// replaced.
			playerShowingStatus = PlayerShowingStatusType.loading;

			if (PlayerCreationCoroutine != null)
				StopCoroutine (PlayerCreationCoroutine);

			List<Player> players = UserHandler.Instance.CurrentUser.CurrentGroup.Players;
			playerIDs = new List<long>(players.Count);

			PlayerManager.ResetArchivedList ();

			// Archived players are left out of playerIDs and so never get an entry.
			for (int i = 0; i < players.Count; ++i) {
				long pid = players [i].playerID;

				if(PlayerManager.IsArchived(pid))
					continue;

				playerIDs.Add (pid);
			}

			// The search box appears only with more than five shown players.
			searchField.SetActive (playerIDs.Count > 5);

			if (allSelectablePlayers == null)
				allSelectablePlayers = new List<SelectablePlayer> ();

			playersList = new List<Player> ();
			searchedPlayers = new List<Player> ();

			visibleSelectablePlayers = new List<SelectablePlayer> ();

			playerAvatars = new List<PlayerAvatar> ();

			storedLatestPlayers = LoadLatestPlayersFile ();

			// Clean up non-existent players from the latest
			bool latestFileUpdated = false;
			// Walking the MRU list from oldest to newest and moving each ID to the front leaves
			// the newest first: stored [7, 3] and IDs [1, 3, 5, 7] become [7, 3, 1, 5]. IDs no
			// longer shown are removed from the MRU list.
			for (int i = storedLatestPlayers.Count - 1; i >= 0; --i)
			{
				long currentID = storedLatestPlayers [i];

				if (playerIDs.Contains (currentID)){
					playerIDs.Remove (currentID);
					playerIDs.Insert (0, currentID);
				} else {
					storedLatestPlayers.RemoveAt (i);
					latestFileUpdated = true;
				}
			}

			// Clean up non-available selectables
			for (int i = 0; i < allSelectablePlayers.Count; ++i)
			{
				// Entries for players no longer shown are destroyed; the index steps back after
				// each removal so that the next entry is not skipped.
				if (!playerIDs.Contains(allSelectablePlayers[i].PlayerData.playerID))
				{
					Destroy (allSelectablePlayers[i].gameObject);
					allSelectablePlayers.RemoveAt (i);
					--i;
				}
			}

			if (latestFileUpdated)
				SaveLatestPlayersFile (storedLatestPlayers);

			autoScroll = playersScroll.GetComponent<ScrollRectAutoScroll> ();

			// Listen for player deletion
			PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
			PlayerHandler.PlayerDeletedEvent += DeletePlayer;

			if (GameSettings.RequireLicenseCode && !LicenseScreen.LicenseCodeSet()) {
				GiveLicenseCodeButton.SetActive (true);
			}

			// Reset scrollbar when resolution changes
			ResolutionChange.Instance.AttachListener (ResolutionChanged, true);

			// The coroutine handle is kept so a later refresh or a selection can stop it.
			PlayerCreationCoroutine = StartCoroutine(CreatePlayers());
		}


		void ShowNewPlayerHint() {
			// The hint on the new-player button only appears when there are no players to show.
			if (playerIDs.Count <= 0) {
				var newPlayerButton = GameObject.Find ("NewPlayerButton");
				AddTutorialHint ((RectTransform)newPlayerButton.transform);
			}
		}

		/// <summary>
		/// Returns the tooltip parented to the target without changing its layout values, or null
		/// when no prefab is set.
		/// </summary>
		private GameObject AddTutorialHint(RectTransform targetTrans) {
			if (newPlayerTooltipPrefab != null) {
				GameObject obj = (GameObject)Instantiate (newPlayerTooltipPrefab);

				RectTransform tooltipTrans = (RectTransform)obj.transform;
				tooltipTrans.SetParent (targetTrans, false);

				return obj;
			}
			return null;
		}

		void OnDestroy(){
			// During application exit the static event and listener are left alone.
			if (!Game.Exited) {
				PlayerHandler.PlayerDeletedEvent -= DeletePlayer;

				ResolutionChange.DetachListener (ResolutionChanged);
			}


			// Restores the saved physics step and sets the maximum frame delta to 20 such steps.
			Time.fixedDeltaTime = physicsDeltaTimeWas;
			Time.maximumDeltaTime = physicsDeltaTimeWas*20f;
		}

		void Start() {
			physicsDeltaTimeWas = Time.fixedDeltaTime;
			// A 10-second fixed step keeps physics nearly idle while this screen is open.
			Time.fixedDeltaTime = 10f;

			// does the version of this game expire? if yes, check that
			int expirationDays = GameSettings.ExpirationDays;
			// Zero or a negative value means the build never expires; if CheckExpiration returns
			// true, players are not loaded at all.
			if (expirationDays > 0) {
				expirationInfo.SetActive (true);
				TimeSpan expirationDuration = new TimeSpan (expirationDays, 0, 0, 0);
				if (Ekapeli.CheckExpiration (expirationDuration)) {
					return;
				}
			}

			LoadPlayers();
		}

		IEnumerator CreatePlayers()
		{
			// Two frames pass before layout, so the screen resolution is settled before entries
			// are sized.
			yield return null;
			yield return null;

			//wait for the screen resolution to be correct.
			playersHolder.gameObject.SetActive(false);


			// With more than one player, the list is shown after each added player and one player
			// is added per frame; a single player or none gets one PlayersAdded call after the
			// loop.
			int initialPlayers = 1;
			int visiblePlayers = 3; //number of players visible at startup.

			bool wait = playerIDs.Count > initialPlayers;

			int playersCount = 0;

			for (int i = 0; i < playerIDs.Count; ++i) {
				long playerID = playerIDs[i];
				Player player;
				player = UserHandler.Instance.CurrentUser.GetPlayer (playerID);

				if (player != null) {
					AddToPlayersPanel (player);
					++playersCount;

					if (wait && playersCount >= initialPlayers) {
						// Positions are refreshed at once only while fewer than three entries
						// exist; later entries are scaled by LateUpdate.
						PlayersAdded(playersCount < visiblePlayers);
						yield return null;
					}
				}
			}
			if (!wait)
				PlayersAdded (playersCount < visiblePlayers);

			playerShowingStatus = PlayerShowingStatusType.loaded;
		}

		void PlayersAdded(bool forcePositionUpdate){

			// Once a player is picked, later passes of the creation loop no longer touch the
			// layout.
			if (PlayerAlreadySelected ()) {
				return;
			}

			// Clears any search and shows all entries.
			UpdateSearchTerm (null, false);

			if (highlightNewPlayer) {//first player
				Transform avatarHolder = visibleSelectablePlayers[0].avatarHolder;

				GoKitLite.instance.scaleFrom(avatarHolder, 0.2f, new Vector3(0.001f,0.001f,0.001f), false)
					.setDelay(0.2f)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

				GameObject particles = Instantiate(newPlayerParticles) as GameObject;
				Destroy(particles, 5f);

				highlightNewPlayer = false;

				// The first-player tooltip is added only when the highlighted player is the only
				// one.
				if (playerIDs.Count == 1) {
					firstPlayerHint = AddTutorialHint((RectTransform)visibleSelectablePlayers[0].transform);
				}
			}

			playersHolder.gameObject.SetActive(true);
			UpdateScrollBarElementWidth();
			// The layout is rebuilt at once so positions are valid before UpdateAvatarGraphics
			// reads them.
			LayoutRebuilder.ForceRebuildLayoutImmediate(playersHolder);

			if (forcePositionUpdate) {
				Canvas.ForceUpdateCanvases ();
				UpdateAvatarGraphics();
			}
		}

		bool PlayerAlreadySelected() {
			return selectedPlayerDataLoaded == PlayerDataLoadedState.loading ||
				selectedPlayerDataLoaded == PlayerDataLoadedState.loaded;
		}

		/// <summary>
		/// Sets the scroll bar to automatically adjust if the window gets
		/// resized so that the avatars stay at the right height and aren't
		/// distorted.
		/// </summary>
		void UpdateScrollBarElementWidth ()
		{
			// Padding is based on the first entry's preferred width; an empty holder leaves it as
			// it was.
			if (playersHolder.childCount > 0) {
				HorizontalLayoutGroup group = playersHolder.GetComponent<HorizontalLayoutGroup> ();
				playerElementWidth = playersHolder.GetChild (0).GetComponent<LayoutElement> ().preferredWidth;

				group.SetAutoPadding (playerElementWidth);
			}
		}

		/// <summary>
		/// Resets the scroll bar if window is resized.
		/// </summary>
		public void ResolutionChanged ()
		{
			UpdateScrollBarElementWidth();

			HorizontalLayoutGroup group = playersHolder.GetComponent<HorizontalLayoutGroup> ();

			// Turning the layout group off and on makes it lay out the children again for the new
			// resolution.
			group.enabled = false;
			group.enabled = true;
		}

		/// <summary>
		/// Adds the player avatar to the scroll panel.
		/// </summary>
		/// <param name="playerData">Player data.</param>
		void AddToPlayersPanel (Player playerData)
		{
			if (playerData == null)
				return;

			// Avatar settings are loaded before AddPlayer gives them to the new avatar.
			playerData.LoadLocalAvatarSettings ();

			playersList.Add (playerData);
			AddPlayer (playerData, playersHolder);
		}

		void AddPlayer(Player playerData, RectTransform parent)
		{
			SelectablePlayer selPlayer = (SelectablePlayer)Instantiate (playerPrefab);

			GameObject selPlayerObject = selPlayer.gameObject;

			// Instantiate avatar and set reference to it in selectable
			PlayerAvatar playerAvatar = null;
			// The callback assigns the settings on the new instance; the PlayerAvatar reference is
			// captured for thumbnails and the playerAvatars list.
			GameObject avatarModelObj = avatarPrefab.InstantiateCustom(delegate(GameObject instance) {
				playerAvatar = instance.GetComponent<PlayerAvatar> ();
				playerAvatar.playerAvatarSettings = playerData.avatarSettings;
			});
			avatarModelObj.name = "Avatar";
			avatarModelObj.transform.SetParent (selPlayer.avatarHolder, false);
			avatarModelObj.transform.localPosition = Vector3.zero;

			selPlayer.avatarExpressions = avatarModelObj.GetComponent<AvatarExpressions> ();
			selPlayer.playerSelector = this;
			playerAvatars.Add (playerAvatar);

			string playerName = playerData.playerName;

			selPlayer.name = playerName;
			selPlayer.transform.SetParent (parent, false);

			//Initialize values and hook up listeners
			selPlayer.PlayerData = playerData;

			// Takes on the holder's layer so the entry is drawn by the same camera as the list.
			selPlayerObject.ChangeLayerRecursively(parent.gameObject.layer);

			// Names longer than 20 characters are split into lines by SplitName; a missing name
			// shows a placeholder.
			if (String.IsNullOrEmpty(playerName)) {
				Debug.Log ("No player name for " + playerData.playerID +
					" - this is likely because player IDs have been fetched from the server but profiles haven't.");
				playerName = "<UNKNOWN>";
			} else if (playerName.Length > MAX_TEXTLINE_CHARS) {
				playerName = SplitName (playerName);
			}

			selPlayer.playerName.text = playerName;

			// Get rest position
			float startAnimTime = UnityEngine.Random.Range(0f, 5f);
			bool replaced = false;
			// An entry for an already shown player ID is replaced in place, keeping its sibling
			// position and current idle time so the refresh shows no jump.
			for (int i = 0; i < allSelectablePlayers.Count; ++i) {
				if (allSelectablePlayers [i].PlayerData.playerID == selPlayer.PlayerData.playerID) {
					int siblingIndex = allSelectablePlayers [i].gameObject.transform.GetSiblingIndex();
					
					var anim = allSelectablePlayers [i].gameObject.GetComponentInChildrenRecursive<Animator>();
					startAnimTime = anim.GetCurrentAnimatorStateInfo (0).normalizedTime;
					Destroy (allSelectablePlayers [i].gameObject);
					allSelectablePlayers[i] = selPlayer;
					selPlayer.transform.SetSiblingIndex(siblingIndex);
					replaced = true;
				}
			}
			if (!replaced)
				allSelectablePlayers.Add (selPlayer);

			Animator animator = selPlayerObject.GetComponentInChildrenRecursive<Animator>();
			animator.Play("Idle", 0, startAnimTime);

			// Scaled once at creation; LateUpdate keeps scaling it as the list scrolls.
			UpdateAvatarScale (selPlayer);

			if (playerData.progressOverview == null)
				playerData.LoadLocalProgressOverview ();

			// Has to be done after the avatar is instantiated
			StartCoroutine(UpdateThumbnail2(playerData, playerAvatar));
		}

		/// <summary>
		/// Waits one frame so the new avatar exists and has bounds before it is rendered.
		/// </summary>
		IEnumerator UpdateThumbnail2 (Player playerData, PlayerAvatar playerAvatar) {
			yield return null;

			UpdateThumbnail(playerData, playerAvatar);
		}

		/// <summary>
		/// Updates the thumbnail used for the scrolling stuff.
		/// </summary>
		void UpdateThumbnail(Player playerData, PlayerAvatar avatar) {
			try {
				// Renders only when the player says the thumbnail is stale.
				if (playerData.ThumbnailNeedsUpdating) {
					thumbNailCamera.gameObject.SetActive (true);

					Transform originalParent = avatar.transform.parent;

					// Detached from the UI hierarchy so the thumbnail camera renders the avatar by
					// its world bounds; the original parent is restored afterwards.
					avatar.transform.SetParent (null, true);

					avatar.gameObject.SetActive (true); // we need to enable the game object so that we know the actual dimensions
					RenderTextureFormat renderTextureFormat = RenderTextureFormat.ARGB32;
					TextureFormat textureFormat = TextureFormat.ARGB32;

					RenderTexture renderTexture = new RenderTexture (256, 256, 32, renderTextureFormat);

					RenderTexture.active = renderTexture;
					thumbNailCamera.targetTexture = renderTexture;

					Texture2D tPNG = new Texture2D (renderTexture.width, renderTexture.height, textureFormat, false);

					Bounds goBounds = avatar.GetBounds ();

					// The camera sits 5 units in front of the bounds centre, looking at the
					// avatar.
					thumbNailCamera.transform.position = goBounds.center - Vector3.forward * 5f;

					float camWidth = goBounds.extents.x;
					float camHeight = goBounds.extents.y;

					// Orthographic size is half the view height: extents (1, 2) give size 2;
					// extents (3, 1) with aspect 1 give size 3, fitting the wider side.
					if (camHeight >= camWidth) {
						thumbNailCamera.orthographicSize = camHeight;
					} else {
						thumbNailCamera.orthographicSize = camWidth / thumbNailCamera.aspect;
					}
					// Draws into the 256x256 texture, copies the pixels into a Texture2D, then
					// detaches and destroys the render texture.
					thumbNailCamera.Render ();
					RenderTexture.active = renderTexture;
					tPNG.ReadPixels (new Rect (0, 0, renderTexture.width, renderTexture.height), 0, 0);
					tPNG.Apply ();
					thumbNailCamera.targetTexture = null;
					RenderTexture.active = null;
					Destroy (renderTexture);

					avatar.transform.SetParent (originalParent, true);
					thumbNailCamera.gameObject.SetActive (false);

					playerData.Thumbnail = tPNG;
				}
			}
			catch(Exception e) {
				Debug.LogException (e);
			}
		}

		/// <summary>
		/// Waits one frame before setting the idle pose, so the Animator exists when Play is
		/// called.
		/// </summary>
		IEnumerator SetIdleAnimationPosition(GameObject playerObject, float positionTime) {
			yield return null;

			Animator playerAnimator = playerObject.GetComponentInChildrenRecursive<Animator>();

			playerAnimator.Play("Idle", 0, positionTime);
		}


		/// <summary>
		/// Inserts line breaks and spaces in names over 20 characters; charCount counts characters
		/// since the last break or inserted space.
		/// </summary>
		string SplitName(string name) {
			StringBuilder sb = new StringBuilder ();
			sb.Append (name);

			// run thru name

			int charCount = 0;
			for (int i = 0; i < sb.Length; ++i) {
				charCount++;
				char c = sb[i];

				// At a newline or the last character an over-long segment is split evenly: 25
				// letters give numCheckLines 1, lineLength 12, and one newline inserted at index
				// 12.
				if (c == '\n' || i >= sb.Length - 1 /*is last char*/) {
					if (charCount > MAX_TEXTLINE_CHARS) {
						// Add some additional newlines if the text was really long
						int numCheckLines = (charCount - 1) / MAX_TEXTLINE_CHARS;

						int charIndex = i - charCount;
						int lineLength = charCount / (numCheckLines + 1);
						for (int s = 0; s < numCheckLines; ++s) {
							sb.Insert(charIndex + (s + 1) * lineLength + (s + 1), '\n');
						}
					}
					charCount = 0;
					continue; // this is a newline - we don't want to fix those, we want add them
				} else if (charCount >= 5) {
					if (c == ' ' || c == '\n')
						continue;
					if (c == '_') {
						sb [i] = ' ';
						charCount = 0;
						continue;
					}
					// See if changing fron letter<->non-letter
					if (i < sb.Length - 1) {
						char nextChar = sb [i + 1];
						if (nextChar == '\n' || nextChar == ' ' || nextChar == '_')
							continue;	// Forget the next character, it is space or newline - it doesn't matter if it is the same type as the current character

						bool currentIsLetter = char.IsLetter(c);
						bool nextIsLetter = char.IsLetter(nextChar);
						if (currentIsLetter != nextIsLetter) {
							sb.Insert (i + 1, ' ');
							// Steps past the inserted space and the character after it, since that
							// pair needs no check.
							i += 2; //Make sure the parser doesn't try and iterate any of this. We know it's good already.
							charCount = 0;
							continue;
						}
					}
				}
			}

			name = sb.ToString();
			return name;
		}

		/// <summary>
		/// Moves the ID to the front of the MRU list, with no duplicates, and saves it;
		/// PlayerSelected calls this from a thread-pool thread.
		/// </summary>
		public void SetLatestPlayer (long playerID)
		{
			if (storedLatestPlayers.Contains (playerID))
				storedLatestPlayers.Remove (playerID);

			storedLatestPlayers.Insert (0, playerID);

			SaveLatestPlayersFile (storedLatestPlayers);
		}

		internal static List<long> LoadLatestPlayersFile ()
		{
			FileInfo pLatestFile = DataStorage.Instance.GetUserGameFile (UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
			// A file that cannot be read is deleted and treated as an empty list.
			if (pLatestFile.Exists) {
				try {
					return GraphoSerializer.DeserializeBinaryFileAuto<List<long>> (pLatestFile);
				}
				catch {
					pLatestFile.Delete ();
					return new List<long> ();
				}
				
			}
			return new List<long> ();
		}

		internal static void SaveLatestPlayersFile (List<long> latestPlayers) {
			FileInfo pLatestFile = DataStorage.Instance.GetUserGameFile (UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
			// An empty list removes the file instead of writing an empty one.
			if (latestPlayers.Count > 0)
				GraphoSerializer.SerializeToBinaryFileAuto (latestPlayers, pLatestFile);
			else
				pLatestFile.Delete ();
		}

		/// <summary>
		/// Null or empty clears the filter; returns the number of entries left visible.
		/// </summary>
		public int UpdateSearchTerm (string searchTerm, bool resetView)
		{
			searchUpdated = searchTerm != null && searchTerm.Length > 0;

			searchedPlayers.Clear ();

			if (searchUpdated) {
				SearchPlayers (playersList, searchTerm);
			}

			return UpdateVisibility (resetView);
		}

		void SearchPlayers(List<Player> list, string search) {
			for (int i = 0; i < list.Count; ++i) {
				Player player = list [i];

				// Case-insensitive substring match using invariant upper case: "ann" matches
				// "Joanna".
				string playerUpper = player.playerName.ToUpperInvariant ();
				string searchUpper = search.ToUpperInvariant ();
				if (playerUpper.Contains (searchUpper)) {
					searchedPlayers.Add (player);
				}
			}
		}

		int UpdateVisibility (bool resetView)
		{
			// Rebuilt from scratch each time, since entries are switched on again during
			// filtering.
			visibleSelectablePlayers.Clear ();

			// every time searching string changes, SetActive(true) is called! One has to clear the list of visible players first

			if (resetView) {
				playersScroll.horizontalNormalizedPosition = 0f;
			}

			if (searchUpdated) {
				for (int i = 0; i < allSelectablePlayers.Count; ++i) {
					SelectablePlayer player = allSelectablePlayers [i];
					GameObject o = player.gameObject;

					Player p = player.PlayerData;
					o.SetActive (searchedPlayers.Contains (p));
					if (o.activeSelf)
						visibleSelectablePlayers.Add (allSelectablePlayers[i]);
				}
			} else {
				for (int i = 0; i < allSelectablePlayers.Count; ++i) {
					GameObject o = allSelectablePlayers [i].gameObject;
					o.SetActive (true);

					visibleSelectablePlayers.Add (allSelectablePlayers[i]);
				}
			}


			//If less than 2 buttons visible, this is off
			playersScroll.enabled = visibleSelectablePlayers.Count > 1;
			autoScroll.enabled = visibleSelectablePlayers.Count > 1;


			if(!autoScroll.enabled)
				playersScroll.horizontalNormalizedPosition = 0;

			return visibleSelectablePlayers.Count;
		}

		private void DeletePlayer(Player player) {
			// Players not in playersList are ignored.
			int playerIndex = playersList.IndexOf(player);
			if (playerIndex >= 0) {
				// allSelectablePlayers keeps its order over reloads, playersList is rebuilt
				int selectableIndex = allSelectablePlayers.FindIndex(selectable => selectable.PlayerData.playerID == player.playerID);
				GameObject selPlayerObject = allSelectablePlayers[selectableIndex].gameObject;
				Destroy(selPlayerObject);

				allSelectablePlayers.RemoveAt(selectableIndex);
				playersList.RemoveAt(playerIndex);
				playerAvatars.RemoveAt(playerIndex);

				UpdateSearchTerm(null, false);
			}
		}

		internal void PlayerSelected (SelectablePlayer selectedPlayer)
		{
			// Stops any list creation still running so no new entries appear after the choice.
			StopCoroutine (PlayerCreationCoroutine);

			searchField.SetActive (false);

			GameObject obj = GameObject.Find ("ButtonsPanel");
			// Every ButtonsPanel child except the first is hidden.
			for (int i = 1; i < obj.transform.childCount; ++i) {
				obj.transform.GetChild (i).gameObject.SetActive (false);
			}

			// Disable the script.
			enabled = false;
			PlayerAvatar.restoreScalerEffect = true;

			SoundEngine.Instance.PlayClickEffect ();

			long selectedPlayerID = selectedPlayer.PlayerData.playerID;
			PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer (selectedPlayerID);

			minilogsDownloaded = 0;

			selectedPlayerDataLoaded = PlayerDataLoadedState.loading;
			loadingIcon.SetActive(true);
			serverAnimation.Status = (UserHandler.Instance.CurrentUser.isLocal) ? ServerAnimation.AnimStatus.Local : ServerAnimation.AnimStatus.Downloading;
			// Loading runs on a thread-pool thread; results reach the main thread through
			// selectedPlayerDataLoaded and Loom.QueueOnMainThread.
			ThreadPool.QueueUserWorkItem(delegate {
				SetLatestPlayer(selectedPlayerID);

				if (UserHandler.Instance.CurrentUser.isLocal){
					PlayerHandler.CurrentPlayer.LoadLocalData ();
					selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
				} else {
					// Polls every 100 ms until profile loading finishes, fails, or the internet is
					// unreachable.
					while(loadingStatus == LoadingStatus.Loading) {
						if(!CheckConnection.InternetReachable || UnableToLoadPlayerProfilesFromServer) {
							break;
						}
						Thread.Sleep (100);
					}
					//incase we loaded players previously and proxy data is successfully fetched from server.
					PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer (selectedPlayerID);

					// We are already logged in so this should be completed
					PlayerHandler.LoadGameStateFromServer(PlayerHandler.CurrentPlayer, delegate { 
						Loom.QueueOnMainThread(()=> { minilogsDownloaded++; } ); 
					}, succeeded => {
						Loom.QueueOnMainThread(()=> { loadingIcon.SetActive(false); } );

						if (succeeded) {//then we have the latest
							// A server timestamp newer than the loaded one, both after the Unix
							// epoch, means the loaded state is out of date and counts as a
							// failure.
							if(PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp > PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp &&
							   !DateTimeExtensions.IsUnixZeroOrLess(PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp) && !DateTimeExtensions.IsUnixZeroOrLess(PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp)) {
								Debug.LogWarning("Loaded timestamp is "+PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp+" but we know the server already has "+PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp);
								PlayerLoadFailed();//maybe the servers updated until we exist this module and there will be a next time?
							} else {
								selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
							}

						} else {
							Debug.LogWarning ("Player load failed from server");
							PlayerLoadFailed();
						}
					});
				}
			});

			if (Game.IsDebugBuild) {
				Debug.Log("Selected player " + PlayerHandler.CurrentPlayer.playerName);
			}

			PlayerAvatar playerAvatar = selectedPlayer.GetComponentInChildren<PlayerAvatar> ();
			// The chosen entry grows to 1.8 times its size over half a second while the Chosen
			// trigger plays.
			GoKitLite.instance.scaleTo(selectedPlayer.transform, 0.5f, new Vector3(1.8f, 1.8f, 1.8f), false)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

			AvatarExpressions expressions = playerAvatar.gameObject.AddOrGetComponent<AvatarExpressions>();
			expressions.Happiness = 1f;
			// Expressions and eye tracking are switched off so the happy face stays fixed during
			// the animation.
			expressions.enabled = false;
			playerAvatar.GetComponent<EyeFollower> ().enabled = false;

			Animator playerAnimator = playerAvatar.ModelInstance.GetComponent<Animator>();
			playerAnimator.ResetTrigger ("Chosen");
			playerAnimator.SetTrigger ("Chosen");

			SoundEngine.Instance.Play(chosenSound, 1f, 1f);

			HideAllButSelected (selectedPlayer);

			if (background != null)
				GoKitLite.instance.colorTo(background.transform, 0.4f, new Color(0.1f, 0.1f, 0.1f), "_Color", false, false)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

			spotlightSprite.SetActive (false);

			// Brings the players name on top of everything
			RectTransform selectedName = selectedPlayer.playerName.rectTransform;

			// The name label moves to the canvas root, keeping its world position, and is then
			// pinned to the top centre.
			selectedName.SetParent (playersCanvas.transform, true);

			selectedName.pivot = new Vector2(0.5f, 1);
			selectedName.anchorMin = new Vector2(0.5f, 1);
			selectedName.anchorMax = new Vector2(0.5f, 1);
			selectedName.anchoredPosition = new Vector2(0f, 0f);
			playerSelectedParticles.SetActive(true);

			if (firstPlayerHint != null) {
				firstPlayerHint.SetActive (false);
			}

			// Moves to the next module once loading has finished.
			StartCoroutine(ModuleEndRoutine(playerAvatar));
		}

		/// <summary>
		/// Marks the load as failed and offers a dialog whose OK reopens the player selector.
		/// </summary>
		void PlayerLoadFailed() {
						selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
						GUIHandler.ShowMessageDialog(null, 
		                              Language.Get("playerLoadFailed",TK.SHEET_SERVERS), 
		                              DialogType.OK, delegate {
							StartPlayerSelector();
						});
		}

		IEnumerator ModuleEndRoutine(PlayerAvatar avatar) {
			// Waits at least one second so the chosen animation plays, then polls every 0.1 s
			// until loading ends.
			yield return new WaitForSeconds(1f);

			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loading) {
				var wait = new WaitForSeconds (0.1f);
				while (selectedPlayerDataLoaded == PlayerDataLoadedState.loading) {
					yield return wait;
				}
			}

			yield return null;

			while (Game.Paused) {
				//Delay further module enablance incase the game is paused. (ban screen may be active)
				yield return null;
			}

			//If legacy and has the ability to handle content, it will open it.
			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loaded && !BaseLevelSelector.PrepareImmigrantContent (PlayerHandler.CurrentPlayer)) {
				BaseLevelSelector.StartLevelSelector ();
			}
		}

		/// <summary>
		/// Workaround for nested scrollrect not working. Disables the
		/// playersHolder and brings all SelectablePlayers out of it and
		/// keeps only the one with the given index.
		/// </summary>
		public void HideAllButSelected (SelectablePlayer selectedPlayer) {
			// The chosen entry keeps its world position while the holder, and with it every other
			// entry, is hidden.
			selectedPlayer.transform.SetParent (playersCanvas.transform, true);
			playersHolder.gameObject.SetActive (false);
		}

		public void OpenMenu () {
			MenuManager.Instance.SwitchMenu ("Exit Menu", null);
		}

		/// <summary>
		/// Exits the game.
		/// </summary>
		/// <returns><c>true</c> if it exited the game, <c>false</c> if it chose to do something else</returns>
		public override Boolean ExitModule() {
			// Always returns true; with server work pending, the game exits only after DelayedExit
			// finishes.
			if (ServerProcessing ()) {
				Debug.Log("Delayed exit due to server still processing");
				StartCoroutine (DelayedExit());
			} else {
				DisableGUIButtons ();
				Ekapeli.ExitGame();
			}
			return true;
		}

		private bool ServerProcessing() {
			if (GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal) {
				// && binds tighter than ||: a queue counts as pending only while its matching
				// Unable flag is false; local users and server-less builds never count as
				// processing.
				return GameServer.InstanceProcessing || playersWithDataToSend.Count > 0 && !UnableToSendPlayerDataToServer 
					|| playersWithLogsToSend.Count > 0 && !UnableToSendLogDataToServer 
					|| AuthServer.InstanceProcessing || LogServer.InstanceProcessing;
			}

			return false;
		}

		/// <summary>
		/// Shuts the menu, buttons, input and list, then pumps uploads itself each frame, since
		/// disabling the component stops Update while the coroutine keeps running.
		/// </summary>
		IEnumerator DelayedExit() {
			MenuManager.Instance.BackToPreviousMenu();
			DisableGUIButtons();
			GInput.inputEnabled = false;
			enabled = false;
	        
			playersCanvas.transform.FindChild("ScrollPanel").gameObject.SetActive(false);
			if (spotlightSprite != null) {
				spotlightSprite.SetActive (false);
			}
			if (exitInfoText != null) {
				exitInfoText.SetActive (true);
			}
			while (ServerProcessing ()) {
				SendPendingPlayerData ();
				yield return null;
			}
			Ekapeli.ExitGame();
		}

		/// <summary>
		/// Exit confirmation.
		/// </summary>
		void ExitConfirmListener (object sender, EventArgs e)
		{
			// Exits only when the event arguments are ConfirmDialogArgs with a positive result.
			ConfirmDialogArgs args = e as ConfirmDialogArgs;

			if (args != null) {
				if (args.Result) {
					DisableGUIButtons ();
					Ekapeli.ExitGame ();
				}
			}
		}

		public override void ProcessModuleCheat(){
			StartTestPlayer();
		}

		void Update()
		{
			// Shows the loading icon while entries are created or, for server users, while any
			// server work is pending; Uploading wins over Downloading when game data is queued.
			bool loading = playerShowingStatus == PlayerShowingStatusType.loading;
			ServerAnimation.AnimStatus downState = ServerAnimation.AnimStatus.Local;
			if (GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal) {
				bool processing = ServerProcessing ();
				loading |= processing;
				if (processing)
					downState = ServerAnimation.AnimStatus.Downloading;
				if (playersWithDataToSend.Count > 0)
					downState = ServerAnimation.AnimStatus.Uploading;
			}
			serverAnimation.Status = downState;
			loadingIcon.SetActive(loading);

			// Drives the upload queues once per frame.
			SendPendingPlayerData();
		}

		void LateUpdate ()
		{
			UpdateSpotlight();
			UpdateAvatarGraphics();
		}

		private void SendPendingPlayerData() {
			SendPendingGameData ();
			SendPendinLogData ();
		}

		private void SendPendingGameData () {
			// Stops sending after 20 consecutive failures; whenever the queue is empty or that cap
			// is reached, the Unable flag is cleared.
			if (playersWithDataToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS) {
				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					waitSecondsBeforeSendingMore = 0f;
				}
				internetReachableLastTime = CheckConnection.InternetReachable;

				// The backoff counts down in unscaled time, so a paused or slowed game does not
				// stretch it.
				if (waitSecondsBeforeSendingMore <= 0) {
					if (!SendingPlayerDataNow) {
						if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable) {
							Player player = playersWithDataToSend [0];

							// Fresh local data is loaded just before the head of the queue is
							// sent.
							player.LoadLocalData ();

							// Recently tested - simple reference stored to Player object seems to work
							// both on PC and Android without nasty errors.
							Debug.Log ("Sending player data for " + player.playerName);
							PlayerHandler.SendPlayerData(player, false, new PlayerHandler.SendPlayerDataCallback(PlayerDataSentCallback));

							SendingPlayerDataNow = true;					
						} else {
							UnableToSendPlayerDataToServer = true;
						}
					}
				} else {
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			} else {
				UnableToSendPlayerDataToServer = false;
			}
		}

		private void SendPendinLogData() {
			/**
			 * Send log data if stored
			 **/
			if (playersWithLogsToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS) {
				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					waitSecondsBeforeSendingMore = 0f;
				}
				internetReachableLastTime = CheckConnection.InternetReachable;

				if (waitSecondsBeforeSendingMore <= 0) {
					if (!SendingLogDataNow) {
						if (LogServer.ConnectionAvailable) {
							Player player = playersWithLogsToSend [0];

							// Recently tested - simple reference stored to Player object seems to work
							// both on PC and Android without nasty errors.
							Debug.Log ("Sending log data for " + player.playerName);
							// The send and its callback run inside the queued call, so the
							// callback checks right after SendLogs.
							LogServer.Instance.QueueNetworkCall(() => {
								LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, null, true);
								LogDataSentCallback(player);
							}, 10);
							SendingLogDataNow = true;					
						} else {
							UnableToSendLogDataToServer = true;
						}
					}
				} else {
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			} else {
				UnableToSendLogDataToServer = false;
			}
		}

		// Called in game server thread
		public void PlayerDataSentCallback(Player player) {
			if (!player.HasUnsynchedGameData()) {// data sent
				Debug.Log (player.playerName+" data successfully sent to server");
				playersWithDataToSend.Remove (player);
				UnableToSendPlayerDataToServer = false;
				playerDataSendFailedCount = 0;
			} else { // failed
				UnableToSendPlayerDataToServer = true;
				// increasing backoff delay for retrying - but limited to a few retries to not be too irritating
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
				++playerDataSendFailedCount;
			}
			SendingPlayerDataNow = false;
		}

		// Called in game server thread
		public void LogDataSentCallback(Player player) {
			if (!player.HasUnSynchedLogs(true)) {// data sent
				Debug.Log (player.playerName+" logs successfully sent to server");
				playersWithLogsToSend.Remove (player);
				UnableToSendLogDataToServer = false;
				playerDataSendFailedCount = 0;
			} else { // failed
				UnableToSendLogDataToServer = true;
				// increasing backoff delay for retrying
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
				++playerDataSendFailedCount;
			}
			SendingLogDataNow = false;
		}

		void UpdateSpotlight ()
		{
			if (visibleSelectablePlayers != null && autoScroll != null) {
				// The spotlight shows only when something is visible and auto-scroll has stopped.
				spotlightSprite.SetActive (visibleSelectablePlayers.Count > 0 && autoScroll.Stopped);
			}
		}

		void UpdateAvatarGraphics ()
		{
			if (visibleSelectablePlayers != null) {
				// Crash bug fix - if > 5 only then. Clicking fixes crashing but nasty ban screen pops up if version is expired..
				if (visibleSelectablePlayers.Count > 5) {
				
					//Update avatar model graphics
					
					//Calculate how many players are visable
					var viewport1Pos = visibleSelectablePlayers[0].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1f;
					viewport1Pos *= 0.5f;
					
					var viewport2Pos = visibleSelectablePlayers[1].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1f;
					viewport2Pos *= 0.5f;
					
					float playerWidth = viewport2Pos - viewport1Pos;
					
					// Example: first entry at -0.5 with width 0.2 gives first visible index 2 and
					// last index 8, capped at the count.
					int firstVisiblePlayer = Mathf.Max (0, Mathf.FloorToInt (-viewport1Pos / playerWidth));
					int lastVisiblePlayer = Mathf.Min (visibleSelectablePlayers.Count, Mathf.CeilToInt ((1f - viewport1Pos) / playerWidth));
					
					//So the avatar model in each player button shows the proper happiness and doesn't animate.
					for (int i = 0; i < visibleSelectablePlayers.Count; ++i) {
						SelectablePlayer player = visibleSelectablePlayers [i];
						if (i >= firstVisiblePlayer && i <= lastVisiblePlayer) {
							player.setVisible (true);
							UpdateAvatarScale (player);
						} else {
							player.setVisible (false);
							player.EnableAnimation (false);
						}
					}
				} else {

					// With five or fewer entries all are shown and scaled.
					for (int i = 0; i < visibleSelectablePlayers.Count; ++i) {
						SelectablePlayer player = visibleSelectablePlayers [i];
						player.setVisible (true);
						UpdateAvatarScale (player);
					}
				}
			}
		}

		void UpdateAvatarScale (SelectablePlayer player)
		{
			// 1 at the view centre, 0 at its edge, below 0 beyond it; only entries above 0.9
			// animate.
			var relativePos = 1f - Mathf.Abs (player.rectTrans.position.x) / (playersCamera.orthographicSize * playersCamera.aspect);
			if (relativePos > 0.9f) {
				player.EnableAnimation (true);
			} else {
				player.EnableAnimation (false);
			}

			// SmoothStep clamps: at 0.75 the scale is 0.7 + 0.4 × 0.84375 = 1.0375 with the
			// default range.
			float size = Mathf.SmoothStep (minMaxSize.x, minMaxSize.y, relativePos);
			player.rectTrans.localScale = new Vector3 (size, size, size);

			player.avatarExpressions.Happiness = relativePos;
		}

		/// <summary>
		/// Returns the visible entry with the smallest |x|, keeping the earlier one on ties; with
		/// none visible, null and index -1.
		/// </summary>
		SelectablePlayer FindPlayerClosestToCenter (out int visibleIndex)
		{
			SelectablePlayer closest = null;
			float closestDistance = float.MaxValue;
			visibleIndex = -1;
			for (int i = 0; i < visibleSelectablePlayers.Count; ++i) {
				SelectablePlayer player = visibleSelectablePlayers [i];
				float distance = Mathf.Abs (player.transform.position.x);
				if (distance < closestDistance) {
					closestDistance = distance;
					closest = player;
					visibleIndex = i;
				}
			}
			return closest;
		}
 
		internal void PlayerClicked (SelectablePlayer selectablePlayer)
		{
			// A click selects only the entry that auto-scroll has stopped on at the centre; any
			// other click scrolls to that entry.
			if (autoScroll.Stopped && visibleSelectablePlayers.IndexOf (selectablePlayer) == autoScroll.GetCenterIndex ()) {
				selectablePlayer.enabled = false; //Disables further clicking
				selectablePlayer.GetComponent<Button> ().enabled = false;
				PlayerSelected (selectablePlayer);
			} else {
				autoScroll.ScrollToTarget (visibleSelectablePlayers.IndexOf (selectablePlayer));
			}

		}


		public void StartTestPlayer()
		{
			GUIHandler.ShowConfirmDialog (Language.Get ("game_testPlayerButton"), Language.Get ("game_confirmTestPlayerUse"), ConfirmTestPlayer);
		}

		/// <summary>
		/// Confirming installs the test player and goes directly to the level selector.
		/// </summary>
		private void ConfirmTestPlayer (object sender, System.EventArgs e) {
			if (((ConfirmDialogArgs)e).Result) {
				PlayerHandler.SetTestPlayer();
				BaseLevelSelector.StartLevelSelector(); 
			}
		}

		public void CreateCheatPlayer() {
			// Uses a temporary ID and a name built from it, and leaves the player out of analysis.
			Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
			player.playerName = "N "+player.playerID;
			player.excludedFromAnalysis = true;
			PlayerHandler.RegisterNewPlayer(player, RegisterCheatPlayerCallback);
		}


		public void RegisterCheatPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID) {
			// Runs the same steps whatever the registration result; Random.Range(0, 2) returns 0
			// or 1, giving an even gender split.
			player.gender = Gender.boy;

			if(UnityEngine.Random.Range(0,2) == 0){
				player.gender = Gender.girl;
			}
			player.avatarSettings.Gender = player.gender;			

			// The inventory gets every card from the filtered list before the first save.
			PlayerInventory inventory = new PlayerInventory ();
			var cards = new List<CardInfo> ();
			CardsMap.Instance.GetFilteredCardInfoList (ref cards);
			for (int ix = 0; ix < cards.Count; ix++) {
				inventory.AddCard (cards [ix]);
			}
			player.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
	
			PlayerDataSaver.Instance.SaveToDisk ();

			AddToPlayersPanel (player);
			PlayersAdded (false);
			// The avatar is found by the shared index of playersList and playerAvatars.
			int playerIndex = playersList.IndexOf(player);
			if (playerIndex >= 0) {
				PlayerAvatar playerAvatar = playerAvatars [playerIndex];
				// Wearable items are put on the avatar in shuffled card order, and everything is
				// saved again.
				cards.Shuffle ();
				for (int ix = 0; ix < cards.Count; ix++) {
					if (cards [ix].cardCategory == CardCategory.WEARABLE) {
						Card cardObj = CardsMap.Instance.GetCard (cards [ix]);
						var wearableCard = cardObj.GetComponent<WearableItemCard> ();
						foreach (WearableItem item in wearableCard.itemDefinitions) {
							playerAvatar.WearItem (item.gameObject, true, true);
						}
					}
				}
			}

			PlayerDataSaver.Instance.SaveToDisk ();
		}

	}

}
