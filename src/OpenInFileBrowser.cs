/*
 * Picks the file browser command by platform. Explorer and open select a file, while the default
 * branch opens the file's folder; a failed process start is logged as a warning.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Opens the system's file browser at a file (selected) or a folder.
/// </summary>
public static class OpenInFileBrowser
{
	public static void Open(string path)
	{
		// A path that is not an existing file, including a missing path, is opened as a folder.
		bool isFile = File.Exists(path);
		try
		{
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
					// Explorer is given backslashes.
					string winPath = path.Replace('/', '\\');
					Process.Start("explorer.exe", isFile ? "/select,\"" + winPath + "\"" : "\"" + winPath + "\"");
					break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					Process.Start("open", isFile ? "-R \"" + path + "\"" : "\"" + path + "\"");
					break;
				default:
					Process.Start("xdg-open", "\"" + (isFile ? Path.GetDirectoryName(path) : path) + "\"");
					break;
			}
		}
		catch (Win32Exception e)
		{
			UnityEngine.Debug.LogWarning("Could not open the file browser at " + path + ": " + e.Message);
		}
	}
}
