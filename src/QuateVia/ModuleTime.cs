using System;
using System.Diagnostics;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.ui;
using QuateVia.connection;
using QuateVia.ValtaNix;

namespace QuateVia
{
	//! Time that a module is open.
	/*/
	 * - Time stops when game is paused
	 */
	public class ModuleTime {

		public static ModuleTime instance { get; private set; }

		bool hasPlayer = false;
		Player currentPlayer;
		string currentModule;

		Stopwatch moduleWatch = new Stopwatch();
		Stopwatch pauseWatch = new Stopwatch();
		Stopwatch latestPauseWatch = new Stopwatch();

		public long currentModuleStartTime { get; private set; }

		/// <summary>
		/// Time elapsed (note: not necessarily real time, stops when game is paused)
		/// </summary>
		public TimeSpan elapsedModuleTime { get { return moduleWatch.Elapsed; } }

		public TimeSpan elapsedPauseTime { get { return pauseWatch.Elapsed; } }

		public TimeSpan latestPauseTime { get { return latestPauseWatch.Elapsed; } }

		public static void CreateInstance() {
			if (instance == null) {
				instance = new ModuleTime();
			}
		}

		/// <summary>
		/// The scene open at creation starts timing at once; later scenes start through
		/// SceneStartedEvent.
		/// </summary>
		private ModuleTime() {
			if(Game.Instance != null) {
				Game.Instance.SceneStartedEvent += StartModule;
				Game.Instance.SceneEndedEvent += EndModule;
				Game.Instance.PauseEvent += PauseListener;
				// The module open at quit ends with the game: Game raises QuitEvent in its OnApplicationQuit, before the
				// PlayerDataSaverEvents added after it save the player data.
				Game.Instance.QuitEvent += EndModule;
			}
			StartModule(SceneManager.GetActiveScene().name);
		}

		public void StartModule(string module) {
			currentModule = module;
			currentModuleStartTime = DateTime.UtcNow.UnixTimeStampMilliSeconds();
			// A null module has no player, so its time is never flushed.
			if (module == null) {
				currentPlayer = null;
			}
			else {
				currentPlayer = PlayerHandler.CurrentPlayer;
			}
			hasPlayer = (currentPlayer != null);
			pauseWatch.Reset();
			moduleWatch.Reset();
			// Starting while paused counts the time as pause time until the pause ends.
			if(Game.Paused) {
				pauseWatch.Start();
			}
			else {
				moduleWatch.Start();
			}

		}

		/// <summary>
		/// Stops the pause and module time measuring and records the
		/// module time to the player's session and analysis data.
		/// </summary>
		public void EndModule() {
			// Runs both on scene end and on quit. A second call flushes nothing, because hasPlayer
			// has been cleared.
			moduleWatch.Stop();
			pauseWatch.Stop();
			FlushModuleTime();
			currentPlayer = null;
			hasPlayer = false;
		}

		void FlushModuleTime() {
			// Nothing is recorded without a player, or when the module time is zero, for example a
			// module that stayed paused throughout.
			if (hasPlayer && elapsedModuleTime.Ticks > 0) {
				if (currentPlayer != null) {
					// Truncated to whole milliseconds: 1234.9 ms becomes 1234.
					long elapsedModuleTimeMs = (long)moduleWatch.Elapsed.TotalMilliseconds;
					if (Game.IsDebugBuild) {
						ErrorLog.LogInfo(string.Format("Module time for player {0} in module {1} is {2:0.000} -> {3}", currentPlayer.playerID, currentModule, elapsedModuleTime.TotalSeconds, elapsedModuleTimeMs));
					}
				    // Only playing trials gbecomes session play times. As user can be sure that he has
				    // played time when he is playing trials
                    if (GameModule.FindModule<BaseTrialGame>() != null)
				    {
				        PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime(elapsedModuleTimeMs);
					}
					PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime(elapsedModuleTimeMs);

				    // Keyed by the scene name given to StartModule.
				    currentPlayer.analysisData.IncreaseModuleTime(currentModule, elapsedModuleTimeMs);
					if (Game.IsDebugBuild) {
						ErrorLog.LogInfo("Session play time: " + PlayerHandler.CurrentPlayerSessionTimes.sessionTotalPlayTimeMS.MSToMinSecStr());
						ErrorLog.LogInfo("Total play time: " + currentPlayer.analysisData.TotalGameTimeSeconds);
					}
				}
				else {
					UnityEngine.Debug.LogWarning("Current player is null!");
				}
			}
		}

		void PauseListener(bool value, PauseCause cause) {
			if (value) {
				moduleWatch.Stop();
				pauseWatch.Start();
				// latestPauseWatch measures only the newest pause, while pauseWatch sums all
				// pauses in the module.
				latestPauseWatch.Reset();
				latestPauseWatch.Start();
			}
			else {
				// If pause is very long, reset session times so that next trial is treated as first trial of the session
				if(latestPauseWatch.Elapsed.TotalMinutes > 15) {
					PlayerHandler.CurrentPlayerSessionTimes.ResetTimes();
				}
				latestPauseWatch.Stop();
				pauseWatch.Stop();
				moduleWatch.Start();
			}
		}

	}//end class
}
