/*
 * Keeps two logs for the game. The session log runs while a player is selected and records scene
 * starts and ends, pauses and level starts. The level log runs from a level's start to its result
 * and records trial and item events. SubscribeEvents wires scene, quit, pause, level-start and
 * player-change events to the methods here, and LevelStarted then binds the running trial game's
 * events to the new level log. Every level-log method checks the field for null, so level calls
 * made outside a level are dropped. A level is only logged while a session log exists, and
 * quitting ends the level log before the session log.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections.Generic;

using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.user;
using QuateVia.adaptation;

namespace QuateVia.game.Logging {
    /// <summary>
    /// Singleton reached through instance; the constructor is public too, so CreateInstance only
    /// guards the static property.
    /// </summary>
    public class GameLogger {
        public static GameLogger instance { get; private set; }

        /// <summary>
        /// Creates the singleton instance if it does not exist yet.
        /// </summary>
        public static void CreateInstance() {
            if (instance == null) {
                instance = new GameLogger();
            }
        }

        /// <summary>
        /// Open while a player is selected: created lazily by StartScene or StartSession and set to
        /// null by QuitSession.
        /// </summary>
        private GameLog sessionLog;
        /// <summary>
        /// Set by LevelStarted only when a session exists and cleared by LevelEnded or QuitSession;
        /// null means no level is being logged.
        /// </summary>
        private GameLog levelLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameLogger"/> class.
        /// </summary>
        public GameLogger() {
        }

        /// <summary>
        /// Subscribes GameLogger to viable events.
        /// </summary>
        public void SubscribeEvents() {
            if (Game.IsDebugBuild) {
                Debug.Log("*LOGGER* Subscribing GameLogger events");
            }

            Game.Instance.SceneStartedEvent += StartScene;
            Game.Instance.SceneEndedEvent += EndScene;

            Game.Instance.QuitEvent += QuitGame;
            Game.Instance.PauseEvent += PauseGame;

            GameHandler.Instance.LevelStartEvent += LevelStarted;

            PlayerHandler.PlayerChangedEvent += PlayerChanged;

            // The active scene is already loaded when subscribing, so its start is logged here
            // instead of waiting for the next SceneStartedEvent; nothing is logged until a player
            // is selected.
            StartScene(SceneManager.GetActiveScene().name);
        }


        public void PlayerChanged() {
            if (PlayerHandler.IsPlayerSelected()) {
                // In the player login scene no session is opened on selection; StartScene opens it
                // when the next scene starts.
                if (Game.Instance.CurrentSceneName != SceneName.Playerlogin && !IsSessionActive()) {
                    // A session opens within the scene the player is chosen in, so its first event is that scene's start.
                    StartScene(SceneManager.GetActiveScene().name);
                }
            } else {
                // Deselecting the player ends any open level and session logs.
                QuitSession();
            }
        }

        public void LevelTimeOut() {
            if (levelLog != null) {
				levelLog.LogEvent(GameLogEventType.LevelTimeOut);
            }
        }

		/// <summary>
		/// Records event in level log.
		/// </summary>
		/// <param name="activeTrial">The current trial.</param>
		/// <param name="activeTrialItems">The Trial items.</param>
		public void TrialActive(Trial activeTrial, List<TrialItem> activeTrialItems) {
			if (levelLog != null) {
				levelLog.LogTrialValues(activeTrial, activeTrialItems);
			}
		}

		/// <summary>
		/// Records event in level log.
		/// </summary>
		public void TrialEnding(TrialResult trialResult) {
			if (levelLog != null) {
				levelLog.EndTrial(trialResult);
			}
		}

		/// <summary>
		/// Records event in level log.
		/// </summary>
		public void TrialTimeOut() {
			if (levelLog != null) {
				levelLog.LogTrialEvent(GameLogEventType.TrialTimeOut);
			}
		}

		/// <summary>
		/// Records event in session log.
		/// </summary>
		public void LevelStarted() {
			// Each level gets its own log, tagged with game, user and player IDs and the player's
			// research code.
			GameLog log = GameLog.StartLog(GameLogType.Level, LaunchConfig.Instance.gameID, 
				UserHandler.Instance.CurrentUser.UserID, PlayerHandler.CurrentPlayer.playerID, PlayerHandler.CurrentPlayer.ResearchCode);

			GameLevel level = GameHandler.Instance.CurrentLevel;
			LevelStarted(log, level, true);
		}

		/// <summary>
		/// Records event in session log.
		/// </summary>
		public void LevelStarted(GameLog levelLog, GameLevel level, bool bindEvents) {
			// Without a session log, the passed level log is neither stored nor started, so level
			// events are dropped until a session exists.
			if (sessionLog != null) {
				this.levelLog = levelLog;

				levelLog.StartLevel(level);

				if (bindEvents) {
					// Expects a BaseTrialGame module to be present; the handlers below stay
					// attached to that module object.
					var gameModule = GameModule.FindModule<BaseTrialGame>();
					gameModule.LevelResultEvent += LevelEnded;
					gameModule.LevelTimeOutEvent += LevelTimeOut;

					var trialBehaviour = gameModule.trialBehaviour;
					trialBehaviour.trialEvents.ItemsClickableEvent += TrialItemsClickable;

					// StartTrial, TrialFinished and ItemSelected are bound to this particular log
					// object, so they still reach it after the field is cleared; the other
					// handlers go through this class's null-checked methods.
					trialBehaviour.trialEvents.TrialStartingEvent += levelLog.StartTrial;
					// The lambdas read activeTrial, activeTrialItems and trialResult when the
					// event fires, not when it is subscribed.
					trialBehaviour.trialEvents.TrialActiveEvent += () => TrialActive(gameModule.activeTrial, trialBehaviour.activeTrialItems);
					trialBehaviour.trialEvents.TrialEndingEvent += () => TrialEnding(gameModule.trialResult);
					trialBehaviour.trialEvents.TrialTimeOutEvent += TrialTimeOut;
					trialBehaviour.trialEvents.TrialFinishedEvent += levelLog.TrialFinished;

					var itemBehaviour = gameModule.itemBehaviour;
					itemBehaviour.itemEvents.TrialSelectedEvent += levelLog.ItemSelected;
				}

				// The level log's file name is written into the session log so the two logs can be
				// matched.
				sessionLog.LogEvent(GameLogEventType.LevelStart, new LogEventParameter("LevelLog", levelLog.GetLogFileName()));
			}
		}

		/// <summary>
		/// Records level result in level log and ends level logging.
		/// </summary>
		public void LevelEnded(LevelResult result, List<LogEventParameter> levelResultParams) {
			if (levelLog != null) {
				// Adds the result to the caller's list, so that list is changed by this call.
				levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, result));
				levelLog.EndLevel(levelResultParams);
				// The log is ended and the field cleared at once, so later null-checked trial
				// calls for this level are ignored.
				levelLog.EndLog();
				levelLog = null;

				// If user has selected 'send logs after every level' in settings - send 'em
				if (GameSettings.SendLogs && GameSettings.useServers && LaunchConfig.Instance.LogServerSettings != null && GameSettings.SendLogsAfterEachLevel) {
					// The upload runs only when all four settings hold; LogsSent only writes a
					// debug message.
					LogServer.Instance.SendPlayerLogs(UserHandler.Instance.CurrentUser, PlayerHandler.CurrentPlayer, false, LogsSent);
				}
			}
		}

		private void LogsSent(GraphoStatusCode result, User user, Player player) {
			if (Game.IsDebugBuild) {
				Debug.Log("*LOGGER* Logs sent for player " + player.playerID);
			}
		}

		/// <summary>
		/// Starts logging according to scene
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		public void StartScene(string sceneName) {
			// Scene starts before a player is selected go unlogged; the first one after selection
			// opens the session.
			if (PlayerHandler.IsPlayerSelected()) {
				if (sessionLog == null) {
					StartSession();
				}

				sessionLog.StartScene(sceneName);
			}
		}

		public GameLog CreateSession(long userID, Player player) {
			return CreateSession(userID, player.playerID, player.ResearchCode);
		}

		/// <summary>
		/// Replaces any current session log without ending it; StartSession is the guarded entry
		/// point.
		/// </summary>
		public GameLog CreateSession(long userID, long playerID, string additionalInfo = "") {
			sessionLog = GameLog.StartLog(GameLogType.Session, LaunchConfig.Instance.gameID,
				userID, playerID, additionalInfo);
			return sessionLog;
		}

		/// <summary>
		/// Ends current scene.
		/// </summary>
		public void EndScene() {
			if (sessionLog != null) {
				sessionLog.EndScene();
				// The session log is saved locally at every scene end, not only when the session
				// is quit.
				sessionLog.SaveLocally(true);
			}
		}

		/// <summary>
		/// Starts the session.
		/// </summary>
		public void StartSession() {
			if (sessionLog == null) {
				CreateSession(UserHandler.Instance.CurrentUser.UserID, PlayerHandler.CurrentPlayer);
			}
		}

		/// <summary>
		/// Tries to close session log before quiting game.
		/// </summary>
		public void QuitGame() {
			// Closes the open scene first. It then gives an unfinished level a Quit result with
			// the AppQuit end type before QuitSession writes the Quit events and ends both logs.
			if (sessionLog != null) {
				sessionLog.EndScene();
			}

			if (levelLog != null) {
				var resultData = new List<LogEventParameter>(2);
				resultData.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, LevelResult.Quit));
				resultData.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.AppQuit));
				levelLog.EndLevel(resultData);
			}

			QuitSession();
		}

		public void QuitSession() {
			// The level log is ended before the session log, and both fields are cleared so a
			// later StartScene opens a new session.
			if (levelLog != null) {
				levelLog.LogEvent(GameLogEventType.Quit);
				levelLog.EndLog();
				levelLog = null;
			}

			if (sessionLog != null) {
				sessionLog.LogEvent(GameLogEventType.Quit);
				sessionLog.EndLog();
				sessionLog = null;
			}
		}

		public void PauseGame(bool pauseStatus, PauseCause cause) {
			// The same cause parameter goes to both logs, so a pause inside a level appears in
			// each.
			LogEventParameter causeParam = new LogEventParameter("cause", cause.ToString());

			if (pauseStatus) {
				if (sessionLog != null) {
					sessionLog.LogEvent(GameLogEventType.PauseStart, causeParam);
				}

				if (levelLog != null) {
					levelLog.LogEvent(GameLogEventType.PauseStart, causeParam);
				}
			} else {
				if (sessionLog != null) {
					sessionLog.LogEvent(GameLogEventType.PauseEnd, causeParam);
				}

				if (levelLog != null) {
					levelLog.LogEvent(GameLogEventType.PauseEnd, causeParam);
				}
			}
		}

		public void LogTrialParameters(params LogEventParameter[] parameters) {
			// The cast selects the IList overload; passing the array unchanged would bind back to
			// this params overload and recurse.
			LogTrialParameters((IList<LogEventParameter>)parameters);
		}

		public void LogTrialParameters(IList<LogEventParameter> parameters) {
			if (levelLog != null) {
				levelLog.LogTrialParameters(parameters);
			}
		}

		public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (levelLog != null) {
				levelLog.LogTrialEvent(eventType, parameters);
			}
		}

		public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters) {
			if (levelLog != null) {
				levelLog.LogTrialEvent(eventType, parameters);
			}
		}

		public void LogLevelEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (levelLog != null) {
				levelLog.LogEvent(eventType, parameters);
			}
		}

		public void LogLevelEvent(GameLogEventType eventType, List<LogEventParameter> parameters) {
			if (levelLog != null) {
				levelLog.LogEvent(eventType, parameters);
			}
		}

		public bool AddLevelEventParameter(GameLogEventType eventType, LogEventParameter eventParam, long timeStamp = -1) {
			if (levelLog != null) {
				levelLog.AddParameterToExistingEvent(eventType, eventParam, timeStamp);
			}

			return false;
		}

		public void LogSessionEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
			if (sessionLog != null) {
				sessionLog.LogEvent(eventType, parameters);
			}
		}

		public void TrialItemsClickable(bool value) {
			if (levelLog != null) {
				// true maps to TrialItemsSelectable and false to TrialItemsUnselectable.
				GameLogEventType eventType = value ? GameLogEventType.TrialItemsSelectable : GameLogEventType.TrialItemsUnselectable;
				levelLog.LogTrialEvent(eventType);
			}
		}

		public bool IsSessionActive() {
			// PlayerChanged uses this to avoid opening a second session.
			return sessionLog != null;
		}
    }
}
