/*
 * Tests the PC updater against files placed in LocalServers' update folder. Each test instance
 * gets a fresh RSA key, whose public half goes to LocalServers as UPDATER_PUBLIC_KEY. PutVersion
 * writes a publish channel's version files and its update zip. The first test lets VersionCheck
 * and AutoUpdater find, download, verify and extract an update, then checks that tampered updater
 * info and a tampered file list are refused. The second test fakes the platform to check that the
 * checker reads its own platform's folder and reports no update once the server is gone.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using QuateVia.encryption;
using QuateVia.updater;
using TMPro;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    // The update server's files are the stand-in's update folder; the tests sign them with their own key pair,
    // whose public half the launch configuration gives the game.
    public class UpdaterTests
    {
        readonly RSA key = RSA.Create(2048);
        /// <summary>
        /// One above the running version code, so the offered version is newer than the one
        /// installed.
        /// </summary>
        readonly int newVersion = VersionInfo.Instance.versionCode + 1;

        LocalServers StartServers()
        {
            // The public key is exported as base64 SubjectPublicKeyInfo inside a KEY=value entry
            // passed to LocalServers.
            return new LocalServers("UPDATER_PUBLIC_KEY=" + Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()));
        }

        string Sign(string data)
        {
            // Signs the UTF-8 bytes with SHA-256 and PKCS#1 v1.5 padding and returns base64. Each
            // signed file puts this signature first and the signed text after it.
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        // Puts a file in the update folder; returns its address.
        static string Put(LocalServers servers, string path, byte[] data)
        {
            // The same relative path is used under UpdateFolder on disk and after /files/ in the
            // address, so every file written here is served at the returned URL.
            string file = Path.Combine(servers.UpdateFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            return servers.URL + "/files/" + path;
        }

        static string Put(LocalServers servers, string path, string text)
        {
            return Put(servers, path, Encoding.UTF8.GetBytes(text));
        }

        static byte[] Zip(string name, string text)
        {
            var zip = new MemoryStream();
            // leaveOpen is true so the MemoryStream outlives the archive. ToArray runs after both
            // usings end, once disposing the archive has finished writing the zip.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                writer.Write(text);
            return zip.ToArray();
        }

        // The version files of a platform's publish channel, offering an update zip.
        void PutVersion(LocalServers servers, string platform, byte[] update)
        {
            // The version files sit under the platform name, then the game ID as a number.
            string folder = platform + "/" + (long)LaunchConfig.Instance.gameID + "/";
            Put(servers, folder + "latest_publish.txt", "VERSION_CODE=" + newVersion + "\nPLATFORM=" + platform + "\nCHANNEL=Publish\n");
            string url = Put(servers, folder + "update.zip", update);
            // Publish.txt describes the zip by its URL, byte length and lowercase hex MD5, so the
            // download can be checked against them.
            Put(servers, folder + "Publish.txt", "GAME_ID=" + (long)LaunchConfig.Instance.gameID + "\nVERSION_CODE=" + newVersion
                + "\nVERSION_NAME=2.0\nUPDATE_URL=" + url + "\nUPDATE_SIZE=" + update.Length
                + "\nUPDATE_MD5=" + Convert.ToHexString(MD5.HashData(update)).ToLowerInvariant() + "\n");
        }

        [Fact]
        public void UpdateIsFoundDownloadedCheckedAndExtracted()
        {
            using (LocalServers servers = StartServers())
            {
                // The button text in this entry is the one the version label must show later.
                Put(servers, "versioninfo.xml", "<versions><version><gameid>GRAPHOGAME</gameid><device>linux</device>"
                    + "<link>https://quatevia.example/lataa</link><buttontext>Uusi versio</buttontext><versionDate>01.01.2099</versionDate></version></versions>");
                PutVersion(servers, "unity_linux", Zip("QuateVia.txt", "uusi versio"));
                byte[] updater = Encoding.UTF8.GetBytes("updater"), fileCopier = Encoding.UTF8.GetBytes("file copier");
                // Each updater line is address|length|base64 SHA-1. The info file holds the
                // signature over both lines, followed by the lines themselves.
                string updaterLine = Put(servers, "unity_windows/updater/Updater.exe", updater) + "|" + updater.Length + "|" + Convert.ToBase64String(SHA1.HashData(updater));
                string copierLine = Put(servers, "unity_windows/updater/FileCopyAdmin.exe", fileCopier) + "|" + fileCopier.Length + "|" + Convert.ToBase64String(SHA1.HashData(fileCopier));
                Put(servers, "unity_windows/updater/updaterinfo.txt", Sign(updaterLine + "\n" + copierLine) + "\n" + updaterLine + "\n" + copierLine);

                // The launch scene's new version button and auto updater.
                ServerScene.StartGame();
                GameObject button = new GameObject("NewVersionButton");
                TextMeshProUGUI label = ServerScene.Child<TextMeshProUGUI>(button, "Text");
                GameObject checkObject = new GameObject("VersionCheck");
                // VersionCheck is added while its object is inactive, so its button is assigned
                // before the component starts.
                checkObject.SetActive(false);
                checkObject.AddComponent<VersionCheck>().button = button;
                checkObject.SetActive(true);
                new GameObject("AutoUpdater").AddComponent<AutoUpdater>();
                // The test waits for READY_TO_INSTALL and the visible button together.
                Assert.True(LocalServers.RunUntil(() => PCUpdateHandler.UpdateState == PCUpdateHandler.PCUpdateState.READY_TO_INSTALL && button.activeSelf));
                Assert.Equal("Uusi versio", label.text);
                string temp = Application.temporaryCachePath;
                // The extraction folder name combines the game ID as written and as a number with
                // the new version code.
                string extracted = Path.Combine(temp, "gg_extracted_update_" + LaunchConfig.Instance.gameID + "_update_" + (long)LaunchConfig.Instance.gameID + "_" + newVersion);
                Assert.Equal("uusi versio", File.ReadAllText(Path.Combine(extracted, "QuateVia.txt")));
                // Finding FileCopyAdmin.exe in gg_updater shows the updater files were downloaded
                // as well.
                Assert.Equal(fileCopier, File.ReadAllBytes(Path.Combine(temp, "gg_updater", "FileCopyAdmin.exe")));

                // Updater info whose lines do not match their signature is refused.
                Put(servers, "unity_windows/updater/updaterinfo.txt", Sign(updaterLine + "\n" + copierLine) + "\n" + updaterLine + "\n" + updaterLine);
                Assert.Equal("Invalid file signature", Assert.Throws<Exception>(() => WindowsUpdaterEXE.DownloadUpdaterFiles()).Message);

                // An update folder of zipped files with a signed file list is extracted; a tampered list is refused.
                DirectoryInfo source = Directory.CreateDirectory(Path.Combine(temp, "update_source"));
                byte[] part = Zip("QuateVia.txt", "osa");
                File.WriteAllBytes(Path.Combine(source.FullName, "part1.zip"), part);
                UpdateFileList list = new UpdateFileList();
                // The one entry maps part1.zip, at its real size, to data/QuateVia.txt of 3 bytes,
                // the length of the zipped text.
                list.Add(new UpdateFileListEntry("part1.zip", part.Length, "data/QuateVia.txt", 3, "hash"));
                string listText = list.ToString();
                DirectoryInfo target = new DirectoryInfo(Path.Combine(temp, "update_target"));
                foreach (string text in new[] { listText, listText.Replace("data/", "other/") })
                    File.WriteAllText(Path.Combine(source.FullName, "filelist.txt"), Sign(listText) + "\n" + text);
                Assert.Throws<IOException>(() => new UpdateExtractor().ExtractUpdate(source, target, progress => { }));
                // Rewriting the file with the matching list lets extraction place the file under
                // data in the target.
                File.WriteAllText(Path.Combine(source.FullName, "filelist.txt"), Sign(listText) + "\n" + listText);
                new UpdateExtractor().ExtractUpdate(source, target, progress => { });
                Assert.Equal("osa", File.ReadAllText(Path.Combine(target.FullName, "data", "QuateVia.txt")));
            }
        }

        [Fact]
        public void UpdateCheckAsksForItsOwnPlatformAndEndsWhenNoServerAnswers()
        {
            using (LocalServers servers = StartServers())
            {
                ServerScene.StartGame();
                // The real platform is saved here and restored in finally, so later tests see it
                // unchanged.
                RuntimePlatform platform = Application.platform;
                try
                {
                    Application.platform = RuntimePlatform.OSXPlayer;
                    // Only the unity_osx folder holds version files, so an UPDATE_AVAILABLE result
                    // shows the checker picked the faked platform's folder.
                    PutVersion(servers, "unity_osx", Zip("QuateVia.txt", "mac"));
                    PCUpdateChecker checker = new PCUpdateChecker();
                    // Nothing else starts the check, so it begins in the constructor. RunUntil
                    // waits for the state to leave CHECKING_FOR_NEW_VERSION.
                    Assert.True(LocalServers.RunUntil(() => checker.updateState != UpdaterBase.UpdateState.CHECKING_FOR_NEW_VERSION));
                    Assert.Equal(UpdaterBase.UpdateState.UPDATE_AVAILABLE, checker.updateState);
                    Assert.Equal(newVersion, checker.pcUpdateInfo.versionCode);

                    // With the server disposed, a new checker still finishes, and it reports
                    // NO_UPDATE.
                    servers.Server.Dispose();
                    checker = new PCUpdateChecker();
                    Assert.True(LocalServers.RunUntil(() => checker.updateState != UpdaterBase.UpdateState.CHECKING_FOR_NEW_VERSION));
                    Assert.Equal(UpdaterBase.UpdateState.NO_UPDATE, checker.updateState);
                }
                finally
                {
                    Application.platform = platform;
                }
            }
        }
    }
}
