/*
 * Exports player profiles by zipping the common data directory. ExportProfiles opens a folder
 * browser that starts in the public ExportedProfiles directory, and DirectorySelected is called
 * with the chosen folder. It writes a timestamped zip there, opens the zip in the system file
 * browser and shows a confirmation dialog.
 */
using System;
using QuateVia;
using QuateVia.files;
using QuateVia.ui;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using System.IO;

public static class ProfileExporter
{
    
    static ProfileExporter()
    {
        // 65001 is the UTF-8 code page, so SharpZipLib stores entry names as UTF-8.
        ZipConstants.DefaultCodePage = 65001;

    }


    public static void ExportProfiles()
    {
        DirectoryInfo dir = DataStorage.Instance.GetPublicDir("ExportedProfiles");

        FileBrowser.ShowFileBrowser("Choose folder for profile export", dir,
            FileBrowser.FileListType.DirectoriesOnly, DirectorySelected);
    }

    public static void DirectorySelected(DirectoryInfo resultsDir)
    {
        DirectoryInfo dataDir = DataStorage.Instance.GetCommonDir();

        // Only top-level entries are checked, so a missing or completely empty data directory
        // produces no archive.
        if (!dataDir.Exists || (dataDir.GetDirectories().Length <= 0 && dataDir.GetFiles().Length <= 0))
        {
            Debug.Log("No data to save");
            return;
        }

        if (!resultsDir.Exists)
        {
            resultsDir.Create();
        }
        // The Unix timestamp in seconds gives each export a distinct name unless two exports
        // happen within the same second.
        string title = "profiles_ " + LaunchConfig.Instance.gameID + "_" + DateTimeExtensions.UnixTimeStampSeconds(System.DateTime.Now);

        string outputPath = Path.Combine(resultsDir.FullName, title + ".zip");

        FastZip zip = new FastZip();
        // A null filter means every file is included; the true argument above makes the archive
        // include subdirectories.
        string fileFilter = null;
        
        // Create the archive
        zip.CreateZip(outputPath, dataDir.FullName, true, fileFilter);
        Debug.Log("Exported profiles to " + outputPath);

        OpenInFileBrowser.Open(outputPath);
        GUIHandler.ShowMessageDialog("Export complete","Player profiles exported to " + outputPath,
            DialogType.Message);
    }

    public static void ImportProfiles()
    {
        
    }
}
