using System;
using System.Collections.Generic;
using QuateVia.connection;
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
                    Assert.StartsWith(servers.URL, client.serverSettings.ServerURL);
                    client.QueueNetworkCall(() => client.GetServerTime((result, time) => { answers.Add(result); times.Add(time); }));
                }
                Assert.True(LocalServers.RunUntil(() => answers.Count == 3));
                Assert.Equal(new[] { GraphoStatusCode.OK, GraphoStatusCode.OK, GraphoStatusCode.OK }, answers);
                Assert.All(times, time => Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));
            }
        }
    }
}
