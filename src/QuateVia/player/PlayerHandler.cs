/*
 * Manages the game's players as static state: which player is current, the copies of players
 * loaded from disk, and their local saving, deletion, server registration and server sync. Setting
 * or exiting the current player runs OnPlayerChanged, which resets the session play times and the
 * runtime setting store and then raises PlayerChangedEvent. Players on disk live under per-ID
 * directories, and a player file is named from its ID. Negative IDs mark local, unregistered
 * players, and ID 0 is the test player. Server work is queued on GameServer or LogServer through
 * QueueNetworkCall, and results come back through callbacks, some of which are marshalled to the
 * main thread with Loom.
 */
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.stringutils;
using QuateVia.ui;
using QuateVia.user;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using System.Linq;
using QuateVia.avatar;
using QuateVia.ui.menus;

namespace QuateVia.player
{
    public class PlayerHandler
    {
        /// <summary>
        /// Callback signature for ValidateLocalPlayerCode: result is true only when the server
        /// accepted a code, and newResearchCode is then that accepted code; on failure or cancel it
        /// is null.
        /// </summary>
        public delegate void LocalCodeValidationResult(bool result, Player player, string newResearchCode);
        public delegate void SendPlayerDataCallback(Player player);

        /// <summary>
        /// ID 0 is reserved for the test player; IsPlayerSelected ignores it and SavePlayerToDisk
        /// never writes a file under it.
        /// </summary>
        public const int TEST_PLAYER_ID = 0;
        /// <summary>
        /// Backing field for CurrentPlayer; ExitPlayer writes it directly to clear it.
        /// </summary>
        private static Player _currentPlayer;
        public static PlayerDeletedListener PlayerDeletedEvent;
        public static DefaultDelegate PlayerChangedEvent;
        /// <summary>
        /// Created lazily by GetTestPlayer and reused afterwards.
        /// </summary>
        private static Player testPlayer;

        private static SessionPlayTimes _currentPlayerSessionTimes = new SessionPlayTimes();
        public static SessionPlayTimes CurrentPlayerSessionTimes
        {
            get
            {
                return _currentPlayerSessionTimes;
            }
        }
        /// <summary>
        /// Cache for LoadPlayer keyed by player ID; weak references let a loaded Player be
        /// collected once nothing else holds it, and dead entries are dropped on the next lookup.
        /// </summary>
        private static Dictionary<long, WeakReference> loadedPlayers = new Dictionary<long, WeakReference>();

        /// <summary>
        /// Replaced with a new empty dictionary by every OnPlayerChanged, so values set here last
        /// only until the current player changes.
        /// </summary>
        public static Dictionary<string, object> runtimePlayerSettings { get; private set; }

        public static Player CurrentPlayer
        {
            get
            {
                return _currentPlayer;
            }
            set
            {
                // The setter dereferences value, so it needs a non-null player; ExitPlayer clears
                // the current player without going through it.
                _currentPlayer = value;

                // Analytics user IDs join this prefix and the ID, e.g. playerID -637 gives
                // "unregistered_-637" and playerID 42 gives "registered_42"; the test player's ID
                // 0 counts as registered here.
                string prefix = "registered";

                if (value.playerID<0)
                {
                    prefix = "unregistered";
                }

                if (QuateVia.game.GameSettings.UseAnalytics)
                {


                    GA.SettingsGA.SetCustomUserID(prefix + "_" + value.playerID);

                    // The Unity Analytics calls are queued to the main thread; the GA custom ID
                    // above is set directly on the calling thread.
                    Loom.QueueOnMainThread(() =>
                    {
                        Analytics.SetUserId(prefix + "_" + value.playerID);
                        // Only a gender byte of 0 maps to Male; any other value, such as 1 or 2,
                        // is reported as Female.
                        Analytics.SetUserGender(((byte)value.gender) == 0 ? UnityEngine.Analytics.Gender.Male : UnityEngine.Analytics.Gender.Female);
                    });
                }

                // Runs after the field and analytics IDs are updated, so PlayerChangedEvent
                // listeners see the new player.
                OnPlayerChanged();
            }
        }

        public static void SetTestPlayer()
        {
            CurrentPlayer = GetTestPlayer();
        }

