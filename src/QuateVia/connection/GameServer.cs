using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.compression;
using QuateVia.files;
using QuateVia.utils;
using UnityEngine;
using QuateVia.avatar;
using QuateVia.player;
using QuateVia.user;
using QuateVia.Analysis;

namespace QuateVia.connection
{
	/// <summary>
	/// A client that connects to player data servers. Each player's data can only be handled (saved or loaded) by a single server.
	/// A player might move to a different server, so the connection might be lost during a game session for a player.
	/// The server save/load calls may fail, but client can continue to run. When the connection 
	/// is restored with a new server, the local and server player data will be compared with the latest data minilogs on server,
	/// and any missing data will be transferred.
	/// 
	/// </summary>
	public class GameServer : GraphoServerConnection
	{
		/// <summary>
		/// Singleton reference. CreateNewInstance replaces it and ShutDown clears it.
		/// </summary>
		private static GameServer connection;

		/// <summary>
		/// Counts non-OK server results from GetPlayerToken. Only a successful token fetch resets
		/// it.
		/// </summary>
		private int playerTokenRetries;

		/// <summary>
		/// Increase this if new commands are added or something else that will not work with older
		/// or newer game clients. This will prevent compatibility issues between client and server,
		/// since server will refuse to process incompatible commands.
		/// </summary>
		protected override int ProtocolVersion {
			get {
				return 4;
			}
		}

		/// <summary>
		/// Returns global instance of the GameServer class.
		/// </summary>
		public static GameServer Instance {
			get {
				return connection;
			}
		}

		/// <summary>
		/// Checks whether an instance has been created in it's current state.
		/// </summary>
		/// <returns><c>true</c>, if instance has been created as a GameObject, <c>false</c> otherwise.</returns>
		public static bool hasInstance {
			get {
				return connection != null;
			}
		}

		/// <summary>
		/// Returns whether the instance is connected to a server indicating it can send and receive data.
		/// If serverstatus is true, this is true too.
		/// </summary>
		public static bool ConnectionAvailable {
			get {
				return connection != null && connection.ServerConnectionAvailable;
			}
		}

		/// <summary>
		/// Creates a new singleton instance of the <see cref="GraphoGame.connection.GameServer"/> class.
		/// Should only be called after all singleton data handlers have been created.
		/// </summary>
		/// <param name="config">Launch configuration.</param>
		public static void CreateNewInstance(LaunchConfig config) {
			// The old instance is shut down and waited on before the field is overwritten, so its
			// pending work ends before the new connection takes over.
			if (connection != null) {
				connection.ShutDownAndWaitToFinish ();
			}
			if (Game.IsDebugBuild) {
				Debug.Log ("Creating game server instance to " + config.GameServerSettings.ServerURL);
			}
			connection = new GameServer ();
			// config and serverSettings are set before SetupConnection, which receives the already
			// configured instance.
			connection.config = config;
			connection.serverSettings = config.GameServerSettings;

			SetupConnection (connection);
		}

		internal AnalysisData GetPlayerAnalysisData (long playerID, bool fetchFromServer) {

			AnalysisData analysisData = AnalysisData.LoadFromFile(playerID);

			return analysisData;
		}

		internal void SendPlayerAnalysisData(AnalysisData analysisData, bool sendToServer) {

			if (analysisData == null || analysisData.GetPlayer().readOnly) {
				return;
			}
			long player = analysisData.PlayerID;
			if (player < 0 || !sendToServer) {
				return;
			}
		}


		/// <summary>
		/// Validates the player code with the server, and returns the result in the callback on main thread.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="code">Code.</param>
		/// <param name="callback">Callback.</param>
		public void ValidatePlayerCode (User user, string code, ValidateCallback callback) {



			// This callback re-runs the whole call once a token has been obtained. Any other
			// result goes straight to the caller on the main thread. The same pattern repeats in
			// every request method below.
			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {

				if (result == GraphoStatusCode.OK) {
					ValidatePlayerCode (callbackUser, code, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result);
					});
				}
			};

			// With no token yet, one is fetched first, and the request is sent from the auth
			// callback instead.
			if (user.AuthToken == null) {
				AuthServer.Instance.CheckAuth (user, getAuthTokenCallback);
			} else {

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.VALIDATE_PLAYER_CODE);

				requestPacket.AddParameter (user.AuthToken);
				requestPacket.AddParameter (code);

				// Send returns the response directly, so this thread waits for the server. Results
				// therefore reach the caller through Loom and not inline.
				GraphoResponsePacket response = Send (requestPacket, 60f);

