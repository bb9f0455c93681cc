/*
 * Client-side connection to the Grapho servers, used as up to three lazily created instances for
 * the auth, game and log servers. Each instance starts its own worker thread that runs queued
 * actions one at a time in FIFO order. The request methods build a request packet, call Send and
 * use the returned response directly, map its status code to a result enum, and hand that result
 * to a callback queued on the main thread through Loom. Several methods also update UserHandler
 * state, such as the selected user, stored password hashes and refresh tokens. Player methods that
 * need an auth token but lack one fetch it through AuthServer and then repeat the call on
 * GameServer.
 */
using UnityEngine;
using QuateVia.player;
using QuateVia.user;
using QuateVia.Analysis;
using System.Threading;
using System.Collections.Generic;
using GraphoGame.Localization;
using QuateVia.avatar;

namespace QuateVia.connection {
	/// <summary>
	/// Each instance owns one worker thread and one action queue; the static properties keep a
	/// separate instance for each server role.
	/// </summary>
	public class GraphoConnection: GraphoServerConnection {
		/// <summary>
		/// Created and started in SetupConnection with runQueue as its body.
		/// </summary>
		private Thread connectionThread;
		
		/// <summary>
		/// Created on first access to AuthServer; it is also the instance the player methods use to
		/// exchange a refresh token for an auth token.
		/// </summary>
		private static GraphoConnection _authServerConnection;
		private static GraphoConnection _gameServerConnection;
		private static GraphoConnection _logServerConnection;

	    /// <summary>
	    /// Set to true by the worker while it runs an action and to false when it finds the queue
	    /// empty; WaitUntilAllCallsFinish polls it.
	    /// </summary>
	    private bool processingNetwork;
		/// <summary>
		/// Shared between callers of QueueNetworkCall and the worker thread, so every Enqueue and
		/// Dequeue happens under _locker.
		/// </summary>
		private Queue<System.Action> processQueue = new Queue<System.Action>();
		/// <summary>
		/// Volatile so the worker loop sees a change made on another thread; clearing it does not
		/// wake a worker blocked in WaitOne, which needs SignalQueue or a new call.
		/// </summary>
		public volatile bool shouldRun = true;
		private readonly object _locker = new object();
		/// <summary>
		/// AutoResetEvent stays signalled until one WaitOne consumes it, so a Set that arrives
		/// while the worker is busy makes its next WaitOne return at once and no queued action is
		/// left waiting.
		/// </summary>
		private System.Threading.EventWaitHandle _wh = new System.Threading.AutoResetEvent(false);

		public GraphoConnection() : base() {

		}

		/// <summary>
		/// The first access creates the instance and starts its worker thread; later accesses
		/// return the stored instance.
		/// </summary>
		public static GraphoConnection AuthServer {
			get {
				if (_authServerConnection == null) {
					SetupConnection(ref _authServerConnection);
				}
				return _authServerConnection;
			}
		}

		public static GraphoConnection GameServer {
			get {
				if (_gameServerConnection == null) {
					SetupConnection(ref _gameServerConnection);
				}
				return _gameServerConnection;
			}
		}

		public static GraphoConnection LogServer{
			get {
				if (_logServerConnection == null) {
					SetupConnection(ref _logServerConnection);
				}
				return _logServerConnection;
			}
		}

		/// <summary>
		/// Loom is initialized before anything can queue a main-thread callback, and the ref
		/// parameter writes the new instance straight into the static field passed in. The thread
		/// is started before the connection is registered with the ConnectionShutDown component on
		/// the game's persistent object.
		/// </summary>
		private static void SetupConnection(ref GraphoConnection connection) {
			Loom.Initialize();
			connection = new GraphoConnection();
			connection.connectionThread = new Thread(connection.runQueue);
			connection.connectionThread.Start();
			ConnectionShutDown closeConnectionAtQuit = Game.PersistentObject.AddOrGetComponent<ConnectionShutDown>();
			closeConnectionAtQuit.RegisterConnection(connection);

		}

		/// <summary>
		/// The action is enqueued under the lock, and the event is set after the lock is released
		/// to wake the worker. Actions run on the worker thread in the order they were queued.
		/// </summary>
		public void QueueNetworkCall(System.Action enumerator) {
			lock (_locker) {
				processQueue.Enqueue(enumerator);
			}
			_wh.Set();
		}

