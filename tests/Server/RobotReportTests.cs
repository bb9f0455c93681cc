/*
 * Sends a RobotReport through RobotReportSender and checks that it reaches LocalServers. IsSent is
 * still false right after SendReport and becomes true only later, so sending happens in the
 * background. The server must hold exactly one report, whose body is two newlines followed by the
 * report's HTML.
 */
using System;
using System.Collections.Generic;
using QuateVia.RobotRunner;
using Xunit;

namespace QuateVia.Tests
{
    public class RobotReportTests
    {
        [Fact]
        public void RobotReportGoesToTheReportServerOfTheLaunchConfiguration()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                RobotReport report = new RobotReport
                {
                    projectName = "QuateVia <robotti>",
                    projectPath = "/builds/quatevia",
                    startTime = new DateTime(2026, 8, 1, 8, 0, 0),
                    endTime = new DateTime(2026, 8, 1, 9, 0, 0),
                    runTime = TimeSpan.FromHours(1),
                    logEntries = new List<LogEntry>()
                };
                RobotReportSender.SendReport(report);
                Assert.False(RobotReportSender.IsSent);
                Assert.True(LocalServers.RunUntil(() => RobotReportSender.IsSent));
                Assert.Equal(new[] { "\n\n" + report.ToHTML() }, servers.Server.RobotReports);
            }
        }
    }
}
