/*
 * Generates wrong-answer syllables for a target syllable and adapts how many are shown.
 * GetDistractors reads the stored count for the item's structure code from PlayerKnowledge, caps
 * or forces it, and asks GetRandomDistractor for that many distinct strings. Each string is built
 * by swapping one part of the target for a random letter, vowel pair or consonant pair, according
 * to the structure. TrialFinished moves the stored count up by one after a first-try correct
 * answer and down by one otherwise, keeping it between 1 and maxDistractors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension
{
	public class FinnishSyllableDistractorGenerator: DistractorGenerator
	{

		/// <summary>
		/// Static, so all instances share one cap, and each constructor call overwrites it with 4
		/// or with a positive forceDistractors.
		/// </summary>
		private static int maxDistractors = 4;
		
		private int forceDistractors;

		readonly string distractorSetting;

		public FinnishSyllableDistractorGenerator (int forceDistractors, string distractorSetting)
		{
			maxDistractors = 4;
			this.forceDistractors = forceDistractors;
			this.distractorSetting = distractorSetting;

			if (forceDistractors > 0)
			{
				maxDistractors = forceDistractors;
			}
		}

		/// <summary>
		/// Structure codes parsed from the content string: C and V mark consonant and vowel
		/// positions, and a pair LL is one vowel written twice, as the switch cases build it.
		/// </summary>
		private enum SyllableStructure
		{
			CV,
			CC,
			VC,
			VV,
			LL,
			LLC,
			VVC,
			VCC,
			CVVC,
			CLLC,
			CVV,
			CLL,
			CVCC,
			CVC,
			UNDEFINED
		}

		/// <summary>
		/// Replacement pools. con2 is the consonant pool used at the end of a syllable and lacks v
		/// and j, concon holds two-consonant endings, and dift holds vowel pairs.
		/// </summary>
		static readonly string [] con = new string[11] {"p","t","k","s","l","r","m","n","v","j","h"};
		static readonly string [] con2 = new string[9] {"p","t","k","s","l","r","m","n","h"};
		static readonly string [] concon = new string[13] {"lp","lt","lk","ls","rp","rt","rk","rs","np","nt","nk","ns","mp"};
		static readonly string [] voc = new string[8] {"a","e","i","o","u","y","ä","ö"};
		static readonly string [] dift = new string[17] {"ai","ei","oi","ui","äi","öi","yi","au","ou","eu","iu","äy","öy","ey","ie","uo","yö"};

		/// <summary>
		/// Alternative pools, used only for CV and CC targets when distractorSetting is "tonga".
		/// </summary>
		static readonly string [] vocTonga = new string[5] { "a", "e", "i", "o", "u" };
		static readonly string [] con3Tonga = new string[] {"p", "t", "k", "s", "l", "m", "n", "v", "j", "h", "b", "d", "f", "g" };

		/// <summary>
		/// Picks one entry of the array with RandRange.RandInt over 0 and the array length.
		/// </summary>
		private static string Generate(string[] from)
		{
			return from[RandRange.RandInt(0,from.Length)];
		}

        /// <summary>
        /// Builds count distractors, retrying each one up to 100 times until it differs from the
        /// target and from earlier picks, both compared ignoring case; after 100 tries the last
        /// candidate is kept anyway. allowSame is passed as true, so the forbidden-word check is
        /// not applied on this path.
        /// </summary>
        protected internal virtual string[] GetRandomDistractor(string target, string structure, int count)
        {
            IList<string> distractors = new List<string>();
            int loops = 0;
            for (int i = 0; i < count; i++)
            {
                bool cont = true;
                String temp = "-";
                int tries = 0;
                while (cont && tries < 100)
                {
                    ++loops;
                    ++tries;
                    cont = false;
                    temp = GetRandomDistractor(target, structure, true, distractorSetting);

                    if (ExtensionMethods.EqualsIgnoreCase(temp, target))
                    {
                        cont = true;
                    }
                    else
                    {
                        foreach (String s in distractors)
                        {
                            if (ExtensionMethods.EqualsIgnoreCase(s, temp))
                            {
                                cont = true;
                                break;
                            }
                        }
                    }
                }
                distractors.Add(temp);
            }

            string[] rd = new String[distractors.Count];
            distractors.CopyTo(rd, 0);
            return rd;
        }

        /// <summary>
        /// With allowSame false, loops without limit until the candidate differs from the target
        /// (case-sensitive here) and passes IsAllowed.
        /// </summary>
        public static string GetRandomDistractor(string target, string structure, bool allowSame, string distractorSetting)
        {
			string temp = GetRandomDistractor(target, structure, distractorSetting);
            if (!allowSame)
            {
				while (temp.Equals(target) || !IsAllowed(temp))
                {
					temp = GetRandomDistractor (target, structure, distractorSetting);
                }
            }
            return temp;
        }

        static readonly HashSet<String> forbiddenWords = new HashSet<String>() { "fag", "cum", "ass", "tit" };
        private static bool IsAllowed(string distractor)
        {
            if (forbiddenWords.Contains(distractor)) return false;
            return true;
        }

        /// <summary>
        /// Builds one candidate. With no structure, every letter is replaced through
        /// FinnishWordDistractorGenerator.GetRandomLetter. An unparsable structure becomes
        /// UNDEFINED, which changes one random position.
        /// </summary>
        private static string GetRandomDistractor(string target, string structureString, string distractorSetting)
		{

            StringBuilder sb = new StringBuilder();
			if (structureString == null && target != null) 
			{
				for (int i = 0; i < target.Length; ++i) 
				{
					sb.Append(FinnishWordDistractorGenerator.GetRandomLetter(target[i]));
				}
				return sb.ToString();
			}

			SyllableStructure structure = SyllableStructure.UNDEFINED;
			try
			{
				// Enum.Parse is case-sensitive here and throws on unknown codes; the catch leaves
				// the structure as UNDEFINED.
				structure = (SyllableStructure)Enum.Parse( typeof(SyllableStructure), structureString.Trim() );
			}
			catch(Exception){}

			if (distractorSetting != null && distractorSetting.EqualsIgnoreCase ("tonga"))
			{
				// Only CV and CC use the alternative pools; all other structures go on to the
				// switch even with this setting.
				if (structure == SyllableStructure.CV || structure == SyllableStructure.CC)
				{
					if (RandRange.RandInt(0,2) == 0)
					{
						sb.Append(target[0]);
						sb.Append(Generate(vocTonga));
						return sb.ToString();
					}
					else
					{
						sb.Append(Generate(con3Tonga));
						sb.Append(target[1]);
						return sb.ToString();
					}
				}
			}
				
			string randomVowel = null;			

			switch (structure)
			{
			// Example: target "talo" with position 2 keeps "ta", replaces 'l' with a consonant
			// from con and keeps "o". A character found in neither pool is replaced by a random
			// character of the target.
			case SyllableStructure.UNDEFINED:
				int rand = RandRange.RandInt(0,target.Length);
				char ch = target[rand];
				sb.Append(target.Substring(0,rand));
				if (Contains(voc,ch))
				{
					sb.Append(Generate(voc));
				}
				else if(Contains(con,ch))
				{
					sb.Append(Generate(con));
				}
				else 
				{
					sb.Append(target[RandRange.RandInt(0,target.Length)]);
				}
				sb.Append(target.Substring(rand+1, target.Length-rand-1));
				return sb.ToString();
			
			// Example: "ka" becomes 'k' plus a random vowel, or a random consonant plus 'a';
			// either can reproduce the target, which the count-based caller filters out.
			case SyllableStructure.CV:
				if (RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(Generate(voc));
					return sb.ToString();
				}
				else
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					return sb.ToString();
				}
	
			case SyllableStructure.VC:
				if (RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				else
				{
					sb.Append(Generate(voc));
					sb.Append(target[1]);
					return sb.ToString();
				}

			// Ignores the target and returns a random vowel pair.
			case SyllableStructure.VV:
				return Generate(dift);

			case SyllableStructure.LL: 
				randomVowel = Generate(voc);
				sb.Append(randomVowel);
				sb.Append(randomVowel);
				return sb.ToString();

			case SyllableStructure.LLC:
				if (RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				else 
				{
					randomVowel = Generate(voc);
					sb.Append(randomVowel);
					sb.Append(randomVowel);
					sb.Append(target[2]);
					return sb.ToString();
				}
			
			case SyllableStructure.VVC:
				if (RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				else
				{
					sb.Append(Generate(dift));
					sb.Append(target[2]);
					return sb.ToString();
				}

			case SyllableStructure.VCC:
				if (RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(Generate(concon));
					return sb.ToString();
				}
				else
				{
					sb.Append(Generate(voc));
					sb.Append(target[1]);
					sb.Append(target[2]);
					return sb.ToString();
				}

			// One of three edits: a new first consonant, a new vowel pair in the middle, or a new
			// final consonant from con2.
			case SyllableStructure.CVVC:
				int rn = RandRange.RandInt(0,3);
				if ( rn == 0)
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 1)
				{
					sb.Append(target[0]);
					sb.Append(Generate(dift));
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 2)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(target[2]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				break;

			case SyllableStructure.CLLC:
				rn = RandRange.RandInt(0,3);
				if ( rn == 0)
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 1)
				{
					randomVowel = Generate(voc);
					sb.Append(target[0]);
					sb.Append(randomVowel);
					sb.Append(randomVowel);
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 2)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(target[2]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				break;

			case SyllableStructure.CVV:
				if ( RandRange.RandInt(0,2) == 0)
				{
					sb.Append(target[0]);
					sb.Append(Generate(dift));
					return sb.ToString();
				}	
				else
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					return sb.ToString();
				}

			case SyllableStructure.CLL:
				if ( RandRange.RandInt(0,2) == 0)
				{
					randomVowel = Generate(voc);
					sb.Append(target[0]);
					sb.Append(randomVowel);
					sb.Append(randomVowel);
					return sb.ToString();
				}	
				else
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					return sb.ToString();
				}

			case SyllableStructure.CVCC:
				rn = RandRange.RandInt(0,3);
				if ( rn == 0)
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 1)
				{
					sb.Append(target[0]);
					sb.Append(Generate(voc));
					sb.Append(target[2]);
					sb.Append(target[3]);
					return sb.ToString();
				}
				else if ( rn == 2)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(Generate(concon));
					return sb.ToString();
				}
				break;

			case SyllableStructure.CVC:
				rn = RandRange.RandInt(0,3);
				if ( rn == 0)
				{
					sb.Append(Generate(con));
					sb.Append(target[1]);
					sb.Append(target[2]);
					return sb.ToString();
				}
				else if ( rn == 1)
				{
					sb.Append(target[0]);
					sb.Append(Generate(voc));
					sb.Append(target[2]);
					return sb.ToString();
				}
				else if ( rn == 2)
				{
					sb.Append(target[0]);
					sb.Append(target[1]);
					sb.Append(Generate(con2));
					return sb.ToString();
				}
				break;
			
				
			}
			// Reached by structures that have no case in the switch, such as CC outside the tonga
			// setting. The target itself is returned, which the count-based caller treats as equal
			// to the target and retries.
			UnityEngine.Debug.Log ("SyllableDistractorGenerator couldn't find category " + structureString);
			return target;
		}

		/// <summary>
		/// Case-insensitive match of one character against the pool entries; two-letter entries
		/// never match.
		/// </summary>
		private static bool Contains(string [] voc2, char c)
		{
			foreach (string s in voc2)
			{
				if (s.EqualsIgnoreCase(c.ToString()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Content codes starting with "M" return every instance except the target, with no count
		/// limit. Otherwise the count is the stored value for this code, capped at
		/// GetMaxDistractors, replaced by a positive forceDistractors, and raised to at least 1.
		/// </summary>
		public virtual IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
		{
			IList<TrialItem> distractors = new List<TrialItem>();

			if (content.content.StartsWith("M"))
			{
				foreach(string instance in content.instances)
				{
					if (!(instance.Equals(target.RichText)))
					{
						TrialItem td = new TrialItem(instance, instance, String.Empty);
						distractors.Add(td);
					}
				}
				return distractors;
			}

			int distractorsCount = PlayerKnowledge.GetDistractorsCount(content.content);

			// Example: a stored 6 with a cap of 4 gives 4; forceDistractors 3 then gives 3, and a
			// forced value is used even when it is above the cap.
			distractorsCount = Math.Min(GetMaxDistractors(),distractorsCount);

			if (forceDistractors > 0)
			{
				distractorsCount = forceDistractors;
			}

			if (distractorsCount < 1)
			{
				distractorsCount = 1;
				// A stored count below 1 is also written back as 1.
				PlayerKnowledge.SetDistractorsCount(content.content, 1);
			}

			string [] ds = GetRandomDistractor(target.RichText, content.content, distractorsCount);

			foreach (string st in ds)
			{
				TrialItem td = new TrialItem(st, st, String.Empty);
				distractors.Add(td);
			}
				
			return distractors;
		}

		/// <summary>
		/// The percentage argument is ignored.
		/// </summary>
		public virtual IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
		{
			return GetDistractors(adjustedContentDimension, target, content);
		}
			
		public virtual int GetMaxDistractors()
		{
			return maxDistractors;
		}

		/// <summary>
		/// Adapts the stored count for a structure: a first-try correct answer adds one while below
		/// maxDistractors, and any other result subtracts one while above 1. A stored value below 1
		/// is treated as 1, so it is not lowered further, and a correct answer raises it to 1.
		/// </summary>
		public virtual void TrialFinished (string structure, TrialResult trialResult)
		{
			int distractorsCount = PlayerKnowledge.GetDistractorsCount(structure);

			if (distractorsCount < 1)
			{
				distractorsCount = 1;
			}
					
			if (trialResult == TrialResult.CorrectOnFirst)
			{

				if (distractorsCount < maxDistractors)
				{
					PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
				}
			}
			else
			{
				if (distractorsCount > 1)
				{
					PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
				}
			}
		}
	}
}
