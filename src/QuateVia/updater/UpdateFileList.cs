/*
 * Models a signed list of update archives. Each entry maps an archive file and its size to an
 * uncompressed relative path, size and checksum, stored as one pipe-separated line. Load reads a
 * signature from the first line and parses every later line. It then verifies the signature
 * against the list as re-serialized by ToString, which sorts entries by uncompressed path and
 * joins them with newlines, so the check depends on that exact form.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using QuateVia;
using QuateVia.files;
using QuateVia.http;

namespace QuateVia.updater
{
	public class UpdateFileListEntry : FileListEntry, IComparable<UpdateFileListEntry>
	{
		public string uncompressedRelativePath;
		public long uncompressedFileSize;
		
		public UpdateFileListEntry ()
		{
		}
		
		public UpdateFileListEntry (string archiveFileName, long archiveFileSize, string uncompressedRelativePath, long fileSize, string hashStr)
		{
			fileURI = archiveFileName;
			this.fileSize = archiveFileSize;
			this.uncompressedRelativePath = uncompressedRelativePath;
			uncompressedFileSize = fileSize;
      fileCheckSum = hashStr;
		}
		
		public int CompareTo (UpdateFileListEntry o)
		{
			// Uses string.CompareTo, which is culture-sensitive.
			return uncompressedRelativePath.CompareTo (o.uncompressedRelativePath);
		}
    
		/// <summary>
		/// The field order must match Parse: archive|archiveSize|path|size|checksum.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append (fileURI);
			sb.Append ('|');
			sb.Append (fileSize);
			sb.Append ('|');
			sb.Append (uncompressedRelativePath);
			sb.Append ('|');
			sb.Append (uncompressedFileSize);
			sb.Append ('|');
			sb.Append (fileCheckSum);
			return sb.ToString ();
		}

		public override void Parse (string str)
		{
			// Fewer than five fields throw IndexOutOfRangeException; non-numeric sizes throw
			// FormatException.
			string[] strs = str.Split ('|');
			int i = 0;
			fileURI = strs [i++];
			fileSize = long.Parse (strs [i++]);
			uncompressedRelativePath = strs [i++];
			uncompressedFileSize = long.Parse (strs [i++]);
			fileCheckSum = strs [i++];
		}
	}

	public class UpdateFileList : List<UpdateFileListEntry>, IFileList
	{
		public UpdateFileList ()
		{
		}
		
		public override string ToString ()
		{
			// Sorting reorders the list itself, not only the output.
			Sort ();
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < Count; i++) {
				UpdateFileListEntry entry = this [i];
				if (i > 0) {
					sb.Append ('\n');
				}
				sb.Append (entry.ToString ());
			}
			return sb.ToString ();
		}
		
		public void Load (FileInfo fileListFile)
		{
			Clear ();
			string[] lines = FileOperations.ReadTextLines (fileListFile, true);
			string signature = lines [0];
			for (int i = 1; i < lines.Length; i++) {
				string line = lines [i];
				UpdateFileListEntry fileEntry = new UpdateFileListEntry ();
				fileEntry.Parse (line);
				Add (fileEntry);
			}
			// When this throws, the list has already been filled and sorted.
			bool sigOk = QuateVia.encryption.UpdaterPublicKey.VerifySignature (signature, ToString ());
			if (!sigOk) {
				throw new System.IO.IOException ("File signature verification failed!");
			}
		}

	}
}
