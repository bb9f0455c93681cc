namespace QuateVia.files
{
	public static class ResourceListHelper
	{
		/// <summary>A path with '/' separators and no trailing separator, as the resource list writes paths.</summary>
		public static string NormalizeDirectory(string path)
		{
			// For example, "a\b/" gives "a/b" and "a//" gives "a".
			return path.Replace('\\', '/').TrimEnd('/');
		}
	}
}
