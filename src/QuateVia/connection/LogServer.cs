/*
 * Keeps one static log-server connection. CreateNewInstance builds it from a launch config, first
 * shutting down and awaiting any previous connection. Sending logs queues a network call that
 * ensures the user's player token covers the player, fetching a token from the game server and
 * retrying if needed. It then passes the player's local log files to a base-class upload along
 * with the unsynced and synced folder names. Download links are fetched in cursor-based pages
 * after auth-token checks, and downloaded logs go to the player's synced folder. Results reach
 * callbacks through Loom.QueueOnMainThread.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.files;
using QuateVia.user;
using QuateVia.player;
using QuateVia.game;
using System.IO;
using System.Collections.Concurrent;

namespace QuateVia.connection
{
    public class LogServer : GraphoServerConnection
    {
        public struct LogDownloadLink
        {
            public long playerID;
            public string fileName;
            public string downloadLink;
        }

        /// <summary>
        /// Gets the status, whether another page may exist, the cursor for the next request, and
        /// this page's links. On any failure, more is true and the cursor and links are null.
        /// </summary>
        public delegate void DownloadLogLinksCallback(GraphoStatusCode result, bool more, string cursor, List<LogDownloadLink> links);

        /// <summary>
        /// Passed to the upload as its batch byte size: 1024 × 200 = 204,800 bytes.
        /// </summary>
        private const int LOG_BATCH_BYTES = 1024*200;

        protected override int ProtocolVersion { get { return 2; } }

        private volatile Dictionary<long, HashSet<FileInfo>> logsToSend = new Dictionary<long, HashSet<FileInfo>>();

        private string unsynchedFolder = "logs_unsynched";
        private string synchedFolder = "logs_synched";

        private const string settingsFileName = "LogSettings.ini";

        private static LogServer connection;
        public static LogServer Instance
        {
            get { return connection; }
        }

        public static bool hasInstance { get { return connection != null; } }

        public static bool ConnectionAvailable
        {
            get { return connection != null && connection.ServerConnectionAvailable; }
        }

        public static void CreateNewInstance(LaunchConfig config)
        {
            if (connection != null)
            {
                // The old connection is shut down and waited on before the static reference is
                // replaced.
                connection.ShutDownAndWaitToFinish();
            }

            if (Game.IsDebugBuild)
            {
                Debug.Log("Creating log server instance to " + config.LogServerSettings.ServerURL);
            }
            connection = new LogServer();
            connection.config = config;
            connection.serverSettings = config.LogServerSettings;

            SetupConnection(connection);
        }

        public bool SendPlayerLogs(QuateVia.user.User user, Player player, bool includeSessionLogs, SendLogsCallback callback)
        {
            // Returns false without queuing anything, so no callback follows, when the player is
            // unregistered or has no unsynced logs.
            if (player.IsRegistered && player.HasUnSynchedLogs(includeSessionLogs))
            {
                QueueNetworkCall(() => { SendLogs(user, player, callback, includeSessionLogs); }, 10);
                return true;

            }
            return false;
        }

        public void SendLogs(QuateVia.user.User user, Player player, SendLogsCallback callback, bool includeSessionLogs)
        {
            // On OK it re-checks the rights on user's token. If they are still missing, it reports
            // NoRightsToPlayer; otherwise it calls SendLogs again with the user returned by the
            // token request. Any non-OK result is passed straight to the callback.
            GameServer.GetPlayerTokenCallback tokenCallback = (result, callbackUser) =>
            {
                if (result == GraphoStatusCode.OK)
                {
                    if (!user.PlayerToken.HasRightsForPlayer(player.playerID))
                    {
                        Debug.LogError("Trying to send logs for player " + player.playerID + " but token doesn't have rights for it");

                        Loom.QueueOnMainThread(() =>
                        {
                            callback?.Invoke(GraphoStatusCode.NoRightsToPlayer, callbackUser, player);
                        });

                        return;
                    }
                    SendLogs(callbackUser, player, callback, includeSessionLogs);
                }
                else
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        callback?.Invoke(result, callbackUser, player);
                    });
                }
            };

            // A token is requested only when it is absent or lacks rights for this player. Work
            // resumes from tokenCallback.
            if (user.PlayerToken == null || !user.PlayerToken.HasRightsForPlayer(player.playerID))
            {
                GameServer.Instance.GetPlayerToken(user, tokenCallback);
                return;
            }

            HashSet<FileInfo> playerLogs = new HashSet<FileInfo>();

            // Copying into a HashSet drops duplicate FileInfo entries before upload.
            FileInfo[] fInfo = player.GetLocalLogFiles(includeSessionLogs);

            foreach (FileInfo f in fInfo)
            {
                playerLogs.Add(f);
            }

            // The current UserHandler user and the given user's player token are passed together.
            SendLogs(GraphoServerCommands.SEND_LOGS_V2, playerLogs, callback, player, 
                unsynchedFolder, synchedFolder, false, UserHandler.Instance.CurrentUser, user.PlayerToken, LOG_BATCH_BYTES);
        }
       
        public void GetLogDownloadLinks(string localCursor, DownloadLogLinksCallback callback)
        {
            // A successful auth restarts the whole request with the same cursor. Any other auth
            // result is reported as a failed page.
            AuthServer.GetAuthTokenCallback authCallback = (result, callbackUser) =>
            {
                if (result == GraphoStatusCode.OK)
                {
                    GetLogDownloadLinks(localCursor, callback);
                    return;
                }

                Loom.QueueOnMainThread(() =>
                {
                    callback.Invoke(result, true, null, null);
                });

            };

            // With no auth token, authentication comes first and the request resumes from
            // authCallback.
            if (UserHandler.Instance.CurrentUser.AuthToken == null)
            {
                AuthServer.Instance.CheckAuth(UserHandler.Instance.CurrentUser, authCallback);
                return;
            }

            // Page size of 50. A response whose count reaches it is treated as meaning more pages
            // may exist.
            int packetLimit = 50;

            Debug.Log("Fetching log download links, batch size " + packetLimit);

            GraphoRequestPacket pack = new GraphoRequestPacket(GraphoServerCommands.GET_LOG_LINKS);
            pack.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            pack.AddParameter(localCursor);
            pack.AddParameter(packetLimit);

            GraphoResponsePacket response = Send(pack, 60);

            if(response == null || response.serverResult == GraphoStatusCode.NoConnection)
            {
                Loom.QueueOnMainThread(() =>
                {
                    callback.Invoke(GraphoStatusCode.NoConnection, true, null, null);
                });

                return;
            }

            // An invalid token is cleared and authentication is requested again. On success the
            // same page is requested anew.
            if(response.serverResult == GraphoStatusCode.InvalidAuthToken)
            {
                UserHandler.Instance.CurrentUser.AuthToken = null;
                AuthServer.Instance.CheckAuth(UserHandler.Instance.CurrentUser, authCallback);
                return;
            }

            // Reached only once the server has accepted the token, so auth success is reported
            // even if the result is another error.
            AuthServer.Instance.AuthSuccess();

            if(response.serverResult != GraphoStatusCode.OK)
            {
                if (response.HasMoreParameters)
                {
                    // The optional error text is only logged; the callback receives just the
                    // status.
                    string error = response.GetNextParameter<string>();
                    Debug.LogWarning("Failed to fetch log download links: " + response.serverResult+", "+ error);
                }

                Loom.QueueOnMainThread(() =>
                {
                    callback.Invoke(response.serverResult, true, null, null);
                });

                return;
            }

            string serverCursor = response.GetNextParameter<string>();
            // count only sizes the list and drives the more-pages test. The loop reads player ID,
            // file name, link triples until the parameters run out, so links.Count can differ from
            // count.
            int count = response.GetNextParameter<int>();

            List<LogDownloadLink> links = new List<LogDownloadLink>(count);
            while(response.HasMoreParameters)
            {
                LogDownloadLink l = new LogDownloadLink();

                l.playerID = response.GetNextParameter<long>();
                l.fileName = response.GetNextParameter<string>();
                l.downloadLink = response.GetNextParameter<string>();

                links.Add(l);
            }

            Debug.Log("Got " + links.Count+ " download links");
            // Example: a count of 50 against a limit of 50 gives true, so the caller asks again
            // with serverCursor. A count of 12 gives false.
            bool moreLogsOnServer = count >= packetLimit;

            Loom.QueueOnMainThread(() =>
            {
                callback.Invoke(GraphoStatusCode.OK, moreLogsOnServer, serverCursor, links);
            });

        }


        public static bool InstanceProcessing
        {
            get
            {
                if (connection != null)
                {
                    return connection.IsProcessing;
                }

                return false;
            }
        }

        public override void ShutDown()
        {
            // Only drops the static reference. Instance becomes null, and ConnectionAvailable and
            // InstanceProcessing then return false.
            connection = null;
        }

        public override void GetLogs(Player player, string cursor, GetLogsCallback callback, DefaultDelegate logDownloadUpdate = null)
        {
            //no logs to fetch if we have same amount locally and on the server
            //and we already have logs
            if (cursor != null && player.LatestDownloadedLog == player.LatestLogOnServer)
            {
                // The download is skipped only when a cursor was given, the local and server
                // latest-log times match, and the server time is non-zero. With zero ticks, the
                // fetch goes ahead.
                if (player.LatestLogOnServer.Ticks > 0)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        callback.Invoke(GraphoStatusCode.NoNeedToDownloadLogs, player, null);
                    });

                    return;
                }
            }

            int packetLimit = 400;

            // Downloaded logs go to the player's synched folder, the same folder name given to
            // uploads.
            DirectoryInfo currentDir = DataStorage.Instance.GetPlayerGameDir(player.playerID, synchedFolder);

            List<FileInfo> files = new List<FileInfo>();

            GetLogsInternal(player, files, cursor, callback, logDownloadUpdate, packetLimit, GraphoServerCommands.GET_LOGS_V2, 
                false, currentDir, UserHandler.Instance.CurrentUser.PlayerToken, 0, 100);
        }
    }
}
