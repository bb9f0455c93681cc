/*
 * Tests two helpers: event registration through DelegateHelper.RegisterEvent, which these asserts
 * expect to skip a listener that is already registered, and BinaryReader.ReadInt32BE, which they
 * expect to read four bytes with the high byte first.
 */
using System.IO;
using QuateVia.utils;
using Xunit;

namespace QuateVia.Tests
{
    public class HelperTests
    {
        DefaultDelegate changeEvent;

        // The add accessor of the game's events (AnalysisData.ChangeEvent, TrialEvents...).
        event DefaultDelegate ChangeEvent {
            // RegisterEvent's result is cast back to DefaultDelegate and stored, while removal
            // uses plain -=.
            add { changeEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(changeEvent, value); }
            remove { changeEvent -= value; }
        }

        int saves, redraws;
        void Save() { saves++; }
        void Redraw() { redraws++; }

        [Fact]
        public void AListenerAddedTwiceIsCalledOnce()
        {
            ChangeEvent += Save;
            ChangeEvent += Save;
            ChangeEvent += Redraw;
            changeEvent();
            Assert.Equal(1, saves);
            Assert.Equal(1, redraws);

            ChangeEvent -= Save;
            // Saves stays at 1 because the duplicate add was skipped, so a single removal takes
            // Save out entirely.
            changeEvent();
            Assert.Equal(1, saves);
        }

        [Fact]
        public void LengthsOfDownloadedLogFilesAreBigEndian()
        {
            // a log bundle record as the log server sends it: name length, name, data length, data
            var bytes = new byte[] { 0, 0, 0, 3, (byte)'a', (byte)'.', (byte)'b', 0, 0, 1, 2 };
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                Assert.Equal(3, reader.ReadInt32BE());
                Assert.Equal("a.b", new string(reader.ReadChars(3)));
                // The bytes 0,0,1,2 read high byte first give 1*256+2 = 258.
                Assert.Equal(258, reader.ReadInt32BE());
            }
        }
    }
}
