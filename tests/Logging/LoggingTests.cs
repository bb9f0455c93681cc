/*
 * Drives one session through a player choice, a scene switch and two levels, then reads back the
 * zipped logs in the unsynched folder and checks their event sequences. LevelStarted opens a
 * GameLog and hands it to GameLogger; the test then makes the calls a trial game makes, in order.
 * Events flattens each log's event list into one string, trial events nested in brackets, so a
 * single equality checks a whole sequence. LoggedErrors wraps the run, so a logged error, such as
 * one for events out of order, fails the test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.UnitTest;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class LoggingTests
    {
        // Session and level logs follow the game from the player's choice to the quit, in the order GameLog checks
        // (GameLog.cs:249-317); a broken order logs an InvalidOperationException.
        [Fact]
        public void SessionAndLevelLogsFollowTheGameToTheUnsynchedLogs()
        {
            // LoggedErrors is the outer using, so it is disposed after the run and still hears
            // errors logged while the run shuts down.
            using (var errors = new LoggedErrors())
            using (var run = new GameRun(SceneName.PlayerSelector, choosePlayer: true))
            {
                run.Switch(SceneName.ClassicGame);
                GameLevels.CreateInstance();
                // The first level of the first stream serves for both logged levels.
                GameLevel level = GameLevels.Instance.GetStreamsCopy()[0].streamLevels[0];

                // What the trial game's level start, trial, item and level result events call (GameLogger.cs:105-159).
                GameLogger logger = GameLogger.instance;
                GameLog firstLevel = LevelStarted(run, level);
                Trial trial = new FakeLevelHelper().CreateFakeTrial();
                firstLevel.StartTrial();
                logger.TrialActive(trial, trial.Items);
                firstLevel.ItemSelected(trial.Items[0].loggingName, true);
                logger.TrialEnding(TrialResult.CorrectOnFirst);
                firstLevel.TrialFinished();
                // Pausing and resuming through the menu cause is what puts PauseStart and PauseEnd
                // into both the session log and the first level's log.
                Game.SetPaused(true, PauseCause.MENU);
                Game.SetPaused(false, PauseCause.MENU);
                logger.LevelEnded(LevelResult.Passed, new List<LogEventParameter>());

                // The next level is left by quitting the game during its trial.
                Thread.Sleep(2); // log files are named by their start millisecond
                GameLog secondLevel = LevelStarted(run, level);
                secondLevel.StartTrial();
                // Quitting while the second level's trial is open; one frame lets the quit be
                // handled, and the wait lets the files finish writing before they are listed.
                Application.Quit();
                PlayerLoop.RunFrame();
                GameRun.WaitForFileWrites();

                Dictionary<string, JSONObject> logs = run.UnsynchedLogs.GetFiles("*.zip").ToDictionary(f => Path.GetFileNameWithoutExtension(f.Name), GameLog.DeserializeToJSON);
                // Three zips: the session log and one for each level.
                Assert.Equal(3, logs.Count);
                Assert.Equal("SceneStart SceneEnd SceneStart LevelStart PauseStart PauseEnd LevelStart SceneEnd Quit", Events(logs.Single(l => l.Key.StartsWith("Session_")).Value));
                JSONObject first = logs[firstLevel.GetLogFileName()];
                Assert.Equal("LevelStart Trial[TrialStart TrialSelection TrialEnd TrialFinished] PauseStart PauseEnd LevelEnd", Events(first));
                Assert.Equal(level.analysisSettings.levelIntention.ToString(), first.GetField(GameLog.EVENTS_STR).list[0].GetField("levelIntention").str);
                // The quit closes the open trial with TrialEnd and TrialFinished and the level
                // with LevelEnd before Quit, though no trial result or level result was given.
                Assert.Equal("LevelStart Trial[TrialStart TrialEnd TrialFinished] LevelEnd Quit", Events(logs[secondLevel.GetLogFileName()]));
                Assert.Empty(errors);
            }
        }

        static GameLog LevelStarted(GameRun run, GameLevel level)
        {
            // The log is started here and then given to GameLogger, which writes LevelStart into
            // it; the returned log is later matched to its zip by file name.
            GameLog log = GameLog.StartLog(GameLogType.Session, LaunchConfig.Instance.gameID, 0, run.player.playerID, null);
            GameLogger.instance.LevelStarted(log, level, false);
            return log;
        }

        internal static string Events(JSONObject log)
        {
            return string.Join(" ", log.GetField(GameLog.EVENTS_STR).list.Select(e =>
            {
                string type = e.GetField(GameLog.EVENT_TYPE_STR).str;
                JSONObject trialEvents = e.GetField("trialEvents");
                // JSONObject is tested as a bool here: an event with no trialEvents field tests
                // false and is written as its type alone.
                return trialEvents ? type + "[" + string.Join(" ", trialEvents.list.Select(t => t.GetField(GameLog.EVENT_TYPE_STR).str)) + "]" : type;
            }));
        }
    }
}
