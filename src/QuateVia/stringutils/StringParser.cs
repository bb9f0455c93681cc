using System;
using System.Globalization;

namespace QuateVia.stringutils
{
	/// <summary>
	/// Lenient parsing of numbers and lists from texts (settings, file names, level files).
	/// </summary>
	public static class StringParser
	{
		/// <summary>
		/// Comma, space and tab all separate items, so "1, 2" and "1 2" give the same list.
		/// </summary>
		private static readonly char[] LIST_SEPARATORS = { ',', ' ', '\t' };

		/// <summary>
		/// The number in the text, or 0 if the text is not a whole number.
		/// </summary>
		public static long GetLong(string text)
		{
			long value;
			// Trimmed and read with the invariant culture, so " -12 " gives -12 on any locale;
			// null, decimals and values out of range give 0.
			if (text != null && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return 0;
		}

		/// <summary>
		/// The number in the text, or 0 if the text is not a whole number.
		/// </summary>
		public static int GetInt(string text)
		{
			int value;
			if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return 0;
		}

		/// <summary>
		/// Splits a comma or space separated list into its (non-empty) items.
		/// </summary>
		public static string[] SplitString(string text)
		{
			if (text == null)
			{
				return new string[0];
			}
			// Empty entries are dropped, so a run of separators such as ", " never yields an empty
			// item.
			return text.Split(LIST_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
