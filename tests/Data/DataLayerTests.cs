/*
 * Round-trips data through the data-layer helpers: zipping folders with progress reports and
 * extracting them, gzip of strings, key-based encryption, password hashes, XML serialisation and
 * case-insensitive lookups, binary writer and reader extensions, word structure patterns and time
 * formatting. xUnit makes a new instance for each test and disposes it afterwards, so each test
 * gets its own temporary folder, named by a fresh GUID and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using QuateVia.compression;
using QuateVia.encryption;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.Content;
using QuateVia.ValtaNix.xml;
using Xunit;

namespace QuateVia.Tests
{
    public class DataLayerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "qv-data-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder is checked first because some tests, such as the encryption one, never
            // create it; deletion is recursive.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void FolderZipsAndUnzipsWithProgressAndBytesGzip()
        {
            string source = Path.Combine(dir, "logs");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.log"), "first");
            File.WriteAllText(Path.Combine(source, "sub", "b.log"), "second");
            string zip = Path.Combine(dir, "out", "logs.zip");

            List<float> progress = new List<float>();
            ArchiveInfo archive = new ArchiveInfo { sourceFolderPaths = source, destinationArchivePath = zip };
            Assert.Equal(ProcessDoneResult.OK, new ZipFileCreator().CompressFiles(progress.Add, archive));
            // Two files in the tree give exactly two progress fractions, ending at 1.
            Assert.Equal(new[] { 0.5f, 1f }, progress);
            // Entry names keep the subfolder relative to the source folder, with forward slashes.
            Assert.Equal("second", ZipFileExtractor.ReadZipAsString(new FileInfo(zip), "sub/b.log"));

            // Two source folders go to the one archive
            string more = Path.Combine(dir, "more");
            Directory.CreateDirectory(more);
            File.WriteAllText(Path.Combine(more, "c.log"), "third");
            progress.Clear();
            // Source folders are joined with '|'; the second folder's files sit at the archive
            // root next to the first's.
            archive = new ArchiveInfo { sourceFolderPaths = source + "|" + more, destinationArchivePath = zip };
            Assert.Equal(ProcessDoneResult.OK, new ZipFileCreator().CompressFiles(progress.Add, archive));
            // Only the last report is checked here, since the number of reports varies with the
            // files.
            Assert.Equal(1f, progress[progress.Count - 1]);
            Assert.Equal("second", ZipFileExtractor.ReadZipAsString(new FileInfo(zip), "sub/b.log"));
            Assert.Equal("third", ZipFileExtractor.ReadZipAsString(new FileInfo(zip), "c.log"));

            progress.Clear();
            string target = Path.Combine(dir, "extracted");
            // The target folder does not exist yet.
            new ZipFileExtractor().ExtractFiles(progress.Add, new ExtractInfo(zip, target));
            Assert.Equal(1f, progress[progress.Count - 1]);
            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.log")));

            // Non-ASCII letters check that the string comes back with the same characters.
            byte[] packed = GZipTool.CompressGZip("lukeminen ääkkösin");
            Assert.Equal("lukeminen ääkkösin", GZipTool.UncompressStringGZip(packed));
        }

        [Fact]
        public void DataEncryptsAndPasswordsHash()
        {
            byte[] data = Encoding.UTF8.GetBytes("player progress");
            byte[] sealedData = EncryptionTool.EncryptInsecure(data, 1234);
            Assert.NotEqual(data, sealedData);
            Assert.Equal(data, EncryptionTool.DecryptInsecure(sealedData, 1234));
            // Another key never gives the data back: it fails the padding check (DecryptionException), or, with about one
            // random IV in 256, passes it with other bytes.
            byte[] wrongKey = null;
            try { wrongKey = EncryptionTool.DecryptInsecure(sealedData, 4321); } catch (EncryptionTool.DecryptionException) { }
            // Holds both when decryption throws and wrongKey stays null and when it returns other
            // bytes.
            Assert.NotEqual(data, wrongKey);

            string hash = PasswordHashTool.CreateHash("Salasana1!");
            Assert.True(PasswordHashTool.ValidatePassword("Salasana1!", hash));
            // Differs only in the case of its first letter, so validation is case-sensitive.
            Assert.False(PasswordHashTool.ValidatePassword("salasana1!", hash));
        }

        public class Settings
        {
            public string name;
            public int level;
        }

        [Fact]
        public void XmlSerializesAndReadsCaseInsensitively()
        {
            string xml = XMLSerializerCustom.ToXML(new Settings { name = "Aapo", level = 3 });
            Settings back = XMLSerializerCustom.FromXML<Settings>(xml);
            Assert.Equal("Aapo", back.name);
            Assert.Equal(3, back.level);

            Directory.CreateDirectory(dir);
            FileInfo file = new FileInfo(Path.Combine(dir, "info.xml"));
            // Element and attribute names here differ in case from the names looked up below.
            File.WriteAllText(file.FullName, "<infoData><Entry Link='http://x' empty=''><startDate>01.02.2026</startDate></Entry></infoData>");
            XmlElement entry = XMLHelper.GetChildElementIC(new XMLReader(file).GetRootElement(), "entry");
            Assert.Equal("http://x", XMLHelper.GetAttrValIC(entry, "LINK"));
            // An attribute present with an empty value reads as null, not as an empty string.
            Assert.Null(XMLHelper.GetAttrValIC(entry, "empty"));
            Assert.Equal("01.02.2026", XMLHelper.GetChildElementIC(entry, "STARTDATE").InnerText);
        }

        [Fact]
        public void BinaryHelpersWordStructureAndTimeUnits()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(new UnityEngine.Vector3(1, 2, 3));
            writer.WriteArr(new short[] { -1, 300 });
            writer.WriteArr(new int[0]);
            writer.WriteArr("kala".ToCharArray());
            stream.Position = 0;
            byte[] all = stream.ReadFully();
            BinaryReader reader = new BinaryReader(new MemoryStream(all));
            Assert.Equal(new UnityEngine.Vector3(1, 2, 3), reader.ReadVector3());
            Assert.Equal(new short[] { -1, 300 }, reader.ReadShortArr());
            // An empty array written by WriteArr reads back as null.
            Assert.Null(reader.ReadIntArr());
            Assert.Equal("kala", new string(reader.ReadCharArr()));

            // Consonants give C, vowels V, the doubled vowel LL, and the hyphen is kept; a
            // one-letter word gives null.
            Assert.Equal("CVVLLC-CV", WordStructure.GetStructure("Kauaan-ta"));
            Assert.Null(WordStructure.GetStructure("a"));
            // 90000 ms is 1 minute and 30 seconds, with the seconds shown to two decimals.
            Assert.Equal("1m 30.00s", TimeUnits.MSToMinSecStr(90000));
            // 1450 ms is expected as 1.5, not 1.45.
            Assert.Equal(1.5f, TimeUnits.MSToSec(1450));
        }
    }
}