        /// <summary>
        /// Returns the single cached test player; it is read-only and excluded from analysis, so
        /// nothing should treat it as a real player.
        /// </summary>
        public static Player GetTestPlayer()
        {
            if (testPlayer == null)
            {
                testPlayer = new Player(TEST_PLAYER_ID);
                testPlayer.playerName = "test";
                testPlayer.readOnly = true;
                testPlayer.excludedFromAnalysis = true;
            }
            return testPlayer;
        }

        /// <summary>
        /// Order matters: pending player data is saved to disk before the current player is
        /// cleared, and the previous player is captured first so it can still be sent to the server
        /// after listeners have been told there is no current player.
        /// </summary>
        public static void ExitPlayer()
        {

            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("Exiting player");
            }


            PlayerDataSaver.Instance.SaveToDisk();
            
            // Captured before clearing, because SendPlayerDataToServer below needs the player that
            // was just exited.
            Player oldPlayer = _currentPlayer;
            if (_currentPlayer != null)
            {
                _currentPlayer = null;
            }

            if (QuateVia.game.GameSettings.UseAnalytics)
            {
                GA.SettingsGA.SetCustomUserID(string.Empty);
            }
            OnPlayerChanged();

            // Does nothing when no player was current; see SendPlayerDataToServer for the other
            // conditions.
            SendPlayerDataToServer(oldPlayer);
        }
        /// <summary>
        /// Sends a player's game state and logs, but only for a non-test, registered player while
        /// server use is enabled; game data needs a GameServer connection, and logs also need
        /// SendLogs and a LogServer connection, each checked on its own.
        /// </summary>
        public static void SendPlayerDataToServer(Player player)
        {
            if (player != null)
            {
                if (!player.IsTestPlayer && player.IsRegistered && QuateVia.game.GameSettings.useServers)
                {
                    if (GameServer.ConnectionAvailable)
                        SendPlayerData(player);

                    if (QuateVia.game.GameSettings.SendLogs)
                    {
                        if (LogServer.ConnectionAvailable)
                        {
                            LogServer.Instance.QueueNetworkCall(() =>
                            {
                                // Evaluated when the queued call runs, not when it is queued, so
                                // logs are marked closed only if the logging session has ended by
                                // then.
                                bool markLogsAsClosed = !QuateVia.game.Logging.GameLogger.instance.IsSessionActive();

                                LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, null, markLogsAsClosed);
                            }, 10);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Queues one network action that sends the game state and then the minilogs. The game
        /// state result goes to PlayerGameStateUpdated, and forceUpdate is passed through. The
        /// optional callback runs inside the same queued action, after both calls have been issued.
        /// </summary>
        public static void SendPlayerData(Player player, bool forceUpdate = false, SendPlayerDataCallback callback = null)
        {
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, forceUpdate);
                GameServer.Instance.SendMinilogs(player, null);

                if (callback != null)
                {
                    callback(player);
                }
            }, 20);
        }

        /// <summary>
        /// Handles the server's answer to SetGameState. Only GameStateConflict is acted on; every
        /// other status is only logged. The conflict is settled by comparing points.
        /// </summary>
        private static void PlayerGameStateUpdated(GraphoStatusCode result, Player player,
            int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints,
            int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            Debug.Log("Set game state " + player.playerID + " result: " + result);

            if (result == GraphoStatusCode.GameStateConflict)
            {
                // Ties go to the local data: local 500 vs server 500 resends local with force set
                // to true, while local 300 vs server 450 loads the server state instead.
                if (localGraphoPoints >= serverGraphopoints)
                {
                    Debug.Log("Local data is better, send it to server.");
                    player.LoadLocalData();
                    //local data is better, send to server
                    GameServer.Instance.QueueNetworkCall(() =>
                    {
                        // Resent with forceUpdate true, and with this method as the callback
                        // again, so its result comes back through the same conflict handling.
                        GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, true);
                    }, 20);
                }
                else
                {
                    Debug.Log("Server data is better, load it from server.");
                    // The server state is fetched with an empty result callback; afterwards the
                    // player selector is reopened on the main thread while a current player exists
                    // in a running application.
                    GameServer.Instance.QueueNetworkCall(() =>
                    {
                        //server data is better
                        GameServer.Instance.GetGameState(player, (GraphoStatusCode gameStateResult, Player updatedPlayer) =>
                        {
                        });
                    }, 20);

                    if (Application.isPlaying && PlayerHandler.CurrentPlayer != null)
                    {
                         Loom.QueueOnMainThread(() => QuateVia.playerselector.PlayerSelector.StartPlayerSelector());
                    }
                }
            }
        }

