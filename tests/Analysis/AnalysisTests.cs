using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.UnitTest;
using QuateVia.ValtaNix.serialization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class AnalysisTests
    {
        // What the trial game and the game handler call at a trial's and a level's end (BaseTrialGame.cs:2795-2796,
        // GameHandler.cs:126); those members are internal to the game.
        static void Increase(AnalysisData data, string method, int ms)
        {
            // The call is found by name at run time, so renaming the method or changing its int
            // parameter breaks here rather than at compile time.
            typeof(AnalysisData).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(data, new object[] { ms });
        }

        static string Names(List<ProtoKnowledgeData> knowledge)
        {
            // Joined names let one string assertion check the order.
            return string.Join(" ", knowledge.Select(k => k.itemName));
        }

        // The player's analysis data changes through trials, levels and modules, is saved as the game saves player
        // data, and reads back; the letter knowledge of the trials orders the items and their distractors.
        [Fact]
        public void AnalysisDataOfThePlayerIsSavedAndReadBack()
        {
            using (var run = new GameRun(SceneName.PlayerSelector, choosePlayer: true))
            {
                // Three letter trials (LetterAdaptation.cs:660): "a" answered right, "a" mistaken for "o", "o" right.
                LetterKnowledge.addItemKnowledge("a", "a", new List<string> { "o", "e" });
                LetterKnowledge.addItemKnowledge("a", "o", new List<string> { "o", "e" });
                LetterKnowledge.addItemKnowledge("o", "o", new List<string> { "a" });
                // Least known first: "e" only as a distractor, "a" right once in two, "o" right and once taken for "a"; "i" unseen.
                Assert.Equal("e a o", Names(LetterKnowledge.getKnowledgeOrderedItems(new[] { "i", "o", "a", "e" })));
                Assert.Equal(0.625f, LetterKnowledge.getKnowledgeOrderedItems(new[] { "a" })[0].knowledgePercent);
                // "o" was once chosen for "a" and "e" never was, so "o" is the hard distractor and
                // "e" the easy one.
                Assert.Equal("o e", Names(LetterKnowledge.getKnowledgeOrderedDistractors("a")));
                Assert.Equal("o", Names(LetterKnowledge.getHardDistractors("a", 1)));
                Assert.Equal("e", Names(LetterKnowledge.getEasyDistractors("a", 1)));

                AnalysisData data = run.player.analysisData;
                // The two hours count as 3600000 ms, and with the next 1000 ms the total is
                // 3601000.
                data.IncreaseModuleTime("MapLevelSelector", 2 * 3600000L); // one module visit counts at most an hour
                data.IncreaseModuleTime("MapLevelSelector", 1000L);
                // Zero time adds no entry for the module.
                data.IncreaseModuleTime("ClassicGame", 0L);
                Increase(data, "IncreaseTrialTime", 1500);
                Increase(data, "IncreaseTrialSelectableTime", 1200);
                Increase(data, "IncreaseLevelTime", 4000);
                data.AddDimensionAdaptationState(new DateTime(2026, 1, 2), 5000L, new short[] { 2, 1 });
                // Saving the player's data writes the analysis data too; everything below is read
                // back from the file.
                PlayerDataSaver.Instance.SaveToDisk();

                AnalysisData read = AnalysisData.LoadFromFile(run.player.playerID);
                Assert.Equal(3601000L, (long)read.ModuleTimes["MapLevelSelector"]);
                Assert.False(read.ModuleTimes.ContainsKey("ClassicGame"));
                // The total game time is the sum of the module times, 3601000 ms here.
                Assert.Equal(3601000L, read.TotalGameTimeMS);
                Assert.Equal(4000L, read.TotalLevelTimeMS);
                Assert.Equal(new short[] { 2, 1 }, read.DimensionAdaptationStates.Single().dimensions);
                // Trial times have no property on the read data, so they are checked in its
                // serialized form.
                ProtoAnalysisData saved = ProtoSerializer.DeserializeProtoObject<ProtoAnalysisData>(read.Serialize());
                Assert.Equal(1500L, saved.totalTrialTime);
                Assert.Equal(1200L, saved.totalTrialSelectableTime);
                ProtoItemDistractorKnowledge a = saved.itemDistractorKnowledge["a"];
                // "a" was a target twice and right once, a distractor in the one "o" trial, and
                // never wrongly chosen there.
                Assert.Equal(new[] { 2, 1, 1, 0 }, new[] { a.timesAppearedAsTarget, a.timesCorrectAsTarget, a.timesAppearedAsDistractorInAllTrials, a.timesWronglySelectedAsDistractor });
                // The one mistake counts both on the target's distractor "o" and on "o" as a
                // wrongly selected distractor.
                Assert.Equal(1, a.distractorData["o"].timesWronglySelected);
                Assert.Equal(1, saved.itemDistractorKnowledge["o"].timesWronglySelectedAsDistractor);
            }
        }
    
        // What the trial game records at a level's end (BaseTrialGame.ProcessLevelEnding): the result, and a try that passed or not.
        static void Play(PlayedLevels played, GameLevel level, short correct, short wrong, bool passed)
        {
            played.LevelPlayed(level.FullName, correct, wrong, DateTime.UtcNow.UnixTimeStampMilliSeconds());
            played.AddTimes(level.FullName, 1, passed ? 1 : 0);
        }

        // Played levels give the next level of a stream, the best result and the stars: 3 with no wrong answers, 2 with at
        // least 85 % right, else 1 for a passed level; an assessment level has one star.
        [Fact]
        public void PlayedLevelsGiveTheNextLevelAndStars()
        {
            using (var run = new GameRun(SceneName.PlayerSelector, choosePlayer: true))
            {
                GameLevels.CreateInstance();
                GameLevelStream stream = GameLevels.Instance.GetStreamsCopy()[0];
                GameLevel level = stream.streamLevels[0];
                level.analysisSettings.levelIntention = LevelIntention.LEVEL;
                PlayedLevels played = run.player.playedLevels;
                // With nothing played the stream starts at its first level.
                Assert.Equal(0, played.NextLevelIndex(stream));

                Play(played, level, 5, 5, true);
                Assert.True(played.IsPassed(level));
                Assert.Equal(1, played.NextLevelIndex(stream));
                Assert.Equal(new[] { 1, 3 }, Stars(played.GetLevelStars(level)));
                Play(played, level, 9, 2, true);
                Assert.Equal(new[] { 2, 3 }, Stars(played.GetLevelStars(level)));
                Play(played, level, 10, 0, true);
                Play(played, level, 4, 6, false);
                // The best result keeps the 10 right, although a worse try followed.
                Assert.Equal(10, played.GetBestResult(level.FullName).correct);
                // A later failed try does not lower the stars.
                Assert.Equal(new[] { 3, 3 }, Stars(played.GetLevelStars(level)));
                // All four tries count, the failed one included.
                Assert.Equal(4, played.GetTimesTried(level.FullName));
                // The stream is not passed while its other levels are unplayed.
                Assert.False(played.IsStreamPassed(stream));

                foreach (GameLevel other in stream.streamLevels.Skip(1))
                {
                    Play(played, other, 3, 0, true);
                }
                Assert.True(played.IsStreamPassed(stream));
                // With every level passed the next index is one past the last.
                Assert.Equal(stream.streamLevels.Count, played.NextLevelIndex(stream));
                // A copy, so changing its intention leaves the played level as it is; an
                // assessment gets 1 of 1 star whatever its results.
                GameLevel assessment = level.DeepCopy();
                assessment.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                Assert.Equal(new[] { 1, 1 }, Stars(played.GetLevelStars(assessment)));

                // The played levels are saved with the player's progress and read back.
                PlayedLevels read = new PlayedLevels(run.player.playerID);
                // The played levels make a full round trip through the serialized bytes.
                read.Deserialize(ProtoSerializer.DeserializeProtoObject<ProtoPlayedLevels>(ProtoSerializer.SerializeProtoObject(played.Serialize())));
                Assert.Equal(new[] { 3, 3 }, Stars(read.GetLevelStars(level)));
                Assert.Equal(4, read.GetTimesTried(level.FullName));
                Assert.True(read.IsStreamPassed(stream));
            }
        }

        static int[] Stars(LevelStars stars)
        {
            return new[] { stars.stars, stars.maxStars };
        }

        static void WriteLog(GameRun run, string file, object log)
        {
            // Files are written encrypted, as the game writes them, so they are read back like the
            // game's own.
            FileOperations.WriteBinaryFileAuto(ProtoSerializer.SerializeProtoObject(log), DataStorage.Instance.GetPlayerGameFile(run.player.playerID, file), FileFlags.Aes);
        }

        // A level's mini-log records its trials as MiniLogger's hooks on the trial game call it (MiniLog.cs:113-126) and is saved
        // at the level's end; the player's mini-logs are read with the old archives converted and the downloaded (synched) ones.
        [Fact]
        public void MiniLogsOfALevelAreSavedAndFound()
        {
            using (var run = new GameRun(SceneName.PlayerSelector, choosePlayer: true))
            {
                GameLevels.CreateInstance();
                GameLevel level = GameLevels.Instance.GetStreamsCopy()[0].streamLevels[0];
                FakeLevelHelper fakes = new FakeLevelHelper();
                MiniLog log = new MiniLog();
                // The start time becomes the saved file's name, 1700000000000.minilog.
                log.StartLog(level, 1700000000000L);
                Trial missed = fakes.CreateFakeTrial();
                log.StartTrial(missed, missed.Items);
                log.PlayerSelectedAnswer(missed.Items[2].loggingName, TrialResult.Wrong, TrialResult.Undetermined);
                log.PlayerSelectedAnswer(missed.Items[0].loggingName, TrialResult.Wrong, TrialResult.Wrong); // after a wrong one: not logged
                log.TrialFinished(TrialResult.Wrong, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(0.5));
                Trial right = fakes.CreateFakeTrial();
                log.StartTrial(right, right.Items);
                log.PlayerSelectedAnswer(right.Items[0].loggingName, TrialResult.CorrectOnFirst, TrialResult.Undetermined);
                log.TrialFinished(TrialResult.CorrectOnFirst, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1.5), TimeSpan.Zero);
                log.EndLevel();

                ProtoMiniLogArchive archive = new ProtoMiniLogArchive(run.player.playerID);
                archive.miniLogs.Add(new ProtoMiniLog { startDate = 1600000000000L, levelName = "old" });
                WriteLog(run, "minilogs/old.mla", archive);
                WriteLog(run, "minilogs_synched/1650000000000.minilog", new ProtoMiniLog { startDate = 1650000000000L, levelName = "downloaded" });

                MiniLogs logs = new MiniLogs(run.player.playerID);
                // The order follows the start dates 1600000000000, 1650000000000 and
                // 1700000000000.
                Assert.Equal(new[] { "old", "downloaded", level.FullName }, logs.miniLogs.Select(l => l.levelName));
                ProtoMiniLog saved = logs.miniLogs[2];
                // Only the first answer of a trial is kept; the target is the first item.
                Assert.Equal(new[] { missed.Items[2].loggingName, right.Items[0].loggingName }, saved.trials.Select(t => t.answer));
                Assert.Equal(new[] { false, true }, saved.trials.Select(t => t.answerWasCorrect));
                Assert.Equal(missed.Items[0].loggingName, saved.trials[0].target);
                // Times are stored as seconds.
                Assert.Equal(new[] { 3f, 2f, 0.5f }, new[] { saved.trials[0].trialTime, saved.trials[0].trialSelectableTime, saved.trials[0].pauseTime });

                var unsynched = new HashSet<FileInfo>();
                var synched = new HashSet<FileInfo>();
                logs.GetUnsynchedMiniLogFiles(unsynched);
                logs.GetSynchedMiniLogFiles(synched);
                // Sorted because a HashSet has no order; the old archive's log becomes
                // 1600000000000.minilog.
                Assert.Equal(new[] { "1600000000000.minilog", "1700000000000.minilog" }, unsynched.Select(f => f.Name).OrderBy(n => n));
                Assert.Equal("1650000000000.minilog", synched.Single().Name);
            }
        }

        // Each module's open time goes to the player's analysis data when the module ends, pauses left out; the module open
        // at quit ends with the game, before the player's data is saved.
        [Fact]
        public void ModuleTimeLeavesOutPausesAndCountsTheModuleLeftAtQuit()
        {
            using (var run = new GameRun(SceneName.PlayerSelector, choosePlayer: true))
            {
                run.Switch(SceneName.MapLevelSelector);
                // About 100 ms of unpaused time; 499 as the upper bound shows the 500 ms pause
                // left out.
                Thread.Sleep(50);
                Game.SetPaused(true, PauseCause.MENU);
                Thread.Sleep(500);
                Game.SetPaused(false, PauseCause.MENU);
                Thread.Sleep(50);
                run.Switch(SceneName.Stickerbook);
                long map = (long)run.player.analysisData.ModuleTimes["MapLevelSelector"];
                Assert.InRange(map, 100L, 499L);

                Thread.Sleep(50);
                Application.Quit();
                // One frame lets quitting end the open module and save the data.
                PlayerLoop.RunFrame();
                AnalysisData saved = AnalysisData.LoadFromFile(run.player.playerID);
                // The earlier module's time is not counted again.
                Assert.Equal(map, (long)saved.ModuleTimes["MapLevelSelector"]);
                Assert.InRange((long)saved.ModuleTimes["Stickerbook"], 50L, 499L);
            }
        }
}
}
