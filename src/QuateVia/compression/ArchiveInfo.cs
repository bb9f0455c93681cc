/// <summary>
/// ArchiveInformation Helper Struct.
/// </summary>
namespace QuateVia.compression {
	public struct ArchiveInfo {

		/// <summary>
		/// Destination path for the new directory or archive's destination.
		/// </summary>
		public string destinationArchivePath;

		/// <summary>
		/// Folders to be included in the archive. Can be multiple or single folder path Strings.<br></br>
		/// In the case of multiple folders, they will be separated by a comma ','.<br></br>
		/// Recommendation is to use full paths. 
		/// </summary>
		public string sourceFolderPaths;

		/// <summary>
		/// Throws NullReferenceException while either field is null, as in default(ArchiveInfo).
		/// </summary>
		public override string ToString()
		{
			return destinationArchivePath.ToString() + " , " + sourceFolderPaths.ToString();
		}
	}
}