        /// <summary>
        /// Reset order: session times and runtime settings are cleared before listeners run, so
        /// handlers start from a fresh state for the new (or absent) player.
        /// </summary>
        private static void OnPlayerChanged()
        {
            _currentPlayerSessionTimes.ResetTimes();
            runtimePlayerSettings = new Dictionary<string, object>();
            if (PlayerChangedEvent != null)
            {
                PlayerChangedEvent();
            }
        }

        /// <summary>
        /// False when no player is current or when the current one is the test player.
        /// </summary>
        public static bool IsPlayerSelected()
        {
            return _currentPlayer != null && _currentPlayer.playerID != TEST_PLAYER_ID;
        }

        /** Returns all local negative player IDs (negative ones are local non-registered players) */
        public static IList<long> GetAllLocalPlayerIDs()
        {
            // Returns null when the players directory is missing, and an empty list when it has no
            // usable player directories. As a side effect, invalid directories are renamed to
            // backup names so later scans skip them.
            DirectoryInfo dir = DataStorage.Instance.GetPlayersDir();

            if (dir == null || !dir.Exists)
            {
                return null;
            }

            DirectoryInfo[] subDirs = dir.GetDirectories();

            List<long> playerIDs = new List<long>();

            if (subDirs != null && subDirs.Length > 0)
            {
                for (int i = 0; i < subDirs.Length; i++)
                {
                    DirectoryInfo subDir = subDirs[i];

                    // Directories already renamed to backups are skipped, which keeps each bad
                    // directory from being processed twice.
                    if (subDir.Name.EndsWith(".bak"))
                        continue;

                    long playerID = StringParser.GetLong(subDir.Name);

                    // A directory whose name parses to 0 is treated as an invalid name and moved
                    // aside; a rename failure is logged and the directory is skipped either way.
                    if (playerID==0)
                    {
                        try
                        {
                            string backupName = FileOperations.GetBakFileName(subDir.FullName);
                            Debug.LogError(string.Format("Invalid player directory name, renaming player directory {0} to {1}",subDir.FullName, backupName));
                            subDir.MoveTo(backupName);
                            subDir.Refresh();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        continue;
                    }

                    FileInfo playerFile = GetPlayerFile(playerID);
                    // A missing player file is checked once more after 200 ms before the directory
                    // is judged broken; this blocks the calling thread for that time.
                    if (!playerFile.Exists)
                    {
                        System.Threading.Thread.Sleep(200);
                        playerFile.Refresh();
                    }
                    if (!playerFile.Exists)
                    {
                        try
                        {
                            string backupName = FileOperations.GetBakFileName(subDir.FullName);
                            Debug.LogError(string.Format("Could not find player file {0} in player directory {1}, renaming to {2}", playerFile.Name, subDir.FullName, backupName));
                            subDir.MoveTo(backupName);
                            subDir.Refresh();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    else if (playerID < 0)
                    {
                        playerIDs.Add(playerID);
                    }
                }
            }
            return playerIDs;
        }

        /// <summary>
        /// Builds a negative ID from the current time in ticks and retries while a player file with
        /// that ID exists. At most 50 candidates are checked; the 51st attempt throws. The negative
        /// sign marks the ID as local and unregistered, as GetAllLocalPlayerIDs expects.
        /// </summary>
        public static long GetUniqueTempPlayerID()
        {
            long newID = 0;
            FileInfo file;
            int tries = 0;
            do
            {
                newID = -DateTime.Now.Ticks;
                file = DataStorage.Instance.GetPlayerFile(newID, GetPlayerFileName(newID));
                tries++;
                if (tries > 50)
                {
                    throw new Exception("Could not get temp ID");
                }
            } while (file.Exists);
            return newID;
        }

        /// <summary>
        /// Returns the cached instance while one is alive, so callers loading the same ID share one
        /// Player object. Otherwise it reads and deserializes the file and caches only a successful
        /// result.
        /// </summary>
        internal static Player LoadPlayer(long playerID)
        {
            WeakReference playerRef = null;
            if (loadedPlayers.TryGetValue(playerID, out playerRef))
            {
                if (playerRef.IsAlive)
                {
                    return (Player)playerRef.Target;
                }
                else
                {
                    loadedPlayers.Remove(playerID);
                }
            }

            FileInfo playerFile = GetPlayerFile(playerID);
         
            try
            {
                // A missing or zero-length file returns null without touching the cache.
                if (playerFile.Exists && playerFile.Length > 0)
                {
                    byte[] data = FileOperations.ReadBinaryFileBytesAuto(playerFile);
                    Player player = new Player();
                    player.Deserialize(data);
                    loadedPlayers[playerID] = new WeakReference(player);
                    return player;
                }
                else
                {
                    Debug.LogWarning(playerFile.FullName + " not found");
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);

                // A file that fails to deserialize is renamed to its backup name, so the next load
                // sees it as missing instead of failing again. Errors from the rename itself are
                // ignored.
                if (playerFile != null && playerFile.Exists)
                {
                    try
                    {
                        string backupName = FileOperations.GetBakFileName(playerFile.FullName);
                        Debug.LogError(string.Format("Could not deserialize player {0}, renaming file {1} to {2}", playerID, playerFile.FullName, backupName));
                        playerFile.MoveTo(backupName);
                    }
                    catch (Exception) { }
                }
                else
                {
                    Debug.LogError("No player file found for ID " + playerID);
                }
                return null;
            }
        }

        /// <summary>
        /// Null is a no-op. Nothing happens unless the player's directory exists; in that case the
        /// whole directory is deleted, the player is removed from the current user's current group
        /// (if a user is set) and that group is saved, and then PlayerDeletedEvent fires.
        /// </summary>
        internal static void DeletePlayer(Player player)
        {
            if (player == null)
                return;

            DirectoryInfo dir = DataStorage.Instance.GetPlayerDir(player.playerID);
            if (dir.Exists)
            {
                FileOperations.DelTree(true, dir);

                User user = UserHandler.Instance.CurrentUser;
                if (user!=null)
                {
                    user.CurrentGroup.Players.Remove(player);
                    user.CurrentGroup.SaveToFile();
                }

                if (PlayerDeletedEvent != null)
                {
                    PlayerDeletedEvent(player);
                }
            }
        }

        public static string GetPlayerFileName(long playerID)
        {
            // For example, ID -637 gives "-637.player".
            return playerID + ".player";
        }

        public static FileInfo GetPlayerFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerFile(playerID, GetPlayerFileName(playerID));
        }

        /// <summary>
        /// Creates a player locally when the user is local, servers are off, or either the auth or
        /// game server is unreachable; otherwise it registers the player online. In both paths the
        /// player is made writable, its letter case setting comes from GameSettings, and its
        /// progress and avatar settings are saved.
        /// </summary>
        public static void RegisterNewPlayer(Player player, GameServer.RegisterPlayerCallback callback)
        {
            player.readOnly = false;
     
            if (UserHandler.Instance.CurrentUser.isLocal || 
                !QuateVia.game.GameSettings.useServers ||
                !AuthServer.ConnectionAvailable ||
                !GameServer.ConnectionAvailable)
            {
                Debug.Log("Creating local player");
                UserHandler.Instance.CurrentUser.CurrentGroup.Players.Add(player);
                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
                // SavePlayerToDisk replaces an ID of 0 with a fresh negative temp ID, so the
                // callback below reports the ID as it is after saving, as both the old and the new
                // ID.
                PlayerHandler.SavePlayerToDisk(player);

                player.progress.SetSetting(ProgressID.letterCase, QuateVia.game.GameSettings.LetterCase);
                player.progress.SaveToDisk(player.progress.Serialize());

                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());

                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, player, player.playerID, player.playerID));
            }
            else
            {
                // The progress dialog opened here is dismissed by BackToPreviousMenu in the result
                // callback, on success and failure alike.
                if (MenuManager.IsInitialized())
                    MenuManager.Instance.ShowProgressDialog(Language.Get("playerCreationWait", ValtaNix.Localization.TK.SHEET_SERVERS), true, false);

                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RegisterPlayer(player, (GraphoStatusCode result, Player registeredPlayer, long oldPlayerID, long newPlayerID) =>
                    {
                        if (result == GraphoStatusCode.OK)
                        {
                            Debug.Log("Registered online player");
                            // Moves the player from its current ID to the server-assigned one
                            // before it is added to any group.
                            player.ChangePlayerID(player.playerID, newPlayerID);
                            if (!UserHandler.Instance.CurrentUser.CurrentGroup.Players.Contains(registeredPlayer))
                            {
                                UserHandler.Instance.CurrentUser.CurrentGroup.Players.Add(registeredPlayer);
                                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
                            }
                            // When the current group is not the user's default group, the
                            // registered player is also added to the default group, which is
                            // created if it cannot be loaded. The Contains checks keep duplicates
                            // out of either group.
                            if (!UserHandler.Instance.CurrentUser.CurrentGroup.isDefault)
                            {
                                PlayerGroup defaultGroup = PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(UserHandler.Instance.CurrentUser.UserID));
                                if (defaultGroup==null)
                                {
                                    defaultGroup = new PlayerGroup(User.GetDefaultPlayerGroupName(UserHandler.Instance.CurrentUser.UserID));
                                }

                                if (!defaultGroup.Players.Contains(registeredPlayer))
                                {
                                    defaultGroup.Players.Add(registeredPlayer);
                                    defaultGroup.SaveToFile();
                                }
                            }

                            player.progress.SetSetting(ProgressID.letterCase, QuateVia.game.GameSettings.LetterCase);
                            player.progress.SaveToDisk(player.progress.Serialize());

                            player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
                        }
                        else
                        {
                            Debug.LogWarning("Failed to register online player");
                            // On a failed registration, the player's local data is deleted through
                            // DeletePlayer.
                            DeletePlayer(registeredPlayer);
                        }

                        if (MenuManager.IsInitialized())
                            MenuManager.Instance.BackToPreviousMenu();

                        // Called directly in the server callback, not through Loom, unlike the
                        // local path above.
                        callback(result, registeredPlayer, oldPlayerID, newPlayerID);
                    });
                }, 10);
            }
        }

        /// <summary>
        /// Asks the server to accept a research code for this player. On InvalidAuthCode it shows a
        /// text dialog and calls itself with the entered code, so it repeats until the code is
        /// accepted, another error occurs, or the user cancels. The final result goes to the
        /// callback on the main thread.
        /// </summary>
        public static void ValidateLocalPlayerCode(User user, Player player, string oldResearchCode, LocalCodeValidationResult callback)
        {
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.ValidatePlayerCode(user, oldResearchCode, (GraphoStatusCode validationResult) =>
                {
                    if (validationResult == GraphoStatusCode.OK)
                    {
                        Loom.QueueOnMainThread(() => callback(true, player, oldResearchCode));
                    }
                    else if (validationResult == GraphoStatusCode.InvalidAuthCode)
                    {
                        //ask new research ID
                        MenuManager.Instance.ShowTextFieldDialog("Failed to verify player research code '" + oldResearchCode + "' for player " + player.playerName , "Research code", (bool canceled, string newResearchCode) =>
                        {
                            if (canceled)
                            {
                                Loom.QueueOnMainThread(() => callback(false, player, null));
                            }
                            else
                            {
                                ValidateLocalPlayerCode(user, player, newResearchCode, callback);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogWarning("Player code validation failed: " + validationResult);
                        Loom.QueueOnMainThread(() => callback(false, player, null));
                    }
                });
            }, 10);
        }

        /// <summary>
        /// Turns an existing local player into a registered one. An already registered player is
        /// rejected with InvalidPlayerID, and missing server access gives NoConnection; both
        /// results go to the callback on the main thread.
        /// </summary>
        public static void RegisterLocalPlayer(Player player, long oldPlayerID, string oldResearchCode, GameServer.RegisterPlayerCallback callback)
        {
            if (player.IsRegistered)
            {
                Debug.LogError("Player " + player.playerID + " is not local");
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.InvalidPlayerID, player, oldPlayerID, player.playerID));
                return;
            }

            if (UserHandler.Instance.CurrentUser.isLocal || 
                !QuateVia.game.GameSettings.useServers ||
                !AuthServer.ConnectionAvailable ||
                !GameServer.ConnectionAvailable)
            {
                Debug.LogWarning("Cannot register player - no server connection");
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NoConnection, player, oldPlayerID, player.playerID));
            }
            else
            {
                player.readOnly = false;
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RegisterPlayer(player, (GraphoStatusCode registrationResult, Player registeredPlayer, long resultOldPlayerID, long resultNewPlayerID) =>
                    {
                        if (registrationResult == GraphoStatusCode.OK)
                        {
                            Debug.Log("Registered online player");

                            //rename research code
                            if (player.ResearchCode != null && player.ResearchCode != oldResearchCode)
                            {
                                player.ChangePlayerID(oldPlayerID, resultNewPlayerID, oldResearchCode, player.ResearchCode);
                            }
                            else
                            {
                                player.ChangePlayerID(oldPlayerID, resultNewPlayerID);
                            }



                            // The player is removed from the default group of user 0, which holds
                            // local players. When it was found there, that group is saved and user
                            // 0's current group is reset so the stale group is not kept.
                            PlayerGroup localGroup = PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(0));
                            if (localGroup != null && localGroup.Players.Remove(player))
                            {
                                localGroup.SaveToFile();
                                User user = UserHandler.Instance.GetUser(0);
                                if (user!=null)
                                {
                                    user.ResetCurrentPlayerGroup();
                                }
                            }

                            // Reloaded under the new ID after ChangePlayerID, so the callback and
                            // the current group receive the instance read through LoadPlayer.
                            Player newPlayer = PlayerHandler.LoadPlayer(resultNewPlayerID);

                            if (!UserHandler.Instance.CurrentUser.CurrentGroup.Players.Contains(newPlayer))
                            {
                                UserHandler.Instance.CurrentUser.CurrentGroup.Players.Add(newPlayer);
                                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
                            }
                            if (!UserHandler.Instance.CurrentUser.CurrentGroup.isDefault)
                            {
                                PlayerGroup defaultGroup = PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(UserHandler.Instance.CurrentUser.UserID));
                                if (defaultGroup == null)
                                {
                                    defaultGroup = new PlayerGroup(User.GetDefaultPlayerGroupName(UserHandler.Instance.CurrentUser.UserID));
                                }
                                if (!defaultGroup.Players.Contains(registeredPlayer))
                                {
                                    defaultGroup.Players.Add(registeredPlayer);
                                    defaultGroup.SaveToFile();
                                }
                            }
                            callback(registrationResult, newPlayer, oldPlayerID, resultNewPlayerID);
                        }
                        else
                        {
                            Debug.LogWarning("Failed to register online player");
                            // On failure, the callback is deferred until the user dismisses the
                            // error dialog.
                            GUIHandler.ShowMessageDialog(null, Language.Get("playerCreationFailed", ValtaNix.Localization.TK.SHEET_SERVERS) + registrationResult, DialogType.Error, (object sender, EventArgs eventArgs) => 
                            {
                                callback(registrationResult, registeredPlayer, oldPlayerID, resultNewPlayerID);
                            });
                        }
                    });
                }, 10);
            }
        }

        /// <summary>
        /// Gives the test ID 0 a fresh negative temp ID before writing, so no player file is ever
        /// saved under ID 0. The write is requested asynchronously in protobuf form.
        /// </summary>
        public static void SavePlayerToDisk(Player player)
        {
            if (player.playerID == TEST_PLAYER_ID)
            {
                player.ChangePlayerID(TEST_PLAYER_ID, GetUniqueTempPlayerID());
            }
        
            FileInfo playerFile = GetPlayerFile(player.playerID);
            FileOperations.WriteBinaryFileAuto(player.Serialize(), playerFile, FileFlags.Async | FileFlags.Protobuf);
        }

        /// <summary>
        /// Reports success at once, without downloading, when the player is unregistered, servers
        /// are off, or the game server is unreachable. Otherwise logs come from LogServer, using
        /// the per-player cursor file "logscursor".
        /// </summary>
        public static void LoadPlayerLogsFromServer(Player player, DefaultDelegate logDownloadUpdate, BoolDelegate callback)
        {
            if (!player.IsRegistered || 
                !QuateVia.game.GameSettings.useServers || 
                !GameServer.ConnectionAvailable)
            {
                callback(true);
            }
            else
            {
                UpdateLogs(player, logDownloadUpdate, callback, LogServer.Instance, "logscursor");
            }
        }

        /// <summary>
        /// The cursor is read from the player's cursor file when this method is called, before the
        /// network call is queued; without the file it stays null. After an OK result the new
        /// cursor is saved, and an empty cursor deletes the file.
        /// </summary>
        private static void UpdateLogs(Player player, DefaultDelegate logDownloadUpdate, BoolDelegate callback, GraphoServerConnection gameServer, string cursorFileName)
        {
            string oldCursor = null;
            FileInfo cursorFile = DataStorage.Instance.GetPlayerGameFile(player.playerID, cursorFileName);
            if (cursorFile.Exists)
            {
                oldCursor = FileOperations.ReadTextFile(cursorFile);
            }

            gameServer.QueueNetworkCall(() =>
            {
                gameServer.GetLogs(player, oldCursor, (GraphoStatusCode miniLogsResult, Player resultPlayer, string newCursor) =>
                {
                    if (miniLogsResult == GraphoStatusCode.OK)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(newCursor))
                            {
                                FileOperations.WriteTextFile(cursorFile, newCursor);
                            }
                            else if (cursorFile.Exists)
                            {
                                cursorFile.Delete();
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        callback(true);
                    }
                    else if (miniLogsResult == GraphoStatusCode.NoNeedToDownloadLogs)
                    {
                        callback(true);
                    }
                    else
                    {
                        callback(false);
                    }

                }, logDownloadUpdate);
            }, 10);
        }

        /// <summary>
        /// Without server access the locally saved data is loaded and success is reported.
        /// Otherwise the server state is fetched first, and on OK the minilogs are updated from
        /// GameServer with the "minilogscursor" file. The final callback then comes from
        /// UpdateLogs.
        /// </summary>
        public static void LoadGameStateFromServer(Player player, DefaultDelegate minilogDownloadUpdate, BoolDelegate callback)
        {
            if (!player.IsRegistered || 
                !QuateVia.game.GameSettings.useServers ||
                !GameServer.ConnectionAvailable)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Loading local player data.");
                }
                player.LoadLocalData();
                callback(true);
            }
            else
            {
                if(Game.IsDebugBuild)
                {
                    Debug.Log("Loading player data from server.");
                }
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.GetGameState(player, (GraphoStatusCode gameStateResult, Player updatedPlayer) =>
                    {
                        if (gameStateResult == GraphoStatusCode.OK)
                        {
                            player.LoadLocalAvatarSettings();
                            UpdateLogs(player, minilogDownloadUpdate, callback, GameServer.Instance, "minilogscursor");
                        }
                        else
                        {
                            // If the server state cannot be fetched, the local data is loaded as a
                            // fallback, but the callback still reports false.
                            player.LoadLocalData();
                            callback(false);
                        }
                    });
                }, 5);
            }
        }

        /// <summary>
        /// A missing key returns default(T), e.g. 0 for int or null for a reference type. A value
        /// stored under another type fails the cast; a boxed int read as long, for example, throws
        /// InvalidCastException.
        /// </summary>
        public static T GetRuntimePlayerSetting<T>(string key)
        {
            if (runtimePlayerSettings.ContainsKey(key))
            {
                return (T)runtimePlayerSettings[key];
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Adds the value or overwrites an existing one; like every runtime setting it is lost on
        /// the next player change.
        /// </summary>
        public static void SetRuntimePlayerSetting<T>(string key, T value)
        {
            runtimePlayerSettings[key] = value;
        }
    }
}
