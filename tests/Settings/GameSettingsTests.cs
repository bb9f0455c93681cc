using System;
using System.Globalization;
using QuateVia.game;
using Quatevia.levels;
using Xunit;

namespace QuateVia.Tests
{
    public class GameSettingsTests
    {
        // Levels write minilogs (adaptation, letter screen, player stats) and full logs (log server) only when the game's logging level has them.
        [Fact]
        public void GameRecordsMiniLogsAndFullLogs()
        {
            Assert.True(GameSettings.CheckLoggingLevel(LoggingLevel.MiniLogs));
            Assert.True(GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs));
        }

        // The updater compares versionCode with the server's and the expiry check counts from buildDate: both come from the shipped version file.
        [Fact]
        public void BuildStampIsReadFromTheVersionFile()
        {
            Assert.True(VersionInfo.Instance.versionCode > 0);
            Assert.True(VersionInfo.Instance.buildDate > new DateTime(2000, 1, 1));
            Assert.Equal(VersionInfo.Instance.buildDate, DateTime.ParseExact(VersionInfo.Instance.BuildDateString(), "dd.MM.yyyy", CultureInfo.InvariantCulture));
        }
    }
}
