/*
 * Records a play session or a level as an in-memory list of timestamped events, then writes it as
 * indented JSON inside a zip in the player's unsynced logs folder. A stack of event types follows
 * the expected order: scene start and end in Session logs, and level start, trial start, trial
 * end, trial finished and level end in Level logs. A wrong order is logged as an exception and
 * resets the stack, but the event is still recorded. Each trial is one Trial event in the
 * top-level list, and its own list collects every event logged between StartTrial and
 * TrialFinished. Static helpers reread a saved log and rewrite its player ID or research code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;
using QuateVia.compression;
using QuateVia.files;

namespace QuateVia.game.Logging
{
    /// <summary>
    /// Created only through StartLog, since both constructors are private.
    /// </summary>
    public class GameLog
    {
        /// <summary>
        /// Key names that ToJSON and EventToJSON write for the event array and for each event's
        /// type and timestamp.
        /// </summary>
        public const string EVENTS_STR = "events";
        public const string EVENT_TYPE_STR = "eventType";
        public const string TIMESTAMP_STR = "timeStamp";
        public const string FAKED = "faked";
        public const string PAUSE_CAUSE = "cause";

        /// <summary>
        /// Written as logVersion at the root of every serialized log.
        /// </summary>
        private const int LOG_VERSION = 13;

        public const char ITEM_CONCAT_CHAR = '|';

        /// <summary>
        /// Selects which transition rules CheckExpectedEventType applies and forms the start of the
        /// file name; StartLevel overwrites it with Level.
        /// </summary>
        private GameLogType logType;

        /// <summary>
        /// Top-level events in logging order; events logged inside a trial live in that
        /// GameLogTrial's own list instead.
        /// </summary>
        public List<GameLogEvent> events = new List<GameLogEvent>();

        /// <summary>
        /// UTC Unix time in milliseconds at construction; used as the file name suffix and as the
        /// root date field.
        /// </summary>
        private long startTime;

        /// <summary>
        /// The trial now receiving trial events; non-null from StartTrial until TrialFinished, and
        /// InTrial depends on it.
        /// </summary>
        private GameLogTrial currentTrial;

        private long userID;
        private GameID gameID;
        // Persistent Player ID
        public long playerID { get; set; }
        /// <summary>
        /// When non-empty, it replaces the player ID as the server identifier; it is written to the
        /// root whenever it is not null.
        /// </summary>
        private string researchCode;

        /// <summary>
        /// Holds the open scene, level and trial state; ConfirmExpectedEventType compares against
        /// its top and GetStackState reads it.
        /// </summary>
        private Stack<GameLogEventType> eventStack = new Stack<GameLogEventType>();

        private GameLog() {}

        private GameLog(GameLogType logType, GameID gameID, long userID, long playerID, string researchCode)
        {
            this.logType = logType;
            this.userID = userID;
            this.gameID = gameID;
            this.playerID = playerID;
            this.researchCode = researchCode;

            startTime = DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }

        /// <summary>
        /// Returns a new log; nothing reaches disk until EndLog or SaveLocally is called.
        /// </summary>
        public static GameLog StartLog(GameLogType logType, GameID gameID, long userID, long playerID,
            string researchCode)
        {
            return new GameLog(logType, gameID, userID, playerID, researchCode);
        }

        public void EndLog()
        {
            // The log stays usable afterwards, so later events and saves overwrite the same file
            // as long as logType and startTime are unchanged.
            SaveLocally(false);
        }

        public void SaveLocally(bool temporarySave)
        {
            // The whole log is serialized on every call, so each save replaces the file with the
            // full current content.
            var json = ToJSON();
            var file = GetLogFile();

            var logSave = new LogSaveParams(json, file);
            SaveLog(logSave);
        }

        /// <summary>
        /// Pairs a JSON tree with its target file so that SaveLocally and ChangePlayerID share
        /// SaveLog.
        /// </summary>
        class LogSaveParams
        {
            public JSONObject json;
            public FileInfo file;

            public LogSaveParams(JSONObject json, FileInfo file)
            {
                this.json = json;
                this.file = file;
            }
        }

        static void SaveLog(LogSaveParams logSave)
        {
            // The true argument requests the indented form of the JSON.
            var jsonString = logSave.json.ToString(true);

            // The zip entry takes the archive's name with .log in place of .zip, so Level_1234.zip
            // holds Level_1234.log, which is the name DeserializeToJSON looks for.
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(logSave.file.FullName) + ".log";
            ZipFileCreator.CreateZip(logSave.file, jsonString, fileNameWithoutExtension);

            if (Game.IsDebugBuild)
            {
                Debug.Log("Log saved to " + logSave.file.FullName);
            }
        }

        /// <summary>
        /// Resolves to the player's unsynced logs directory plus GetLogFileName() and .zip.
        /// </summary>
        private FileInfo GetLogFile()
        {
            var dir = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
            var file = new FileInfo(Path.Combine(dir.FullName, GetLogFileName() + ".zip"));
            return file;
        }

        public String GetLogFileName()
        {
            // A Level log started at 1234 ms is named Level_1234; because StartLevel changes
            // logType, the name differs before and after that call.
            return logType.ToString() + "_" + startTime;
        }


        /// <summary>
        /// In a Session log, SceneStart requires an empty stack and pushes SceneStart.
        /// </summary>
        public void StartScene(string sceneName)
        {
            var sceneStart = new GameLogEvent(GameLogEventType.SceneStart,
                new LogEventParameter("scene", sceneName));
            LogEvent(sceneStart);
        }

        /// <summary>
        /// Pairs with StartScene: in a Session log it requires SceneStart on top and pops it.
        /// </summary>
        public void EndScene()
        {
            LogEvent(GameLogEventType.SceneEnd);
        }

        /// <summary>
        /// Logs one LevelStart event carrying the level name, template, module and feedback
        /// settings, plus each analysis field that is non-empty or differs from its None, Default
        /// or Undefined value.
        /// </summary>
        public void StartLevel(GameLevel level)
        {
            // Set before logging, so CheckExpectedEventType applies the Level rules, under which
            // LevelStart needs an empty stack.
            logType = GameLogType.Level;
            var levelParams = new List<LogEventParameter>
            {
                new LogEventParameter("levelName", level.FullName)
            };
            if (String.IsNullOrEmpty(level.templateName))
            {
                // An empty template only produces an error message; the template parameter is
                // still added below.
                Debug.LogError("HOW THE HELL IS THE TEMPLATE NULL?");
            }

            levelParams.Add(new LogEventParameter("template", level.templateName));
            levelParams.Add(new LogEventParameter("module", level.moduleSettings.gameModule.ToString()));
            // The feedback options come from the module settings, with ForceCorrect, ShowCorrect
            // and true passed as the defaults.
            TrialWrongFeedback wrongFeedback =
                level.moduleSettings.GetModuleParam(
                    BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                    TrialWrongFeedback.ForceCorrect);
            TrialCorrectFeedback correctFeedback =
                level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack,
                    TrialCorrectFeedback.ShowCorrect);

            bool repeatSoundAfterWrong =
                level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong,
                    true);
            levelParams.Add(new LogEventParameter("trialWrongFeedback", wrongFeedback.ToString()));
            levelParams.Add(new LogEventParameter("trialCorrectFeedback", correctFeedback.ToString()));
            levelParams.Add(new LogEventParameter("repeatSoundAfterWrong", repeatSoundAfterWrong.ToString()));

            if (level.analysisSettings.levelIntention != LevelIntention.None)
            {
                levelParams.Add(
                    new LogEventParameter("levelIntention", level.analysisSettings.levelIntention.ToString()));
            }

            if (!String.IsNullOrEmpty(level.settings.analysisSettings.analysisType))
            {
                levelParams.Add(new LogEventParameter("analysisType", level.analysisSettings.analysisType));
            }

            if (level.analysisSettings.analysisMethod != AnalysisMethod.Default)
            {
                levelParams.Add(
                    new LogEventParameter("analysisMethod", level.analysisSettings.analysisMethod.ToString()));
            }

            if (level.analysisSettings.contentType != ContentType.Undefined)
            {
                levelParams.Add(
                    new LogEventParameter("contentType", level.analysisSettings.contentType.ToString()));
            }

            var levelStart = new GameLogEvent(GameLogEventType.LevelStart, levelParams);

            LogEvent(levelStart);
        }

        /// <summary>
        /// Scans the logged events for the first event of a specific type and adds a new parameter at the end of it.
        /// Can be used to add eg. total analysis-run statistics to the result, or comments set at the end of level.
        /// 
        /// Passing the timestamp of an event can be used to find a specific event.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="levelParameter">Level parameter.</param>
        /// <param name="timeStamp">Time stamp.</param>
        public bool AddParameterToExistingEvent(GameLogEventType eventType, LogEventParameter levelParameter,
            long timeStamp = -1)
        {
            // Only the top-level list is searched, so events inside a trial are never matched.
            // With timeStamp <= 0 the first event of the type wins, otherwise the first one with
            // that exact timestamp; false means nothing matched.
            for (int i = 0; i < events.Count; i++)
            {
                GameLogEvent logEvent = events[i];
                if (logEvent.eventType == eventType)
                {
                    if (timeStamp > 0 && logEvent.timeStamp != timeStamp)
                    {
                        continue;
                    }

                    // Appended in place, so the parameter appears in the next ToJSON.
                    logEvent.parameters.Add(levelParameter);
                    return true;
                }
            }

            return false;
        }

        public void EndLevel(List<LogEventParameter> resultParams)
        {
            // Only Level logs can end a level; otherwise it throws before anything is logged.
            if (this.logType != GameLogType.Level)
            {
                throw new InvalidOperationException("Log type not Level");
            }

            // Closes a trial left open: with TrialStart on top, a Canceled TrialEnd leaves
            // TrialEnd on top, so the next check also logs TrialFinished and clears currentTrial.
            if (GetStackState() == GameLogEventType.TrialStart)
            {
                EndTrial(TrialResult.Canceled);
            }

            if (GetStackState() == GameLogEventType.TrialEnd)
            {
                TrialFinished();
            }

            // LevelEnd pops LevelStart, requires an empty stack, then pushes LevelEnd, after which
            // the Level rules accept only Quit.
            LogEvent(GameLogEventType.LevelEnd, resultParams);
        }

        /// <summary>
        /// Each overload builds an event stamped with the current time and passes it to
        /// LogEvent(GameLogEvent).
        /// </summary>
        public void LogEvent(GameLogEventType eventType, IList<LogEventParameter> parameters)
        {
            var logEvent = new GameLogEvent(eventType, parameters);
            LogEvent(logEvent);
        }

        public void LogEvent(GameLogEventType eventType, LogEventParameter singleParam)
        {
            var logEvent = new GameLogEvent(eventType, singleParam);
            LogEvent(logEvent);
        }

        public void LogEvent(GameLogEventType eventType)
        {
            var logEvent = new GameLogEvent(eventType);
            LogEvent(logEvent);
        }

        /// <summary>
        /// Each listed type checks the stack top through ConfirmExpectedEventType, then pushes or
        /// pops. Types not listed, such as Trial or TrialSelection, pass unchecked, as do all types
        /// in other log kinds.
        /// </summary>
        private void CheckExpectedEventType(GameLogEventType eventType)
        {
            try
            {
                if (logType == GameLogType.Session)
                {
                    // Session rules: SceneStart and Quit need an empty stack and push; SceneEnd
                    // pops SceneStart; LevelStart needs SceneStart on top but pushes nothing.
                    switch (eventType)
                    {
                        case GameLogEventType.SceneStart:
                            ConfirmExpectedEventType(GameLogEventType.SceneStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.SceneStart);
                            break;

                        case GameLogEventType.SceneEnd:
                            ConfirmExpectedEventType(GameLogEventType.SceneEnd, GameLogEventType.SceneStart);
                            eventStack.Pop();
                            break;
                        case GameLogEventType.Quit:
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.Quit);
                            break;
                        case GameLogEventType.LevelStart:
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.SceneStart);
                            break;
                    }
                }
                else if (logType == GameLogType.Level)
                {
                    // Level rules as a trace of the stack: LevelStart gives [LevelStart],
                    // TrialStart [LevelStart, TrialStart], TrialEnd [LevelStart, TrialEnd],
                    // TrialFinished [LevelStart], LevelEnd [LevelEnd], Quit [].
                    switch (eventType)
                    {
                        case GameLogEventType.LevelStart:
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelStart);
                            break;
                        case GameLogEventType.LevelEnd:
                            ConfirmExpectedEventType(GameLogEventType.LevelEnd, GameLogEventType.LevelStart);
                            eventStack.Pop();
                            // After LevelStart is popped the stack must be empty, so anything
                            // still below it is reported.
                            ConfirmExpectedEventType(GameLogEventType.None, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelEnd);
                            break;
                        case GameLogEventType.TrialStart:
                            ConfirmExpectedEventType(GameLogEventType.TrialStart, GameLogEventType.LevelStart);
                            eventStack.Push(GameLogEventType.TrialStart);
                            break;

                        case GameLogEventType.TrialEnd:

                            ConfirmExpectedEventType(GameLogEventType.TrialEnd, GameLogEventType.TrialStart);
                            eventStack.Pop();
                            // TrialEnd replaces TrialStart so that TrialFinished and EndLevel can
                            // tell an ended trial from an open one.
                            eventStack.Push(GameLogEventType.TrialEnd);
                            break;
                        case GameLogEventType.TrialFinished:

                            ConfirmExpectedEventType(GameLogEventType.TrialFinished, GameLogEventType.TrialEnd);
                            eventStack.Pop();
                            break;
                        case GameLogEventType.Quit:
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.LevelEnd);
                            eventStack.Pop();
                            break;
                        default: break;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // A wrong order is reported but not rethrown, so the caller still records the
                // event; the stack has already been cleared, and the push after the failed check
                // is skipped.
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// An empty stack counts as None. On a mismatch the whole stack is cleared before throwing,
        /// so later checks restart from None; TrialStart on an empty stack, for example, throws
        /// expecting LevelStart but got None.
        /// </summary>
        private void ConfirmExpectedEventType(GameLogEventType current, GameLogEventType expected)
        {
            GameLogEventType currentChecked = GameLogEventType.None;
            if (eventStack.Count > 0)
            {
                currentChecked = eventStack.Peek();
            }

            if (currentChecked != expected)
            {
                eventStack.Clear();
                throw new InvalidOperationException(
                    string.Format("Invalid log state, expecting {0} but got {1} when calling {2} in log type {3}",
                        expected, currentChecked, current, this.logType));
            }
        }

        public void LogEvent(GameLogEvent logEvent)
        {
            // The check runs first but never blocks the add, so every event passed here ends up in
            // the top-level list.
            CheckExpectedEventType(logEvent.eventType);


            events.Add(logEvent);
        }

        /// <summary>
        /// Only Level logs can start a trial. The GameLogTrial goes into the top-level list first
        /// and then becomes currentTrial, so InTrial is already true when TrialStart is logged into
        /// the trial's own list and checked against the stack.
        /// </summary>
        public void StartTrial()
        {
            if (logType != GameLogType.Level)
            {
                throw new InvalidOperationException("Log type is not Level");
            }

            var trial = new GameLogTrial();

            // Trial log event is the base event for all trial specific events 
            LogEvent(trial);

            currentTrial = trial;
            LogTrialEvent(GameLogEventType.TrialStart);
        }

        public void LogTrialValues(Trial trial, List<TrialItem> items)
        {
            // Unlike LogTrialEvent, these trial methods throw on misuse instead of logging an
            // error.
            if (!InTrial())
            {
                throw new InvalidOperationException("Not in trial");
            }

            if (trial == null)
            {
                throw new ArgumentException("No trial");
            }

            currentTrial.LogTrialValues(trial, items);
        }

        public void LogTrialParameters(IList<LogEventParameter> parameters)
        {
            if (!InTrial())
            {
                throw new InvalidOperationException("Not in trial");
            }

            // Null or empty lists are rejected, so every call adds at least one parameter to the
            // current trial.
            if (parameters == null || parameters.Count <= 0)
            {
                throw new ArgumentException("No parameters");
            }

            currentTrial.AddParameters(parameters);
        }

        public bool InTrial()
        {
            // False in Session logs even when a trial object exists.
            return logType == GameLogType.Level && currentTrial != null;
        }

        /// <summary>
        /// Parameter key for the chosen item's logging name in TrialSelection events.
        /// </summary>
        public const string TRIAL_SELECTION = "selection";

        public void ItemSelected(string itemLoggingName, bool correct)
        {
            // Produces two parameters: selection with the item name, and correct as True or False
            // from bool.ToString.
            var logEvent = new GameLogEvent(GameLogEventType.TrialSelection,
                new LogEventParameter[] { new LogEventParameter(TRIAL_SELECTION, itemLoggingName), new LogEventParameter("correct", correct.ToString()) });
            LogTrialEvent(logEvent);
        }

        /// <summary>
        /// Both overloads build an event stamped with the current time and route it through
        /// LogTrialEvent(GameLogEvent).
        /// </summary>
        public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters)
        {
            var logEvent = new GameLogEvent(eventType, parameters);
            LogTrialEvent(logEvent);
        }

        public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters)
        {
            var logEvent = new GameLogEvent(eventType, parameters);
            LogTrialEvent(logEvent);
        }

        public void LogTrialEvent(GameLogEvent logEvent)
        {
            // Outside a trial the event is dropped with an error naming the active scene, and it
            // never reaches the stack check.
            if (!InTrial())
            {
                Debug.LogError(string.Format("Trying to log trial event {0} while not in trial! Scene: {1}",
                    logEvent.eventType, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
                return;
            }

            // Goes into the trial's own list rather than the top-level one, and is added before
            // the check, so it is kept even when the order is wrong.
            currentTrial.trialEvents.Add(logEvent);
            CheckExpectedEventType(logEvent.eventType);
        }

        public void EndTrial(TrialResult trialResult)
        {
            // The result is stored as its enum name; afterwards the stack holds TrialEnd in place
            // of TrialStart.
            LogTrialEvent(GameLogEventType.TrialEnd,
                new LogEventParameter("trialResult", trialResult.ToString()));
        }

        public void TrialFinished()
        {
            // After currentTrial is cleared, trial events are dropped until the next StartTrial;
            // the closed trial stays in the top-level list.
            LogTrialEvent(GameLogEventType.TrialFinished);
            this.currentTrial = null;
        }

        /// <summary>
        /// Each event becomes eventType, then timeStamp as a string, then one field per parameter
        /// in list order. A GameLogTrial also gets trialItems and trialEvents, the latter produced
        /// by recursing into this method.
        /// </summary>
        private static JSONObject EventToJSON(GameLogEvent logEvent)
        {
            var myEvent = new JSONObject(JSONObject.Type.ARRAY);

            myEvent.AddField(EVENT_TYPE_STR, logEvent.eventType.ToString());
            myEvent.AddField(TIMESTAMP_STR, logEvent.timeStamp.ToString());

            if (logEvent.parameters != null && logEvent.parameters.Count > 0)
            {
                // Log custom parameters in addition to event type and timestamp
                foreach (var param in logEvent.parameters)
                {
                    myEvent.AddField(param.key, param.value);
                }
            }

            if (logEvent is GameLogTrial)
            {
                var trial = (GameLogTrial) logEvent;
                if (trial.trialLogItems != null && trial.trialLogItems.Count > 0)
                {
                    var trialItems = new JSONObject(JSONObject.Type.ARRAY);
                    for (int i = 0; i < trial.trialLogItems.Count; i++)
                    {
                        var item = trial.trialLogItems[i];
                        trialItems.Add(GetJSONItem(item));
                    }

                    myEvent.AddField("trialItems", trialItems);
                }

                if (trial.trialEvents != null && trial.trialEvents.Count > 0)
                {
                    var trialEvents = new JSONObject(JSONObject.Type.ARRAY);
                    for (int i = 0; i < trial.trialEvents.Count; i++)
                    {
                        var e = trial.trialEvents[i];
                        trialEvents.Add(EventToJSON(e));
                    }

                    myEvent.AddField("trialEvents", trialEvents);
                }
            }

            return myEvent;
        }

        private static JSONObject GetJSONItem(GameLogTrial.TrialLogItem item)
        {
            // name is always written, text and image only when non-null, and target only when
            // true, so an absent key means null or false.
            var jsonItem = new JSONObject(JSONObject.Type.OBJECT);
            jsonItem.AddField("name", item.name);
            if (item.text != null)
            {
                jsonItem.AddField("text", item.text);
            }

            if (item.image != null)
            {
                jsonItem.AddField("image", item.image);
            }

            if (item.target)
            {
                jsonItem.AddField("target", true);
            }

            return jsonItem;
        }

        public string GetPlayerLogServerIdentifier()
        {
            // A non-empty research code wins; otherwise the player ID is returned as a decimal
            // string.
            if (this.researchCode != null && this.researchCode.Length > 0)
            {
                return this.researchCode;
            }

            return this.playerID.ToString();
        }

        public JSONObject ToJSON()
        {
            // Root fields come first, then events with one entry per top-level event. IDs and the
            // start time are written as strings, and logType as its integer value.
            var logRoot = new JSONObject(JSONObject.Type.OBJECT);
            logRoot.AddField("logVersion", GameLog.LOG_VERSION);
            logRoot.AddField("logType", (int) logType);
            logRoot.AddField("date", startTime.ToString(CultureInfo.InvariantCulture));
            logRoot.AddField("gameID", this.gameID.ToString());
            logRoot.AddField("versionCode", VersionInfo.Instance.versionCode);

            logRoot.AddField("user", this.userID.ToString());
            logRoot.AddField("player", this.playerID.ToString());

            // Written whenever not null, so an empty research code still appears.
            if (researchCode != null)
            {
                logRoot.AddField("researchCode", this.researchCode);
            }

            // Device details are attached only to Session logs.
            if (logType == GameLogType.Session)
            {
                var systemInfo = new JSONObject(JSONObject.Type.OBJECT);
                LogFields(systemInfo, GetSystemInfo());
                logRoot.AddField("System Info", systemInfo);
            }

            var eventArray = new JSONObject(JSONObject.Type.ARRAY);
            // The array is attached before it is filled; the loop adds to that same object.
            logRoot.AddField(EVENTS_STR, eventArray);

            for (int i = 0; i < this.events.Count; i++)
            {
                var logEvent = this.events[i];
                var jsonEvent = EventToJSON(logEvent);
                eventArray.Add(jsonEvent);
            }

            return logRoot;
        }

        private void LogFields(JSONObject logRoot, IList<LogEventParameter> fields)
        {
            // Copies each key and value pair as a field of the given object.
            for (int i = 0; i < fields.Count; i++)
            {
                logRoot.AddField(fields[i].key, fields[i].value);
            }
        }

        public static LogEventParameter[] GetSystemInfo()
        {
            // keys and values are parallel arrays matched by index, so an entry added to one must
            // go at the same position in the other.
            string[] keys =
            {
                "devicePlatform",
                "buildPlatform",
                "deviceModel",
                "OS",
                "OS RAM",
                "CPU",
                "GPU",
                "GPU RAM"
            };

            string[] values =
            {
                Application.platform.ToString(),
                VersionInfo.Instance.platform.ToString(),
                SystemInfo.deviceModel,
                SystemInfo.operatingSystem,
                SystemInfo.systemMemorySize.ToString(),
                SystemInfo.processorType,
                SystemInfo.graphicsDeviceName,
                SystemInfo.graphicsMemorySize.ToString()
            };

            LogEventParameter[] logfields = new LogEventParameter[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                logfields[i] = new LogEventParameter(keys[i], values[i]);
            }

            return logfields;
        }

        public GameLogEventType GetStackState()
        {
            // Returns None when the stack is empty.
            if (eventStack.Count <= 0) return GameLogEventType.None;

            return eventStack.Peek();
        }

        public static void ChangePlayerID(FileInfo logFile, long oldPlayerID, long newPlayerID,
                                           string oldResearchCode, string newResearchCode)
        {
            // A missing or empty file is left alone; otherwise the file is written again only when
            // a field was updated.
            if (!logFile.Exists || logFile.Length <= 0)
            {
                return;
            }


            var logJson = DeserializeToJSON(logFile);

            var changed = false;
            // Zero means no new player ID. The stored player string is parsed and replaced only
            // when it equals oldPlayerID: with old 5 and new 9, a stored 5 becomes 9 and a stored
            // 7 stays.
            if (newPlayerID != 0)
            {
                var playerJson = logJson.GetField("player");
                var logPlayer = long.Parse(playerJson.str);
                if (logPlayer == oldPlayerID)
                {
                    playerJson.str = newPlayerID.ToString();
                    changed = true;
                }
            }

            if (newResearchCode != null)
            {
                // Hack to fix missing research code if logged while course has not loaded it's value
                if (oldResearchCode == null)
                {
                    logJson.AddField("researchCode", newResearchCode);
                }
                else
                {
                    // The stored code is replaced only when it matches oldResearchCode.
                    var resCodeJson = logJson.GetField("researchCode");
                    if (resCodeJson.str == oldResearchCode)
                    {
                        resCodeJson.str = newResearchCode;
                    }
                }

                // Set whenever a new research code is given, even if the stored value did not
                // match, so the file is rewritten anyway.
                changed = true;
            }

            if (changed)
            {
                // The old file is deleted and the FileInfo refreshed before SaveLog writes the new
                // zip at the same path.
                logFile.Delete();
                logFile.Refresh();

                var saveParams = new LogSaveParams(logJson, logFile);
                SaveLog(saveParams);
            }
        }

        public static JSONObject DeserializeToJSON(FileInfo logFile)
        {
            string json = null;

            // Accepts the zip form written by SaveLog, reading the entry named after the archive
            // with .log, or a plain .log file read as UTF-8. Extensions match case-insensitively,
            // and any other extension throws.
            if (".zip".Equals(logFile.Extension, StringComparison.InvariantCultureIgnoreCase))
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(logFile.FullName) + ".log";
                json = ZipFileExtractor.ReadZipAsString(logFile, fileNameWithoutExtension);
            }
            else if (".log".Equals(logFile.Extension, StringComparison.InvariantCultureIgnoreCase))
            {
                using (var sr = new StreamReader(logFile.OpenRead(), System.Text.Encoding.UTF8))
                {
                    json = sr.ReadToEnd();
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid file extension, " + logFile.FullName);
            }


            var logJson = new JSONObject(json, false);

            return logJson;
        }
    }
}
