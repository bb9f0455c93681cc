/*
 * Reads and writes the game's files. WriteBinaryFileAuto resolves the path, compresses when that
 * is smaller, optionally encrypts and prefixes the header. It then writes at once or queues the
 * write behind earlier async writes. ReadBinaryFileBytesAuto undoes these steps in reverse order.
 * The rest are raw and text reads and writes, UTF-8 line splitting, backup naming, folder clearing
 * and IO error handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using QuateVia.compression;
using QuateVia.encryption;
using UnityEngine;

namespace QuateVia.files
{
	/// <summary>
	/// Reading and writing the game's files. "Auto" files start with a header (AUTO_HEADER and a format byte) that
	/// tells whether the rest is GZip-compressed (done when it makes the file smaller) and/or AES-encrypted, so
	/// that ReadBinaryFileBytesAuto gets back what WriteBinaryFileAuto was given; a file without the header is
	/// read as it is.
	/// </summary>
	public static class FileOperations
	{
		public const FileFlags DefaultFileFlags = FileFlags.Backup;

		private const string BACKUP_EXTENSION = ".bak";
		private static readonly byte[] AUTO_HEADER = { (byte)'Q', (byte)'V', (byte)'F', 1 };
		/// <summary>
		/// These are bits of the format byte that follows AUTO_HEADER, and they combine: 3 means
		/// GZip then AES.
		/// </summary>
		private const byte FORMAT_AES = 1;
		private const byte FORMAT_GZIP = 2;
		private const byte FORMAT_PROTOBUF = 4;
		private const int AES_SEED = 0x51564631;

		// Windows ERROR_HANDLE_DISK_FULL, ERROR_DISK_FULL; ENOSPC elsewhere
		private const int ERROR_HANDLE_DISK_FULL = 0x27;
		private const int ERROR_DISK_FULL = 0x70;
		private const int ENOSPC = 28;

		/// <summary>
		/// asyncWrites is the tail of the chain of queued writes. The lock stops two callers from
		/// continuing the same tail and losing one write.
		/// </summary>
		private static readonly object asyncLock = new object();
		private static Task asyncWrites = Task.CompletedTask;

		public static byte[] ReadBinaryFileBytesAuto(FileInfo file)
		{
			byte[] bytes = ReadBinaryFileRaw(file);
			// A file no longer than the signature cannot hold a format byte. Such a file, and any
			// file without the signature, comes back unchanged.
			if (bytes.Length <= AUTO_HEADER.Length)
			{
				return bytes;
			}
			for (int i = 0; i < AUTO_HEADER.Length; i++)
			{
				if (bytes[i] != AUTO_HEADER[i])
				{
					return bytes;
				}
			}

			byte format = bytes[AUTO_HEADER.Length];
			int headerLength = AUTO_HEADER.Length + 1;
			byte[] data = new byte[bytes.Length - headerLength];
			Array.Copy(bytes, headerLength, data, 0, data.Length);

			// Decryption must come before decompression, the reverse of the writer, which
			// compresses first.
			if ((format & FORMAT_AES) != 0)
			{
				data = EncryptionTool.DecryptInsecure(data, AES_SEED);
			}
			if ((format & FORMAT_GZIP) != 0)
			{
				data = GZipTool.UncompressBytesGZip(data);
			}
			return data;
		}

		public static void WriteBinaryFileAuto(byte[] data, FileInfo file, FileFlags flags = DefaultFileFlags)
		{
			// FileInfo.ToString gives the path as it was passed in, so only a relative path is
			// moved under the common folder.
			if ((flags & FileFlags.CommonDataDir) != 0 && !Path.IsPathRooted(file.ToString()))
			{
				file = new FileInfo(Path.Combine(DataStorage.Instance.GetCommonDir().FullName, file.ToString()));
			}

			byte format = 0;
			byte[] content = data;
			// Compression is kept only when it shrinks the data. For example, 1000 bytes that
			// compress to 300 are stored as 300 bytes with format 2, after the 5 header bytes.
			byte[] compressed = GZipTool.CompressGZip(data);
			if (compressed.Length < data.Length)
			{
				content = compressed;
				format |= FORMAT_GZIP;
			}
			if ((flags & FileFlags.Aes) != 0)
			{
				content = EncryptionTool.EncryptInsecure(content, AES_SEED);
				format |= FORMAT_AES;
			}
			// The Protobuf bit is only recorded. ReadBinaryFileBytesAuto does not act on it.
			if ((flags & FileFlags.Protobuf) != 0)
			{
				format |= FORMAT_PROTOBUF;
			}

			// bytes is a new array, so the caller may change data after an async write is queued.
			byte[] bytes = new byte[AUTO_HEADER.Length + 1 + content.Length];
			Array.Copy(AUTO_HEADER, bytes, AUTO_HEADER.Length);
			bytes[AUTO_HEADER.Length] = format;
			Array.Copy(content, 0, bytes, AUTO_HEADER.Length + 1, content.Length);

			if ((flags & FileFlags.Async) != 0)
			{
				lock (asyncLock)
				{
					// Each write continues the previous one, so async writes run one at a time in
					// call order. Errors are logged and never reach the caller, and the next write
					// still runs.
					asyncWrites = asyncWrites.ContinueWith(previous =>
					{
						try
						{
							WriteFile(file, bytes, flags);
						}
						catch (Exception e)
						{
							Debug.LogError("Could not write " + file.FullName);
							Debug.LogException(e);
						}
					}, TaskScheduler.Default);
				}
			}
			else
			{
				WriteFile(file, bytes, flags);
			}
		}

		private static void WriteFile(FileInfo file, byte[] bytes, FileFlags flags)
		{
			// Missing parent folders are created first. The .bak copy replaces any older one
			// before the file is overwritten.
			file.Directory.Create();
			if ((flags & FileFlags.Backup) != 0 && File.Exists(file.FullName))
			{
				File.Copy(file.FullName, file.FullName + BACKUP_EXTENSION, true);
			}
			// CreateNew throws IOException when the file already exists; Create truncates it.
			FileMode mode = (flags & FileFlags.FAIL_IF_EXISTS) != 0 ? FileMode.CreateNew : FileMode.Create;
			using (FileStream stream = new FileStream(file.FullName, mode, FileAccess.Write))
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			file.Refresh();
		}

		public static byte[] ReadBinaryFileRaw(FileInfo file)
		{
			return File.ReadAllBytes(file.FullName);
		}

		public static void WriteBinaryFileRaw(FileInfo file, byte[] data)
		{
			file.Directory.Create();
			File.WriteAllBytes(file.FullName, data);
			file.Refresh();
		}

		public static string ReadTextFile(FileInfo file)
		{
			return File.ReadAllText(file.FullName);
		}

		public static void WriteTextFile(FileInfo file, string text)
		{
			file.Directory.Create();
			File.WriteAllText(file.FullName, text);
			file.Refresh();
		}

		public static string[] ReadTextLines(FileInfo file, bool skipEmptyLines)
		{
			return ReadTextLinesList(ReadBinaryFileRaw(file), skipEmptyLines).ToArray();
		}

		public static List<string> ReadTextLinesList(byte[] bytes, bool skipEmptyLines = false)
		{
			List<string> lines = new List<string>();
			// A byte order mark is detected and dropped. With skipEmptyLines, lines holding only
			// whitespace are also dropped.
			using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (skipEmptyLines && line.Trim().Length == 0)
					{
						continue;
					}
					lines.Add(line);
				}
			}
			return lines;
		}

		/// <summary>A free name for putting a broken file or folder aside: "&lt;path&gt;.bak", "&lt;path&gt;.1.bak", ...</summary>
		public static string GetBakFileName(string path)
		{
			// For save.dat this tries save.dat.bak, then save.dat.1.bak, save.dat.2.bak and so on,
			// until a name is neither a file nor a folder.
			string bakName = path + BACKUP_EXTENSION;
			for (int i = 1; File.Exists(bakName) || Directory.Exists(bakName); i++)
			{
				bakName = path + "." + i + BACKUP_EXTENSION;
			}
			return bakName;
		}

		/// <summary>Deletes everything in the folders, and the folders themselves if deleteRoot.</summary>
		public static void DelTree(bool deleteRoot, params DirectoryInfo[] dirs)
		{
			foreach (DirectoryInfo dir in dirs)
			{
				if (!dir.Exists)
				{
					continue;
				}
				// Without deleteRoot the folder itself stays, emptied. Folders that do not exist
				// are skipped.
				if (deleteRoot)
				{
					dir.Delete(true);
				}
				else
				{
					foreach (FileInfo file in dir.GetFiles())
					{
						file.Delete();
					}
					foreach (DirectoryInfo subDir in dir.GetDirectories())
					{
						subDir.Delete(true);
					}
				}
				dir.Refresh();
			}
		}

		/// <summary>
		/// For a caller that catches an IOException: a full disk is logged and thrown on, as nothing can be saved;
		/// any other IO error is logged and the caller carries on.
		/// </summary>
		public static void CheckDiskFullException(IOException e)
		{
			// The low 16 bits of HResult hold the Windows error code. For example, 0x80070070
			// gives 0x70, disk full.
			int code = e.HResult & 0xFFFF;
			if (code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL || e.HResult == ENOSPC)
			{
				Debug.LogError("Disk full: " + e.Message);
				// ExceptionDispatchInfo rethrows the exception while keeping its original stack
				// trace.
				ExceptionDispatchInfo.Capture(e).Throw();
			}
			Debug.LogException(e);
		}
	}
}
