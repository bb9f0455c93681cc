/*
 * Sends game log files to a log server and downloads logs back from it. A lazily created singleton
 * loads an INI file holding the device ID and download cursor, then points the base connection at
 * the log server. Pending files live in a set shared between callers and one background thread.
 * The thread registers if it has no ID, scans the players folder once, then repeatedly sends one
 * batch and sleeps until NewLogSaved or ShutDown wakes it. Files the server accepts are moved from
 * a "logs_unsynched" path to the matching "logs_synched" path. DownloadAllLogs pages through the
 * server's logs with a persisted cursor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Assets.unityscripts.Script.GBClient.Connection;
using QuateVia.files;
using QuateVia.game;
using Debug = UnityEngine.Debug;
using Assets.shared.Script.GBClient.Connection;

using QuateVia;
using QuateVia.game.Logging;
using STA.Settings;


class GameLogSender : ServerConnection
{
    /// <summary>
    /// A batch stops after the file that pushes the running total past 204800 bytes, so one batch
    /// can exceed this. For example, files of 150 KB and then 100 KB reach 250 KB and are both
    /// sent.
    /// </summary>
    const int logBatchByteCount = 200 * 1024;
    /// <summary>
    /// 30720 bytes. Together with "more than two files", this decides the preCheckSentLogs flag
    /// passed to SendLogs.
    /// </summary>
    const int logBatchPrecheckByteCount = 30 * 1024; 
    const string settingsFileName = "LogSettings.ini";

    private string deviceIDKey = "DeviceIDOnLogServer";
    private string settingsKey = "settings";

    private string unsynchedFolder = "logs_unsynched";
    private string synchedFolder = "logs_synched";
    private string cursorKey = "downloadCursor";

    private static GameLogSender instance;
    private string deviceIDForLogServer;


    /// <summary>
    /// Shared by the sender thread, SearchLogs and NewLogSaved. Every access locks the set itself.
    /// </summary>
    HashSet<FileInfo> logsToSend = new HashSet<FileInfo>();

    Thread dataSaverThread;
    /// <summary>
    /// Volatile because ShutDown writes it from another thread while the send loop and
    /// DownloadAllLogs read it.
    /// </summary>
    volatile bool LogThreadAlive;
    INIFile iniFile;

    /// <summary>
    /// Server-issued paging position. It is persisted under cursorKey so downloads resume where the
    /// last run stopped.
    /// </summary>
    string LogDownloadCursor;
    /// <summary>
    /// An AutoResetEvent releases one WaitOne per Set. A Set that arrives while a batch is being
    /// sent is remembered, so the next wait returns at once.
    /// </summary>
    AutoResetEvent waitHandle = new AutoResetEvent(false);

    public GameLogSender()
        : base()
    {
    }
    /// <summary>
    /// The first access also runs LoadSettings, so the INI file and server address are in place
    /// before any send or download.
    /// </summary>
    public static GameLogSender Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameLogSender();
                instance.LoadSettings();
            }
            return instance;
        }
    }

    /// <summary>
    /// Builds one request containing the device ID, the file count, and then for each file its
    /// server name and raw bytes. logs[i] must describe logFiles[i]. Files of a batch that fails
    /// stay in the unsynched folder. They are not put back into logsToSend, so they are found again
    /// only by the directory scan at the next thread start.
    /// </summary>
    void SendLogs(string deviceIDForLogServer, List<QuateVia.game.Logging.GameLog> logs, List<FileInfo> logFiles, bool preCheckSentLogs)
    {
        // Without a registered ID nothing is sent, although the caller has already removed this
        // batch from logsToSend.
        if (string.IsNullOrEmpty(deviceIDForLogServer))
        {
            return;
        }
        GraphoRequestPacket commandToSend = new GraphoRequestPacket(GraphoServerCommands.SendLogs, true);
        commandToSend.AddParameter(deviceIDForLogServer);

        commandToSend.AddParameter(logFiles.Count);
        for (int i = 0; i < logFiles.Count; i++)
        {
            string nameMangledForServer = GetLogNameOnServer(logs[i], logFiles[i]);
            commandToSend.AddParameter(nameMangledForServer);
            commandToSend.AddParameter(File.ReadAllBytes(logFiles[i].FullName));
        }

        GraphoResponsePacket packet = Send(commandToSend, false);
        if (packet != null)
        {
            if (packet.serverResult == GraphoStatusCode.OK)
            {
                Debug.Log("Logs sent successfully.");
                for (int i = 0; i < logFiles.Count; i++)
                {
                    // Replace swaps every occurrence of the folder name in the full path, e.g.
                    // ".../p1/logs_unsynched/a.log" becomes ".../p1/logs_synched/a.log". If a
                    // synced copy already exists, the unsynced file is simply deleted.
                    FileInfo savedTo = new FileInfo(logFiles[i].FullName.Replace(unsynchedFolder, synchedFolder));
                    if (savedTo.Exists)
                    {
                        logFiles[i].Delete();
                    }
                    else
                    {
                        Directory.CreateDirectory(savedTo.DirectoryName);
                        try
                        {
                            logFiles[i].MoveTo(savedTo.FullName);
                        }
                        catch (IOException)
                        {
                            // whatever, this sometimes happens for some reason
                        }
                    }
                }
            }
            else if (packet.serverResult == GraphoStatusCode.IOException)
            {
                // just dump out, don't save these errors
            }
            else if (packet.serverResult == GraphoStatusCode.UnknownLogSender)
            {
                // The stored ID is cleared before re-registering. If registration fails, the empty
                // ID makes the next thread start try again.
                SetLogSenderID(null);
                RegisterOnLogServer();
            }
        }
    }

    /// <summary>
    /// For example, an identifier "p7" and a file "a.log" give "p7/a.log" on the server.
    /// </summary>
    private static string GetLogNameOnServer(QuateVia.game.Logging.GameLog log, FileInfo logpath)
    {
        string rootFolder = log.GetPlayerLogServerIdentifier();
        string nameMangledForServer = rootFolder + "/" + logpath.Name;
        return nameMangledForServer;
    }

    private void RegisterOnLogServer()
    {
        Debug.Log("Registering on log server");
        GraphoRequestPacket commandToSend = new GraphoRequestPacket(GraphoServerCommands.RegisterLogSender, true);
        GraphoResponsePacket packet = Send(commandToSend, false);
        if (packet != null && packet.serverResult == GraphoStatusCode.OK)
        {
            // The first response parameter is the new ID. On any other result the current ID is
            // left unchanged.
            SetLogSenderID(((string)packet.GetNextParameter()));
        }
    }

    void SetLogSenderID(string value)
    {
        try
        {
            // The in-memory ID is set before the INI write, so it stays updated even if saving
            // throws. Such errors are only logged.
            deviceIDForLogServer = value;
            iniFile.SetValue(settingsKey, deviceIDKey, deviceIDForLogServer);
            iniFile.Flush();            
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void LoadSettings()
    {
        iniFile = new INIFile(DataStorage.GetCommonGameFile(settingsFileName));
        deviceIDForLogServer = iniFile.GetValue(settingsKey, deviceIDKey, (string)null);
        LogDownloadCursor = iniFile.GetValue(settingsKey, cursorKey, (string)null);
        // Reads the stored ID and cursor first, then sets the base connection to HTTP port 80 on
        // LaunchConfig.LogServerName under "/logserver".
        Init("http://", LaunchConfig.LogServerName, 80, "/logserver");
    }

    /// <summary>
    /// Picks the next batch under the lock and sends it outside the lock. Missing, empty or
    /// unparseable files are skipped but stay in the set, so they are re-examined on every round.
    /// </summary>
    void SendLogs()
    {
        List<FileInfo> logs = new List<FileInfo>();
        List<QuateVia.game.Logging.GameLog> gameLogs = new List<QuateVia.game.Logging.GameLog>();

        long logFileByteCountBeingSent = 0;

        lock (logsToSend)
        {
            foreach (FileInfo fileo in logsToSend)
            {
                if (fileo.Exists && fileo.Length > 0)
                {
                    QuateVia.game.Logging.GameLog log = QuateVia.game.Logging.GameLog.Unserialize(fileo);
                    if (log != null)
                    {
                        logFileByteCountBeingSent += fileo.Length;
                        logs.Add(fileo);
                        gameLogs.Add(log);
                        if (logFileByteCountBeingSent > logBatchByteCount)
                        {
                            break;
                        }
                    }
                }
            }
            // Removal happens after the foreach because changing a HashSet while enumerating it
            // throws.
            for (int i = 0; i < logs.Count; i++)
            {
                logsToSend.Remove(logs[i]);
            }
        }

        if (logs.Count > 0)
        {
            // For example, three files totalling 40 KB give true, while two files totalling 100 KB
            // give false.
            bool preCheckSentLogs = logFileByteCountBeingSent >= logBatchPrecheckByteCount && logs.Count > 2;
            SendLogs(deviceIDForLogServer, gameLogs, logs, preCheckSentLogs);
        }
    }

    internal void StartSendingPendingLogs()
    {
        // No thread is started when there is no server name or when the game setting turns log
        // sending off.
        if (LaunchConfig.LogServerName == null || !GameSettings.SendLogs)
        {
            // disable log sending
            return;
        }
        StartSenderThread();
    }

    internal void ShutDown()
    {
        // The order matters: clear the flag, then Set so that a blocked WaitOne returns and the
        // loop sees false, then Join. Join also waits for any send that is in progress.
        LogThreadAlive = false;
        waitHandle.Set();
        if (dataSaverThread != null)
        {
            dataSaverThread.Join();
        }
    }

    private void StartSenderThread()
    {
        // Only one sender thread runs at a time. The field is reset to null when the thread ends,
        // so a later call can start a fresh one.
        if (dataSaverThread != null) return;
        dataSaverThread = new Thread(
            delegate()
            {
                LogThreadAlive = true;

                try
                {
                    if (string.IsNullOrEmpty(deviceIDForLogServer))
                    {
                        RegisterOnLogServer();
                    }

                    DirectoryInfo root = DataStorage.GetPlayersDir();
                    // A one-time scan for files left over from earlier runs. Later files arrive
                    // only through NewLogSaved.
                    SearchLogs(root);

                    while (LogThreadAlive)
                    {
                        SendLogs();
                        // One batch is sent per wake-up, so a backlog larger than one batch drains
                        // one batch per later Set.
                        waitHandle.WaitOne();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                Debug.Log("Log sender thread done");
                dataSaverThread = null;
            });
        dataSaverThread.Start();
    }

    /// <summary>
    /// Recurses depth-first. It takes .log and .zip files whose full path contains "logs_unsynched"
    /// anywhere, including in a parent folder.
    /// </summary>
    private void SearchLogs(DirectoryInfo rootDirectory)
    {
        foreach (DirectoryInfo dir in rootDirectory.GetDirectories())
        {
            SearchLogs(dir);
        }
        foreach (FileInfo file in rootDirectory.GetFiles())
        {
            if (file.Extension == ".log" || file.Extension == ".zip")
            {
                if (file.FullName.Contains(unsynchedFolder))
                {
                    lock (logsToSend)
                    {
                        logsToSend.Add(file);
                    }
                }
            }
        }
    }

    internal void NewLogSaved(FileInfo file)
    {
        if (LaunchConfig.LogServerName == null)
        {
            return;
        }
        lock (logsToSend)
        {
            logsToSend.Add(file);
        }
        // Wakes the thread if it is already waiting. StartSendingPendingLogs still checks
        // GameSettings.SendLogs before starting a new thread.
        waitHandle.Set();
        StartSendingPendingLogs();
    }

    public void DownloadAllLogs(string username, string password)
    {
        Debug.Log("Downloading all logs");
        DirectoryInfo downloadToPath = new DirectoryInfo(DataStorage.GetCommonGameDir().FullName + Path.DirectorySeparatorChar + "DownloadedLogs");
        int count = 0;
        // Keeps requesting pages while the server returns files. When the sender thread is not
        // running, LogThreadAlive is false and only one page is fetched.
        do
        {
            count = DownloadLogs(username, password, downloadToPath);
        } while (count > 0 && LogThreadAlive);
    }
    /// <summary>
    /// The response layout is a cursor, a count, then count groups of player folder, relative path,
    /// file name and bytes. Files are written flat into downloadToPath using the file name alone.
    /// </summary>
    int DownloadLogs(string username, string password, DirectoryInfo downloadToPath)
    {
        GraphoRequestPacket commandToSend = new GraphoRequestPacket(GraphoServerCommands.DownloadLogs, true);
        commandToSend.AddParameter(username);
        commandToSend.AddParameter(password);
        commandToSend.AddParameter(LogDownloadCursor);

        downloadToPath.Create();

        GraphoResponsePacket logResponse = Send(commandToSend, false);
        if (logResponse != null && logResponse.serverResult == GraphoStatusCode.OK)
        {

            try
            {
                string newCursor = (String)logResponse.GetNextParameter();                
                // A missing parameter comes back as null, and unboxing it with (int) throws.
                int count = (int)logResponse.GetNextParameter();
                for (int i = 0; i < count; i++)
                {
                    String playerFolder = (String)logResponse.GetNextParameter();
                    String relaFilePath = (String)logResponse.GetNextParameter();
                    String fileName = (String)logResponse.GetNextParameter();
                    byte[] data = (byte[])logResponse.GetNextParameter();

                    FileOperations.WriteBinaryFileRaw(new FileInfo(downloadToPath.FullName + Path.DirectorySeparatorChar + fileName), data);
                }

                // An empty or null cursor is not saved. An unchanged cursor together with returned
                // files throws, so the same page cannot be downloaded forever.
                if (newCursor != null && newCursor.Length > 0)
                {
                    if (LogDownloadCursor == newCursor && count > 0)
                    {
                        throw new Exception("Log download cursor didn't advance!");

                    }
                    LogDownloadCursor = newCursor;
                    iniFile.SetValue(settingsKey, cursorKey, LogDownloadCursor);
                    iniFile.Flush();
                }
                return count;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        // A null response or any non-OK status returns 0, which ends DownloadAllLogs' loop.
        return 0;
    }
}
