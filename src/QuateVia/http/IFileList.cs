using System.IO;

namespace QuateVia.http
{
    /// <summary>A list of files read from a signed file list.</summary>
    public interface IFileList
    {
        /// <summary>
        /// Replaces the list's contents with those read from the file.
        /// </summary>
        void Load(FileInfo fileListFile);
    }
}
