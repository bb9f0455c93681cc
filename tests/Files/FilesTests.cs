/*
 * Checks file writing and reading with the data root moved to a new temp folder for each test. The
 * constructor swaps Folders.DataRoot. Dispose puts the old root back and deletes the folder. One
 * test writes an encrypted file and a plain file with the auto writer and reads each back. The
 * other checks that two player IDs get separate files and log folders, and that deleting one
 * player's folder leaves the other's intact.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using QuateVia.files;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class FilesTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "qv-files-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the root before the
        /// swap, which lets Dispose restore it.
        /// </summary>
        readonly string oldDataRoot = Folders.DataRoot;

        public FilesTests()
        {
            Folders.DataRoot = dir;
        }

        public void Dispose()
        {
            Folders.DataRoot = oldDataRoot;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void AutoFilesReadBackWhatWasWrittenEncryptedAndPlain()
        {
            byte[] secret = Encoding.UTF8.GetBytes("knowledge of k: 0.75");
            FileInfo sealedFile = DataStorage.Instance.GetPlayerGameFile(-5, "analysisdata");
            FileOperations.WriteBinaryFileAuto(secret, sealedFile, FileFlags.Aes);
            Assert.Equal(secret, FileOperations.ReadBinaryFileBytesAuto(sealedFile));
            // The auto reader is given no flags, so it must tell from the file how it was written.
            // The raw bytes must not contain the plain text, which shows the Aes flag encrypted
            // them.
            Assert.DoesNotContain("knowledge", Encoding.UTF8.GetString(FileOperations.ReadBinaryFileRaw(sealedFile)));

            // The payload is 3200 bytes of one 16-byte phrase repeated.
            byte[] progress = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("level 3 played; ", 200)));
            FileInfo plainFile = DataStorage.Instance.GetPlayerGameFile(-5, "playerprogress.proto");
            FileOperations.WriteBinaryFileAuto(progress, plainFile, FileOperations.DefaultFileFlags);
            Assert.Equal(progress, FileOperations.ReadBinaryFileBytesAuto(plainFile));
        }

        [Fact]
        public void DataStorageGivesEachPlayerOwnFolders()
        {
            DataStorage storage = DataStorage.Instance;
            FileOperations.WriteTextFile(storage.GetPlayerGameFile(1, "graphopoints"), "10");
            FileOperations.WriteTextFile(storage.GetPlayerGameFile(2, "graphopoints"), "20");
            FileOperations.WriteTextFile(new FileInfo(Path.Combine(storage.GetUnsynchedLogsDir(2).FullName, "Level_1.zip")), "log");

            // Player folders lie under persistentDataPath, compared as full paths.
            Assert.StartsWith(Path.GetFullPath(Application.persistentDataPath), storage.GetPlayerDir(1).FullName);
            Assert.Equal("10", FileOperations.ReadTextFile(storage.GetPlayerGameFile(1, "graphopoints")));
            // Only player 2 had a log written, so player 1's logs folder must not exist.
            Assert.False(storage.GetUnsynchedLogsDir(1).Exists);

            // Deleting player 1's folder removes its file and leaves player 2's file and logs in
            // place.
            FileOperations.DelTree(true, storage.GetPlayerDir(1));
            Assert.False(storage.GetPlayerGameFile(1, "graphopoints").Exists);
            Assert.Equal("20", FileOperations.ReadTextFile(storage.GetPlayerGameFile(2, "graphopoints")));
            Assert.Single(storage.GetUnsynchedLogsDir(2).GetFiles());
        }
    }
}
