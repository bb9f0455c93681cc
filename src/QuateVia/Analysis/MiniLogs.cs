/*
 * Keeps one player's mini-logs, each saved as its own AES-encrypted file named by start date,
 * spread over an unsynched and a synched directory. Construction first splits archive files in the
 * unsynched directory into single-log files. The miniLogs property loads both directories lazily
 * on first access, skips duplicates by start date and sorts by start date. SaveMiniLog appends to
 * the list and writes into the unsynched directory, and NewLogsLoaded merges given files into the
 * list. The two comparers make start date both the identity and the sort key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.Analysis {
	/// <summary>
	/// Two logs are equal when their startDate values are equal; a null is never equal to anything.
	/// LoadMiniLog uses this to skip duplicates.
	/// </summary>
	public struct MiniLogEqualityComparer: IEqualityComparer<ProtoMiniLog> {
		public bool Equals(ProtoMiniLog x, ProtoMiniLog y)
		{
			if(x == null || y == null) {
				return false;
			}
			return x.startDate == y.startDate;
		}

		public int GetHashCode(ProtoMiniLog obj)
		{
			return obj.startDate.GetHashCode();
		}
	}

    /// <summary>
    /// Sorts ascending by startDate, with null entries placed after non-null ones.
    /// </summary>
    public struct MiniLogComparer : IComparer<ProtoMiniLog>
    {

        public int Compare(ProtoMiniLog x, ProtoMiniLog y)
        {
            if(y == null) {
				return -1;
			}
			if(x == null) {
				return 1;
			}
			return x.startDate.CompareTo(y.startDate);
        }
    }

	// holds all the minilogs for a single user.
	public class MiniLogs {

		public const string MINILOGS_CURSOR_FILE = "minilogscursor";
		public const string UNSYNCHED_MINILOGS_DIR = "minilogs";
		public const string SYNCHED_MINILOGS_DIR = "minilogs_synched";
		private const string MINILOG_EXTENSION = ".minilog";
		private const string MINILOG_ARCHIVE_EXTENSION = ".mla";

		private long playerID;
		private List<ProtoMiniLog> _miniLogs = new List<ProtoMiniLog>();
		private bool initialLoadComplete = false;

		public MiniLogs(long playerID) {
			this.playerID = playerID;
			DirectoryInfo unsynchedDir = DataStorage.Instance.GetPlayerGameDir(playerID, UNSYNCHED_MINILOGS_DIR);
			ConvertLogArchives(unsynchedDir);
		}

		#region properties

		/// <summary>
		/// Changing the id affects only later directory lookups; logs already loaded stay in the
		/// list.
		/// </summary>
		public long PlayerID {
			get { return playerID; }
			set {
				if(value != playerID) {
					playerID = value;
				}
			}
		}

		/// <summary>
		/// The first read loads from disk. FindMiniLog and FindLogsForLevel read _miniLogs
		/// directly, so they see only saved or merged logs until this property has been read.
		/// </summary>
		public List<ProtoMiniLog> miniLogs {
			get {
				if(!initialLoadComplete) {
					LoadMiniLogs();
					initialLoadComplete = true;
				}
				return _miniLogs;
			}
		}
		#endregion properties

		private void LoadMiniLogs() {
			DirectoryInfo unsynchedDir = DataStorage.Instance.GetPlayerGameDir(playerID, UNSYNCHED_MINILOGS_DIR);
			DirectoryInfo synchedDir = DataStorage.Instance.GetPlayerGameDir(playerID, SYNCHED_MINILOGS_DIR);
			// The unsynched directory is loaded first, so when a start date appears in both
			// directories, the unsynched copy is the one kept.
			LoadMiniLogs(unsynchedDir);
			LoadMiniLogs(synchedDir);

			SortMiniLogs();
		}

		private void SortMiniLogs() {
			_miniLogs.Sort(new MiniLogComparer());
		}

		/// <summary>
		/// Each archive is split into single-log files, and the archive is deleted only if every
		/// save succeeded, so an archive that fails is retried at the next construction. Logs are
		/// saved with addToLogsList false because the list has not been loaded yet.
		/// </summary>
		private void ConvertLogArchives(DirectoryInfo dir) {
			if(!dir.Exists) {
				return;
			}

			FileInfo[] files = dir.GetFiles("*" + MINILOG_ARCHIVE_EXTENSION);
			for(int i = 0; i < files.Length; i++) {
				try {
					FileInfo fi = files[i];
					List<ProtoMiniLog> miniLogs = LoadMiniLogArchive(fi);
					if(miniLogs != null) {
						bool allSaved = true;
						for(int j = 0; j < miniLogs.Count; j++) {
							ProtoMiniLog log = miniLogs[j];
							// &= records a failure but keeps saving the remaining logs.
							allSaved &= SaveMiniLog(log, false);
						}
						//delete original file
						if(allSaved) {
							fi.Delete();
						}
					}
				} catch(Exception ex) {
					Debug.LogException(ex);
				}
			}
		}
		
		#region io

		private void LoadMiniLogs(DirectoryInfo dir) {
			if(!dir.Exists) {
				return;
			}

			FileInfo[] files = dir.GetFiles("*" + MINILOG_EXTENSION);
			for(int i = 0; i < files.Length; i++) {
				FileInfo fi = files[i];
				LoadMiniLog(fi);
			}
		}

		private void LoadMiniLog(FileInfo miniLogFile) {
			try {
				var equalityComparer = new MiniLogEqualityComparer();
				byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(miniLogFile);
				ProtoMiniLog log = ProtoSerializer.DeserializeProtoObject<ProtoMiniLog>(bytes);
				if(!_miniLogs.Contains(log, equalityComparer)) {
					_miniLogs.Add(log);
				}
			} catch(IOException) {
				//ignore
			} catch(Exception ex) {
				Debug.LogException(ex);
			}
		}

		/// <returns>Whether the mini-log was written to its file.</returns>
		public bool SaveMiniLog(ProtoMiniLog miniLog, bool addToLogsList = true) {
			// This check uses ProtoMiniLog's own equality, not MiniLogEqualityComparer. The log is
			// appended unsorted and stays in the list even if the write below fails and false is
			// returned.
			if(addToLogsList) {
				if(_miniLogs.Contains(miniLog)) {
					throw new InvalidOperationException("MiniLog with date " + miniLog.startDate + " already exists!");
				}
				_miniLogs.Add(miniLog);
			}
			try {

				byte[] miniLogBytes = ProtoSerializer.SerializeProtoObject(miniLog);
				// The path is minilogs/<startDate>.minilog, so a second log with the same start
				// date overwrites the file.
				string miniLogFileName = string.Format("{0}/{1}{2}", UNSYNCHED_MINILOGS_DIR, miniLog.startDate, MINILOG_EXTENSION);
				FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, miniLogFileName);
				FileOperations.WriteBinaryFileAuto(miniLogBytes, file, FileFlags.Aes);
				return true;
			} catch(Exception ex) {
				Debug.LogException(ex);
				return false;
			}
		}

		private List<ProtoMiniLog> LoadMiniLogArchive(FileInfo file) {
			try {
				if(file.Exists && file.Length > 0) {
					byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(file);
					ProtoMiniLogArchive log = ProtoSerializer.DeserializeProtoObject<ProtoMiniLogArchive>(bytes);
					// An archive with a negative id, read for a positive current id, adopts the
					// current id. Any other mismatch is logged and returns null, which leaves the
					// archive file in place.
					if(log.playerID != playerID) {
						if(log.playerID < 0 && playerID > 0) {
							//for unauthenticated playerids
							log.playerID = playerID;
						} else {
							Debug.LogError(string.Format("Invalid player ID in minilog archive, expecting {0}, was {1}", playerID, log.playerID));		
							return null;
						}
					}
					return log.miniLogs;
				} else {
					// A missing or zero-length archive is deleted and yields null.
					file.Delete();
				}
				return null;
			} catch(IOException) {
				//ignore
			} catch(Exception ex) {
				Debug.LogException(ex);
			}
			return null;
		}

		#endregion io

		#region utils

		/// <summary>
		/// Linear search by start date; returns null when nothing matches.
		/// </summary>
		internal ProtoMiniLog FindMiniLog(long timeStamp) {
			if(_miniLogs == null) {
				return null;
			}
			for(int i = 0; i < _miniLogs.Count; i++) {
				ProtoMiniLog minilog = _miniLogs[i];
				if(minilog.startDate == timeStamp) {
					return minilog;
				}
			}
			return null;
		}

		/// <summary>
		/// ref lets a null list be created for the caller. Matches are appended after any existing
		/// contents, and names are compared with ordinal string equality.
		/// </summary>
		internal void FindLogsForLevel(string levelName, ref List<ProtoMiniLog> logList) {
			if(_miniLogs == null) {
				return;
			}
			if(logList == null) {
				logList = new List<ProtoMiniLog>();
			}
			for(int i = 0; i < _miniLogs.Count; i++) {
				ProtoMiniLog minilog = _miniLogs[i];
				if(minilog.levelName == levelName) {
					logList.Add(minilog);
				}
			}
		}

		public void GetUnsynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs) {
			GetMiniLogFiles(localMiniLogs, UNSYNCHED_MINILOGS_DIR);
		}

		public void GetSynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs) {
			GetMiniLogFiles(localMiniLogs, SYNCHED_MINILOGS_DIR);
		}

		private void GetMiniLogFiles(HashSet<FileInfo> localMiniLogs, string subdir) {
			DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(playerID, subdir);
			if(!dir.Exists) {
				return;
			}
			FileInfo[] array = dir.GetFiles();
			foreach(FileInfo file in array) {
				// Collects both single-log and archive files.
				if(file.Name.EndsWith(MINILOG_EXTENSION) || file.Name.EndsWith(MINILOG_ARCHIVE_EXTENSION)) {
					localMiniLogs.Add(file);
				}
			}
		}

		#endregion utils

		/// <summary>
		/// Each file goes through the same duplicate check before the whole list is re-sorted. This
		/// does not run the initial load; a later first read of miniLogs adds the disk logs,
		/// skipping duplicates.
		/// </summary>
		internal void NewLogsLoaded(List<FileInfo> newLogs) {
			foreach(var file in newLogs) {
				LoadMiniLog(file);
			}
			SortMiniLogs();
		}

	}
}
