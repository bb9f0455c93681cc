/*
 * Holds one downloadable file's description. Parse fills the fields from a line, and ToString
 * writes them back in the same order.
 */
using System.Text;

namespace QuateVia.http
{
    /// <summary>
    /// A downloadable file: its URI, size in bytes and checksum. As a line: uri|size|checksum.
    /// </summary>
    public class FileListEntry
    {
        public string fileURI;
        public long fileSize;
        public string fileCheckSum;

        public FileListEntry()
        {
        }

        public FileListEntry(string fileURI, long fileSize, string fileCheckSum)
        {
            this.fileURI = fileURI;
            this.fileSize = fileSize;
            this.fileCheckSum = fileCheckSum;
        }

        /// <summary>
        /// Splits on every '|' and reads the first three fields. A line with fewer than three
        /// fields throws IndexOutOfRangeException, and a non-numeric size throws FormatException.
        /// For example, "a.zip|1024|abc" gives fileURI "a.zip", fileSize 1024 and fileCheckSum
        /// "abc".
        /// </summary>
        public virtual void Parse(string line)
        {
            string[] strs = line.Split('|');
            fileURI = strs[0];
            fileSize = long.Parse(strs[1]);
            fileCheckSum = strs[2];
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(fileURI);
            sb.Append('|');
            sb.Append(fileSize);
            sb.Append('|');
            sb.Append(fileCheckSum);
            return sb.ToString();
        }
    }
}
