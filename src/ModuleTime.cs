/*
 * Keeps a single timer that measures active and paused time for the current scene. It hooks into
 * the game's scene-start, scene-end and pause events. Starting a scene resets both stopwatches and
 * runs one of them. Ending a scene stops both and adds the active milliseconds to the player's
 * session times and analysis data. CreateInstance must run once Game.Instance exists, because the
 * constructor subscribes to it and at once starts timing the scene that is already loaded.
 */
using System;
using System.Diagnostics;
using QuateVia;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class ModuleTime
{
    public static ModuleTime instance { get; private set; }

    /// <summary>
    /// Unix milliseconds taken from the local clock (DateTime.Now) when the scene started; it is
    /// used only for the log line.
    /// </summary>
    public long currentModuleStartTime
    {
        get;
        private set;
    }

    public TimeSpan elapsedModuleTime
    {
        get { return moduleWatch.Elapsed; }
    }

    public TimeSpan elapsedPauseTime
    {
        get { return pauseWatch.Elapsed; }
    }

    private Stopwatch moduleWatch = new Stopwatch();
    private Stopwatch pauseWatch = new Stopwatch();
    /// <summary>
    /// Records at scene start whether a player was present. If none was, FlushModuleTime skips the
    /// whole scene.
    /// </summary>
    private bool hasPlayer;
    private QuateVia.player.Player currentPlayer;
    private string currentModule;

    /// <summary>
    /// Calling this more than once is harmless: the first instance is kept and subscribes to the
    /// events only once.
    /// </summary>
    public static void CreateInstance()
    {
        if (instance == null)
        {
            instance = new ModuleTime();
        }
    }
    
    private ModuleTime()
    {
        Game.Instance.SceneStartedEvent +=StartModule;
        Game.Instance.SceneEndedEvent += EndModule;
        Game.Instance.PauseEvent += Pause;
        StartModule(Application.loadedLevelName);
    }

    public void StartModule(string module)
    {
        currentModule = module;
        currentModuleStartTime = System.DateTime.Now.UnixTimeStampMilliSeconds();
        Debug.Log(string.Format("Start {0} at {1}", module, currentModuleStartTime));

        // A null scene name leaves the scene with no player, so its time is never credited.
        if (module == null) currentPlayer = null;
        else currentPlayer = PlayerHandler.CurrentPlayer;
        hasPlayer = (currentPlayer != null);

        pauseWatch.Reset();
        moduleWatch.Reset();

        // If the game is already paused when a scene starts, the time counts as pause time until
        // the pause ends.
        if (Game.Paused)
        {
            pauseWatch.Start();
        } else {
            moduleWatch.Start();
        }
    }

    public void EndModule()
    {
        moduleWatch.Stop();
        pauseWatch.Stop();
        
        FlushModuleTime();
        currentPlayer = null;
    }

    private void FlushModuleTime()
    {
        // Adds the active time to the session totals and to per-scene analysis, and only if a
        // player was present at start and some time was measured.
        if (!hasPlayer) return;

        if (elapsedModuleTime.Ticks > 0)
        {
            if (currentPlayer != null)
            {
                // Fractions are cut off, so 1234.9 ms is recorded as 1234.
                long ms = (long) moduleWatch.Elapsed.TotalMilliseconds;
                if (Game.IsDebugBuild)
                {
                    ErrorLog.LogInfo(string.Format("Module time for player {0} in module {1} is {2:0.000} -> {3}",
                                               currentPlayer.playerID, currentModule, elapsedModuleTime.TotalSeconds,
                                               ms));
                }

                // Level play time grows only while a trial-game module exists. Session play time
                // and per-scene time grow in either case.
                var currentGame = GameModule.FindModule<BaseTrialGame>();
                if (currentGame != null)
                {
                    PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime(ms);
                }

                PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime(ms);
                currentPlayer.AnalysisData.IncreaseModuleTime(currentModule, ms);

                if (Game.IsDebugBuild)
                {
                    ErrorLog.LogInfo("Session play time: " +
                                     ValtaNix.TimeUnits.MSToMinSecStr(
                                         PlayerHandler.CurrentPlayerSessionTimes.sessionTotalPlayTimeMS));
                    ErrorLog.LogInfo("Total play time: " + currentPlayer.AnalysisData.TotalGameTimeSeconds);
                }
            }
            else
            {
                Debug.LogWarning("Current player is null!");
            }
        }
    }

    private void Pause(bool value, bool appPaused)
    {
        if (value)
        {
            moduleWatch.Stop();
            pauseWatch.Start();
        }
        else
        {
            // pauseWatch is reset only when a scene starts, so this checks the total pause time in
            // the scene. For example, two 6-minute pauses in one scene add up to 12 minutes, and
            // the second resume resets the session times.
            if (pauseWatch.Elapsed.TotalMinutes > 10)
            {
                PlayerHandler.CurrentPlayerSessionTimes.Reset();
            }

            pauseWatch.Stop();
            moduleWatch.Start();
        }
    }
}