				// A null response is treated the same as an explicit NoConnection result.
				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					user.AuthToken = null;
					// The token is cleared so CheckAuth fetches a fresh one, and the callback then
					// repeats this request. No retry count is kept here; the loop ends when
					// CheckAuth fails or the server accepts the token.
					AuthServer.Instance.CheckAuth (user, getAuthTokenCallback);
				} else {
					// Any other result means the token itself was accepted, including server-side
					// errors, so auth is marked successful.
					AuthServer.Instance.AuthSuccess ();

					// Other commands may be waiting for callback results, must run at main thread
					Loom.QueueOnMainThread (() => {

						callback (response.serverResult);
					});
				}
			}
		}


		/// <summary>
		/// Adds a new player group on server.
		/// </summary>
		/// <param name="groupName">Group name.</param>
		/// <param name="authCode">Authentication code for adding new player groups to a user. Not yet used for anything.</param>
		/// <param name="callback">Callback.</param>
		public void AddPlayerGroup (string groupName, string authCode, AddPlayerGroupCallback callback) {

			if (Game.IsDebugBuild) {
				Debug.Log ("Adding player group " + groupName);
			}


			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					AddPlayerGroup (groupName, authCode, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, groupName);
					});
				}
			};

			// This works like ValidatePlayerCode but always acts for the current user.
			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.ADD_PLAYERGROUP);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (groupName);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, groupName);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {
					AuthServer.Instance.AuthSuccess ();

					// The local group list and user file change only when the server confirms, so
					// a failed add leaves local state untouched.
					if (response.serverResult == GraphoStatusCode.OK) {
						UserHandler.Instance.CurrentUser.PlayerGroupNames.Add (groupName);
						UserHandler.Instance.SaveToFile ();
					}

					// Other commands may be waiting for callback results, must run at main thread
					Loom.QueueOnMainThread (() => {

						callback (response.serverResult, groupName);
					});
				}
			}
		}
			

		/// <summary>
		/// Removes the player group.
		/// </summary>
		/// <param name="groupName">Group name.</param>
		/// <param name="callback">Callback.</param>
		public void RemovePlayerGroup (string groupName, RemovePlayerGroupCallback callback) {

			if (Game.IsDebugBuild) {
				Debug.Log ("Removing player group " + groupName);
			}
				
			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					RemovePlayerGroup (groupName, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, groupName);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


			
				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.REMOVE_PLAYERGROUP);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (groupName);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, groupName);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {
					AuthServer.Instance.AuthSuccess ();
				
					// Other commands may be waiting for callback results, must run at main thread
					Loom.QueueOnMainThread (() => {

						callback (response.serverResult, groupName);
					});
				}
			}
		}


		/// <summary>
		/// Adds the player to group.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <param name="groupName">Group name.</param>
		/// <param name="callback">Callback.</param>
		public void AddPlayerToGroup(Player player, string groupName, AddPlayerToGroupCallback callback) {

			if (Game.IsDebugBuild) {
				Debug.Log ("Add player " + player.playerID + " to group " + groupName);
			}

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					AddPlayerToGroup (player, groupName, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, player, groupName);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.ADD_PLAYER_TO_GROUP);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (player.playerID);
				requestPacket.AddParameter (groupName);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, player, groupName);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {
					AuthServer.Instance.AuthSuccess ();
				
					// Other commands may be waiting for callback results, must run at main thread
					Loom.QueueOnMainThread (() => {

						callback (response.serverResult, player, groupName);
					});
				}
			}
		}



		/// <summary>
		/// Removes the player from group.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <param name="groupName">Group name.</param>
		/// <param name="callback">Callback.</param>
		public void RemovePlayerFromGroup (Player player, string groupName, RemovePlayerFromGroupCallback callback) {
			if (Game.IsDebugBuild) {
				Debug.Log ("Remove player " + player.playerID + " from group " + groupName);
			}

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					RemovePlayerFromGroup (player, groupName, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, player, groupName);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.REMOVE_PLAYER_FROM_GROUP);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (player.playerID);
				requestPacket.AddParameter (groupName);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, player, groupName);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {
					AuthServer.Instance.AuthSuccess ();

					// Other commands may be waiting for callback results, must run at main thread
					Loom.QueueOnMainThread (() => {

						callback (response.serverResult, player, groupName);
					});
				}
			}
		}
			
		/// <summary>
		/// Registers a player to a player group on server.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <param name="callback">Returns if the player id was new and needed updating</param>
		public void RegisterPlayer (Player player, RegisterPlayerCallback callback) {

			Debug.Log ("Registering player to server");

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					RegisterPlayer (player, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						// On failure the old and new IDs are both the current ID, so a caller
						// comparing them sees no change.
						callback (result, player, player.playerID, player.playerID);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.REGISTER_PLAYER);

				// Parameters are positional. Adding or reordering one changes what the server
				// reads.
				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (player.playerName);
				requestPacket.AddParameter ((byte)player.gender);

				requestPacket.AddParameter (player.playerID);
				requestPacket.AddParameter (player.excludedFromAnalysis);
				requestPacket.AddParameter (player.ResearchCode);
				requestPacket.AddParameter (player.avatarSettings.Serialize ());
				// The default group is sent as a null name, not as its own name.
				if (!UserHandler.Instance.CurrentUser.CurrentGroup.isDefault) {
					requestPacket.AddParameter (UserHandler.Instance.CurrentUser.CurrentGroup.groupName);
				} else {
					requestPacket.AddParameter ((string)null);
				}
				requestPacket.AddParameter (player.createdTimeStamp);

				GraphoResponsePacket response = Send (requestPacket, 60f);


				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {
						callback (GraphoStatusCode.NoConnection, player, player.playerID, player.playerID);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {

					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);

				} else {
					
					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult == GraphoStatusCode.OK) {
						// This is the server's ID for the player. It is passed as newPlayerID next
						// to the current ID so the caller can remap if they differ.
						long sID = response.GetNextParameter<long> ();


						Loom.QueueOnMainThread (() => {
							callback (GraphoStatusCode.OK, player, player.playerID, sID);
						});
					} else {
						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {
							callback (response.serverResult, player, player.playerID, player.playerID);
						});
					}
				}
			}
		}

		//groups

		/// <summary>
		/// Requests from the server user's players and player groups.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void GetGroupsAndPlayers(GetGroupsAndPlayersCallback callback) {

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					GetGroupsAndPlayers (callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, null, null);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_PLAYERGROUPS_AND_PLAYERS);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, null, null);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult == GraphoStatusCode.OK) {

						List<string> groupNames = new List<string> ();

						List<long> playerIDs = new List<long> ();

						// The layout is the group count, then for each group its name, its player
						// count and that many player IDs. Example: 2, "a", 1, 17, "b", 0 means
						// group "a" holds player 17 and group "b" is empty.
						int playerGroupCount = response.GetNextParameter<int> ();

						for (int i = 0; i < playerGroupCount; i++) {

							string groupName = response.GetNextParameter<string> ();

							groupNames.Add (groupName);
	
							int playerCount = response.GetNextParameter<int> ();

							// The local group is loaded, or created if missing, so its local-only
							// players can be merged with the server list.
							PlayerGroup playerGroup = PlayerGroup.LoadPlayerGroup (groupName);

							// List for adding players found on server
							List<Player> playersOnServer = new List<Player> ();


							if (playerGroup == null) {
								playerGroup = new PlayerGroup (groupName);
							}

							for (int j = 0; j < playerCount; j++) {

								long playerID = response.GetNextParameter<long> ();

								// A player in several groups appears only once in the ID list
								// handed to the callback.
								if (!playerIDs.Contains (playerID)) {
									playerIDs.Add (playerID);
								}

								Player player = PlayerHandler.LoadPlayer (playerID);

								// New player data needs to be instantiatedtimestamp
								if (player == null) {
									// An ID unknown locally gets a new Player saved to disk, so
									// later loads of that ID find it.
									player = new Player (playerID);

									PlayerHandler.SavePlayerToDisk (player);
								}
								playersOnServer.Add (player);
									
							}

							// Find local only players
							playerGroup.GetUnregisteredPlayers (ref playersOnServer);

							// Check if new players were missing from the local list.
							bool newPlayerFoundOnServer = playerGroup.Players.Count != playersOnServer.Count;

							if(!newPlayerFoundOnServer) {
								for(int k = 0; k < playersOnServer.Count; k++) {
									Player player = playersOnServer [k];
									if (!playerGroup.ContainsPlayerID (player.playerID)) {
										newPlayerFoundOnServer = true;
										break;
									}
								}
							}

							// The group's player list is replaced by the merged list and saved.
							playerGroup.Players = playersOnServer;
							playerGroup.SaveToFile ();
						}

						if (Game.IsDebugBuild) {
							Debug.Log ("Loaded player groups from server: " + groupNames.ListToString (','));
						}

						// Clear old player group cache
						UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup ();
						// Assign new player group names from server data
						UserHandler.Instance.CurrentUser.PlayerGroupNames = groupNames;
					
						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {

							callback (GraphoStatusCode.OK, playerIDs, groupNames);
						});
					} else {

						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {

							callback (response.serverResult, null, null);
						});
					}
				}
			}
		}

		/// <summary>
		/// Requests from the server user's player groups.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void GetPlayerGroups(GetPlayerGroupsCallback callback) {

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					GetPlayerGroups (callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, null);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				if (Game.IsDebugBuild) {
					Debug.Log (string.Format ("Fetching player group names from server (user {0})", UserHandler.Instance.CurrentUser.UserID));
				}

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_PLAYERGROUPS);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, null);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult == GraphoStatusCode.OK) {
						List<string> groupNames = new List<string> ();

						// The response is just group names until the parameters run out. Zero
						// names gives an empty list, not null.
						while (response.HasMoreParameters) {
							groupNames.Add(response.GetNextParameter<string>());
						}

						if (Game.IsDebugBuild) {
							Debug.Log ("Loaded player groups from server: " + groupNames.ListToString (','));
						}

						// Assign new player group names from server data
						UserHandler.Instance.CurrentUser.PlayerGroupNames = groupNames;
						// The current group is saved after the names are replaced.
						UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
					
						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {

							callback (GraphoStatusCode.OK, groupNames);
						});
					} else {

						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {

							callback (response.serverResult, null);
						});
					}
				}
			}
		}

		/// <summary>
		/// Requests from server the users which exist in the specified player group.
		/// </summary>
		/// <param name="groupName">Name of the player group</param>
		/// <param name="getTimeStamps">If set to <c>true</c> get actual time stamps as well.</param>
		/// <param name="callback"></param>
		public void GetPlayersOfGroup (string groupName, bool getTimeStamps, GetPlayersCallback callback) {

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					GetPlayersOfGroup (groupName, getTimeStamps, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, null, null);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				if (Game.IsDebugBuild) {
					Debug.Log (string.Format ("Fetching players from server (user {0}, group {1})", UserHandler.Instance.CurrentUser.UserID, groupName));
				}

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_PLAYERS_OF_GROUP);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (groupName);
				requestPacket.AddParameter (getTimeStamps);

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, null, null);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult == GraphoStatusCode.OK) {
						List<long> serverPlayerIDs = new List<long> ();

						// This stays null when time stamps were not requested, and the callback
						// then receives null.
						List<DateTime> serverUpdateDates = null;

						if (getTimeStamps) {
							serverUpdateDates = new List<DateTime> ();
						}

						// With getTimeStamps each ID is followed by its DateTime, so they are read
						// in pairs. The flag must match what was sent, or the reads fall out of
						// step.
						while (response.HasMoreParameters) {
							serverPlayerIDs.Add (response.GetNextParameter<long> ());

							if (getTimeStamps) {
								serverUpdateDates.Add (response.GetNextParameter<DateTime> ());
							}
						}

						if (Game.IsDebugBuild) {
							Debug.Log ("Loaded player IDs from server: " + serverPlayerIDs.ListToString (','));
						}

						// List for adding players found on server
						List<Player> playersOnServer = new List<Player> ();

						for (int i = 0; i < serverPlayerIDs.Count; i++) {

							long playerID = serverPlayerIDs [i];

							Player player = PlayerHandler.LoadPlayer (playerID);

							// New player data needs to be instantiatedtimestamp
							if (player == null) {
								player = new Player (playerID);

								PlayerHandler.SavePlayerToDisk (player);
							}

							playersOnServer.Add (player);

						}

						// Find local only players
						PlayerGroup playerGroup = UserHandler.Instance.CurrentUser.CurrentGroup;
						// A null groupName means the current group. Any other name loads that
						// group or creates an empty one.
						if (groupName != null && playerGroup.groupName != groupName) {
							playerGroup = PlayerGroup.LoadPlayerGroup (groupName);
							if (playerGroup == null) {
								playerGroup = new PlayerGroup (groupName);
							}
						}
						playerGroup.GetUnregisteredPlayers (ref playersOnServer);


						// Check if new players were missing from the local list.
						bool newPlayerFoundOnServer = playerGroup.Players.Count != playersOnServer.Count;

						if(!newPlayerFoundOnServer) {
							for(int i = 0; i < playersOnServer.Count; i++) {
								Player player = playersOnServer [i];
								if (!playerGroup.ContainsPlayerID (player.playerID)) {
									newPlayerFoundOnServer = true;
									break;
								}
							}
						}

						playerGroup.Players = playersOnServer;
						playerGroup.SaveToFile ();
					

						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {
							// ServerPlayerIDs and ServerUpdateDates
							callback (GraphoStatusCode.OK, serverPlayerIDs, serverUpdateDates);
						});
					} else {

						// Other commands may be waiting for callback results, must run at main thread
						Loom.QueueOnMainThread (() => {

							callback (response.serverResult, null, null);
						});
					}
				}
			}
		}

		public void GetResearchCodes(List<long> playerIDs, GetResearchCodesCallback callback) {


			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					GetResearchCodes (playerIDs, callback);
				} else {
					Loom.QueueOnMainThread (() => {

						callback (result, null);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {

				if (Game.IsDebugBuild) {
					Debug.Log (string.Format ("Fetching research codes from server"));
				}

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.FETCH_RESEARCH_CODES);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);

				// The request carries only the token when playerIDs is empty.
				for(int i = 0; i < playerIDs.Count; i++) {
					// Sent in same order, will get back in same order
					requestPacket.AddParameter (playerIDs[i]);
				}

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, null);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					// On an error the server may append a message string. It is only logged.
					if (response.serverResult != GraphoStatusCode.OK) {
						if (response.HasMoreParameters) {
							Debug.LogError ("GetResearchCodes error: " + response.serverResult + ", " + response.GetNextParameter<string> ());
						}

						Loom.QueueOnMainThread (() => {

							callback (response.serverResult, null);
						});
					} else {

						// Codes are read until the end of the response. Callers match them to
						// playerIDs by position, so the count may differ from the request only if
						// the server sends a different number.
						List<string> researchCodes = new List<string> (playerIDs.Count);

						while (response.HasMoreParameters) {
							researchCodes.Add (response.GetNextParameter<string> ());
						}

						Loom.QueueOnMainThread (() => {

							callback (GraphoStatusCode.OK, researchCodes);
						});
					}	
				}
			}
		}

		/// <summary>
		/// Deletes the mini logs from server.
		/// </summary>
		/// <param name="user">user</param>
		/// <param name="playerID">playerID</param>
		/// <param name="logsToDelete">mini log names</param>
		internal void DeleteMiniLogs (User user, long playerID, List<string> logsToDelete)
		{
			Debug.LogWarning ("DeleteMiniLogs Not implemented");
		 
		}

		/// <summary>
		/// Updates the player profiles from the server data.
		/// </summary>
		/// <param name="playersToUpdate">Players to update.</param>
		/// <param name="callback">Callback.</param>
		public void UpdatePlayerProfiles(List<Player> playersToUpdate, GetPlayerProfilesCallback callback) {


			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {

				if (result == GraphoStatusCode.OK) {

					UpdatePlayerProfiles (playersToUpdate, callback);
				} else {

					Loom.QueueOnMainThread(() => {

						// On failure the list passed in is returned unchanged, so callers get back
						// the same players they asked about.
						callback(result, playersToUpdate);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				Debug.Log ("Fetching player profiles from server");

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_PLAYER_PROFILES);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);

				// Each player adds two parameters, its ID and then the last server time stamp
				// known for it.
				foreach (Player player in playersToUpdate) {
					requestPacket.AddParameter (player.playerID);
					requestPacket.AddParameter(player.CurrentKnownServerDataTimeStamp);
				}

				GraphoResponsePacket response = Send (requestPacket, 60f);


				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread (() => {

						callback (GraphoStatusCode.NoConnection, playersToUpdate);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult != GraphoStatusCode.OK) {
						
						Loom.QueueOnMainThread (() => {

							callback (response.serverResult, playersToUpdate);
						});
					} else {

						List<Player> updatedPlayers = new List<Player> ();

						int requestedPlayers = 0;

						// Each record is read in this order: ID, research code, name, gender,
						// server time stamp, avatar bytes, progress bytes, latest minilog time and
						// created time. Every record must be read in full before the next one
						// starts.
						while (response.HasMoreParameters) {
							requestedPlayers++;

							long playerID = response.GetNextParameter<long> ();

							// Players are resolved through the current user, not loaded from disk.
							Player player = UserHandler.Instance.CurrentUser.GetPlayer(playerID);

							player.ResearchCode = response.GetNextParameter<string> ();
							player.playerName = response.GetNextParameter<string> ();
							player.gender = response.GetNextParameter<Gender> ();


							player.CurrentKnownServerDataTimeStamp = response.GetNextParameter<DateTime> ();

							LoadAvatarAndProgressData (response, player);

							player.LatestMinilogOnServer = response.GetNextParameter<DateTime> ();
							player.createdTimeStamp = response.GetNextParameter<DateTime> ();

							PlayerHandler.SavePlayerToDisk (player);

							updatedPlayers.Add (player);
						}

						// Each player is saved on its own, then PlayerDataSaver writes once after
						// the loop.
						PlayerDataSaver.Instance.SaveToDisk ();

						Loom.QueueOnMainThread (() => {

							callback (GraphoStatusCode.OK, updatedPlayers);
						});
					}	
				}
			}
		}

		/// <summary>
		/// This always consumes two byte-array parameters, avatar then progress, even when they are
		/// empty, so the caller's later reads stay aligned.
		/// </summary>
		private static void LoadAvatarAndProgressData(GraphoResponsePacket response, Player player) {
			byte[] avatarData = response.GetNextParameter<byte[]> ();

			// A null or empty array leaves the local avatar as it is.
			if (avatarData != null && avatarData.Length > 0) {

				if (player.avatarSettings == null) {
					// The settings are created with the local ID and gender before Deserialize
					// overwrites them.
					player.avatarSettings = new PlayerAvatarSettings (player.playerID, player.gender);
				}

				player.avatarSettings.Deserialize (avatarData);

				// The ID is forced back to the local playerID, so the data is saved under this
				// player whatever ID the bytes carried.
				if (player.avatarSettings.PlayerID != player.playerID) {
					player.avatarSettings.PlayerID = player.playerID;
				}
					
				player.avatarSettings.SaveToDisk (player.avatarSettings.Serialize ());
			}
			byte[] progressData = response.GetNextParameter<byte[]> ();
			if (progressData != null && progressData.Length > 0) {

 
				if (player.progressOverview == null) {
					// The local overview is loaded first so the server bytes have an object to
					// deserialize into.
					player.LoadLocalProgressOverview ();
				}

				player.progressOverview.Deserialize (progressData);

				player.progressOverview.SaveToDisk(player.playerID);
			}
		}

		/// <summary>
		/// Sends the minilogs.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <param name="callback">Callback.</param>
		/// 
		public void SendMinilogs(Player player, SendLogsCallback callback) {

			Debug.Log ("SendMinilogs " + player.playerID);



			// A HashSet, so a file reported twice is sent only once.
			HashSet<FileInfo> logFiles = new HashSet<FileInfo>();

			player.MiniLogs.GetUnsynchedMiniLogFiles (logFiles);


			SendLogs (GraphoServerCommands.SEND_MINILOGS, logFiles , callback, player, "minilogs", "minilogs_synched",true, UserHandler.Instance.CurrentUser, null, int.MaxValue);
		}

		/// <summary>
		/// Gets minilogs from the server. Newest log entries are first on server.
		/// </summary>
		/// <param name="player">Player to get logs for.</param>
		/// <param name="cursor">Optional cursor for data to be queried</param>
		/// <param name="callback">Callback.</param>
		public override void GetLogs(Player player, string cursor, GetLogsCallback callback, DefaultDelegate minilogDownloadUpdate = null) {

			// The shortcut applies only when a cursor is given. If the latest downloaded log
			// matches the latest on the server and that time is set, nothing is fetched. A zero
			// Ticks means the server time is unknown, so the download goes ahead.
			if (cursor != null) {
				if (player.LatestDownloadedMinilog == player.LatestMinilogOnServer) {
					if (player.LatestMinilogOnServer.Ticks > 0) {
						Loom.QueueOnMainThread (() => {
						
							callback (GraphoStatusCode.NoNeedToDownloadLogs, player, null);
						});

						return;
					}
				}
			}
				
			int fetchSize = 100;

			DirectoryInfo createDataPath = DataStorage.Instance.GetPlayerGameDir (player.playerID, "minilogs_synched");

			List<FileInfo> newLogs = new List<FileInfo>();

			// newLogs is filled during the fetch and handed to MiniLogs before the caller's
			// callback runs, so the caller sees the logs already registered.
			GetLogsInternal (player, newLogs, cursor, (result, player_, cursor_) => {
				player.MiniLogs.NewLogsLoaded(newLogs);

				callback (result, player_, cursor_);
			}, minilogDownloadUpdate, fetchSize, GraphoServerCommands.GET_MINILOGS, true, createDataPath, null, 0, 100);
		}

		public void SetGameState(Player player, SetGameStateCallback callback, bool forceUpdate = false) {

			// Nothing is sent unless local points exceed server points, and forceUpdate overrides
			// this. Example: local 120 and server 120 gives NoNewPlayerData with no request.
			if(!forceUpdate && player.LocalGraphoPoints <= player.ServerGraphoPoints) {
				Loom.QueueOnMainThread(() => {
					// The literal 1 is the local data version, the same value sent in the request.
					callback (GraphoStatusCode.NoNewPlayerData, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
				});
				return;
			}

			// All three objects are serialized into the request, so each must be loaded.
			if (player.avatarSettings == null || player.analysisData == null || player.progress == null) {
				Debug.Log("Required data not loaded, not possible to send data to server "+player.playerID);

				Loom.QueueOnMainThread(() => {
					callback (GraphoStatusCode.NoNewPlayerData, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
				});

				return;
			}

			Debug.Log("Set game state of player "+player.playerID);

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					SetGameState (player, callback,forceUpdate);
				} else {
					Loom.QueueOnMainThread(() => {
						callback (result, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.SET_GAME_STATE);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (player.playerID);
				requestPacket.AddParameter (1);


				// Send LoadedServerDataTimeStamp, always timeStampComparer = CurrentKnownServerDataTimeStamp, after game has started.
				// We don't want to accidentally set an older gamestate if it has been modified: either a log entry has been received,
				// or a new session on another unit is started before the previous. Older requests would then override the latest one!
				requestPacket.AddParameter (player.LoadedServerDataTimeStamp);

				// Progress and analysis data go gzip-compressed, while the avatar bytes go
				// uncompressed.
				requestPacket.AddParameter (GZipTool.CompressGZip(player.progress.Serialize()));
				requestPacket.AddParameter (GZipTool.CompressGZip(player.analysisData.Serialize()));
				requestPacket.AddParameter(player.LocalGraphoPoints);
				requestPacket.AddParameter(player.avatarSettings.Serialize());
				if (player.progressOverview != null) {
					requestPacket.AddParameter (player.progressOverview.Serialize(), false);
				} else {
					requestPacket.AddParameter ((byte[])null ,false);
				}
				requestPacket.AddParameter (forceUpdate);
				GraphoResponsePacket response = Send (requestPacket, 60f);


				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread(() => {
						callback (GraphoStatusCode.NoConnection, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {

					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);

				} else {
					
					AuthServer.Instance.AuthSuccess ();

					// Both Incompatible and Conflict carry the server's version, modified time and
					// points. Only CurrentKnownServerDataTimeStamp is updated, so the two time
					// stamps now differ and GetGameState will fetch the server state.
					if (response.serverResult == GraphoStatusCode.GameStateIncompatible) {
						int serverDataVersion  = response.GetNextParameter<int>();

						DateTime serverModifiedTime = response.GetNextParameter<DateTime>();

						long serverGraphoPoints = response.GetNextParameter<long>();

						// Take note that server has a more recent game state
						// Don't want to spam server with too many requests

						player.CurrentKnownServerDataTimeStamp = serverModifiedTime;
					
						Loom.QueueOnMainThread (() => {
							callback(response.serverResult, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, serverDataVersion, serverModifiedTime, serverGraphoPoints);
						});

					} else if (response.serverResult == GraphoStatusCode.GameStateConflict) {
					
						int serverDataVersion  = response.GetNextParameter<int>();


						DateTime serverModifiedTime = response.GetNextParameter<DateTime>();

						long serverGraphoPoints = response.GetNextParameter<long>();

						// The loaded time stamp is left alone for the same reason as in the
						// Incompatible branch.
						player.CurrentKnownServerDataTimeStamp = serverModifiedTime;

						Loom.QueueOnMainThread (() => {
							callback(response.serverResult, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, serverDataVersion, serverModifiedTime, serverGraphoPoints);
						});
					
					} else if (response.serverResult != GraphoStatusCode.OK) {
						Loom.QueueOnMainThread (() => {
							callback (response.serverResult, player,1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
						});
					} else {
						
						// NB for future versions, the response is backwards compatible until game state version changes

						player.ServerGraphoPoints = player.LocalGraphoPoints;
						
						// Server points now equal local points, so the next SetGameState is
						// skipped until more points are earned.
						DateTime newServerTimeStamp = response.GetNextParameter<DateTime>();
						// Both time stamps take the new server time. The next request then
						// compares against this save, and GetGameState treats the data as current.
						player.LoadedServerDataTimeStamp = newServerTimeStamp;
						player.CurrentKnownServerDataTimeStamp = newServerTimeStamp;
						PlayerHandler.SavePlayerToDisk (player);
					
						Loom.QueueOnMainThread (() => {
							callback(GraphoStatusCode.OK, player, 1, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 1, newServerTimeStamp, player.ServerGraphoPoints);
						});
					}
				}
			}
		}

		/// <summary>
		/// Gets the game state.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <param name="callback">Callback.</param>
		public void GetGameState(Player player, GetGameStateCallback callback) {

			// Local progress and analysis data load first because server data is deserialized into
			// these objects.
			if (player.progress == null) {
				player.LoadLocalPlayerProgress ();
			}
			if (player.analysisData == null) {
				player.LoadLocalAnalysisData ();
			}

			// Equal time stamps mean no newer server state is known, so OK is returned without a
			// request.
			if (player.LoadedServerDataTimeStamp == player.CurrentKnownServerDataTimeStamp) {
				Loom.QueueOnMainThread (() => {

					callback (GraphoStatusCode.OK, player);
				});
				return;
			}

			AuthServer.GetAuthTokenCallback getAuthTokenCallback = delegate (GraphoStatusCode result, User callbackUser) {


				if (result == GraphoStatusCode.OK) {
					GetGameState (player, callback);
				} else {
					Loom.QueueOnMainThread(() => {

						callback (result, player);
					});
				}
			};

			if (UserHandler.Instance.CurrentUser.AuthToken == null) {
				AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
			} else {


				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_GAME_STATE);

				requestPacket.AddParameter (UserHandler.Instance.CurrentUser.AuthToken);
				requestPacket.AddParameter (player.playerID);

				GraphoResponsePacket response = Send (requestPacket, 60f);


				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					// No connection, no need to wait for other queued responses
					Loom.QueueOnMainThread(() => {
						callback (GraphoStatusCode.NoConnection, player);
					});
				} else if (response.serverResult == GraphoStatusCode.InvalidAuthToken) {
					// Auth token has changed
					UserHandler.Instance.CurrentUser.AuthToken = null;
					AuthServer.Instance.CheckAuth (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
				} else {

					AuthServer.Instance.AuthSuccess ();

					if (response.serverResult != GraphoStatusCode.OK) {
						// Server error 
						Loom.QueueOnMainThread (() => {
							callback (response.serverResult, player);
						});
					} else {
		
						// An OK result with no parameters means the player has no state on the
						// server.
						if (response.HasMoreParameters) {
							long serverVersion = response.GetNextParameter<int>();

							if (serverVersion>1) {
								Debug.LogError ("Server profile version newer than local");
							}

							DateTime lastModified = response.GetNextParameter<DateTime>(); // Last returned modified
							long serverPointState = response.GetNextParameter<long> ();
							long localPointState = player.ServerGraphoPoints;

							if (serverPointState != localPointState) {
								player.ServerGraphoPoints = serverPointState;
							}

							// Local data is replaced when the server has more points, or equal
							// points with a modified time at or after the loaded time stamp.
							// Examples: server 150 against local 100 is replaced; 100 against 100
							// with an equal time is replaced; 90 against 100 is kept.
							if (serverPointState > player.LocalGraphoPoints || (lastModified >= player.LoadedServerDataTimeStamp && serverPointState == player.LocalGraphoPoints)) {

								if (Game.IsDebugBuild) {
									Debug.Log ("Player " + player.playerID + " data updated from server.");
								}

								// Need to replace local
								byte[] progressData = response.GetNextParameter<byte[]> ();

								// The payload order is compressed progress, then compressed
								// analysis, then avatar and overview bytes. It is read only when
								// local data is being replaced.
								if (progressData != null) {
									player.progress.Deserialize (GZipTool.UncompressBytesGZip (progressData));

									if (player.progress.PlayerID != player.playerID) {
										player.progress.PlayerID = player.playerID;
									}
									// Read avatar
									player.LoadAvatarColors();
									player.progress.SaveToDisk (player.progress.Serialize ());
								}


								// A null array leaves the local analysis data as it is.
								byte[] analysisData = response.GetNextParameter<byte[]> ();
								if (analysisData != null) {
									player.analysisData.Deserialize (GZipTool.UncompressBytesGZip (analysisData));

									if (player.analysisData.PlayerID != player.playerID) {
										player.analysisData.PlayerID = player.playerID;
									}

									player.analysisData.SaveToDisk (player.analysisData.Serialize ());
								}

								// This reads the uncompressed avatar and overview bytes that
								// follow the analysis data.
								LoadAvatarAndProgressData (response, player);

								player.LoadedServerDataTimeStamp = lastModified;
								player.CurrentKnownServerDataTimeStamp = lastModified;
								// Local points take the server value, so the next SetGameState
								// finds nothing new to send.
								player.LocalGraphoPoints = serverPointState;

								PlayerHandler.SavePlayerToDisk (player);
								PlayerDataSaver.Instance.SaveToDisk ();
							} else if (Game.IsDebugBuild) {
								Debug.Log ("Player " + player.playerID + " has newer local data than server data.");
							}
						} else if (Game.IsDebugBuild) {
							Debug.Log ("Player " + player.playerID + " has no state on server.");
						}

						Loom.QueueOnMainThread (() => {
							callback (GraphoStatusCode.OK, player);
						});
					}
				}
			}
		}

		/// <summary>
		/// Gets the player token.
		/// </summary>
		public void GetPlayerToken (User user,  GetPlayerTokenCallback callback) {
			// Unlike the other methods, the callback runs on the calling thread and is not queued
			// to the main thread. Once more than three non-OK results have built up, every call
			// returns UnknownFailure without contacting the server.
			if (playerTokenRetries > 3) {
				// Not needed, avoid freeze
				callback (GraphoStatusCode.UnknownFailure, user);
			} else if (!ServerConnectionAvailable) {
				callback (GraphoStatusCode.NoConnection, user);
			} else {

				if (Game.IsDebugBuild) {
					Debug.Log ("Get player token");
				}

				GraphoRequestPacket requestPacket = new GraphoRequestPacket (GraphoServerCommands.GET_PLAYER_TOKEN);

				requestPacket.AddParameter (user.AuthToken);

				// A HashSet, because one player can belong to several groups. Only positive IDs
				// are sent.
				HashSet<long> playerIDs = new HashSet<long> ();

				// Get unique player IDs
				List<string> groups = user.PlayerGroupNames;

				// Groups whose file does not load are skipped.
				for (int i = 0; i < groups.Count; i++) {
					PlayerGroup group = PlayerGroup.LoadPlayerGroup (groups [i]);
					if (group != null) {
						for (int p = 0; p < group.Players.Count; p++) {
							if (group.Players [p].playerID > 0) {
								playerIDs.Add (group.Players [p].playerID);
							}
						}
					}
				}

				foreach (long playerID in playerIDs) {
					requestPacket.AddParameter (playerID);
				}

				GraphoResponsePacket response = Send (requestPacket, 60f);

				if (response == null || response.serverResult == GraphoStatusCode.NoConnection) {
					callback (GraphoStatusCode.NoConnection, user);

				} else if (response.serverResult != GraphoStatusCode.OK) {
					// Only server-side failures count toward the limit; NoConnection does not.
					playerTokenRetries++;

					callback (response.serverResult , user);

				} else {

					string authToken = response.GetNextParameter<string> ();
					List<long> retrievedPlayerIDs = new List<long> ();

					while (response.HasMoreParameters) {
						retrievedPlayerIDs.Add (response.GetNextParameter<long>());
					}


					// The token is paired with the IDs the server returned, which need not match
					// the ones sent.
					user.PlayerToken = new User.PlayerTokenC (authToken, retrievedPlayerIDs.ToArray());

					Debug.Log ("Player token fetched");

					playerTokenRetries = 0;

					callback (GraphoStatusCode.OK , user);
				}
			}
		}

		/// <summary>
		/// Whether instance is a singleton instance waiting to respond to an event.
		/// </summary>
		/// <returns><c>true</c>, if instance is waiting for a response, <c>false</c> otherwise.</returns>
		public static bool InstanceProcessing {
			get {
				if (connection == null) {
					return false;
				} else {
					return connection.IsProcessing;
				}
			}
		}

		/// <summary>
		/// Removes the static singleton instance.
		/// </summary>
		public override void ShutDown () {
			// Only the static reference is cleared. Instance and hasInstance then report no
			// instance.
			connection = null;
		}

		public delegate void AddPlayerGroupCallback(GraphoStatusCode result, string groupName);
		public delegate void RemovePlayerGroupCallback(GraphoStatusCode result, string groupName);

		public delegate void AddPlayerToGroupCallback(GraphoStatusCode result, Player player, string groupName);
		public delegate void RemovePlayerFromGroupCallback(GraphoStatusCode result, Player player, string groupName);

		public delegate void GetPlayerGroupsCallback(GraphoStatusCode result, List<string> groupNames);
		public delegate void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps);

		public delegate void GetGroupsAndPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<string> groupNames);
		public delegate void GetResearchCodesCallback(GraphoStatusCode result, List<string> researchCodes);

		public delegate void GetPlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers);

		public delegate void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID);

		public delegate void SetGameStateCallback(GraphoStatusCode result, 
			Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints,
			int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints);

		public enum GetGameStateResult : int {
			succeeded = 0,
			connectiondown = 1,
			otherfailure = 2
		}



		public delegate void GetGameStateCallback(GraphoStatusCode result, Player player);

		public delegate void GetPlayerTokenCallback (GraphoStatusCode result, User user);

		public delegate void ValidateCallback (GraphoStatusCode result);
	}
}
