/*
 * Runs each server connection's network calls on one background thread fed by a priority queue,
 * and holds the request, connection-health, log upload and log download logic the concrete servers
 * share. Callers enqueue actions with QueueNetworkCall; runQueue dequeues them under a lock,
 * blocks on an auto-reset event when idle, and exits after ShutDownQueue clears the queue and
 * wakes it. Queued actions call Send, which blocks until the HTTP request finishes and moves a
 * small quality counter that switches the connection offline or back online. Results reach callers
 * through Loom.QueueOnMainThread, and a missing or rejected auth token routes the call through
 * AuthServer.CheckAuth, whose callback repeats the request. SetupConnection needs serverSettings
 * to be set first, because it names the thread after the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using QuateVia.files;
using QuateVia.http;
using QuateVia.player;
using QuateVia.user;
using QuateVia.utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.connection
{
    public abstract class GraphoServerConnection
    {
        /// <summary>
        /// Queue priorities: the priority queue dequeues the smallest value first, so HIGH_PRIORITY
        /// (5) calls run before normal ones (10), and player state sends (20) run last.
        /// </summary>
        public const int HIGH_PRIORITY = 5;
        public const int NORMAL_PRIORITY = 10;
        public const int SEND_PLAYER_STATE_PRIORITY = 20;

        public enum InitializeConnectionResult
        {
            succeeded,
            connectiondown,
            otherfailure
        }

        public delegate void GetLogsCallback(GraphoStatusCode result, Player player, string cursor);

        public delegate void GetServerTimeCallback(GraphoStatusCode result, DateTime serverTime);

        public delegate void InitializeConnectionCallback(InitializeConnectionResult result);

        public delegate void SendLogsCallback(GraphoStatusCode result, User user, Player player);

        /// <summary>
        /// Health counter moved by ConnectionFail and ConnectionSuccess; it stays between -2 and 5
        /// and is reset to 0 whenever the online or poor state changes.
        /// </summary>
        private sbyte connectionQuality;
        protected ServerConnectionStatus connectionStatus;
        public bool ForceSingleThreaded = false;

        internal Thread connectionThread = null;

        /// <summary>
        /// Pending network actions; every enqueue and dequeue goes through _locker because callers
        /// and the connection thread touch it from different threads.
        /// </summary>
        private Priority_Queue.SimplePriorityQueue<Action> processQueue =
            new Priority_Queue.SimplePriorityQueue<Action>();

        private bool processingNetwork;
        public volatile bool shouldRun = true;
        private static System.Net.Security.RemoteCertificateValidationCallback sv = null;

        private readonly object _locker = new object();
        /// <summary>
        /// Auto-reset, so a Set that arrives while the thread is busy is remembered and lets the
        /// next WaitOne return at once instead of sleeping with work queued.
        /// </summary>
        private readonly EventWaitHandle _wh = new AutoResetEvent(false);

        protected GraphoServerConnection()
        {
        }

        public bool PoorConnection { get; private set; }

        public LaunchConfig config { get; set; }

        public ServerSettings serverSettings { get; protected set; }

        /// <summary>
        /// True while an action is running or any are still queued; WaitUntilAllCallsFinish polls
        /// this.
        /// </summary>
        public bool IsProcessing
        {
            get { return processingNetwork || processQueue.Count > 0; }
        }

        protected abstract int ProtocolVersion { get; }

        /// <summary>
        /// Starts the connection thread only once per instance, so repeated calls do nothing.
        /// serverSettings must already be set because the thread name reads ServerName. When the
        /// persistent game object exists, the connection is registered with its ConnectionShutDown
        /// component.
        /// </summary>
        protected static void SetupConnection(GraphoServerConnection connection)
        {
            Loom.Initialize();

            if (connection.connectionThread == null)
            {
                connection.connectionThread = new Thread(connection.runQueue);
                connection.connectionThread.Name = "Connection " + connection.serverSettings.ServerName;
                connection.connectionThread.Start();

                if (Game.PersistentObjectExists())
                {
                    var shutDown = Game.PersistentObject.AddOrGetComponent<ConnectionShutDown>();
                    shutDown.RegisterConnection(connection);
                }
            }
        }

        /// <summary>
        /// For each of the auth, game and log servers, creates a new instance when the launch
        /// config has settings for it, or else shuts down and waits for any existing instance. The
        /// global ServicePointManager settings are applied first, so they are already in place for
        /// requests from the new instances.
        /// </summary>
        public static void InitServers(GameID gameID)
        {
            var launchConfig = new LaunchConfig(gameID);

            // Accepts a server certificate only when the TLS check reported no policy errors at
            // all.
            ServicePointManager.ServerCertificateValidationCallback =
                delegate(object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                    System.Security.Cryptography.X509Certificates.X509Chain chain,
                    System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

            ServicePointManager.DefaultConnectionLimit = 4; //maximum open connections
            ServicePointManager.Expect100Continue = false;

	        if (launchConfig.AuthServerSettings != null)
		        AuthServer.CreateNewInstance(launchConfig);
	        else if (AuthServer.hasInstance)
		        AuthServer.Instance.ShutDownAndWaitToFinish();

            if(launchConfig.GameServerSettings != null)
				GameServer.CreateNewInstance(launchConfig);
            else if (GameServer.hasInstance)
                GameServer.Instance.ShutDownAndWaitToFinish();

            if (launchConfig.LogServerSettings != null)
				LogServer.CreateNewInstance(launchConfig);
            else if (LogServer.hasInstance)
                LogServer.Instance.ShutDownAndWaitToFinish();
        }

        /// <summary>
        /// Blocks the calling thread until the game and log server queues are empty and idle; the
        /// auth server is not waited on.
        /// </summary>
        public static void WaitForImportantSendsToComplete()
        {
	        if(GameServer.hasInstance)
				GameServer.Instance.WaitUntilAllCallsFinish();

			if(LogServer.hasInstance)
				LogServer.Instance.WaitUntilAllCallsFinish();
        }

        /// <summary>
        /// Pending calls are dropped, but a call already running finishes. Clearing before the
        /// signal means the woken thread sees an empty queue and leaves its loop because shouldRun
        /// is false.
        /// </summary>
        public void ShutDownQueue()
        {
            shouldRun = false;
            processQueue.Clear();
            //we need to make sure it isn't stuck in waiting mode
            SignalQueue();
        }

        /// <summary>
        /// Order matters: stopping the queue first keeps new work from being dequeued, and waiting
        /// makes sure the in-flight call ends before the subclass ShutDown runs.
        /// </summary>
        public void ShutDownAndWaitToFinish()
        {
            ShutDownQueue();
            WaitUntilAllCallsFinish();
            ShutDown();
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this fails on an exception, a null response, or any
        /// status other than 200 and 205.
        /// </summary>
        protected bool hasResponseFailed(HTTPRequest req)
        {
            return req.exception != null || req.response == null
                   || req.response.status != 200 && req.response.status != 205;
        }

        /// <summary>
        /// Blocking call meant for the connection thread: it starts the HTTP request and polls
        /// every 50 ms until it is done. No reachable internet sets the status straight to OFFLINE
        /// without touching the quality counter. A transport failure or a NoConnection result
        /// counts as a failure, OK counts as a success, and any other server result leaves the
        /// counter unchanged.
        /// </summary>
        protected GraphoResponsePacket Send(GraphoRequestPacket packet, float timeOutSeconds = 60)
        {
            //don't send the request if internet is not available. 
            if (!CheckConnection.InternetReachable)
            {
                connectionStatus = ServerConnectionStatus.OFFLINE;
                Debug.LogWarning("No internet connection");
                return null;
            }
            var req = new HTTPRequest("post", serverSettings.ServerURL, packet.GetPacket(ProtocolVersion));
            req.Send(timeOutSeconds, true);

            while (req.State != HTTPRequestState.Done)
                Thread.Sleep(50);

            if (hasResponseFailed(req))
            {
                ConnectionFail();
                Debug.Log("Response failed: " + req.exception + (req.response != null ? " status " + req.response.status : string.Empty));
                return null;
            }

            var response = new GraphoResponsePacket(req.response.bytes, packet.GetCommand(), packet.protocolVersion);
            if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
                ConnectionFail();
            else if (response.serverResult == GraphoStatusCode.OK)
                ConnectionSuccess();

            return response;
        }

        /// <summary>
        /// Failures only count while online. Starting from 0, two failures bring the counter to -1
        /// and then -2, which marks the connection poor and offline and resets the counter to 0.
        /// </summary>
        private void ConnectionFail()
        {
            Debug.LogWarning("Connection failed");
            if (connectionStatus == ServerConnectionStatus.OFFLINE)
                return;

            connectionQuality--;


            if (connectionQuality <= -2)
            {
                connectionQuality = 0;
                PoorConnection = true;
                connectionStatus = ServerConnectionStatus.OFFLINE;
            }
        }

        /// <summary>
        /// Any success sets the status back to ONLINE. PoorConnection clears only after the counter
        /// climbs to 5: after an offline drop resets it to 0, five successes in a row are needed. A
        /// healthy connection stays capped at 5, so one failure then brings it to 4.
        /// </summary>
        private void ConnectionSuccess()
        {
            if (connectionStatus != ServerConnectionStatus.ONLINE)
                connectionStatus = ServerConnectionStatus.ONLINE;

            if (connectionQuality < 5)
                connectionQuality++;

            if (PoorConnection && connectionQuality >= 5)
            {
                PoorConnection = false;
                connectionQuality = 0;
            }
        }


        protected bool ServerConnectionAvailable
        {
            get { return CheckConnection.InternetReachable; }
        }

        public bool ServerUnReachable()
        {
            return connectionStatus == ServerConnectionStatus.OFFLINE;
        }


        public abstract void ShutDown();

        /// <summary>
        /// With ForceSingleThreaded the action runs at once on the caller's thread and the priority
        /// is ignored. Otherwise it is queued and the event is set after the lock is released.
        /// </summary>
        public void QueueNetworkCall(System.Action enumerator, double priority = 10)
        {
            if (ForceSingleThreaded)
            {
                enumerator();
                return;
            }

            lock (_locker)
            {
                processQueue.Enqueue(enumerator, (float)priority);
            }

            _wh.Set();
        }

        internal void SignalQueue()
        {
            _wh.Set();
        }

        /// <summary>
        /// Body of the connection thread. Each loop takes at most one action under the lock and
        /// runs it outside the lock, so callers can enqueue while a request is blocking. An
        /// exception is logged and the loop goes on. When the queue is empty, processingNetwork is
        /// cleared before waiting, so IsProcessing turns false only when there is nothing left to
        /// do.
        /// </summary>
        internal void runQueue()
        {
            if (Game.IsDebugBuild)
                Debug.Log("network thread started " + this.GetType());
            while (shouldRun)
            {
                Action enumerator = null;
                lock (_locker)
                {
                    if (processQueue.Count > 0)
                        enumerator = processQueue.Dequeue();
                }

                if (enumerator != null)
                {
                    processingNetwork = true;
                    try
                    {
                        enumerator();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Networking error: " + ex);
                    }
                }
                else
                {
                    processingNetwork = false;
                    _wh.WaitOne();
                }
            }
            processingNetwork = false;

            if (Game.IsDebugBuild)
                Debug.Log("network thread ended");
        }

        /// <summary>
        /// Polls every 10 ms, reusing the NORMAL_PRIORITY value as the sleep length, until no
        /// action is running or queued.
        /// </summary>
        public void WaitUntilAllCallsFinish()
        {
            while (IsProcessing)
                Thread.Sleep(NORMAL_PRIORITY);
        }


        /// <summary>
        /// Runs synchronously with a 10 second timeout and then reports on the main thread. On any
        /// failure it passes DateTime.MinValue, so callers have to check the status code before
        /// using the time.
        /// </summary>
        public void GetServerTime(GetServerTimeCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Get server time from " + serverSettings.ServerURL);

            var packet = new GraphoRequestPacket(GraphoServerCommands.GET_TIME);

            var response = Send(packet, 10);

            if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
            {
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NoConnection, DateTime.MinValue));
                return;
            }
            if (response.serverResult != GraphoStatusCode.OK)
            {
                Loom.QueueOnMainThread(() => callback(response.serverResult, DateTime.MinValue));
                return;
            }

            var serverTime = response.GetNextParameter<DateTime>();
            Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, serverTime));
        }


        /// <summary>
        /// Uploads one batch of log files, moves the sent files from unsynchedDir to synchedDir,
        /// and queues another call while files are left over. LogsToSend is shared with other
        /// threads, so every access locks on the set itself. An empty set reports OK at once. A
        /// missing token first goes through CheckAuth, and the auth callback then repeats the whole
        /// call with the same arguments.
        /// </summary>
        protected void SendLogs(GraphoServerCommands command, HashSet<FileInfo> LogsToSend, SendLogsCallback callback,
            Player player, string unsynchedDir, string synchedDir, bool miniLogs, User user, User.PlayerTokenC playerToken, int maxBatchSize)
        {

            lock (LogsToSend)
            {
                if (LogsToSend.Count <= 0)
                {
                    if (callback != null)
                        Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, user, player));
                    return;
                }
                Debug.Log("Sending " + LogsToSend.Count + " logs of player " + player.playerID + " " + command);
            }

            AuthServer.GetAuthTokenCallback authCallback = delegate (GraphoStatusCode result, User callbackUser)
            {
                if (result == GraphoStatusCode.OK)
                    SendLogs(command, LogsToSend, callback, player, unsynchedDir, synchedDir, miniLogs, user, playerToken, maxBatchSize);
                else if (callback != null)
                    Loom.QueueOnMainThread(() => callback(result, user, player));
            };

            if(user.AuthToken == null)
            {
				AuthServer.Instance.CheckAuth(user, authCallback);
	            return;
            }


            // Batch building: sizes add up until a file would push the total past maxBatchSize,
            // but the first non-empty file is always taken. For example, with a maximum of 100 and
            // files of 60, 50 and 30 bytes, 60 is taken, 110 breaks the loop, and only one file is
            // sent. Empty or unreadable files are skipped and stay in the set.
            int logsMergedSize = 0;
            List<byte[]> filesToSend = new List<byte[]>();
            List<FileInfo> filesAlreadySent = new List<FileInfo>();
            lock (LogsToSend)
            {
                foreach (FileInfo fileInfo in LogsToSend)
                {
                    try
                    {
                        byte[] data = FileOperations.ReadBinaryFileRaw(fileInfo);
						int dataLength = data.Length;
						if (dataLength>0)
						{
							logsMergedSize += data.Length;
							// When the loop breaks, logsMergedSize still includes the file that
							// was left out, so staying above maxBatchSize later signals that files
							// remain.
							if (logsMergedSize > maxBatchSize && filesToSend.Count > 0)
							{
								break;
							}
							filesToSend.Add(data);
							filesAlreadySent.Add(fileInfo);
						}
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                }
            }


            if (Game.IsDebugBuild)
                Debug.Log(string.Format("Sending {0} logs ({1} bytes) of player {2}", filesAlreadySent.Count,
                    logsMergedSize,
                    player.playerID));
            // Packet layout: auth token, player id, optional player token, file count, then a name
            // and data pair for each file, in the order the server reads them.
            var packet = new GraphoRequestPacket(command);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(player.playerID);
            if (playerToken != null)
                packet.AddParameter(playerToken.GetToken());
            packet.AddParameter(filesToSend.Count);

            for (int i = 0; i < filesToSend.Count; i++)
            {
                packet.AddParameter(filesAlreadySent[i].Name);
                packet.AddParameter(filesToSend[i], true);
            }

            var response = Send(packet, 60);
            if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
                Loom.QueueOnMainThread(() => { if (callback != null) callback(GraphoStatusCode.NoConnection, user, player); });
            else if (response.serverResult == GraphoStatusCode.InvalidAuthToken)
            {
                // Clearing the token makes CheckAuth fetch a new one, and its callback then
                // resends the same batch.
                user.AuthToken = null;
                AuthServer.Instance.CheckAuth(user, authCallback);
            }
            else
            {
                AuthServer.Instance.AuthSuccess();

                if (response.serverResult != GraphoStatusCode.OK)
                {
                    Debug.LogWarning("Log sending failed: " + response.serverResult);
                    if (callback != null)
                        Loom.QueueOnMainThread(() => callback(response.serverResult, user, player));
                }
                else
                {
                    // The server returns two timestamps. If logDate matches the local download
                    // mark, or equals the value for Java millisecond 0, the local mark jumps to
                    // the server's latest stamp.
                    var logDate = response.GetNextParameter<DateTime>();
                    var latest = response.GetNextParameter<DateTime>();
                    if (miniLogs)
                    {
                        player.LatestMinilogOnServer = latest;
                        if (logDate == player.LatestDownloadedMinilog ||
                            logDate.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0)))
                            player.LatestDownloadedMinilog = player.LatestMinilogOnServer;
                    }
                    else
                    {
                        player.LatestLogOnServer = latest;
                        if (logDate == player.LatestDownloadedLog ||
                            logDate.Equals(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0)))
                            player.LatestDownloadedLog = player.LatestLogOnServer;
                    }

                    Debug.Log("Logs sent successfully.");
                    //here we need to remove or archive the old uploaded files
                    for (int i = 0; i < filesAlreadySent.Count; i++)
                    {
                        var oldFile = filesAlreadySent[i];
                        // The target path comes from replacing every occurrence of unsynchedDir in
                        // the full path with synchedDir.
                        var newFileInfo = new FileInfo(oldFile.FullName.Replace(unsynchedDir, synchedDir));
                        try
                        {
                            // When a synched copy already exists, the longer file is kept: a
                            // longer local file replaces it, and otherwise the local file is just
                            // deleted.
                            if (newFileInfo.Exists)
                            {
                                var newLength = newFileInfo.Length;
                                if (oldFile.Length > newLength)
                                {
                                    //current save must be the new saveX.data, delete old one.
                                    newFileInfo.Delete();
                                    newFileInfo.Refresh();
                                    oldFile.MoveTo(newFileInfo.FullName);
                                }
                                else
                                    oldFile.Delete();
                            }
                            else
                            {
                                if (!newFileInfo.Directory.Exists)
                                    newFileInfo.Directory.Create();
                                // A failed move is only logged, so the file still leaves the set
                                // below and is not sent again.
                                try
                                {
                                    oldFile.MoveTo(newFileInfo.FullName);
                                }
                                catch (IOException e)
                                {
                                    Debug.LogException(e);
                                }
                            }
                            
                            // A file leaves the set only when no outer IOException happened, so
                            // files that failed on delete or directory creation stay for the next
                            // upload.
                            lock (LogsToSend)
                            {
                                LogsToSend.Remove(oldFile);
                            }
                        }
                        catch (IOException e)
                        {
                            Debug.LogException(e);
                        }
                    }


                    // Using the example above, 110 > 100 with one file sent and two still in the
                    // set queues another call at normal priority, so other queued calls can run
                    // between batches.
                    if (logsMergedSize > maxBatchSize && filesAlreadySent.Count > 0 && LogsToSend.Count > 0)
                    {
                        QueueNetworkCall(
                            () =>
                                SendLogs(command, LogsToSend, callback, player, unsynchedDir, synchedDir, miniLogs, user, playerToken, maxBatchSize));
                    }
                    else
                    {
                        //stop sending if file was too big.
                        if (callback != null)
                            Loom.QueueOnMainThread(() => callback(response.serverResult, user, player));
                    }
                }
            }
        }

		public virtual void GetLogs(Player player, string cursor, GetLogsCallback callback, DefaultDelegate minilogDownloadUpdate = null)
		{
		}

        /// <summary>
        /// Asks the server for download links for one batch of logs after cursor, downloads them
        /// into downloadDir, and repeats with the new cursor while the server reports more. Each
        /// new call increments batchesDownloaded. Starting at 0 with maxBatchesToDownload 3,
        /// requests run with counters 0, 1, 2 and 3, and the fourth stops even if more logs exist.
        /// </summary>
        internal void GetLogsInternal(Player player, List<System.IO.FileInfo> newLogs, string cursor, GetLogsCallback callback,
            DefaultDelegate DownloadUpdate, int batchSize, GraphoServerCommands command, bool minilogs, DirectoryInfo downloadDir,
            User.PlayerTokenC playerToken, int batchesDownloaded, int maxBatchesToDownload)
		{
			Debug.Log("Get log links for player " + player.playerID + " (batch size " + batchSize+")");

		    // On a new token this re-enters through the virtual GetLogs with the original cursor
		    // and callback only.
		    AuthServer.GetAuthTokenCallback authCallback = delegate(GraphoStatusCode result, User callbackUser)
		    {
		        if (result == GraphoStatusCode.OK)
		            GetLogs(player, cursor, callback);
		        else
		            Loom.QueueOnMainThread(() => callback(result, player, null));
		    };

		    if (UserHandler.Instance.CurrentUser.AuthToken == null)
		    {
		        AuthServer.Instance.CheckAuth(UserHandler.Instance.CurrentUser, authCallback);
		        return;
		    }

		    // Request layout: auth token, player id, optional player token, cursor and batch size.
		    var packet = new GraphoRequestPacket(command);
		    packet.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
		    packet.AddParameter(player.playerID);
		    if (playerToken != null)
		        packet.AddParameter(playerToken.GetToken());
		    packet.AddParameter(cursor);
		    packet.AddParameter(batchSize);

		    var response = Send(packet, 60);
		    if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
		        Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NoConnection, player, null));
		    else if (response.serverResult == GraphoStatusCode.InvalidAuthToken)
		    {
		        UserHandler.Instance.CurrentUser.AuthToken = null;
		        AuthServer.Instance.CheckAuth(UserHandler.Instance.CurrentUser, authCallback);
		    }
		    else
		    {
		        AuthServer.Instance.AuthSuccess();

		        if (response.serverResult != GraphoStatusCode.OK)
		            Loom.QueueOnMainThread(() => callback(response.serverResult, player, null));
		        else
		        {
		            // The reads must follow the reply order: new cursor, link count, a size and
		            // name pair for each link, the last log timestamp, and the more-available
		            // flag.
		            string newCursor = response.GetNextParameter<string>();
		            int numberOfLinks = response.GetNextParameter<int>();
		            Debug.Log("Got " + numberOfLinks + " links");

		            List<FileDownload> downloadLinks = new List<FileDownload>(numberOfLinks);
		            if (numberOfLinks > 0)
		            {
		                for (int i = 0; i < numberOfLinks; i++)
		                {
		                    var fileSize = response.GetNextParameter<int>();
		                    var filename = response.GetNextParameter<string>();
		                    var fileDownload = new FileDownload(filename, null, fileSize, null);
		                    downloadLinks.Add(fileDownload);
		                }
		            }
		            DateTime lastLogStamp = response.GetNextParameter<DateTime>();
		            bool moreLogsAvailable = response.GetNextParameter<bool>();

		            if (downloadLinks.Count > 0)
		            {
		                try
		                {
		                    DownloadLogLinks(downloadDir, downloadLinks, DownloadUpdate, newLogs, result =>
		                    {
                                // The download mark is updated only after every file in the batch
                                // is written. A failure reports the old cursor, so a retry starts
                                // again from the same point.
                                if (result)
                                {
                                            if (minilogs)
                                                player.LatestDownloadedMinilog = lastLogStamp;
                                            else
                                                player.LatestDownloadedLog = lastLogStamp;

                                    if (moreLogsAvailable && batchesDownloaded < maxBatchesToDownload)
                                    {
                                        Debug.Log("Downloading next batch of Logs");
                                        // The next batch starts straight from the download
                                        // callback, not through QueueNetworkCall.
                                        GetLogsInternal(player, newLogs, newCursor, callback, DownloadUpdate, batchSize, command, minilogs,
                                        downloadDir, playerToken, batchesDownloaded + 1, maxBatchesToDownload);
                                    }
                                    else
                                            Loom.QueueOnMainThread(() => callback(response.serverResult, player, newCursor));
                                }
                                else
                                {
                                    Loom.QueueOnMainThread(() => callback(GraphoStatusCode.UnknownFailure, player, cursor));
                                }
		                    });
		                }
		                catch (Exception e)
		                {
		                    Debug.LogException(e);
		                    Loom.QueueOnMainThread(() => callback(GraphoStatusCode.UnknownFailure, player, cursor));
		                }
		            }
                    else
                        Loom.QueueOnMainThread(() => callback(response.serverResult, player, newCursor));
		        }
		    }
		}

        /// <summary>
        /// Gives each link a unique temporary file in the cache path, built from the current ticks
        /// and a random name, then downloads them all. Each downloaded file is a bundle that is
        /// split into individual log files in downloadDir. When the list is empty no download
        /// starts and the callback is not called; GetLogsInternal only calls this with at least one
        /// link.
        /// </summary>
        public static void DownloadLogLinks(DirectoryInfo downloadDir,
            List<FileDownload> downloadLinks, DefaultDelegate downloadUpdate, List<FileInfo> newLogs, BoolDelegate callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Downloading " + downloadLinks.Count + " log files");

            downloadDir.Create();

            AsyncFileDownloader asyncFileDownloader = new AsyncFileDownloader(false, downloadUpdate);
            List<FileDownload> links = new List<FileDownload>(downloadLinks.Count);
                for (int i = downloadLinks.Count - 1; i >= 0; i--)
                {
                    var FileDownload = downloadLinks[i];
                    var temporaryDestinationPath = new System.IO.FileInfo(Path.Combine(DataStorage.Instance.TemporaryCachePath,
                        "gglogs_" + System.DateTime.Now.Ticks + "_" + Path.GetRandomFileName()));
                    FileDownload.destinationFilePath = temporaryDestinationPath.FullName;
                    links.Add(FileDownload);
                }

            if (links.Count > 0)
                asyncFileDownloader.DownloadFilesAsync(null, links, (result) =>
                {
				    try
					{
						if (result)
						{
							if (Game.IsDebugBuild)
								Debug.Log("Logs downloaded!");

							foreach (var link in links)
							{
								using (var binReader = new BinaryReader(File.OpenRead(link.destinationFilePath)))
								{
									// Each bundle record holds a big-endian int32 name length, the
									// UTF-8 name, a big-endian int32 data length, and the data;
									// records are read until the stream ends.
									while (binReader.BaseStream.Position != binReader.BaseStream.Length)
									{
										//Read file name
										var filenameLength = binReader.ReadInt32BE();
										byte[] filenameBytes = binReader.ReadBytes(filenameLength);
										string filename = System.Text.Encoding.UTF8.GetString(filenameBytes);

										//Read file data length
										var datalength = binReader.ReadInt32BE();
										byte[] result2 = binReader.ReadBytes(datalength);
										var newfile = new System.IO.FileInfo(Path.Combine(downloadDir.FullName, filename));
										// Path.Combine returns a rooted name unchanged and
										// FileInfo resolves "..", so this check stops records
										// whose names point outside downloadDir.
										if (!IsInsideDirectory(downloadDir, newfile))
										{
											Debug.LogWarning("Skipping log file with invalid name: " + filename);
											continue;
										}
										// A local file is overwritten only when it is missing or
										// shorter than the incoming data, and only written files
										// are added to newLogs.
										if (!newfile.Exists || newfile.Length < datalength)
										{
											FileOperations.WriteBinaryFileRaw(newfile, result2);
											newLogs.Add(newfile);
										}
									}
								}
								// The temporary bundle is deleted only after it is parsed without
								// error.
								File.Delete(link.destinationFilePath);
							}
						}
						else
							Debug.LogWarning("Failed to download logs");
					}
					catch (Exception e)
					{
					    Debug.LogException(e);
                        // Returning here keeps the callback from also being called with the
                        // download result below.
                        callback(false);
                        return;
					}
                    callback(result);
                });
        }

        /// <summary>
        /// Adds a trailing separator before the ordinal, case-sensitive prefix test, so a sibling
        /// folder is not counted as inside. For example, with C:\a\logs the base becomes
        /// C:\a\logs\, so C:\a\logs2\x is rejected.
        /// </summary>
        private static bool IsInsideDirectory(DirectoryInfo dir, FileInfo file)
        {
            var basePath = dir.FullName;
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return file.FullName.StartsWith(basePath, StringComparison.Ordinal);
        }
    }
}