		/// <summary>
		/// Wakes the worker without adding work, which lets the loop re-check shouldRun and exit
		/// once it is false.
		/// </summary>
		internal void SignalQueue() {
			_wh.Set();
		}

		/// <summary>
		/// Body of the worker thread. Each pass dequeues at most one action under the lock and runs
		/// it outside the lock, so callers can keep queueing while a network call is in progress.
		/// When the queue is empty the worker marks itself idle and blocks on the event until the
		/// next Set.
		/// </summary>
		internal void runQueue() {
			if (Game.IsDebugBuild) {
				Debug.Log("network thread started");
			}

				while (shouldRun) {
					System.Action action = null;
						lock (_locker) {
							if (processQueue.Count > 0) {
								action = processQueue.Dequeue();
							}
						}
						if (action != null) {
						processingNetwork = true;
							// An exception from one action is logged and the loop carries on with
							// the next one, so a single failed call does not end the worker
							// thread.
							try {
							action();
							} catch (System.Exception e) {
								Debug.LogError("Networking error: " + e);
							}
						} else {
						processingNetwork = false;
						_wh.WaitOne();
						}
					}
			if (Game.IsDebugBuild) {
				Debug.Log("network thread ended");
			}
		}

		/// <summary>
		/// Blocks the calling thread, polling every 10 ms, until the worker is idle and the queue
		/// is empty.
		/// </summary>
		internal void WaitUntilAllCallsFinish(){
			while (processingNetwork || processQueue.Count > 0) {
				Thread.Sleep(10);
			}
		}

		#region User handling
		public enum RegisterUserResult {
			succeeded,
			connectiondown,
			userexists,
			passwordbad,
			usernamebad,
			otherfailure
		}
		
		/// <summary>
		/// Receives the outcome on the main thread; connectiondown means Send returned no response.
		/// </summary>
		public delegate void RegisterUserCallback(RegisterUserResult result);
		/// <summary>
		/// Sends email, password and a registration token, then maps each status code to a result.
		/// On OK the new user id is read, and the user is added locally, gets its password hash
		/// stored and becomes the selected user.
		/// </summary>
		public void RegisterUser(string email, string password, RegisterUserCallback callback){

			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.REGISTER_USER, true);
			request.AddParameter(email);
			request.AddParameter(password);
			request.AddParameter("REGISTRATION_TOKEN"); // registration token

