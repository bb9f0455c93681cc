/*
 * Runs the three server clients against LocalServers inside a game started by
 * ServerScene.StartGame. The first test checks that each client points at the local server and
 * answers a queued time request. The second test drives Application.internetReachability to toggle
 * the status checker's offline icon and the auth client's NoConnection answer. It then walks the
 * connection test screen through register, login and token fetch, and finally quits while a queued
 * call is still running. The using blocks dispose the servers once the assertions are done.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuateVia.connection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void GameStartsTheServerClientsWhoseQueuesAskTheServerTime()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                var clients = new GraphoServerConnection[] { AuthServer.Instance, GameServer.Instance, LogServer.Instance };
                var answers = new List<GraphoStatusCode>();
                var times = new List<DateTime>();
                foreach (GraphoServerConnection client in clients)
                {
                    // Each ServerURL must begin with servers.URL, which proves the client talks to
                    // the local server before any call is made.
                    Assert.StartsWith(servers.URL, client.serverSettings.ServerURL);
                    // The time request goes through the client's own queue. The callback appends
                    // to two shared lists, which are read only after RunUntil has seen three
                    // answers.
                    client.QueueNetworkCall(() => client.GetServerTime((result, time) => { answers.Add(result); times.Add(time); }));
                }
                Assert.True(LocalServers.RunUntil(() => answers.Count == 3));
                Assert.Equal(new[] { GraphoStatusCode.OK, GraphoStatusCode.OK, GraphoStatusCode.OK }, answers);
                // A one-minute window on either side of the current UTC time is accepted. For
                // example, an answer at now plus 30 s passes and one at now plus 2 min fails.
                Assert.All(times, time => Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));
            }
        }

        /// <summary>
        /// Runs one time request on the auth client through ServerScene.Call and keeps only its
        /// status, so reachability changes can be checked by status code alone.
        /// </summary>
        static GraphoStatusCode AuthServerTime()
        {
            return ServerScene.Call<GraphoStatusCode>(AuthServer.Instance, done => AuthServer.Instance.GetServerTime((result, time) => done(result)));
        }

        [Fact]
        public void ReachabilityShowsTheStatusIconAndConnectionsCloseAtQuit()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                GameObject offlineIcon = new GameObject("OfflineIcon");
                // The checker gets the icon through its obj field. After one frame with the
                // default reachability, the icon must be hidden.
                new GameObject("ServerStatus").AddComponent<ServerConnectionChecker>().obj = offlineIcon;
                PlayerLoop.RunFrame();
                Assert.False(offlineIcon.activeSelf);
                // Reachability is restored in finally, so a failed assertion cannot leave the
                // later steps unreachable.
                try
                {
                    Application.internetReachability = NetworkReachability.NotReachable;
                    // The test runs 1.5 s of frames rather than a single one, which gives the
                    // checker time to see the change before the icon is tested.
                    PlayerLoop.RunSeconds(1.5f);
                    Assert.True(offlineIcon.activeSelf);
                    // The local server is still running, so this NoConnection status comes from
                    // the reachability setting alone.
                    Assert.Equal(GraphoStatusCode.NoConnection, AuthServerTime());
                }
                finally
                {
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                }
                PlayerLoop.RunSeconds(1.5f);
                Assert.False(offlineIcon.activeSelf);
                Assert.Equal(GraphoStatusCode.OK, AuthServerTime());

                // The connection test screen registers, logs in and fetches an auth token.
                GameObject screen = new GameObject("ConnectionTest");
                // The object stays inactive while its fields are wired, so the component's
                // activation code runs only once everything is in place.
                screen.SetActive(false);
                ConnectionTest connectionTest = screen.AddComponent<ConnectionTest>();
                connectionTest.canvasGroup = screen.AddComponent<CanvasGroup>();
                // Every public InputField field of ConnectionTest is filled by reflection with a
                // child named after the field. The email, password and token fields therefore
                // exist before the screen activates.
                foreach (var field in typeof(ConnectionTest).GetFields())
                    if (field.FieldType == typeof(InputField))
                        field.SetValue(connectionTest, ServerScene.Child<InputField>(screen, field.Name));
                connectionTest.emailField.text = "kehittaja@koulu.fi";
                connectionTest.passwordField.text = "Lukutaito2024!";
                screen.SetActive(true);
                PlayerLoop.RunFrame();
                connectionTest.RegisterUser();
                // Registration counts as done when canvasGroup.interactable is true, and login is
                // started only after that.
                Assert.True(LocalServers.RunUntil(() => connectionTest.canvasGroup.interactable));
                connectionTest.LoginUser();
                // Login and the token fetch each count as done when their field gets text, and
                // each step waits for the one before it.
                Assert.True(LocalServers.RunUntil(() => connectionTest.refreshTokenField.text.Length > 0));
                connectionTest.GetAuthToken();
                Assert.True(LocalServers.RunUntil(() => connectionTest.authTokenField.text.Length > 0));

                // Quitting while a call runs: the call ends, the queued ones are dropped and the connections close.
                bool running = false, finished = false, laterCallRan = false;
                // The first call sleeps 300 ms, so it is still running when Quit is called. The
                // second call is queued behind it.
                AuthServer.Instance.QueueNetworkCall(() => { running = true; Thread.Sleep(300); finished = true; });
                AuthServer.Instance.QueueNetworkCall(() => laterCallRan = true);
                Assert.True(LocalServers.RunUntil(() => running));
                Application.Quit();
                // The frame that handles Quit runs on a task with a ten-second limit, so a
                // shutdown that never returns fails the test instead of blocking it.
                Assert.True(Task.Run(() => PlayerLoop.RunFrame()).Wait(10000));
                // finished shows the running call was allowed to end, and laterCallRan shows the
                // queued call was dropped. After that, none of the three singletons may remain.
                Assert.True(finished);
                Assert.False(laterCallRan);
                Assert.False(AuthServer.hasInstance || GameServer.hasInstance || LogServer.hasInstance);
            }
        }
    }
}
