/*
 * Fetches and launches the Windows updater programs. DownloadUpdaterFiles downloads a signed info
 * file from the update server and verifies its signature. It then parses the two entries and has
 * CheckAndDownload fetch the updater and file-copier executables into a shared temporary folder,
 * reusing copies that already match. StartUpdate runs afterwards, finding the game executable and
 * starting the downloaded updater with three folder and file paths as arguments. A failed
 * signature or a corrupted download deletes the offending file and throws.
 */
using QuateVia;
using QuateVia.encryption;
using QuateVia.files;
using QuateVia.http;
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace QuateVia.updater
{
    public class WindowsUpdaterEXE
    {
        public const string UPDATER_FILE_NAME = "Updater.exe";
        public const string FILE_COPIER_ADMIN_NAME = "FileCopyAdmin.exe";

        /// <summary>
        /// Returns a temporary cache directory where all files are kept
        /// </summary>
        private static DirectoryInfo GetTempFolder()
        {
            // Both the download step and StartUpdate locate files through this folder, so they
            // agree on where the updater lives.
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(DataStorage.temporaryCachePath, "gg_updater"));
            if (!folder.Exists) folder.Create();
            return folder;
        }

        /// <summary>
        /// Downloads the updater sequentially
        /// </summary>
        public static void DownloadUpdaterFiles()
        {
            FileDownloader fileDownloader = new FileDownloader();
            DirectoryInfo folder = GetTempFolder();
            FileDownload updaterInfo = new FileDownload(LaunchConfig.UpdateServer + "/files/unity_windows/updater/updaterinfo.txt", Path.Combine(folder.FullName, "updaterinfo.txt"), 0L, null);
            FileInfo infoFile = fileDownloader.DownloadFile(null, updaterInfo);
            string[] lines = FileOperations.ReadTextLines(infoFile, true);
            string updaterInfoSignature = lines[0];
            // The signature covers both entries joined by a single newline, so this must reproduce
            // exactly the text that was signed.
            string updaterDataToVerify = lines[1] + '\n' + lines[2];
            if (UpdaterPublicKey.VerifySignature(updaterInfoSignature, updaterDataToVerify) == false)
            {
                infoFile.Delete();
                throw new Exception("Invalid file signature");
            }
            else
            {
                FileListEntry updaterEXEInfo = new FileListEntry();
                updaterEXEInfo.Parse(lines[1]);
                CheckAndDownload(fileDownloader, Path.Combine(folder.FullName, UPDATER_FILE_NAME), updaterEXEInfo);

                FileListEntry fileCopyEXEInfo = new FileListEntry();
                fileCopyEXEInfo.Parse(lines[2]);
                CheckAndDownload(fileDownloader, Path.Combine(folder.FullName, FILE_COPIER_ADMIN_NAME), fileCopyEXEInfo);

                UnityEngine.Debug.Log("Update files downloaded to " + folder.FullName);
            }
        }

        /// <summary>
        /// Downloads a file if necessary and throws an exception if its checksum doesnt match.
        /// Deletes the offending file
        /// </summary>
        private static void CheckAndDownload(FileDownloader fileDownloader, string path, FileListEntry downloadInfo)
        {
            FileInfo targetFile = new FileInfo(path);
            
            FileDownload update = new FileDownload(targetFile.FullName, downloadInfo);
            if (targetFile.Exists)
            {
                // A file left from an earlier run is kept only if both its length and its hash
                // match the signed entry.
                if (targetFile.Length == update.downloadInfo.fileSize && EncryptionTool.ValidateFileHash(targetFile, update.downloadInfo.fileCheckSum)) 
                {
                    return;
                }
                else
                {
                    targetFile.Delete();
                }
            }
            // The fresh download gets the same size and hash check, and a mismatch deletes it
            // before throwing.
            targetFile = fileDownloader.DownloadFile(null, update);
            if (targetFile.Length != update.downloadInfo.fileSize || !EncryptionTool.ValidateFileHash(targetFile, update.downloadInfo.fileCheckSum))
            {
                targetFile.Delete();
                throw new Exception("Download corrupted");
            }
        }

        /// <summary>
        /// Starts the already downloaded updater EXE with the source folder, destination folder and game executable.
        /// </summary>
        public static void StartUpdate(DirectoryInfo sourceFolder, DirectoryInfo destination)
        {
            DirectoryInfo folder = new DirectoryInfo(Application.dataPath);
            // Application.dataPath is the game's data folder, so its parent is expected to hold
            // the executable named by LaunchConfig.
            FileInfo GameEXE = new FileInfo(Path.Combine(folder.Parent.FullName, LaunchConfig.ExecutableName + ".exe"));
            if(!GameEXE.Exists)
            {
                throw new IOException("Game executable not found, looking for " + GameEXE.FullName);
            }

            FileInfo updaterEXE = new FileInfo(Path.Combine(GetTempFolder().FullName, UPDATER_FILE_NAME));
            // Each path is wrapped in quotes so that folders containing spaces arrive as single
            // arguments.
            ProcessStartInfo processInfo = new ProcessStartInfo(updaterEXE.FullName, string.Format("\"{0}\" \"{1}\" \"{2}\"", sourceFolder.FullName, destination.FullName, GameEXE.FullName));
            // The updater runs as a separate process, and this method returns without waiting for
            // it.
            Process.Start(processInfo);
        }
    }
}
