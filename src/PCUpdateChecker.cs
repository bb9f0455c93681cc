/*
 * Finds and downloads the update description for this desktop platform. It first reads
 * latest_<channel>.txt to learn which channel holds the newest version, then fetches that
 * channel's own info file as raw text. The text is handed to SaveUpdateInfo through Loom's
 * main-thread queue. An error or a missing platform sends null the same way. Each request is
 * waited on by sleeping in 50 ms steps, so these calls block the thread that runs them.
 */
using System;
using System.Threading;
using QuateVia;
using QuateVia.files;
using QuateVia.http;
using QuateVia.updater;
using UnityEngine;

public class PCUpdateChecker : UpdaterBase
{
    public WindowsServerVersion pcUpdateInfo
    {
        get { return (WindowsServerVersion) updateInfo; }
    }

    /// <summary>
    /// Returns null if the latest-info file is missing or either request does not return status
    /// 200. Request exceptions are logged and then rethrown.
    /// </summary>
    public static string GetServerUpdateInfo(string updateServer, GamePlatform platform, long gameID,
        UpdateChannel updateChannel)
    {
        LatestUpdateInfo info = GetLatestUpdateInfo(updateServer, platform, gameID, updateChannel);
        if (info == null)
        {
            return null;
        }
        // Uses the channel named inside the latest-info file, not the requested one, so the latest
        // file can point to another channel.
        string updateInfoURL = GetUpdateInfoURL(updateServer, platform, gameID, info.channel); 

        var request = new HTTPRequest("get", updateInfoURL);
        request.Send();
        while (!request.isDone) Thread.Sleep(50);

        if (request.exception != null)
        {
            Debug.LogError("Error downloading latest server version info");
            throw request.exception;
        }
        if (request.response.status != 200) return null;

        string str = request.response.Text;
        return str;
    }

    public static LatestUpdateInfo GetLatestUpdateInfo(string updateServer, GamePlatform platform, long gameID,
        UpdateChannel updateChannel)
    {
        
        // The default "dev" is always overwritten by the switch below, or the method throws.
        string updateChannelString = "dev", gameString = Game.GameStr;
        switch (updateChannel)
        {
            case UpdateChannel.Dev:
                updateChannelString = "dev";
                break;
            case UpdateChannel.Stable:
                updateChannelString = "stable";
                break;
            case UpdateChannel.Publish:
                updateChannelString = "publish";
                break;
            default:
                throw new ArgumentOutOfRangeException("updateChannel", updateChannel, null);
        }

        // For example, platform unity_windows, game 7 and the stable channel give
        // <server>/files/unity_windows/7/latest_stable.txt.
        string url = string.Format("{0}/files/{1}/{2}/latest_{3}.txt", updateServer, platform, gameID, updateChannelString);

        var request = new HTTPRequest("get", url);
        request.Send();
        while (!request.isDone) Thread.Sleep(50);

        if (request.exception != null)
        {
            Debug.LogError("Error downloading latest server version info");
            throw request.exception;
        }
        if (request.response.status != 200) return null;

        var str = request.response.Text;
        var latestinfo = LatestUpdateInfo.Parse(str);
        return latestinfo;
    }

    public static string GetUpdateInfoURL(string updateServer, GamePlatform platform, long gameID, UpdateChannel updateChannel)
    {
        // The channel is formatted with its enum name, so Stable gives "Stable.txt". The
        // latest-info file name uses lowercase instead.
        return string.Format("{0}/files/{1}/{2}/{3}.txt", updateServer, platform, gameID, updateChannel);
    }

    protected override void DownloadUpdateInfo()
    {
        try
        {
            GamePlatform platform;
            // Only Windows, macOS and the Linux player are mapped. Any other platform throws, and
            // the catch below reports that as null update info.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    platform = GamePlatform.unity_windows;
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    platform = GamePlatform.unity_osx;
                    break;
                case RuntimePlatform.LinuxPlayer:
                    platform = GamePlatform.unity_linux;
                    break;
                default:
                    throw new NotSupportedException();
            }


            var updateChannel = LocalSettingsManager.Instance.updateChannel;

            var info = GetServerUpdateInfo(LaunchConfig.UpdateServer, platform, (long)LaunchConfig.Instance.gameID, updateChannel);
            Loom.QueueOnMainThread(() => // Continue on the main thread..
            {
                SaveUpdateInfo(info);
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // Failures still reach SaveUpdateInfo, with null, so whatever waits on the result is
            // called in every case.
            Loom.QueueOnMainThread(() => SaveUpdateInfo(null));
        }
    }

    public class LatestUpdateInfo
    {
        public int versionCode;
        public GamePlatform platform;
        public UpdateChannel channel;

        /// <summary>
        /// Reads KEY=VALUE lines split at the first '=', so "VERSION_CODE=42" sets versionCode to
        /// 42. Blank lines and lines starting with "//" are skipped. Lines with no '=' or a leading
        /// '=' are logged, as are unknown keys. Keys are not trimmed. Missing keys keep their
        /// default values. An unparsable number or enum value throws out of Parse.
        /// </summary>
        public static LatestUpdateInfo Parse(string str)
        {
            var info = new LatestUpdateInfo();

            var split = str.Split('\n');
            foreach (var l in split)
            {
                if (l == null || l.Trim().Length <= 0)
                    continue;
                if (l.StartsWith("//"))
                    continue; // comment
                var idx = l.IndexOf('=');
                if (idx <= 0)
                {
                    Debug.LogError("Invalid line: " + l);
                    continue;
                }

                var key = l.Substring(0, idx);
                var value = l.Substring(idx + 1, l.Length - (idx + 1));
                if (key == "VERSION_CODE")
                {
                    info.versionCode = int.Parse(value);
                }
                else if (key == "PLATFORM")
                {
                    info.platform = (GamePlatform) Enum.Parse(typeof(GamePlatform), value);
                }
                else if (key == "CHANNEL")
                {
                    info.channel = (UpdateChannel) Enum.Parse(typeof(UpdateChannel), value);
                }
                else
                {
                    Debug.LogError("Unrecognized key " + key + " on line " + l);
                }
            }
            return info;
        }
    }
}