			GraphoResponsePacket response = Send(request);

			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(RegisterUserResult.connectiondown);
				});

			} else {
				if(response.serverResult != GraphoStatusCode.OK) {
					// some error
					if(response.serverResult == GraphoStatusCode.UserAlreadyExists) {
						Loom.QueueOnMainThread(() => {
							callback(RegisterUserResult.userexists);
						});
					} else if(response.serverResult == GraphoStatusCode.PasswordNotGoodEnough) {
						Loom.QueueOnMainThread(() => {
							callback(RegisterUserResult.passwordbad);
						});
					} else if(response.serverResult == GraphoStatusCode.InvalidLogin) {
						Loom.QueueOnMainThread(() => {
							callback(RegisterUserResult.usernamebad);
						});
					} else {
						Loom.QueueOnMainThread(() => {
							callback(RegisterUserResult.otherfailure);
						});
					}
				} else {
					// Registration success

					long userID = (long)response.parameters[0];
					Loom.QueueOnMainThread(() => {
						callback(RegisterUserResult.succeeded);
					});
					QuateVia.user.User newUser = new QuateVia.user.User(userID, email);
					UserHandler.Instance.AddUser(newUser);
					UserHandler.Instance.StorePasswordHash(userID, password);
					UserHandler.Instance.SelectUser(userID);
				}
			}

		}
		
		
		public enum LoginResult {
			succeeded,
			succeededButRequirePasswordChange,
			succeededOffline,
			connectiondown,
			usernotactivated,
			invalidLogin,
			RefreshTokenExpired,
			InvalidRefreshToken,
			PasswordAbuse,
			otherfailure
		}
		/// <summary>
		/// secondsLeftToLoginAgain is nonzero only for PasswordAbuse; userName and password are
		/// passed back unchanged so the caller can retry or prefill.
		/// </summary>
		public delegate void LoginCallback(LoginResult result, long secondsLeftToLoginAgain, string userName, string password);

		/// <summary>
		/// Shows a two-step progress dialog and advances it to step 1 once Send returns. Both OK
		/// and PasswordOkRequireChange count as success; any other status is mapped to a failure
		/// result.
		/// </summary>
		public void LoginWithPassword(string userName, string password, string deviceID, bool saveLogin, LoginCallback callback) {
			ProgressParams progress = new ProgressParams("LOGIN", 0, 2, false, "Logging in to server");

			GUIHandler.ShowProgressDialog(progress);
			GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LOGIN_USER, true);
			packet.AddParameter(userName);
			packet.AddParameter(password);
			packet.AddParameter(deviceID);
			packet.AddParameter(saveLogin);

			GraphoResponsePacket response = Send(packet);
			progress.currentStep ++;

			// The status is reset to OFFLINE before the response is checked and goes back to
			// ONLINE only on a successful login.
			connectionStatus = ServerConnectionStatus.OFFLINE;
			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(LoginResult.connectiondown, 0, userName, password);
				});
			} else if (response.serverResult == GraphoStatusCode.PasswordAbuse) {
				// A PasswordAbuse response carries the remaining lockout time in seconds as its
				// next parameter.
				long secondsLeft = (long)response.GetNextParameter();
				Loom.QueueOnMainThread(() => {
					callback(LoginResult.PasswordAbuse, secondsLeft, userName, password);
				});
			} else if (response.serverResult != GraphoStatusCode.OK
			           && response.serverResult != GraphoStatusCode.PasswordOkRequireChange) {
				if (response.serverResult == GraphoStatusCode.UserNotActive) {
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.usernotactivated, 0, userName, password);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidLogin) {
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.invalidLogin, 0, userName, password);
					});
				} else {
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.otherfailure, 0, userName, password);
					});
				}
			} else { // Login success
				connectionStatus = ServerConnectionStatus.ONLINE;
				// first parameter is always userid
				// second is the Refresh token if server result OK
				
				long userID = -1;
				if (response.serverResult == GraphoStatusCode.OK || response.serverResult == GraphoStatusCode.PasswordOkRequireChange) {
					userID = (long)response.parameters [0];
				}
				
				// With a required password change the user is only selected; no refresh token is
				// read and no password hash is stored.
				if (response.serverResult == GraphoStatusCode.PasswordOkRequireChange) {
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.succeededButRequirePasswordChange, 0, userName, password);
					});
					UserHandler.Instance.SelectUser(userID);
				} else {
					// On plain OK the second parameter is the refresh token, kept as a char array
					// like the other tokens.
					char[] refreshToken = ((string)response.parameters [1]).ToCharArray();

					// With saveLogin the token is persisted through SaveAutoLogin; otherwise it is
					// only assigned to the user's RefreshToken.
					if (saveLogin) {
						UserHandler.Instance.SaveAutoLogin(userID, refreshToken);
					} else {
						UserHandler.Instance.GetUser(userID).RefreshToken = refreshToken;
					}

					UserHandler.Instance.StorePasswordHash(userID, password);
					UserHandler.Instance.SelectUser(userID);

					Loom.QueueOnMainThread(() => {
						callback(LoginResult.succeeded, 0, userName, password);
					});
				}
			}
		}

		/// <summary>
		/// userID is always the id of the user passed in, not a value read from the server.
		/// </summary>
		public delegate void GetAuthTokenCallback(LoginResult result, long userID);
		/// <summary>
		/// Trades the user's refresh token for an auth token. A null or empty refresh token removes
		/// auto-login and reports InvalidRefreshToken without any network call. No response is
		/// reported as succeededOffline, so an unreachable server still lets the user continue.
		/// </summary>
		public void GetAuthToken(User user, GetAuthTokenCallback callback) {
			Debug.Log("Fetching auth token for " + user.UserName + " (" + SERVER_NAME + ":" + SERVER_PORT + ")");
			
			connectionStatus = ServerConnectionStatus.OFFLINE;
			
			if (user.RefreshToken == null || user.RefreshToken.Length <= 0) {
				UserHandler.Instance.RemoveAutoLogin(true);
				Loom.QueueOnMainThread(() => {
					callback(LoginResult.InvalidRefreshToken, user.UserID);
				});
			} else {
				GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_AUTH_TOKEN, true);
				packet.AddParameter(new string(user.RefreshToken));
				
				GraphoResponsePacket response = Send(packet);
				if (response == null) {
					// Connection not available
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.succeededOffline, user.UserID);
					});
				} else if (response.serverResult != GraphoStatusCode.OK) {
					// A rejected refresh token removes auto-login and is reported to the caller as
					// RefreshTokenExpired.
					if (response.serverResult == GraphoStatusCode.InvalidRefreshToken) {
						UserHandler.Instance.RemoveAutoLogin(true);
						Loom.QueueOnMainThread(() => {
							callback(LoginResult.RefreshTokenExpired, user.UserID);
						});
					} else {
						Loom.QueueOnMainThread(() => {
							callback(LoginResult.otherfailure, user.UserID);
						});
					}
					
				} else {
					connectionStatus = ServerConnectionStatus.ONLINE;
					// Login success
					user.AuthToken = ((string)response.parameters [0]).ToCharArray();
					Loom.QueueOnMainThread(() => {
						callback(LoginResult.succeeded, user.UserID);
					});
				}
			}
		}
		#endregion




		#region Profile handling
		/// <summary>
		/// Reads only the local file for the player; fetchFromServer does not affect the result.
		/// </summary>
		public PlayerProgress GetPlayerProgressData(long playerID, bool fetchFromServer) {
			return PlayerProgress.LoadFromFile(playerID);
		}

		/// <summary>
		/// Returns early for a null progress, a read-only player, a negative player id, or when
		/// sendToServer is false.
		/// </summary>
		public void SendPlayerProgressData(PlayerProgress playerProgress, bool sendToServer) {

			if (playerProgress == null || playerProgress.GetPlayer().readOnly) {
			// Cant save for non-real users
				return;
			}

			
			if (playerProgress.PlayerID < 0 || !sendToServer) {
				
				return;
			}
			
			if(playerProgress.HasChanged()) {
			}
		}

		public void RunConnectionTest() {

		}
		#endregion
		
		#region Analysis handling
		/// <summary>
		/// Reads only the local file for the player; fetchFromServer does not affect the result.
		/// </summary>
		internal AnalysisData GetPlayerAnalysisData(long playerID, bool fetchFromServer) {
			return AnalysisData.LoadFromFile(playerID);
		}
		
		
		/// <summary>
		/// Returns early for null data, a read-only player, a negative player id, or when
		/// sendToServer is false.
		/// </summary>
		internal void SendPlayerAnalysisData(AnalysisData analysisData, bool sendToServer) {
			
			if (analysisData == null || analysisData.GetPlayer().readOnly) {
				// Cant save for non-real users
				return;
			}
			
			if (analysisData.PlayerID < 0 || !sendToServer) {
				
				return;
			}
		}
		#endregion

		#region Mobile handling


		public delegate void DownloadFileCallback (byte[] data);
		internal void DownloadFile(string url, DownloadFileCallback callback) {
			DownloadFileInternal(url, callback);
		}

		/// <summary>
		/// Starts a WWW request for the url and waits until isDone before passing dl.bytes to the
		/// callback on the main thread.
		/// </summary>
		private void DownloadFileInternal(string url, DownloadFileCallback callback) {

			WWW dl = new WWW(url);
			while(!dl.isDone) {

			}
			Loom.QueueOnMainThread(() => {
				callback(dl.bytes);
			});

		}


		/// <summary>
		/// Asks the server to drop the refresh token for this device id, then removes auto-login
		/// locally whatever the response is, even when none arrives.
		/// </summary>
		internal void ForgetLoginToken(string deviceID) {

			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.REMOVE_REFRESH_TOKEN, false);
			request.AddParameter(deviceID);

			GraphoResponsePacket response = Send(request);
			UserHandler.Instance.RemoveAutoLogin(true);

		}
		

		#endregion
		

		#region Password change handling
		
		public enum ChangePasswordResult {
			succeeded,
			connectiondown,
			passwordNotComplexEnough,
			otherfailure
		}
		public delegate void ChangePasswordCallback(ChangePasswordResult result);

		/// <summary>
		/// On success the new password's hash is stored for UserHandler's current user, so a user
		/// must be selected before this is called.
		/// </summary>
		public void ChangePassword(string password, ChangePasswordCallback callback) {

			GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.CHANGE_PASSWORD, true);
			packet.AddParameter(password);

			GraphoResponsePacket response = Send(packet);
			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(ChangePasswordResult.connectiondown);
				});
			} else if (response.serverResult == GraphoStatusCode.PasswordNotGoodEnough) {
				Loom.QueueOnMainThread(() => {
					callback(ChangePasswordResult.passwordNotComplexEnough);
				});
			} else if (response.serverResult != GraphoStatusCode.OK) {
				Loom.QueueOnMainThread(() => {
					callback(ChangePasswordResult.otherfailure);
				});
			} else { // Success
				UserHandler.Instance.StorePasswordHash(UserHandler.Instance.CurrentUser.UserID, password);

				Loom.QueueOnMainThread(() => {
					callback(ChangePasswordResult.succeeded);
				});
			}
		}
		#endregion


		#region Password request handling

		public enum RequestPasswordResult {
			succeeded,
			connectiondown,
			invalidLogin,
			otherfailure
		}
		public delegate void RequestPasswordCallback(RequestPasswordResult result);
		/// <summary>
		/// Shows a one-step progress dialog and hides it as soon as Send returns, before the result
		/// is examined.
		/// </summary>
		public void RequestNewPasswordToEmail(string email, RequestPasswordCallback callback) {

			ProgressParams progress = new ProgressParams("REQUEST_PASSWORD", 0, 1, false, "Requesting password reset email");
			GUIHandler.ShowProgressDialog(progress);

			GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REQUEST_PASSWORD_EMAIL, false);
			packet.AddParameter(email);

			GraphoResponsePacket response = Send(packet);
			progress.hide = true;
			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(RequestPasswordResult.connectiondown);
				});
			} else if (response.serverResult == GraphoStatusCode.InvalidLogin) {
				Loom.QueueOnMainThread(() => {
					callback(RequestPasswordResult.invalidLogin);
				});
			} else if (response.serverResult != GraphoStatusCode.OK) {
				Loom.QueueOnMainThread(() => {
					callback(RequestPasswordResult.otherfailure);
				});
			} else { // Success

				Loom.QueueOnMainThread(() => {
					callback(RequestPasswordResult.succeeded);
				});
			}
		}
		#endregion


		#region Player handling
		public enum RegisterPlayerResult {
			succeeded,
			connectiondown,
			otherfailure
		}
		/// <summary>
		/// playerid is the server-assigned id on success and -1 on any failure.
		/// </summary>
		public delegate void RegisterPlayerCallback(RegisterPlayerResult result, long playerid);
		/// <summary>
		/// With an auth token the player fields are sent and the first response parameter is the
		/// new player id. With no auth token but a refresh token, an auth token is fetched from
		/// AuthServer and the whole call is repeated on GameServer.
		/// </summary>
		public void RegisterPlayer(User user, Player player, RegisterPlayerCallback callback) {

			if (user.AuthToken != null) {
				GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REGISTER_PLAYER, false);

				packet.AddParameter(new string(user.AuthToken));
				packet.AddParameter(player.playerName);
				// Gender is sent as a single byte, and GetPlayerProfiles reads it back the same
				// way.
				packet.AddParameter((byte)player.gender);
				packet.AddParameter(player.playerID);
				packet.AddParameter(player.excludedFromAnalysis);
				packet.AddParameter(player.AdditionalInfo);

				GraphoResponsePacket response = Send(packet);

				if (response == null) {
					Loom.QueueOnMainThread(() => {
						callback(RegisterPlayerResult.connectiondown, -1);
					});
				} else if (response.serverResult != GraphoStatusCode.OK) {
					Loom.QueueOnMainThread(() => {
						callback(RegisterPlayerResult.otherfailure, -1);
					});
				} else {
					// Success
					long playerid = (long)response.parameters[0];
					Loom.QueueOnMainThread(() => {
						callback(RegisterPlayerResult.succeeded, playerid);
					});
				}

			} else if (user.RefreshToken == null) {
				throw new System.NotImplementedException("Login prompt not implemented");
			} else {
				AuthServer.GetAuthToken(user, delegate(LoginResult result, long userID) {
					if (result == LoginResult.succeeded) {
						// Try again now that the auth token has been fetched
						GameServer.RegisterPlayer(user, player, callback);
					} else {
						throw new System.NotImplementedException("Auth token fetch error handling not implemented");
					}
				});
			}
		}

		public delegate void GetPlayersCallback(User user, List<Player> players);
		/// <summary>
		/// On failure the callback gets the user's existing Players list unchanged. On success the
		/// server's ids are followed by the user's local player ids; for example, server ids [5, 7]
		/// with local id [9] give [5, 7, 9]. An id present in both lists appears twice.
		/// </summary>
		public void GetPlayersOfGroup(User user, string groupName, GetPlayersCallback callback) {
			if (user.AuthToken != null) {
				Debug.Log ("Fetching players from server");
				
				GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYERS_OF_GROUP, false);
				packet.AddParameter(new string(user.AuthToken));
				packet.AddParameter(groupName);
				
				GraphoResponsePacket response = Send(packet);
				
				List<long> playerIDList = null;
				if (response == null || response.serverResult != GraphoStatusCode.OK) {
					// Fetching did not succeed
					Loom.QueueOnMainThread(() => {
						callback(user, user.Players);
					});
				} else {
					playerIDList = new List<long>();
					
					// Update player IDs of current group from list
					for(int i = 0; i < response.parameters.Count; i++) {
						playerIDList.Add((long)response.parameters[i]);
					}
					playerIDList.AddRange(user.GetLocalPlayerIDs());
					// The combined id list is stored under the user's name before the Player
					// objects are built.
					UserHandler.Instance.StorePlayers(user.UserName, playerIDList);

					List<Player> players = new List<Player>();

					for(int i = 0; i < playerIDList.Count; i++) {
						long playerID = playerIDList[i];
						// Existing players are reused and unknown ids get a new Player; each one
						// is written to disk before UserHandler saves its own file.
						Player player = user.GetPlayer(playerID);
				
						if(player == null) {
							player = new Player(playerID);
						}
						players.Add(player);
						user.SavePlayerToDisk(player);

					}

					UserHandler.Instance.SaveToFile();

					Loom.QueueOnMainThread(() => {
						callback(user, players);
					});
				}
			} else if (user.RefreshToken == null) {
				throw new System.NotImplementedException("Login prompt not implemented");
			} else {
				// Once the auth token is fetched the request is repeated on GameServer, whichever
				// instance this call started on.
				AuthServer.GetAuthToken(user, delegate(LoginResult result, long userID) {
					if (result == LoginResult.succeeded) {
                        // Try again now that the auth token has been fetched
						GameServer.GetPlayersOfGroup(user, groupName, callback);
					} else {
						throw new System.NotImplementedException("Auth token fetch error handling not implemented");
					}
				});
			}
		}

		public delegate void GetPlayerProfilesCallback(User user, List<Player> players);
		/// <summary>
		/// The request holds only the player ids. The response is a flat run of five-value records
		/// read until no parameters remain: id, name, gender byte, points and update timestamp. For
		/// each record the user's existing Player is updated in place and saved to disk.
		/// </summary>
		public void GetPlayerProfiles(User user, List<long> playerIDs, GetPlayerProfilesCallback callback) {
			if (user.AuthToken != null) {
				Debug.Log ("Fetching player profiles from server");
				

				GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_PROFILES, false);
				foreach(long playerID in playerIDs) {
					packet.AddParameter(playerID);
				}
				List<Player> players = new List<Player>();

				// Fetch Player profiles from server
				GraphoResponsePacket response = Send(packet);
				// A missing or failed response leaves players empty, but UserHandler is still
				// saved and the callback still runs with the empty list.
				if(response != null && response.serverResult == GraphoStatusCode.OK) {
					while(response.HasMoreParameters()) {
						long playerID = (long)response.GetNextParameter();
						Player player = user.GetPlayer(playerID); 
						player.playerName = (string)response.GetNextParameter();
						player.gender = (Gender)((byte)response.GetNextParameter());
						player.graphoPoints = (long)response.GetNextParameter();
						player.profileUpdateTimestamp = (System.DateTime)response.GetNextParameter();
						user.SavePlayerToDisk(player);
						players.Add(player);
					}
				} 
				UserHandler.Instance.SaveToFile();
				Loom.QueueOnMainThread(() => {
					callback(user, players);
				});

			} else if (user.RefreshToken == null) {
				throw new System.NotImplementedException("Login prompt not implemented");
			} else {
				AuthServer.GetAuthToken(user, delegate(LoginResult result, long userID) {
					if (result == LoginResult.succeeded) {
						// Try again now that the auth token has been fetched
						GameServer.GetPlayerProfiles(user, playerIDs, callback);
					} else {
						throw new System.NotImplementedException("Auth token fetch error handling not implemented");
					}
				});
			}
		}
		#endregion






		#region Game state

		public enum SetGameStateResult {
			succeeded,
			connectiondown,
			otherfailure,
			serverHasNewerData,
			serverHasIncompatibleVersion
		}

		/// <summary>
		/// The last two long arguments carry server values: the new timestamp on success, or the
		/// server's modified time and status on conflict; every other outcome passes 0 for both.
		/// </summary>
		public delegate void SetGameStateCallback(SetGameStateResult result, long playerID, byte[] data, long dataVersion, long ourStatus, long dataVersionOnServer, long graphopoints);
		/// <summary>
		/// Sends player id, data version, an active status, the data and the points in that order,
		/// then maps the response status to a result and forwards the caller's own values back in
		/// the callback.
		/// </summary>
		public void SetGameState(long playerID, byte[] data, long dataVersion, long graphopoints, SetGameStateCallback callback) {

			GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.SET_GAME_STATE, false);
			packet.AddParameter(playerID);
			packet.AddParameter(dataVersion);
			packet.AddParameter(1); // STATUS ACTIVE
			packet.AddParameter(data);
			packet.AddParameter(graphopoints);

			GraphoResponsePacket response = Send(packet);

			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(SetGameStateResult.connectiondown, playerID, data, dataVersion, graphopoints, 0, 0	);
				});
			} else if (response.serverResult == GraphoStatusCode.GameStateIncompatible) {
				Loom.QueueOnMainThread(() => {
					callback(SetGameStateResult.serverHasIncompatibleVersion, playerID, data, dataVersion, graphopoints, 0, 0	);
				});
			} else if (response.serverResult == GraphoStatusCode.GameStateConflict) {
				// Someone has updated the progress after the last sync
				long serverModifiedTime = (long)response.GetNextParameter();
				// On conflict the server's modified time comes first and its status second in the
				// response parameters.
				long serverStatus = (long)response.GetNextParameter();
				Loom.QueueOnMainThread(() => {
					callback(SetGameStateResult.serverHasNewerData, playerID, data, dataVersion, graphopoints, serverModifiedTime, serverStatus);
				});
			} else if (response.serverResult != GraphoStatusCode.OK) { 
				Loom.QueueOnMainThread(() => {
					callback(SetGameStateResult.otherfailure, playerID, data, dataVersion, graphopoints, 0, 0);
				});
			} else { // Success
				// On success the only parameter read is the new timestamp from the server.
				long newTimeStamp = (long)response.GetNextParameter();

				Loom.QueueOnMainThread(() => {
					callback(SetGameStateResult.succeeded, playerID, data, dataVersion, graphopoints, newTimeStamp, 0);
				});
			}
		}


		public enum GetGameStateResult {
			succeeded,
			connectiondown,
			otherfailure
		}
		/// <summary>
		/// On failure data and both status strings are null and both versions are 0.
		/// </summary>
		public delegate void GetGameStateCallback(GetGameStateResult result, long playerID, byte[] data, long dataVersion, string ourStatus, long dataVersionOnServer, string statusOnServer);
		/// <summary>
		/// A successful response is read as data version, data bytes and status string, in that
		/// order.
		/// </summary>
		public void GetGameState(long playerID, GetGameStateCallback callback) {
			
			GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_GAME_STATE, false);
			packet.AddParameter(playerID);
			
			GraphoResponsePacket response = Send(packet);
			
			if (response == null) {
				Loom.QueueOnMainThread(() => {
					callback(GetGameStateResult.connectiondown, playerID, null, 0, null, 0, null);
				});
			} else if (response.serverResult != GraphoStatusCode.OK) { 
				Loom.QueueOnMainThread(() => {
					callback(GetGameStateResult.otherfailure, playerID, null, 0, null, 0, null);
				});
			} else { // Success
				long dataVersion = (long)response.GetNextParameter();
				byte[] data = (byte[]) response.GetNextParameter();
				string status = (string)response.GetNextParameter();

				Loom.QueueOnMainThread(() => {
					callback(GetGameStateResult.succeeded, playerID, data, dataVersion, status, 0, null);
				});
			}
		}
		#endregion
		
		/// <summary>
		/// Reads only the local file for the player; fetchFromServer does not affect the result.
		/// </summary>
		public PlayerAvatarSettings GetAvatarSettings(long playerID, bool fetchFromServer) {
			PlayerAvatarSettings avatarSettings = PlayerAvatarSettings.LoadFromFile(playerID);
			return avatarSettings;
		}

		internal void SendPlayerAvatarSettings(PlayerAvatarSettings avatarSettings, bool sendToServer) {
			Debug.LogWarning("SendPlayerAvatarSettings not implemented");
		}
	}
}
