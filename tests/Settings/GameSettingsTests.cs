using System;
using System.Globalization;
using Xunit;

namespace QuateVia.Tests
{
    public class GameSettingsTests
    {
        // The updater compares versionCode with the server's and the expiry check counts from buildDate: both come from the shipped version file.
        [Fact]
        public void BuildStampIsReadFromTheVersionFile()
        {
            Assert.True(VersionInfo.Instance.versionCode > 0);
            Assert.True(VersionInfo.Instance.buildDate > new DateTime(2000, 1, 1));
            // The string form is day.month.year with dots. Parsing it back must give the same
            // date, so the two forms stay in step.
            Assert.Equal(VersionInfo.Instance.buildDate, DateTime.ParseExact(VersionInfo.Instance.BuildDateString(), "dd.MM.yyyy", CultureInfo.InvariantCulture));
        }
    }
}
