/*
 * Checks player data end to end. It covers offline registration, saving and reloading through the
 * current group, the move from a temporary local id to a server id, and deletion with its event.
 * It also checks how corrupt or stray entries in the players directory are set aside as .bak, and
 * whether progress changed in place reaches disk. One test feeds mini-logs through the configured
 * processor and stats provider. Another covers the current, test and exit player. Reloads always
 * follow WaitForFileWrites and LocalUser.ResetCurrentPlayerGroup, so each check reads what was
 * actually written rather than objects kept in memory.
 */
using System.IO;
using System.Linq;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Logging;
using QuateVia.game;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class PlayerDataTests : GameRun
    {
        // A player registered offline is saved, loaded back through its group, re-keyed to a server id and deleted;
        // a corrupt player file is renamed .bak and the player left out of the group.
        [Fact]
        public void PlayerIsSavedLoadedRekeyedAndDeleted()
        {
            Player aino = RegisterLocalPlayer("Aino");
            Player eero = RegisterLocalPlayer("Eero", Gender.boy);
            // A setting written before saving, so it can be looked for after the reload.
            aino.progress.SetSetting(ProgressID.hasPlayed, true);
            PlayerDataSaver.Instance.SaveToDisk();
            WaitForFileWrites();
            // Three bytes overwrite Eero's saved file so that it can't be read back.
            File.WriteAllBytes(PlayerHandler.GetPlayerFile(eero.playerID).FullName, new byte[] { 1, 2, 3 });

            LocalUser.ResetCurrentPlayerGroup();
            Player loaded = LocalUser.GetPlayer(aino.playerID);
            // NotSame proves the reset group built a new object from disk.
            Assert.NotSame(aino, loaded);
            Assert.Equal("Aino", loaded.playerName);
            Assert.Equal(Gender.girl, loaded.gender);
            Assert.False(loaded.IsRegistered);
            loaded.LoadLocalData();
            Assert.True(loaded.progress.GetSetting(ProgressID.hasPlayed, false));
            Assert.Null(LocalUser.GetPlayer(eero.playerID));
            // The unreadable player is left out of the group, and its file is kept, byte for byte,
            // under the .bak name.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(PlayerHandler.GetPlayerFile(eero.playerID).FullName + ".bak"));

            long localID = loaded.playerID;
            // The old, negative local id's directory is removed. The player is reloaded as
            // registered under 4711, keeps the old id as localPlayerID, and brings its progress
            // along.
            loaded.ChangePlayerID(localID, 4711);
            WaitForFileWrites();
            Assert.False(Directory.Exists(QuateVia.files.DataStorage.Instance.GetPlayerDir(localID).FullName));
            LocalUser.ResetCurrentPlayerGroup();
            Player rekeyed = LocalUser.GetPlayer(4711);
            Assert.True(rekeyed.IsRegistered);
            Assert.Equal(localID, rekeyed.localPlayerID);
            rekeyed.LoadLocalData();
            Assert.True(rekeyed.progress.GetSetting(ProgressID.hasPlayed, false));
            Assert.Equal(4711, rekeyed.avatarSettings.PlayerID);

            Player deleted = null;
            PlayerDeletedListener listener = p => deleted = p;
            // The listener is removed right after the call, so the static event holds nothing once
            // this test ends.
            PlayerHandler.PlayerDeletedEvent += listener;
            PlayerHandler.DeletePlayer(rekeyed);
            PlayerHandler.PlayerDeletedEvent -= listener;
            Assert.Same(rekeyed, deleted);
            Assert.False(Directory.Exists(QuateVia.files.DataStorage.Instance.GetPlayerDir(4711).FullName));
            LocalUser.ResetCurrentPlayerGroup();
            // Empty because Aino was deleted and Eero was already left out as corrupt.
            Assert.Empty(LocalUser.CurrentGroup.Players);
        }

        // A list in the progress changed in place is still saved by PlayerDataSaver (and counts a point).
        [Fact]
        public void InPlaceProgressChangeIsSaved()
        {
            Player player = SelectPlayer(RegisterLocalPlayer("Aino"));
            player.progress.AddToList(ProgressID.unlockedHairColors, 11);
            // The first save writes 11. The second change then mutates the same saved list, which
            // the saver must still notice.
            PlayerDataSaver.Instance.SaveToDisk();
            long points = player.LocalGraphoPoints;
            player.progress.AddToList(ProgressID.unlockedHairColors, 12);
            // Each added entry is expected to count one point.
            Assert.Equal(points + 1, player.LocalGraphoPoints);
            PlayerDataSaver.Instance.SaveToDisk();
            Assert.Equal(new[] { 11, 12 }, PlayerProgress.LoadFromFile(player.playerID).GetSetting<System.Collections.Generic.List<int>>(ProgressID.unlockedHairColors));
        }

        // The stats providers: at a level's end the mini-logs go through the game's processing pipeline;
        // letter confusions become an alert and the words read give the reading level and speed, both kept in the
        // overview that the player manager shows.
        [Fact]
        public void MiniLogsGiveAlertsAndPlayerStats()
        {
            Player player = SelectPlayer(RegisterLocalPlayer("Aino"));
            ProtoMiniLog words = new ProtoMiniLog { levelName = "Words:WordForming1" };
            // Forty correct word trials, each with a selectable time of 2 seconds.
            for (int i = 0; i < 40; i++)
                words.trials.Add(new ProtoMiniLogTrial { target = "kala", answer = "kala", answerWasCorrect = true, trialSelectableTime = 2f });
            player.MiniLogs.SaveMiniLog(words);
            ProtoMiniLog log = new ProtoMiniLog { levelName = "Letters:Letters1" };
            for (int i = 0; i < 10; i++)
            {
                // Target b is answered d in trials 0 to 3 and correctly in 4 to 9, so 4 of its 10
                // trials confuse b with d. Every a is right.
                log.trials.Add(new ProtoMiniLogTrial { target = "b", answer = i < 4 ? "d" : "b", answerWasCorrect = i >= 4 });
                log.trials.Add(new ProtoMiniLogTrial { target = "a", answer = "a", answerWasCorrect = true });
            }
            player.MiniLogs.SaveMiniLog(log);
            // Processing comes first, then the overview is built and reloaded. The assertions read
            // the reloaded overview and alerts.
            GameSettings.PlayerDataProcessor.ProcessPlayerData(player);
            player.UpdateProgressOverview();

            player.LoadLocalProgressOverview();
            Alert alert = player.Alerts.GetAlert(LetterMistakeAlertProcessor.ALERT_LETTER_MISTAKES_LOWERCASE);
            Assert.Equal("(b,d)", ((DetailedAlert)alert).AdditionalInfo);
            // Only lowercase letters were confused, so no uppercase alert is expected.
            Assert.False(player.Alerts.HasAlert(LetterMistakeAlertProcessor.ALERT_LETTER_MISTAKES_UPPERCASE));

            IPlayerStatsProvider stats = GameSettings.PlayerStatsProvider;
            Assert.Equal(PlayerAlertLevel.MediumAlert, stats.GetPlayerAlertLevel(player));
            Assert.Contains("(b,d)", Assert.Single(stats.GetAlertRows(player)).alertText);
            // The expected level 0.6, speed 8 and 0 known letters are compared to three decimal
            // places.
            Assert.Equal(0.6f, player.progressOverview.GetVaryingFloat(EkapeliAlkuPlayerStatsProvider.KEY_READING_LEVEL, 0f), 3);
            Assert.Equal(8f, player.progressOverview.GetVaryingFloat(EkapeliAlkuPlayerStatsProvider.KEY_READING_SPEED, 0f), 3);
            Assert.Equal(0, player.progressOverview.GetVaryingInt(EkapeliAlkuPlayerStatsProvider.KEY_KNOWN_LETTERS, -1));
            Assert.Equal(4, stats.GetBasicStatRows(player).Count);
        }

        // The current, test and exit player, and the registry of local players with unique temporary ids.
        [Fact]
        public void CurrentTestAndExitPlayerAndLocalRegistry()
        {
            int changes = 0;
            // By the end, four player changes are expected across the selection, the exits and the
            // test player.
            DefaultDelegate counter = () => changes++;
            PlayerHandler.PlayerChangedEvent += counter;
            Player aino = RegisterLocalPlayer("Aino");
            Player eero = RegisterLocalPlayer("Eero");
            Assert.NotEqual(aino.playerID, eero.playerID);
            // Local players get negative temporary ids, each different.
            Assert.True(aino.playerID < 0 && eero.playerID < 0);
            WaitForFileWrites();
            // A directory that isn't a player id is expected to be skipped by the listing and
            // renamed junk.bak.
            Directory.CreateDirectory(Path.Combine(QuateVia.files.DataStorage.Instance.GetPlayersDir().FullName, "junk"));
            Assert.Equal(new[] { aino.playerID, eero.playerID }.OrderBy(id => id), PlayerHandler.GetAllLocalPlayerIDs().OrderBy(id => id));
            Assert.True(Directory.Exists(Path.Combine(QuateVia.files.DataStorage.Instance.GetPlayersDir().FullName, "junk.bak")));

            SelectPlayer(aino);
            Assert.True(PlayerHandler.IsPlayerSelected());
            aino.progress.SetSetting(ProgressID.hasPlayed, true);
            PlayerHandler.ExitPlayer();
            Assert.Null(PlayerHandler.CurrentPlayer);
            Assert.False(PlayerHandler.IsPlayerSelected());
            // Exiting saves the player's progress, so the setting is found in the file afterwards.
            Assert.True(PlayerProgress.LoadFromFile(aino.playerID).GetSetting(ProgressID.hasPlayed, false));

            PlayerHandler.SetTestPlayer();
            Player test = PlayerHandler.CurrentPlayer;
            // The test player is read-only and excluded from analysis, and doesn't count as a
            // selected player.
            Assert.True(test.IsTestPlayer && test.readOnly && test.excludedFromAnalysis);
            Assert.False(PlayerHandler.IsPlayerSelected());
            test.progress.ChangeCoinCount(50);
            PlayerHandler.ExitPlayer();
            // Progress changes on the test player leave no directory for TEST_PLAYER_ID after it
            // exits.
            Assert.False(Directory.Exists(QuateVia.files.DataStorage.Instance.GetPlayerDir(PlayerHandler.TEST_PLAYER_ID).FullName));
            Assert.Equal(4, changes);
            PlayerHandler.PlayerChangedEvent -= counter;
        }
    }
}
