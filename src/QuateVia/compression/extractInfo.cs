/// <summary>
/// Extract Information Helper Struct.
/// Holds the archive file's path and
/// the destination directory's path.
/// </summary>
namespace QuateVia.compression {
	public struct ExtractInfo {
		public string archiveFile;
		public string destinationDir;
		
		public ExtractInfo(string file, string destinationDir) {
			this.archiveFile = file;
			this.destinationDir = destinationDir;
		}

		/// <summary>
		/// Throws NullReferenceException if either path is null, including for
		/// default(ExtractInfo).
		/// </summary>
		public override string ToString()
		{
			return archiveFile.ToString() + " , " + destinationDir.ToString();
		}
	}
}
