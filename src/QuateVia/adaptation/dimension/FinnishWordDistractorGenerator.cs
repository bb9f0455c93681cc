using System;
using System.Collections.Generic;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Word distractors for Finnish: one syllable of the word is changed (a word "ka-la" keyed by its structure
	/// "CV-CV"), or single letters are changed, or a letter is doubled or undoubled (a duration distractor).
	/// </summary>
	public class FinnishWordDistractorGenerator : FinnishSyllableDistractorGenerator
	{
		const string vowels = "aeiouyäö";
		const string consonants = "dhjklmnprstv";

		readonly string distractorSetting;

		public FinnishWordDistractorGenerator(int forceDistractors, string distractorSetting)
			: base(forceDistractors, distractorSetting)
		{
			this.distractorSetting = distractorSetting;
		}

		protected internal override string[] GetRandomDistractor(string target, string structure, int count)
		{
			// A word is split into syllables on '-', and structure must split into the same number
			// of parts so that each syllable has its own structure.
			string[] syllables = target.Split('-');
			string[] structures = structure == null ? null : structure.Split('-');
			// Without a matching structure the whole word, with its hyphens removed, gets
			// single-letter distractors and no duration distractors.
			if (structures == null || structures.Length != syllables.Length)
			{
				return GetRandomDistractors(target.Replace("-", string.Empty), count, 0);
			}

			List<string> distractors = new List<string>();
			for (int i = 0; i < count; i++)
			{
				string distractor = null;
				// After 100 failed tries the last attempt is kept, so a result can equal the
				// target or repeat an earlier distractor.
				for (int tries = 0; tries < 100; tries++)
				{
					int index = RandRange.RandInt(0, syllables.Length);
					// Only one syllable changes per distractor; the others stay as they are.
					string[] changed = (string[])syllables.Clone();
					changed[index] = GetRandomDistractor(syllables[index], structures[index], true, distractorSetting);
					distractor = string.Join("-", changed);
					// Hyphens are ignored here, so "ka-la" and "kal-a" count as the same word.
					if (!distractor.Replace("-", string.Empty).EqualsIgnoreCase(target.Replace("-", string.Empty)) && !ContainsIgnoreCase(distractors, distractor))
					{
						break;
					}
				}
				distractors.Add(distractor);
			}
			return distractors.ToArray();
		}

		/// <summary>
		/// A random letter of the same kind (vowel or consonant) as the given one, in the same case.
		/// Other characters are returned as they are.
		/// </summary>
		public static char GetRandomLetter(char letter)
		{
			// The kind is chosen from the lowercase letter, so both cases behave the same; any
			// letter not in vowels counts as a consonant.
			char lower = char.ToLowerInvariant(letter);
			string kind;
			if (vowels.IndexOf(lower) >= 0)
			{
				kind = vowels;
			}
			else if (char.IsLetter(lower))
			{
				kind = consonants;
			}
			else
			{
				return letter;
			}
			// The random letter can be the input letter itself; callers reject results that equal
			// the word.
			char random = kind[RandRange.RandInt(0, kind.Length)];
			return char.IsUpper(letter) ? char.ToUpperInvariant(random) : random;
		}

		/// <summary>
		/// Count different distractors for the word, none of them the word itself or in exclude. doubleLetterDistractors
		/// of them differ from the word by a doubled or undoubled letter, the others by one changed letter.
		/// </summary>
		public static string[] GetRandomDistractors(string word, int count, int doubleLetterDistractors, string[] exclude = null)
		{
			List<string> distractors = new List<string>();
			for (int i = 0; i < count; i++)
			{
				bool doubleLetter = i < doubleLetterDistractors;
				string distractor = null;
				for (int tries = 0; tries < 100; tries++)
				{
					// The first doubleLetterDistractors results are duration distractors and the
					// rest are single-letter changes.
					distractor = doubleLetter ? ChangeLetterDuration(word) : ChangeLetter(word);
					if (!distractor.EqualsIgnoreCase(word) && !ContainsIgnoreCase(distractors, distractor) &&
						(exclude == null || !ContainsIgnoreCase(exclude, distractor)))
					{
						break;
					}
					// The kind is switched once, after 51 tries; the remaining tries use the other
					// kind.
					if (tries == 50)
					{
						// the word has no other form of this kind
						doubleLetter = !doubleLetter;
					}
				}
				distractors.Add(distractor);
			}
			return distractors.ToArray();
		}

		private static string ChangeLetter(string word)
		{
			List<int> letters = new List<int>();
			for (int i = 0; i < word.Length; i++)
			{
				if (char.IsLetter(word[i]))
				{
					letters.Add(i);
				}
			}
			// A word with no letters comes back unchanged, and the caller then rejects it as
			// equal.
			if (letters.Count == 0)
			{
				return word;
			}
			int index = letters[RandRange.RandInt(0, letters.Count)];
			char letter = GetRandomLetter(word[index]);
			// a doubled letter changes as a whole
			int start = index;
			// The run of equal characters around the index is matched exactly, case included, e.g.
			// "kissa" at index 2 gives start 2 and end 3, so the result is like "kitta".
			while (start > 0 && word[start - 1] == word[index])
			{
				start--;
			}
			int end = index;
			while (end < word.Length - 1 && word[end + 1] == word[index])
			{
				end++;
			}
			return word.Substring(0, start) + new string(letter, end - start + 1) + word.Substring(end + 1);
		}

		private static string ChangeLetterDuration(string word)
		{
			List<string> forms = new List<string>();
			for (int i = 0; i < word.Length; i++)
			{
				if (!char.IsLetter(word[i]))
				{
					continue;
				}
				// A letter followed by the same letter is undoubled. Otherwise it is doubled only
				// if it is not the first letter and differs from the letter before it, e.g.
				// "kissa" gives "kiissa", "kisa" and "kissaa".
				if (i + 1 < word.Length && char.ToLowerInvariant(word[i + 1]) == char.ToLowerInvariant(word[i]))
				{
					forms.Add(word.Remove(i, 1));
				}
				else if (i > 0 && char.ToLowerInvariant(word[i - 1]) != char.ToLowerInvariant(word[i]))
				{
					forms.Add(word.Insert(i, word[i].ToString()));
				}
			}
			// With no possible form the word is returned, and GetRandomDistractors then rejects
			// it.
			if (forms.Count == 0)
			{
				return word;
			}
			return forms[RandRange.RandInt(0, forms.Count)];
		}

		private static bool ContainsIgnoreCase(IList<string> list, string value)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].EqualsIgnoreCase(value))
				{
					return true;
				}
			}
			return false;
		}
	}
}
