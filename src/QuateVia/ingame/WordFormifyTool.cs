/*
 * Prepares a word-forming trial and works out the order in which its pieces spell the target.
 * WordFormifyTrial picks a model item and keeps the existing LETTER items only if some ordering of
 * them spells the model text. Otherwise it builds one letter item per dash-separated part or per
 * character, then shuffles the items in place. SortCorrectItemOrder consumes the target word from
 * the front. It uses FindCandidates to list the items whose text is a prefix, and recurses when
 * several prefixes compete.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.Tools;

namespace QuateVia.ingame
{
	public class WordFormifyTool
	{

		/// <summary>
		/// Mutates and returns the same trial, and needs at least one item. The model is the first
		/// MODEL item, else the first target, else the item with the longest PlainText.
		/// </summary>
		public static Trial WordFormifyTrial(Trial trial)
		{
			TrialItem modelItem = null;

			foreach (TrialItem item in trial.Items)
			{
				if (item.itemType == ItemType.MODEL)
				{
					modelItem = item;
					break;
				}
			}

			if (modelItem == null)
			{
				foreach (TrialItem item in trial.Items)
				{
					if (item.isTarget)
					{
						modelItem = item;
						break;
					}
				}
			}

			if (modelItem == null)
			{
				TrialItem longestItem = null;
				foreach (TrialItem item in trial.Items)
				{
					// Strict less-than keeps the earlier item on a tie in length.
					if (longestItem == null || longestItem.PlainText.Length < item.PlainText.Length)
					{
						longestItem = item;
					}
				}
				modelItem = longestItem;
			}

			modelItem.itemType = ItemType.MODEL;
			
			List<string> storedLetters = new List<string>();
			bool hasPreview = false;
			
			// Any PREVIEW item returns the trial here, unshuffled and without new letters.
			// Otherwise the LETTER texts are collected in list order.
			for (int i = 0; i < trial.Items.Count; i++)
			{
				TrialItem item = trial.Items[i];
				if (item.itemType == ItemType.PREVIEW)
				{
					hasPreview = true;
					return trial;
				}
				if (item.itemType == ItemType.LETTER)
				{
					storedLetters.Add(item.PlainText);
				}
			}

			// Orderings are only checked for 1 to 8 letters. With 9 or more, the existing letter
			// items are kept unchecked.
			if (!hasPreview && storedLetters.Count > 0 && storedLetters.Count < 9)
			{
				string targetWord = modelItem.PlainText;
				PermutationGenerator permutationGenerator = new PermutationGenerator();
				List<List<string>> result = permutationGenerator.Generate(storedLetters);
				StringBuilder sb;
				bool canFormTarget = false;
				foreach (List<string> list in result)
				{
					sb = new StringBuilder();
					foreach (string str in list)
					{
						sb.Append(str);
					}
					// StartsWith rather than equality, so leftover letters still count: letters c,
					// a, t, s with model "cat" match on the ordering c a t s.
					if (sb.ToString().StartsWith(targetWord))
					{
						canFormTarget = true;
						break;
					}
				}

				// Emptying storedLetters is what triggers the rebuild below. Stepping i back after
				// RemoveAt re-examines the item that shifted into slot i.
				if (!canFormTarget)
				{
					// letters' combination couldn't form the target word, letters are built from the model instead
					storedLetters = new List<string>();
					for (int i = 0; i < trial.Items.Count; i++)
					{
						TrialItem item = trial.Items[i];
						if (item.itemType == ItemType.LETTER)
						{
							trial.Items.RemoveAt(i);
							i--;
						}
					}
				}
			}
				
			// Reached when there were no LETTER items or they were discarded above. Model
			// "ba-na-na" yields items ba, na, na; without a dash each character becomes its own
			// item.
			if (storedLetters.Count == 0)
			{
				bool hasDash = modelItem.PlainText.Contains("-");
				if (hasDash)
				{
					string[] modelChars = modelItem.PlainText.Split('-');
					foreach (string str in modelChars)
					{
						TrialItem letter = new TrialItem(str, str, null);
						trial.AddItem(letter);
					}
				}
				else
				{
					foreach (char ch in modelItem.PlainText)
					{
						TrialItem letter = null;
						if (ch.Equals('-'))
						{
							letter = new TrialItem(ch.ToString(), ch.ToString(), null);
							letter.itemType = ItemType.PREVIEW;
						}
						else
						{
							letter = new TrialItem(ch.ToString(), ch.ToString(), null);
						}
						trial.AddItem(letter);
					}
				}
			}
			
			
			trial.Items.Shuffle();
			return trial;
		}

		/// <summary>
		/// Returns the non-distractor items ordered so their texts concatenate from the start of
		/// targetWord, or null if some item cannot be placed. Target "banana" with na, ba, na gives
		/// ba, then na, then na. The input list is copied, not changed.
		/// </summary>
		public static List<TrialItem> SortCorrectItemOrder(string targetWord, List<TrialItem> itemList)
		{
			string remainder = targetWord;
			List<TrialItem> candidates = null;
			List<TrialItem> candidatesCopy = new List<TrialItem>(itemList);
			List<TrialItem> correctOrder = new List<TrialItem>();
			for (int i = 0; i < candidatesCopy.Count; i++) {
				TrialItem item = candidatesCopy[i];
				if (item.itemType == ItemType.DISTRACTOR) {
					// RemoveAt(i--) steps back so the item shifted into index i is still tested.
					candidatesCopy.RemoveAt(i--);
				}
			}
			while (candidatesCopy.Count > 0)
			{
				candidates = FindCandidates(remainder, candidatesCopy);

				if (candidates.Count == 0)
				{
					// no such candidate
					UnityEngine.Debug.Log ("no candidates for " + remainder);
					return null;
				}

				// A single prefix match is taken with no lookahead.
				if (candidates.Count == 1)
				{
					TrialItem selectedItem = candidates[0];
					string itemString = selectedItem.PlainText;

					candidatesCopy.Remove(selectedItem);
					correctOrder.Add(selectedItem);
					remainder = remainder.Substring(itemString.Length);
				}
				else
				{
					// find if it is a correct one recursively
					bool found = false;
					// With several matches, such as "b" and "ba" for "banana", each is tried by
					// recursing on the rest of the word without that item. The first that succeeds
					// is committed, and the loop continues from the shortened remainder.
					foreach (TrialItem item in candidates)
					{
						string itemString = item.PlainText;
						List<TrialItem> candidatesListCopy = new List<TrialItem>(candidatesCopy);
						candidatesListCopy.Remove(item);
						object result = SortCorrectItemOrder(remainder.Substring(itemString.Length), candidatesListCopy);
						if (result != null)
						{
							candidatesCopy.Remove(item);
							correctOrder.Add(item);
							remainder = remainder.Substring(itemString.Length);
							found = true;
							break;
						}
					}

					if (found == false)
					{
						return null;
					}
				}
				candidates.Clear();
			}
			return correctOrder;
		}

		/// <summary>
		/// Keeps only the first item for each distinct text, so two "na" pieces are not tried
		/// twice.
		/// </summary>
		private static List<TrialItem> FindCandidates(string word, List<TrialItem> items)
		{
			List<TrialItem> candidates = new List<TrialItem>();
			List<string> candidatesStrings = new List<string>();
			for (int i = 0; i < items.Count; i++)
			{
				TrialItem item = items[i];
				string itemString = item.PlainText;
				if (word.StartsWith(itemString) && !candidatesStrings.Contains(itemString))
				{
					candidates.Add(item);
					candidatesStrings.Add(itemString);
				}
			}
			return candidates;
		}
	}
}
