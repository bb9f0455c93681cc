/*
 * Holds one player's identity, its serialized fields and the data objects that belong to it, and
 * keeps them in step on disk. Name, gender, IDs and research code live in a protobuf message that
 * Serialize and Deserialize exchange. Point counters and sync timestamps live in a separate
 * comma-separated file that is read lazily and rewritten after each change. Progress, analysis and
 * avatar data objects are loaded from per-player files, and their change events raise the local
 * point count, which HasUnsynchedGameData compares with the server count. ChangePlayerID moves the
 * player's folder and rewrites the stored IDs when a player gets a new ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using QuateVia.Analysis;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ValtaNix.serialization;
using QuateVia.levels;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using Quatevia.levels;
using UnityEngine;

namespace QuateVia.player
{
    public class Player : IEquatable<Player>, IGraphoSerializable
    {
        /// <summary>
        /// Name of the per-player text file holding both point counters and the six sync
        /// timestamps; ChangePlayerID leaves this file unchanged.
        /// </summary>
        private const string GRAPHOPOINTS_FILE = "graphopoints";

        /// <summary>
        /// Every setter writes this message under a lock on it, and Serialize takes the same lock,
        /// so a serialization never sees a field half-written.
        /// </summary>
        private ProtoPlayer protoData = new ProtoPlayer();
        /// <summary>
        /// Stay -1 until EnsureGraphoPointsFileLoaded runs; after that they hold the values from
        /// the file, or 0 when no file could be used.
        /// </summary>
        private long _localGraphoPoints = -1;
        private long _serverGraphoPoints = -1;
        /// <summary>
        /// Only EnsureGraphoPointsFileLoaded sets this, and nothing in this class sets it back to
        /// false, so the file is read at most once per instance.
        /// </summary>
        private bool localPointsLoaded = false;
        /// <summary>
        /// When set, SaveGraphoPointsFile does not write, and PlayerDataSaver ignores changes
        /// submitted for this player.
        /// </summary>
        public bool readOnly = false;

        /// <summary>
        /// These six timestamps are stored only in the points file, not in protoData, so Serialize
        /// does not include them.
        /// </summary>
        private DateTime _CurrentKnownServerDataTimeStamp;
        private DateTime _LoadedServerDataTimeStamp;
        private DateTime _LatestMinilogOnServer;
        private DateTime _LatestDownloadedMinilog;
        private DateTime _LatestLogOnServer;
        private DateTime _LatestDownloadedLog;

        /// <summary>
        /// Leaves the data objects null; Deserialize and the LoadLocal methods are expected to fill
        /// them in.
        /// </summary>
        public Player()
        {
        }

        /// <summary>
        /// The ID is set before Init, so each data object Init creates is built for that ID.
        /// </summary>
        public Player(long playerID)
        {
            this.playerID = playerID;
            this.createdTimeStamp = DateTime.UtcNow;
            Init();
        }

        public long localPlayerID
        {
            // Returns the stored localPlayerID unless it is 0 and playerID is negative. Example:
            // localPlayerID 0 with playerID -5 gives -5, while localPlayerID 0 with playerID 12
            // gives 0.
            get { return protoData.localPlayerID != 0 || protoData.playerID >= 0 ? protoData.localPlayerID : protoData.playerID; }
            set
            {
                if (value != protoData.localPlayerID)
                {
                    lock (protoData)
                    {
                        protoData.localPlayerID = value;
                    }
                }
            }
        }

        public long playerID
        {
            get { return protoData.playerID; }
            private set
            {
                // A new ID is copied into every loaded data object so that their later saves use
                // the new ID. playedLevels is read from progress, which is why it is only touched
                // when progress is loaded.
                if (value != protoData.playerID)
                {
                    lock (protoData)
                    {
                        protoData.playerID = value;
                    }
                    if (avatarSettings != null)
                    {
                        avatarSettings.PlayerID = value;
                    }
                    if (analysisData != null)
                    {
                        analysisData.PlayerID = value;
                    }
                    if (_progressData != null)
                    {
                        _progressData.PlayerID = value;
                        if (playedLevels != null)
                        {
                            playedLevels.PlayerID = value;
                        }
                    }
                }
            }
        }

        #region IEquatable functions

        /// <summary>
        /// True if the given details matches with the details of thi PLAYER
        /// </summary>
        /// <param name="other">Other player to compare to</param>
        /// <returns>True if the given details matches with the details of thi PLAYER</returns>
        public bool Equals(Player other)
        {
            // Two players are equal when ID, name, gender, creation time, known server timestamp
            // and research code all match. Reading CurrentKnownServerDataTimeStamp can load the
            // points file of either player.
            return playerID == other.playerID &&
                   this.playerName == other.playerName &&
                   this.gender == other.gender &&
                   this.createdTimeStamp.CompareTo(other.createdTimeStamp) == 0 &&
                   this.CurrentKnownServerDataTimeStamp.CompareTo(other.CurrentKnownServerDataTimeStamp) == 0 &&
                   this.ResearchCode == other.ResearchCode;
        }

        #endregion

        #region Changing save file specific data

        internal void UnloadProgressData()
        {
            // Going through the property setters unsubscribes ProgressChanged, so the dropped
            // objects stop adding points.
            this.progress = null;
            this.analysisData = null;
        }

        public void UpdateProgressOverview()
        {
            // A test player (ID 0) keeps no overview on disk, so nothing is rebuilt for it.
            if (IsTestPlayer)
            {
                return;
            }
            // Each missing piece is loaded first, because the steps below read from the overview,
            // progress and analysis data.
            if (_progressOverview == null)
            {
                LoadLocalProgressOverview();
            }
            if (_progressData == null)
            {
                LoadLocalPlayerProgress();
            }
            if (_analysisData == null)
            {
                LoadLocalAnalysisData();
            }
            if (!string.IsNullOrEmpty(ImmigrantContentLanguage))
            {
                progressOverview.SetString("immigrantContentLang", ImmigrantContentLanguage);
            }
            progressOverview.timeStamp = progress.lastPlayedTimeStamp;

            // A last-played time before 1990 counts as unset. Example: a default DateTime, year 1,
            // falls back to LoadedServerDataTimeStamp.
            if (progressOverview.timeStamp < new DateTime(1990, 1, 1))
            {
                progressOverview.timeStamp = LoadedServerDataTimeStamp;
            }

            progressOverview.totalLevelTime = analysisData.TotalLevelTimeMS;
            progressOverview.totalPlayTime = analysisData.TotalGameTimeMS;
            // Alerts are written into the overview before it is saved, so they are stored together
            // with it.
            Alerts.SerializeTo(progressOverview);
            progressOverview.SaveToDisk(playerID);
        }

        public void ResetPlayer()
        {
            // Replaces the data objects with fresh ones through Init; the name, gender and IDs in
            // protoData are kept.
            Init();
        }

        #endregion

        #region Common player info

        public string playerName
        {
            get { return protoData.playerName; }
            set
            {
                lock (protoData)
                {
                    protoData.playerName = value;
                }
            }
        }

        public Gender gender
        {
            // Gender is stored as a byte in the message and cast back to the enum.
            get { return (Gender)protoData.gender; }
            set
            {
                lock (protoData)
                {
                    protoData.gender = (byte)value;
                }
            }
        }

        public bool IsTestPlayer
        {
            // ID 0 marks a test player, and IsRegistered requires an ID above 0, so a negative ID
            // is neither.
            get { return playerID == 0; }
        }

        public string ImmigrantContentLanguage
        {
            // Stored as a setting inside progress, so progress must be loaded before this is read
            // or written.
            get { return progress.GetSetting<string>(ProgressID.EkapeliMaahanmuuttajaContentLanguage, String.Empty); }
            set { progress.SetSetting(ProgressID.EkapeliMaahanmuuttajaContentLanguage, value, DataChangeImportance.Normal); }
        }

        public bool excludedFromAnalysis
        {
            get { return protoData.excludeFromAnalysis; }
            set
            {
                lock (protoData)
                {
                    protoData.excludeFromAnalysis = value;
                }
            }
        }

        /// <summary>
        /// Init creates these, and LoadLocalProgressOverview replaces them with the alerts read
        /// from the overview.
        /// </summary>
        public PlayerAlerts Alerts { get; private set; }
        #endregion //common player info

        #region Some helper methods for player's game log handling

        public bool HasUnSynchedLogs(bool includeSessionLogs)
        {
            // Logs count as unsynced only when a log server is configured, full logging is enabled
            // and sending logs is allowed, and at least one matching file exists.
            if (LaunchConfig.Instance.LogServerSettings == null)
            {
                return false;
            }
            if (!GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                return false;
            }
            if (!GameSettings.SendLogs)
            {
                return false;
            }
            FileInfo[] fileInfoArray = GetLocalLogFiles(includeSessionLogs);
            return (fileInfoArray != null && fileInfoArray.Length > 0);
        }

        public FileInfo[] GetLocalLogFiles(bool includeSessionLogs)
        {
            DirectoryInfo logDir = DataStorage.Instance.GetUnsynchedLogsDir(this.playerID);
            return GetLogFiles(includeSessionLogs, logDir);
        }

        public FileInfo[] GetSynchedLogFiles(bool includeSessionLogs)
        {
            DirectoryInfo logDir = DataStorage.Instance.GetSynchedLogsDir(this.playerID);
            return GetLogFiles(includeSessionLogs, logDir);
        }

        private FileInfo[] GetLogFiles(bool includeSessionLogs, DirectoryInfo logDir)
        {
            // Returns null when the directory is missing, but an empty array when the directory
            // holds no matching files.
            if (logDir != null && logDir.Exists)
            {
                FileInfo[] fileInfoArray = logDir.GetFiles();
                if (includeSessionLogs)
                {
                    return fileInfoArray;
                }

                // Without session logs, only files whose names begin with the Level log type name
                // are kept, and all other files in the folder are left out.
                string levelType = game.Logging.GameLogType.Level.ToString();
                List<FileInfo> levelLogs = new List<FileInfo>();
                if (fileInfoArray != null && fileInfoArray.Length > 0)
                {
                    foreach (FileInfo fileInfo in fileInfoArray)
                    {
                        if (fileInfo.Name.StartsWith(levelType))
                        {
                            levelLogs.Add(fileInfo);
                        }
                    }
                }

                return levelLogs.ToArray();
            }
            return null;
        }

        #endregion //helpers

        #region Separate file parameters

        /// <summary>
        /// Each getter of these file-backed values loads the points file on first use. Each setter
        /// rewrites the whole file when the value changes, so changing one value writes all eight.
        /// </summary>
        public long ServerGraphoPoints
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _serverGraphoPoints;
            }
            set
            {
                if (value != _serverGraphoPoints)
                {
                    EnsureGraphoPointsFileLoaded();
                    _serverGraphoPoints = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public long LocalGraphoPoints
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _localGraphoPoints;
            }
            set
            {
                if (value != _localGraphoPoints)
                {
                    EnsureGraphoPointsFileLoaded();
                    _localGraphoPoints = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private void EnsureGraphoPointsFileLoaded()
        {
            if (localPointsLoaded)
            {
                return;
            }
            FileInfo graphoPointsFile = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);
            // A missing or zero-length file leaves every counter and timestamp at zero.
            if (graphoPointsFile.Exists && graphoPointsFile.Length > 0)
            {
                try
                {
                    // Fields are read by position. Example: "25,20" sets local 25 and server 20
                    // and leaves the timestamps unchanged, while longer lines also fill timestamp
                    // pairs 2-3, 4-5 and 6-7 as ticks.
                    String[] pointsStrings = FileOperations.ReadTextFile(graphoPointsFile).Split(',');
                    _localGraphoPoints = long.Parse(pointsStrings[0]);
                    _serverGraphoPoints = long.Parse(pointsStrings[1]);
                    if (pointsStrings.Length > 2)
                    {
                        _CurrentKnownServerDataTimeStamp = new DateTime(long.Parse(pointsStrings[2]));
                        _LoadedServerDataTimeStamp = new DateTime(long.Parse(pointsStrings[3]));
                    }
                    if (pointsStrings.Length > 4)
                    {
                        _LatestDownloadedMinilog = new DateTime(long.Parse(pointsStrings[4]));
                        _LatestMinilogOnServer = new DateTime(long.Parse(pointsStrings[5]));
                    }
                    if (pointsStrings.Length > 6)
                    {
                        _LatestDownloadedLog = new DateTime(long.Parse(pointsStrings[6]));
                        _LatestLogOnServer = new DateTime(long.Parse(pointsStrings[7]));
                    }
                }
                catch (Exception e)
                {
                    // A parse failure resets all values to zero and removes the file, so the next
                    // save starts a fresh file.
                    Debug.LogError(e);
                    //File corrupted... delete it
                    InitGameSpecificPlayerData();
                    graphoPointsFile.Delete();
                }
            }
            else
            {
                InitGameSpecificPlayerData();
            }
            // Set even after a failure, so a broken file is not read again.
            localPointsLoaded = true;
        }

        /// <summary>
        /// Zero ticks is used as the not-yet-known value for every timestamp.
        /// </summary>
        private void InitGameSpecificPlayerData()
        {
            _localGraphoPoints = 0;
            _serverGraphoPoints = 0;
            _CurrentKnownServerDataTimeStamp = new DateTime(0);
            _LoadedServerDataTimeStamp = new DateTime(0);
            _LatestDownloadedMinilog = new DateTime(0);
            _LatestMinilogOnServer = new DateTime(0);
            _LatestDownloadedLog = new DateTime(0);
            _LatestLogOnServer = new DateTime(0);
        }

        private void SaveGraphoPointsFile()
        {
            // Test players and read-only players never write this file; their changes stay in
            // memory only.
            if (IsTestPlayer || readOnly)
            {
                return;
            }
            FileInfo graphoPointsFile = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);
            try
            {
                // Values are written in the same order that EnsureGraphoPointsFileLoaded reads
                // them by index.
                FileOperations.WriteTextFile(graphoPointsFile,
                    _localGraphoPoints + "," + _serverGraphoPoints + ","
                    + _CurrentKnownServerDataTimeStamp.Ticks + ","
                    + _LoadedServerDataTimeStamp.Ticks + ","
                    + _LatestDownloadedMinilog.Ticks + ","
                    + _LatestMinilogOnServer.Ticks + ","
                    + _LatestDownloadedLog.Ticks + ","
                    + _LatestLogOnServer.Ticks
                );
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public DateTime CurrentKnownServerDataTimeStamp
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _CurrentKnownServerDataTimeStamp;
            }
            set
            {
                if (value != _CurrentKnownServerDataTimeStamp)
                {
                    EnsureGraphoPointsFileLoaded();
                    _CurrentKnownServerDataTimeStamp = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public DateTime LoadedServerDataTimeStamp
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _LoadedServerDataTimeStamp;
            }
            set
            {
                if (value != _LoadedServerDataTimeStamp)
                {
                    EnsureGraphoPointsFileLoaded();
                    _LoadedServerDataTimeStamp = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public DateTime createdTimeStamp
        {
            // Unlike the other timestamps, the creation time is stored as ticks in protoData, so
            // it travels with Serialize.
            get { return new DateTime(protoData.created); }
            set
            {
                lock (protoData)
                {
                    protoData.created = value.Ticks;
                }
            }
        }

        public DateTime LatestMinilogOnServer
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _LatestMinilogOnServer;
            }
            set
            {
                if (value != _LatestMinilogOnServer)
                {
                    EnsureGraphoPointsFileLoaded();
                    _LatestMinilogOnServer = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public DateTime LatestDownloadedMinilog
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _LatestDownloadedMinilog;
            }
            set
            {
                if (value != _LatestDownloadedMinilog)
                {
                    EnsureGraphoPointsFileLoaded();
                    _LatestDownloadedMinilog = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public DateTime LatestLogOnServer
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _LatestLogOnServer;
            }
            set
            {
                if (value != _LatestLogOnServer)
                {
                    EnsureGraphoPointsFileLoaded();
                    _LatestLogOnServer = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public DateTime LatestDownloadedLog
        {
            get
            {
                EnsureGraphoPointsFileLoaded();
                return _LatestDownloadedLog;
            }
            set
            {
                if (value != _LatestDownloadedLog)
                {
                    EnsureGraphoPointsFileLoaded();
                    _LatestDownloadedLog = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public String ResearchCode
        {
            // The research code is stored in the message's additionalText field.
            get { return protoData.additionalText; }
            set
            {
                lock (protoData)
                {
                    protoData.additionalText = value;
                }
            }
        }

        #endregion //Separate file parameters

        #region PlayerProgress

        private PlayerProgress _progressData;

        public PlayerProgress progress
        {
            get { return _progressData; }
            // The old object is unsubscribed and the new one is given this player's ID and
            // subscribed, so only the current progress object adds points.
            private set
            {
                if (_progressData != null)
                {
                    _progressData.ProgressChangeEvent -= ProgressChanged;
                }
                _progressData = value;
                if (_progressData != null)
                {
                    _progressData.PlayerID = playerID;
                    _progressData.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        #endregion //Player Progress

        #region AnalysisData

        private AnalysisData _analysisData;

        public AnalysisData analysisData
        {
            get { return _analysisData; }
            private set
            {
                if (_analysisData != null)
                {
                    _analysisData.ProgressChangeEvent -= ProgressChanged;
                }
                _analysisData = value;
                if (_analysisData != null)
                {
                    _analysisData.PlayerID = playerID;
                    _analysisData.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        #endregion //Analysis Data

        #region MiniLogs

        private MiniLogs miniLogs;

        /// <summary>
        /// Created on first access when no MiniLogs object has been set.
        /// </summary>
        public MiniLogs MiniLogs
        {
            get
            {
                if (miniLogs == null)
                {
                    miniLogs = new MiniLogs(playerID);
                }
                return miniLogs;
            }
            private set { miniLogs = value; }
        }

        public PlayedLevels playedLevels
        {
            // Reads through progress, so progress must be loaded.
            get { return progress.playedLevels; }
        }

        #endregion //MiniLogs

        #region Avatar Data

        private PlayerAvatarSettings _avatarSettings;
        public PlayerAvatarSettings avatarSettings
        {
            get { return _avatarSettings; }
            set
            {
                if (_avatarSettings != null)
                {
                    _avatarSettings.ProgressChangeEvent -= ProgressChanged;
                }
                _avatarSettings = value;
                if (_avatarSettings != null)
                {
                    _avatarSettings.PlayerID = playerID;
                    _avatarSettings.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        private AvatarColors _avatarColors;
        /// <summary>
        /// A new AvatarColors is built from progress in Init and each time LoadLocalPlayerProgress
        /// runs.
        /// </summary>
        public AvatarColors avatarColors
        {
            get { return _avatarColors; }
        }

        #endregion //Avatar Data

        #region Progress Overview (replace thumbnail)

        private ProgressOverview _progressOverview;

        public ProgressOverview progressOverview
        {
            get { return _progressOverview; }
        }

        /// <summary>
        /// Once the lookup has run, the cached result is returned, even when no image was found.
        /// </summary>
        private Texture2D thumbnail;
        private bool thumbnailFileLoaded = false;

        //No other way to check if the thumbnail needs to be changed
        public bool ThumbnailNeedsUpdating
        {
            get
            {
                // The key stores LocalGraphoPoints as it was when the thumbnail was last saved. A
                // missing key reads as "-1", and an unparsable value becomes 0. Example: stored 40
                // and current points 41 means the thumbnail needs updating.
                String thumbPointsKey = GetThumbnailKey();
                String thumbPointsStr = PlayerPrefs.GetString(thumbPointsKey, "-1");
                long thumbPoints;
                long.TryParse(thumbPointsStr, out thumbPoints);
                bool thumbnailMissing = (thumbPoints != LocalGraphoPoints);
                if (!thumbnailMissing)
                {
                    //PlayerPref says ok... but what about the file...
                    Texture2D pic = Thumbnail; //this triggers loading if it is not already loaded
                    // When the points match but no image is found anywhere, the key is removed and
                    // the thumbnail is reported as missing.
                    if (pic == null)
                    {
                        //PlayerPref lied (file missing)
                        PlayerPrefs.DeleteKey(thumbPointsKey);
                        thumbnailMissing = true;
                    }
                }
                return thumbnailMissing;
            }
        }

        private String GetThumbnailKey()
        {
            return "thumbpoints_" + playerID;
        }

        public Texture2D Thumbnail
        {
            get
            {
                if (!thumbnailFileLoaded)
                {
                    // Set before the lookup, so the setter calls below do not start another
                    // lookup, and a lookup that fails is not tried again.
                    thumbnailFileLoaded = true;
                    //First check if thumbnail is found from file and use that
                    try
                    {
                        // Three sources are tried in order: the PNG file, then the overview
                        // picture, then the older picture data in progress. An image found in
                        // either of the last two is passed to the setter, which writes it to the
                        // file.
                        FileInfo graphoPointsFile = GetThumbnailFile();
                        byte[] imageData = File.ReadAllBytes(graphoPointsFile.FullName);
                        // A 2x2 placeholder; LoadImage resizes the texture to match the image
                        // data.
                        Texture2D pic = new Texture2D(2, 2);
                        if (pic.LoadImage(imageData))
                        {
                            thumbnail = pic;
                        }
                    }
                    catch (System.IO.IsolatedStorage.IsolatedStorageException)
                    {
                        //"Operation not permitted" error can be ignored - it means file does not exist
                    }
                    catch (FileNotFoundException)
                    {
                        //No need to do anything if file can't be loaded - thumbnail will be updated
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    //If not found, check progressOverview
                    if (thumbnail == null)
                    {
                        //First initialize empty progressOverview if none has been done
                        LoadLocalProgressOverview();
                        // LoadLocalProgressOverview builds a new overview and replaces Alerts,
                        // even if an overview was already loaded.
                        if (progressOverview.picture != null)
                        {
                            Thumbnail = progressOverview.picture;
                        }
                    }
                    //If still not anywhere... add legacy support from PlayerProg
                    if (thumbnail == null)
                    {
                        if (_progressData == null)
                        {
                            LoadLocalPlayerProgress();
                        }
                        byte[] picData = progress.GetOldPictureData();
                        if (picData != null)
                        {
                            Texture2D pic = new Texture2D(2, 2);
                            if (pic.LoadImage(picData))
                            {
                                Thumbnail = pic;
                            }
                        }
                    }
                }
                return thumbnail;
            }

            set
            {
                // A non-null image is written as PNG, removed from the progress settings without
                // triggering a server save, cleared from the overview and recorded against the
                // current points in PlayerPrefs. A null image deletes the file.
                thumbnail = value;
                FileInfo graphoPointsFile = GetThumbnailFile();
                if (value != null)
                {
                    FileOperations.WriteBinaryFileRaw(graphoPointsFile, value.EncodeToPNG());
                    if (progress != null)
                    {
                        progress.RemoveSetting(ProgressID.playerPicture, DataChangeImportance.DoesNotTriggerSaveToServer);
                    }
                    if (progressOverview != null)
                    {
                        progressOverview.picture = null;
                    }
                    //Save info on thumbnail data (counts on "thumbnails" being generated based on "the playerpoints on device" count)
                    PlayerPrefs.SetString(GetThumbnailKey(), LocalGraphoPoints + "");
                }
                else
                {
                    graphoPointsFile.Delete();
                }
            }
        }

        public bool IsRegistered
        {
            // Only IDs above 0 count as registered; 0 is the test player.
            get { return playerID > 0; }
        }

        #endregion //Thumbnail

        #region Serializable

        private const string AVATAR_THUMBNAIL_FILE = "thumbnail.png";

        public const int VERSION = 1;
        public const int MIN_NAME_LENGTH = 3;
        public const int MAX_NAME_LENGTH = 64;

        private void Init()
        {
            // progress is created before the avatar colors because AvatarColors is built from it.
            // The property setters subscribe ProgressChanged to each data object.
            progress = new PlayerProgress(playerID);
            analysisData = AnalysisData.LoadFromFile(playerID);
            avatarSettings = new PlayerAvatarSettings(playerID, gender);
            MiniLogs = new MiniLogs(playerID);
            _avatarColors = new AvatarColors(progress);
            Alerts = new PlayerAlerts();
        }

        private void ProgressChanged(DataChangeImportance importance)
        {
            // Normal changes add 1 point, Important changes add 10 and any other importance adds
            // none. Each addition rewrites the points file through LocalGraphoPoints.
            if (importance == DataChangeImportance.Normal)
            {
                ChangeGraphoPointsCount(1);
                return;
            }

            if (importance == DataChangeImportance.Important)
            {
                ChangeGraphoPointsCount(10);
                return;
            }
        }

        private FileInfo GetThumbnailFile()
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, AVATAR_THUMBNAIL_FILE);
        }

        public void LoadLocalData()
        {
            // The loads run before UpdateProgressOverview because it reads progress, analysis data
            // and the overview.
            LoadLocalPlayerProgress();
            LoadLocalAnalysisData();
            LoadLocalAvatarSettings();
            LoadLocalProgressOverview();
            UpdateProgressOverview();
        }

        public void LoadLocalProgressOverview()
        {
            _progressOverview = new ProgressOverview();
            // A test player gets an empty overview, and Alerts are rebuilt from that empty
            // overview.
            if (!IsTestPlayer)
            {
                _progressOverview.LoadFromDisk(playerID);
            }
            Alerts = PlayerAlerts.DeserializeFrom(_progressOverview);
        }

        public void LoadLocalAnalysisData()
        {
            analysisData = AnalysisData.LoadFromFile(playerID);
            // MiniLogs is recreated together with the analysis data, for the current ID.
            MiniLogs = new MiniLogs(playerID);
        }

        public void LoadLocalPlayerProgress()
        {
            progress = PlayerProgress.LoadFromFile(playerID);
            LoadAvatarColors();
        }

        public void LoadAvatarColors()
        {
            _avatarColors = new AvatarColors(progress);
        }

        public void ChangeGraphoPointsCount(int deltaPoints)
        {
            // Loads the file if needed, adds the change and saves. Example: 5 points plus a delta
            // of 10 writes 15.
            LocalGraphoPoints += deltaPoints;
        }

        public void LoadLocalAvatarSettings()
        {
            try
            {
                // A loaded object replaces the current one. When nothing loads, defaults are
                // created and saved only if no settings exist yet; otherwise the existing ones are
                // kept. An exception always falls back to saved defaults.
                PlayerAvatarSettings newAvatarSettings = PlayerAvatarSettings.LoadFromFile(playerID);
                if (newAvatarSettings != null)
                {
                    avatarSettings = newAvatarSettings;
                }
                else
                {
                    if (avatarSettings == null)
                    {
                        Debug.LogWarning("Unable to load player (" + playerName + " - " + playerID + ") avatar settings from server/file (usually a player created in another game). Using default values.");
                        avatarSettings = new PlayerAvatarSettings(playerID, gender);
                        avatarSettings.SaveToDisk(avatarSettings.Serialize());
                    }
                    else
                    {
                        Debug.LogWarning("Unable to reload player (" + playerName + " - " + playerID + ") avatar settings from server/file. Using existing values.");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Failed to load avatar settings, using default values");
                avatarSettings = new PlayerAvatarSettings(playerID, gender);
                avatarSettings.SaveToDisk(avatarSettings.Serialize());
            }
        }

        public byte[] Serialize()
        {
            lock (protoData)
            {
                return ProtoSerializer.SerializeProtoObject<ProtoPlayer>(protoData);
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Null or empty input throws. The message replaces protoData as a whole, and an empty
            // name becomes "<UNKNOWN>".
            if (bytes == null || bytes.Length <= 0)
            {
                throw new System.Exception("Trying to deserialize empty data");
            }
            ProtoPlayer newMessage = ProtoSerializer.DeserializeProtoObject<ProtoPlayer>(bytes);
            lock (newMessage)
            {
                this.protoData = newMessage;
                if (string.IsNullOrEmpty(newMessage.playerName))
                {
                    newMessage.playerName = "<UNKNOWN>";
                }
            }
        }

        /// <summary>
        /// The first pattern removes listed punctuation such as '#' and '+', the second removes
        /// whatever AvailableChars.AvailableCharsRegex matches, and the third collapses each run of
        /// whitespace into one space. Example: "Ann#  Lee " becomes "Ann Lee" once the third pass
        /// and Trim have run, provided the second pass leaves those letters.
        /// </summary>
        internal static string CleanPlayerName(string name)
        {
            //trim + remove unrecognized punctuation (don't remove vital control characters)
            var cleanedName = Regex.Replace(name,
                                @"([<>\[\]/{}\\\^~`*:;\|$£€#¥+?])",
                                string.Empty, RegexOptions.Singleline);
            //remove non-grapho chars + remove non-standard whitespaces ("\u2000"-"\u206F") and other invalid characters 
            cleanedName = Regex.Replace(cleanedName, AvailableChars.AvailableCharsRegex, string.Empty, RegexOptions.Singleline);
            // trim extra spaces
            cleanedName = Regex.Replace(cleanedName, @"\s+", " ", RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
            return cleanedName.Trim();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.Player;
        }

        #endregion //Serializable
        #region Logic and game operation functions

        public bool HasUnsynchedGameData()
        {
            // More local than server points means changes that have not been sent, but this counts
            // only when a game server is configured; mini logs are checked either way.
            if (LaunchConfig.Instance.GameServerSettings != null) //No gameserver... then no chance to sync
            {
                if (LocalGraphoPoints > ServerGraphoPoints)
                {
                    return true;
                }
            }
            if (HasUnSynchedMiniLogs())
            {
                return true;
            }
            return false;
        }

        private bool HasUnSynchedMiniLogs()
        {
            if (!GameSettings.CheckLoggingLevel(LoggingLevel.MiniLogs))
            {
                return false;
            }
            if (!GameSettings.SendLogs)
            {
                return false;
            }
            HashSet<FileInfo> unSynched = new HashSet<FileInfo>();
            // Fills the set with the mini log files not yet synced; any entry counts as unsynced
            // data.
            MiniLogs.GetUnsynchedMiniLogFiles(unSynched);
            return unSynched.Count > 0;
        }

        public void ChangePlayerID(long oldPlayerID, long newPlayerID, string oldResearchCode = null, string newResearchCode = null)
        {
            // Moves the player's folder to the new ID, rewrites the ID stored inside known files,
            // saves the player under the new ID and updates player groups.
            DirectoryInfo oldDir = DataStorage.Instance.GetPlayerDir(oldPlayerID);
            DirectoryInfo newDir = DataStorage.Instance.GetPlayerDir(newPlayerID);

            if (oldDir.Exists)
            {
                if (!newDir.Exists)
                {
                    // The folder is moved only when the target does not exist yet; otherwise the
                    // old folder stays and the existing new folder is processed.
                    oldDir.MoveTo(newDir.FullName); // <- rename and move

                    // Refresh updates the cached Exists state after the move.
                    oldDir.Refresh();//this is needed so the exists works after moving
                    newDir.Refresh();
                }

                //copy serialized info
                DirectoryInfo[] dirs = newDir.GetDirectories();
                if (dirs != null && dirs.Length > 0)
                {
                    foreach (DirectoryInfo dir in dirs)
                    {
                        int gameID;
                        // Only subfolders with numeric names are handled as game folders.
                        if (!Int32.TryParse(dir.Name, out gameID))
                        {
                            Debug.Log(dir.FullName + " is not a proper player game folder");
                            continue;
                        }

                        DirectoryInfo[] gameDirs = dir.GetDirectories();
                        foreach (DirectoryInfo gameDir in gameDirs)
                        {
                            try
                            {
                                // Only unsynced log files have their IDs rewritten; the other
                                // known folders are left as they are, and unknown ones are logged.
                                switch (gameDir.Name)
                                {
                                    case "logs_synched":
                                        break;
                                    case "logs_unsynched":
                                        FileInfo[] logs = gameDir.GetFiles();
                                        if (logs != null && logs.Length > 0)
                                        {
                                            foreach (FileInfo logFile in logs)
                                            {
                                                game.Logging.GameLog.ChangePlayerID(logFile, oldPlayerID, newPlayerID, oldResearchCode, newResearchCode);
                                            }
                                        }
                                        break;
                                    case "minilogs":
                                        break;
                                    case "minilogs_synched":
                                        break;
                                    default:
                                        Debug.LogError("Unhandled player game directory " + gameDir.FullName); //For debugging
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Error processing player game dir " + gameDir.FullName);
                                Debug.LogException(e);
                            }
                        }

                        FileInfo[] files = dir.GetFiles();

                        foreach (FileInfo file in files)
                        {
                            try
                            {
                                // Analysis, avatar and progress files are reloaded, given the new
                                // ID and written back; analysis data uses NoBackup, and the other
                                // two use the default flags.
                                switch (file.Name)
                                {
                                    case "analysisdata":
                                        AnalysisData analysisData = AnalysisData.LoadFromFile(file);
                                        analysisData.PlayerID = newPlayerID;
                                        FileOperations.WriteBinaryFileAuto(analysisData.Serialize(), file, FileFlags.NoBackup);
                                        break;
                                    case "avatarsettings.proto":
                                        PlayerAvatarSettings avatar = PlayerAvatarSettings.LoadFromFile(file);
                                        avatar.PlayerID = newPlayerID;
                                        FileOperations.WriteBinaryFileAuto(avatar.Serialize(), file, FileOperations.DefaultFileFlags);
                                        break;
                                    case "playerprogress.proto":
                                        PlayerProgress progress = PlayerProgress.LoadFromFile(file);
                                        progress.PlayerID = newPlayerID;
                                        if (progress.playedLevels != null)
                                        {
                                            progress.playedLevels.PlayerID = newPlayerID;
                                        }
                                        FileOperations.WriteBinaryFileAuto(progress.Serialize(), file, FileOperations.DefaultFileFlags);
                                        break;
                                    case "overview.proto":
                                        break;
                                    case GRAPHOPOINTS_FILE:
                                        break;
                                    case AVATAR_THUMBNAIL_FILE:
                                        break;
                                    case "minilogscursor":
                                        break;
                                    default:
                                        Debug.LogError("Unhandled player game file " + file.FullName); //For debugging
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Error processing player game file " + file.FullName);
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }

            MiniLogs.PlayerID = newPlayerID;
            // Example: moving from local ID -3 gives localPlayerID -3, while moving from ID 17
            // gives 0.
            localPlayerID = oldPlayerID < 0 ? oldPlayerID : 0; //local points need to be kept, or if this the original... set as local
            // The playerID setter passes the new ID to the loaded data objects before the player
            // is saved.
            playerID = newPlayerID;
            PlayerHandler.SavePlayerToDisk(this); //Re-save this player (changed id and path)

            // After saving under the new name, the player file named for the old ID is deleted
            // from the new folder.
            FileInfo oldFile = new FileInfo(System.IO.Path.Combine(newDir.FullName, PlayerHandler.GetPlayerFileName(oldPlayerID)));
            if (oldFile.Exists)
            {
                oldFile.Delete();
                oldFile.Refresh();
            }

            UpdatePlayerIDInGroups(oldPlayerID, newPlayerID);
        }
        private static void UpdatePlayerIDInGroups(long oldID, long newID)
        {
            DirectoryInfo groupsDir = DataStorage.Instance.GetPlayerGroupsDir();
            if (groupsDir.Exists)
            {
                // Each group file is given the chance to replace the old ID, and then the current
                // user's player group is reset.
                FileInfo[] protoFiles = groupsDir.GetFiles("*.proto");
                if (protoFiles != null && protoFiles.Length > 0)
                {
                    foreach (FileInfo protoFile in protoFiles)
                    {
                        PlayerGroup.FixPlayerID(protoFile, oldID, newID);
                    }
                }
            }

            UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();
        }

        public void SaveLocalData()
        {
            // Saves each data object that is loaded and skips any that are null; the points file
            // and overview are not written here.
            if (progress != null)
            {
                this.progress.SaveToDisk(progress.Serialize());
            }
            if (analysisData != null)
            {
                this.analysisData.SaveToDisk(analysisData.Serialize());
            }
            if (avatarSettings != null)
            {
                this.avatarSettings.SaveToDisk(avatarSettings.Serialize());
            }
        }
        #endregion //Logic and game operation functions
    }
}
