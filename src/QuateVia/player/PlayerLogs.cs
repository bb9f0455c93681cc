/*
 * Holds a player's ID and lists the files in that player's unsynchronized-logs folder.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.player
{
    public class PlayerLogs
    {
        private readonly long playerID;

        public PlayerLogs(long id)
        {
            playerID = id;
        }

        /// <summary>
        /// Returns an empty list if the folder does not exist, and null if listing it throws, so a
        /// caller must handle both.
        /// </summary>
        private List<FileInfo> GetUnsynchronizedLogFiles()
        {
            var dir = DataStorage.Instance.GetUnsynchedLogsDir(playerID);

            try
            {
                var list = new List<FileInfo>();
                if (dir.Exists)
                {
                    list.AddRange(dir.GetFiles());
                }
                return list;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
