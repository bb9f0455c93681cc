/*
 * Generates all orderings of a string list by recursive swapping: each position in turn takes
 * every remaining element, the rest is permuted, then the swap is undone to restore the order.
 */
using System.Collections.Generic;

namespace QuateVia.Tools
{
	/// <summary>
	/// Lists every ordering of a list's elements.
	/// </summary>
	public class PermutationGenerator
	{
		public List<List<string>> Generate(List<string> items)
		{
			List<List<string>> result = new List<List<string>>();
			// Works on a copy, so the caller's list is left unchanged; n items give n! lists,
			// repeated items give repeated orderings, and an empty list gives one empty list.
			Permute(new List<string>(items), 0, result);
			return result;
		}

		private void Permute(List<string> items, int start, List<List<string>> result)
		{
			// At the last position only one choice remains, so a snapshot copy of the current
			// order is stored.
			if (start >= items.Count - 1)
			{
				result.Add(new List<string>(items));
				return;
			}
			for (int i = start; i < items.Count; i++)
			{
				Swap(items, start, i);
				Permute(items, start + 1, result);
				Swap(items, start, i);
			}
		}

		private static void Swap(List<string> items, int a, int b)
		{
			string temp = items[a];
			items[a] = items[b];
			items[b] = temp;
		}
	}
}
