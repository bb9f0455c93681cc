/*
 * Tests player data on the game and log servers after a user has been registered and logged in
 * through ServerScene. RegisterPlayer is the shared setup: it registers a temporary player and
 * checks that the server ID has replaced the temporary one. The tests cover group management and
 * profile reads, then game state upload, download and timestamp conflicts. They also cover log and
 * minilog upload, followed by download onto a second Player object and through researcher download
 * links. Every server call goes through ServerScene.Call, which queues it on the given client and
 * waits for its callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.http;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.user;
using Xunit;

namespace QuateVia.Tests
{
    public class ServerPlayerDataTests
    {
        // A new player registered on the server as the new player form does it; its server ID replaces the temporary one.
        internal static Player RegisterPlayer(string name, string researchCode)
        {
            // The player gets a temporary ID first. The assertion below shows that
            // RegisterNewPlayer overwrites it with the newID from the server.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.gender = Gender.girl;
            player.ResearchCode = researchCode;
            var registered = ServerScene.Call<(GraphoStatusCode result, long id)>(GameServer.Instance,
                done => PlayerHandler.RegisterNewPlayer(player, (result, registeredPlayer, oldID, newID) => done((result, newID))));
            Assert.Equal(GraphoStatusCode.OK, registered.result);
            Assert.Equal(registered.id, player.playerID);
            Assert.True(player.IsRegistered);
            return player;
        }

        /// <summary>
        /// Shorthand for game server calls where only the status code of the callback matters.
        /// </summary>
        static GraphoStatusCode Status(Action<Action<GraphoStatusCode>> call)
        {
            return ServerScene.Call(GameServer.Instance, call);
        }

        [Fact]
        public void PlayersAreRegisteredGroupedAndTheirProfilesRead()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                User user = ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                Player player = RegisterPlayer("Aino", "T-101");
                Assert.Contains(player, user.CurrentGroup.Players);
                // The default group name depends on the user ID, so it is fetched rather than
                // written out. Later group lists expect it first.
                string defaultGroup = User.GetDefaultPlayerGroupName(user.UserID);

                GameServer server = GameServer.Instance;
                Assert.Equal(GraphoStatusCode.OK, Status(done => server.AddPlayerGroup("3A", null, (result, group) => done(result))));
                // Adding a group whose name already exists answers UnknownFailure. The name list
                // below shows that no duplicate was added.
                Assert.Equal(GraphoStatusCode.UnknownFailure, Status(done => server.AddPlayerGroup("3A", null, (result, group) => done(result))));
                Assert.Equal(new[] { defaultGroup, "3A" }, user.PlayerGroupNames);
                // Listing the new group returns an empty list rather than null, because
                // Assert.Empty throws on null.
                Assert.Empty(ServerScene.Call<List<long>>(server, done => server.GetPlayersOfGroup("3A", true, (result, ids, stamps) => done(ids))));
                Assert.Contains(player, user.CurrentGroup.Players); // another group's list leaves the current group as it is
                Assert.Equal(GraphoStatusCode.OK, Status(done => server.AddPlayerToGroup(player, "3A", (result, p, group) => done(result))));
                var ofGroup = ServerScene.Call<List<long>>(server, done => server.GetPlayersOfGroup("3A", true, (result, ids, stamps) => done(ids)));
                Assert.Equal(new[] { player.playerID }, ofGroup);
                // The player is in both the default group and 3A, yet the ID list holds it only
                // once.
                var all = ServerScene.Call<(List<long> ids, List<string> groups)>(server, done => server.GetGroupsAndPlayers((result, ids, groups) => done((ids, groups))));
                Assert.Equal(new[] { player.playerID }, all.ids);
                Assert.Equal(new[] { defaultGroup, "3A" }, all.groups);
                var codes = ServerScene.Call<List<string>>(server, done => server.GetResearchCodes(new List<long> { player.playerID }, (result, list) => done(list)));
                Assert.Equal(new[] { "T-101" }, codes);
                // The player is removed from 3A before the group itself is removed, which leaves
                // only the default group.
                Assert.Equal(GraphoStatusCode.OK, Status(done => server.RemovePlayerFromGroup(player, "3A", (result, p, group) => done(result))));
                Assert.Equal(GraphoStatusCode.OK, Status(done => server.RemovePlayerGroup("3A", (result, group) => done(result))));
                Assert.Equal(new[] { defaultGroup }, ServerScene.Call<List<string>>(server, done => server.GetPlayerGroups((result, names) => done(names))));

                // The profile on the server replaces what this device has.
                Player local = user.CurrentGroup.GetPlayer(player.playerID);
                local.playerName = "Muutettu";
                local.ResearchCode = null;
                var updated = ServerScene.Call<List<Player>>(server, done => server.UpdatePlayerProfiles(new List<Player> { local }, (result, players) => done(players)));
                Assert.Equal("Aino", updated.Single().playerName);
                Assert.Equal("T-101", updated.Single().ResearchCode);
                Assert.Equal(Gender.girl, updated.Single().gender);
                Assert.True(updated.Single().CurrentKnownServerDataTimeStamp > DateTime.MinValue);
            }
        }

        /// <summary>
        /// Uploads the player's game state and returns the status with the server's timestamp.
        /// force is passed through, so an upload that would conflict can be pushed anyway.
        /// </summary>
        static (GraphoStatusCode result, DateTime serverStamp) Upload(Player player, bool force)
        {
            return ServerScene.Call<(GraphoStatusCode, DateTime)>(GameServer.Instance, done => GameServer.Instance.SetGameState(player,
                (result, p, localVersion, localStamp, localPoints, serverVersion, serverStamp, serverPoints) => done((result, serverStamp)), force));
        }

        [Fact]
        public void GameStateGoesUpComesBackAndAnOlderOneConflicts()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                Player player = RegisterPlayer("Aino", "T-101");
                // Adding coins raises the local points, so before the first upload they exceed the
                // points the server knows.
                player.progress.ChangeCoinCount(120);
                long points = player.LocalGraphoPoints;
                Assert.True(points > player.ServerGraphoPoints);
                var first = Upload(player, false);
                Assert.Equal(GraphoStatusCode.OK, first.result);
                // After a successful upload, the loaded timestamp equals the server's new stamp.
                // The conflict check further down compares against this value.
                Assert.Equal(first.serverStamp, player.LoadedServerDataTimeStamp);

                // This device loses its progress; the state on the server comes back.
                player.progress.ChangeCoinCount(-120);
                // Zeroing the points and setting the loaded stamp to MinValue makes the device
                // look as if it never loaded server state. GetGameState must then restore the
                // coins, the points and the stamp.
                player.LocalGraphoPoints = 0;
                player.LoadedServerDataTimeStamp = DateTime.MinValue;
                Assert.Equal(GraphoStatusCode.OK, ServerScene.Call<GraphoStatusCode>(GameServer.Instance,
                    done => GameServer.Instance.GetGameState(player, (result, p) => done(result))));
                Assert.Equal(120, player.progress.CoinCount);
                Assert.Equal(points, player.LocalGraphoPoints);
                Assert.Equal(first.serverStamp, player.LoadedServerDataTimeStamp);

                // Another device saves meanwhile: what was loaded before it is refused unless forced.
                player.ChangeGraphoPointsCount(1);
                // This forced upload acts as the other device's save and gives the server a newer
                // stamp.
                var other = Upload(player, true);
                // Rewinding the loaded stamp to the first upload makes the next unforced upload
                // look as if it were based on older data.
                player.LoadedServerDataTimeStamp = first.serverStamp;
                player.ChangeGraphoPointsCount(1);
                var conflict = Upload(player, false);
                Assert.Equal(GraphoStatusCode.GameStateConflict, conflict.result);
                // The refused upload reports the stamp of the forced save. Forcing the same upload
                // afterwards succeeds.
                Assert.Equal(other.serverStamp, conflict.serverStamp);
                Assert.Equal(GraphoStatusCode.OK, Upload(player, true).result);
            }
        }

        [Fact]
        public void LogsAndMiniLogsGoUpInBatchesAndComeBack()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                User user = ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                Player player = RegisterPlayer("Aino", "T-101");

                // Two level logs, one over the 200 KB batch limit, and a minilog.
                DirectoryInfo unsynched = DataStorage.Instance.GetUnsynchedLogsDir(player.playerID);
                // Each player has its own unsynched and synched log directories; only the
                // unsynched one is created here.
                DirectoryInfo synched = DataStorage.Instance.GetSynchedLogsDir(player.playerID);
                unsynched.Create();
                byte[] big = new byte[250 * 1024];
                // A seeded Random gives 250 KB of repeatable bytes that compress poorly, so this
                // file stays over the batch limit. The second file is a few bytes.
                new Random(7).NextBytes(big);
                File.WriteAllBytes(Path.Combine(unsynched.FullName, "Level_1.zip"), big);
                File.WriteAllText(Path.Combine(unsynched.FullName, "Level_2.zip"), "pieni");
                player.MiniLogs.SaveMiniLog(new ProtoMiniLog { startDate = 1234, levelName = "Taso 1" });

                Assert.Equal(GraphoStatusCode.OK, ServerScene.Call<GraphoStatusCode>(LogServer.Instance,
                    done => Assert.True(LogServer.Instance.SendPlayerLogs(user, player, false, (result, u, p) => done(result)))));
                Assert.Empty(unsynched.GetFiles());
                Assert.Equal(GraphoStatusCode.OK, ServerScene.Call<GraphoStatusCode>(GameServer.Instance,
                    done => GameServer.Instance.SendMinilogs(player, (result, u, p) => done(result))));
                HashSet<FileInfo> miniLogFiles = new HashSet<FileInfo>();
                // GetUnsynchedMiniLogFiles fills the given set, which must stay empty once
                // SendMinilogs has succeeded.
                player.MiniLogs.GetUnsynchedMiniLogFiles(miniLogFiles);
                Assert.Empty(miniLogFiles);

                // Another device of the user downloads them.
                synched.Delete(true);
                DataStorage.Instance.GetPlayerGameDir(player.playerID, "minilogs_synched").Delete(true);
                // A new Player with the same ID starts without the loaded minilogs, so the single
                // minilog must come from LoadGameStateFromServer.
                Player other = new Player(player.playerID);
                Assert.True(ServerScene.Call<bool>(LogServer.Instance, done => PlayerHandler.LoadPlayerLogsFromServer(other, null, ok => done(ok))));
                Assert.Equal(big, File.ReadAllBytes(Path.Combine(synched.FullName, "Level_1.zip")));
                Assert.Equal("pieni", File.ReadAllText(Path.Combine(synched.FullName, "Level_2.zip")));
                Assert.True(ServerScene.Call<bool>(GameServer.Instance, done => PlayerHandler.LoadGameStateFromServer(other, null, ok => done(ok))));
                Assert.Equal("Taso 1", other.MiniLogs.miniLogs.Single().levelName);

                // The researcher's log links lead to bundles of the same files.
                var links = ServerScene.Call<List<LogServer.LogDownloadLink>>(LogServer.Instance,
                    done => LogServer.Instance.GetLogDownloadLinks(null, (result, more, cursor, list) => done(list)));
                // Names are sorted before comparing, so the order the server returns links in does
                // not matter.
                Assert.Equal(new[] { "Level_1.zip", "Level_2.zip" }, links.Select(link => link.fileName).OrderBy(name => name));
                DirectoryInfo researcher = new DirectoryInfo(Path.Combine(UnityEngine.Application.temporaryCachePath, "researcher"));
                List<FileInfo> downloaded = new List<FileInfo>();
                Assert.True(ServerScene.Call<bool>(LogServer.Instance, done => GraphoServerConnection.DownloadLogLinks(researcher,
                    links.Select(link => new FileDownload(link.downloadLink, null, 0, null)).ToList(), null, downloaded, ok => done(ok))));
                Assert.Equal(big, File.ReadAllBytes(Path.Combine(researcher.FullName, "Level_1.zip")));
                Assert.Equal(2, downloaded.Count);
            }
        }
    }
}
