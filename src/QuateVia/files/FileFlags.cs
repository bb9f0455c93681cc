using System;

namespace QuateVia.files
{
	/// <summary>How FileOperations writes a file.</summary>
	[Flags]
	public enum FileFlags
	{
		/// <summary>Overwrite the file without keeping its previous version.</summary>
		NoBackup = 0,
		/// <summary>AES-encrypt the contents (the file's header says so, so that reading decrypts it).</summary>
		Aes = 1,
		/// <summary>Keep the previous version of the file as "&lt;file&gt;.bak".</summary>
		Backup = 2,
		/// <summary>Write on a background thread; writes are done in the order they were asked.</summary>
		Async = 4,
		/// <summary>The contents are protobuf data (recorded in the file's header).</summary>
		Protobuf = 8,
		/// <summary>Fail (IOException) if the file already exists.</summary>
		FAIL_IF_EXISTS = 16,
		/// <summary>A relative file path is relative to the common data dir.</summary>
		CommonDataDir = 32
	}
}
