/*
 * Chooses what to quiz the player on next within one content dimension and keeps a short history
 * of trial results to steer the difficulty. Content is parsed once per content name from text
 * lines into ContentData entries, which are held in the shared static cache. GetNextTrial reads
 * the recent score, picks a content entry, picks a target instance from it, and asks the
 * distractor generator for the rest of the trial. TrialFinished then appends that trial's score
 * and forwards the result for the content used by the last GetNextTrial. Whether an item counts as
 * known comes from PlayerKnowledge compared with the static ItemKnowledgeLimit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation.generaldimension {
	public class GeneralDimension {

		#region MEMBER_VARIABLES


		public const float DEFAULT_ITEM_KNOWLEDGE_LIMIT = 3;
		/// <summary>
		/// Known fraction a content entry must reach to count as easy content; compared against
		/// GetCorrectPercentage in getContentNew and getLetterContent.
		/// </summary>
		protected float targetCorrectPercentageContents = .75f;
		protected float easyContentKnownPercentage = .75f;
		/// <summary>
		/// Per-trial scores, oldest first; entries are 0 for a miss and 0.5 to 1 for a first-try
		/// hit, and the list is trimmed to the newest ten only when a score getter runs.
		/// </summary>
		private LinkedList<float> previousTrialAnswers = new LinkedList<float>();
		private const int correctPercentageTrialsCount = 10; 
		private System.Random rand = new MersenneTwister();
		private Contents letterContents;
		private string dimensionName;
		internal List<ContentData> difficultyAdjustedContent;
		/// <summary>
		/// Shared by every instance, so all dimensions built with the same content name use one
		/// list; ReadContents fills it and the static getContent reads it.
		/// </summary>
		internal static Dictionary<string, List<ContentData>> difficultyAdjustedContents = new Dictionary<string, List<ContentData>>();
		private RequirementType requirementType;
		private DistractorGenerator distractorGenerator;
		/// <summary>
		/// Caps how many not-yet-known entries are collected as options in the harder selection
		/// branches.
		/// </summary>
		private int targetsForHard;
		/// <summary>
		/// Content of the last trial GetNextTrial produced; TrialFinished needs it set before it
		/// forwards a recorded result.
		/// </summary>
		private ContentData previousContent;
		private bool onlyHard;
		private ContentType contentType;
		/// <summary>
		/// Static, so one limit applies to every dimension and to the static IsKnown and isKnown
		/// checks.
		/// </summary>
		private static float _itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT;
		private TargetSelector targetSelector;

		#endregion

		#region PROPERTIES

		public static float ItemKnowledgeLimit
		{
			get { return _itemKnowledgeLimit; }
			set { 
				// Zero or negative input restores the default of 3 rather than letting every item
				// count as known.
				if (value <= 0) 
					_itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT; 
				else
					_itemKnowledgeLimit = value; 
			}
		}

		#endregion

		#region CONSTRUCTORS

		public GeneralDimension(ContentType type, 
		                 string dimensionName,
		                 RequirementType requirementType,
						 Contents letterContents,
                      	 DistractorGenerator distractorGenerator,
                      	 int numTargetsForHard,
                      	 bool onlyHard,
						 TargetSelector targetSelector) {
			this.contentType = type;
			this.dimensionName = dimensionName;
			this.requirementType = requirementType;
			this.distractorGenerator = distractorGenerator;
			this.targetsForHard = numTargetsForHard;
			this.onlyHard = onlyHard;
			this.targetSelector = targetSelector;

			this.letterContents = letterContents;
		}

		public GeneralDimension(ContentType type,
		                 string contentData,
						 string contentName, 
		                 string dimensionName,
		                 RequirementType requirementType,
						 Contents letterContents,
                         DistractorGenerator distractorGenerator,
						 int howManyTargetsForHard,
                         bool onlyHard,
						 TargetSelector targetSelector) : this(type, dimensionName, requirementType, letterContents, distractorGenerator, howManyTargetsForHard, onlyHard, targetSelector) {
			// Parsing may be skipped inside ReadContents when the cache already holds entries for
			// contentName.
			ReadContents(contentData, contentName);
		}
		#endregion

		#region METHODS

		/**
		 * Reads content from the given content data.
		 */
		private void ReadContents(string contentData, string contentName) {
			// Each non-blank line not starting with # becomes one entry; for "a b c | x y" the
			// instances are a, b, c and the distractors are x, y, and any text after a second | is
			// dropped.
			using (StringReader reader = new StringReader (contentData)) {
				// A cached list that is non-empty is reused and the method returns at once, so the
				// sound check and the cache write below happen only when parsing runs; a null
				// contentName always parses and is never cached.
				if(contentName != null && difficultyAdjustedContents.ContainsKey(contentName)){
					difficultyAdjustedContent = difficultyAdjustedContents[contentName];
				}else{
					difficultyAdjustedContent = new List<ContentData>();
				}
				if (difficultyAdjustedContent.Count > 0)
					return;

					string line = null;
					// Counts only lines that produce an entry, so the third content line of Words
					// becomes "Words_3" whatever comments or blank lines sit between.
					int itemIndex = 1;
					while ((line = reader.ReadLine ()) != null) {
						line = line.Trim ();
						if (line.Length <= 0 || line.StartsWith ("#"))
							continue;
	
						ContentData data = new ContentData ();
						data.content = contentType.ToString() + "_" + itemIndex;
	
						// Is there alternative distractors?
						if (line.Contains ("|")) {
							var parts = line.Split (new char[]{ '|' });
							line = parts [0];
							var distractorLine = parts [1];
							// Collapsing runs of whitespace to single spaces before splitting
							// keeps tabs or doubled spaces from producing empty instance strings.
							distractorLine = Regex.Replace (distractorLine, "\\s+", " ").Trim ();
							var distractorInstances = distractorLine.Split (new char[]{ ' ' });
							data.distractors = new List<string> (distractorInstances.Length);
							foreach (var instance in distractorInstances)
								data.distractors.Add (instance);
						}
	
						line = Regex.Replace (line, "\\s+", " ").Trim ();
						var instances = line.Split (new char[]{ ' ' });
						itemIndex++;
						foreach (var instance in instances)
							data.instances.Add (instance);
	
						difficultyAdjustedContent.Add (data);
					}
			}

			if (QuateVia.Game.IsDebugBuild) {
				CheckForMissingSounds (difficultyAdjustedContent);
			}
			if (contentName != null) {
				difficultyAdjustedContents [contentName] = difficultyAdjustedContent;
			}
		}

		/// <summary>
		/// For each entry, logs every instance with no sound, or logs the content name when the
		/// entry has no instances, then for entries with gaps logs the content name followed by
		/// only the instances that do have sounds.
		/// </summary>
		internal static void CheckForMissingSounds (List<ContentData> difficultyAdjustedContent) {
			foreach (var data in difficultyAdjustedContent) {
				List<string> instances = new List<string> ();
				bool hasMissingSounds = false;
				if (data.instances.Count > 0) {
					for (int i = 0; i < data.instances.Count; i++) {
						string instance = data.instances [i];
						RandomSound sound = TrialItem.FindItemSound (instance);
						if (sound == null) {
							Debug.Log(instance + " is missing sound.");
							hasMissingSounds = true;
						} else {
							instances.Add (instance);
						}
					}
				} else {
					RandomSound sound = TrialItem.FindItemSound (data.content);
					if (sound == null) {
						Debug.Log(data.content + " is missing sound.");
					}
				}

				if (hasMissingSounds) {
					StringBuilder b = new StringBuilder ();
					b.Append ("Here's a replacement for you:");
					b.Append (data.content);
					for (int i = 0; i < instances.Count; i++) {
						b.Append (" ");
						b.Append (instances [i]);
					}
					Debug.Log (b);
				}
			}
		}

		/**
		 * Gets the next trial in the sequence.
		 */
		public Trial GetNextTrial() {
			ContentData targetContent = null;
			string target = null;

			// An empty history returns 0 here, so the first trial of a session takes the easier
			// branches.
			float recentCorrectPercentage = GetCorrectPercentage ();

			targetContent = getContent(recentCorrectPercentage);
			if( targetContent == null )
				return null;

			// Null means nothing in the chosen entry is eligible, for example every instance has
			// an unknown letter under the knowsAlphabet requirement.
			target = getTarget (targetContent, recentCorrectPercentage);
			if (target == null) {
				return null;
			}
			
			// Counted when the trial is built, so trials generated only for preview also raise
			// shown counts.
			PlayerKnowledge.IncreaseShownCount (target);

			Trial trial = new Trial();

			TrialItem t = new TrialItem (target, target);
			t.isTarget = true;
			trial.AddItem (t);

			trial.AddItems (distractorGenerator.GetDistractors (difficultyAdjustedContent, t, targetContent, recentCorrectPercentage));

			// Stored last so that TrialFinished reports against the content of this trial.
			previousContent = targetContent;

			return trial;
		}
		
		/// <summary>
		/// Entries without instances return their content name. Otherwise, instances whose letters
		/// are not all known are skipped under knowsAlphabet, and the rest are split by known
		/// state; when the recent score is below target_correct_percentage_items, known instances
		/// become the preferred pool, else unknown ones. An empty preferred pool falls back to
		/// every eligible instance.
		/// </summary>
		private string getTarget(ContentData targetContent, float percentage) {
			
			if (targetContent == null)
				return null;
			
			if (targetContent.instances.Count == 0) {
				return targetContent.content;
			}
			
			List<string> options = new List<string>();
			List<string> target_options = new List<string>();
			// With the default 0.75, a recent score of 0.6 sets this true and a score of 0.8 sets
			// it false.
			bool moreDifficult = percentage < target_correct_percentage_items;
			
			for (int i = 0; i < targetContent.instances.Count; i++) {
				string instance = targetContent.instances [i];
				if (requirementType == RequirementType.knowsAlphabet && !knowsAlphabet(instance))
					continue;
				
				if (moreDifficult == isKnown (instance))
					target_options.Add (instance);
				options.Add (instance);
			}
			if (options.Count <= 0) {
				return null;
			}

			if (target_options.Count <= 0)
				target_options = options;

			return targetSelector.GetTarget (target_options, rand);
		}
		
		// target_correct_percentage_items
		public static float target_correct_percentage_items = .75f; 
		
		/// <summary>
		/// Letters use whole-entry knowledge in getLetterContent; other types use per-instance
		/// known fractions in getContentNew.
		/// </summary>
		private ContentData getContent(float recentCorrectPercentage) {
			
			if (contentType == ContentType.Letters)
				return getLetterContent(recentCorrectPercentage);
			
			return getContentNew(recentCorrectPercentage);
		}
		
		private ContentData getContentOld(float recentCorrectPercentage) {
			
			bool getEasierContent = recentCorrectPercentage < targetCorrectPercentageContents && !onlyHard;
			
			List<int> options = new List<int>();
			
			float highestKnownPerc = float.MinValue;
			ContentData hardestContent = null;
			
			float lowestKnownPerc = float.MaxValue;
			ContentData easiestContent = null;
			
			for(int i=0;i<difficultyAdjustedContent.Count;i++ ){
				
				ContentData narrowingDownCategory = difficultyAdjustedContent[i];
				float knownPercentage = getContentPercentageKnown(narrowingDownCategory);
				bool contentIsEasy = knownPercentage >= easyContentKnownPercentage;
				
				if (knownPercentage > highestKnownPerc) {
					highestKnownPerc = knownPercentage;
					hardestContent = narrowingDownCategory;
				}
				if (knownPercentage < lowestKnownPerc) {
					lowestKnownPerc = knownPercentage;
					easiestContent = narrowingDownCategory;
				}
				
				if ((getEasierContent && contentIsEasy) ||
				    (!getEasierContent && !contentIsEasy && canAsk(narrowingDownCategory))) {
					options.Add(i);
				}
			}
			
			if (options.Count <= 0) { // content categories didn't match expectation
				if (getEasierContent)
					return hardestContent;
				
				return easiestContent;
			}
			
			int index = targetSelector.GetTarget(options, rand);			
			return difficultyAdjustedContent[index];
		}
		
		/// <summary>
		/// When the score is below 0.75 and onlyHard is off, every entry that is at least 75% known
		/// is an option. Otherwise entries are walked in order: ones failing canAsk set a flag,
		/// easy ones move lastKnownIndex forward, and the rest become options until targetsForHard
		/// of them are collected.
		/// </summary>
		private ContentData getContentNew(float recentCorrectPercentage) {
			
			bool getEasierContent = recentCorrectPercentage < targetCorrectPercentageContents && ! onlyHard;
			
			List<int> options = new List<int>();
			
			//    Flag for simplied algorithm
			bool anyLowerKnownDimensions = false;
			int lastKnownIndex = 0;
			int nextIndex = 0;
			
			// A negative value means no limit; a value of 4 stops the walk before index 4, so only
			// the first four entries are considered.
			int allowedDimension = game.GameSettings.dimensionSettings.GetLatestAllowedDimension (contentType);

			for(int i=0;i<difficultyAdjustedContent.Count;i++ ){
				if (allowedDimension >= 0 && i >= allowedDimension)
					break;

				ContentData narrowingDownCategory = difficultyAdjustedContent[i];
				float knownPercentage = getContentPercentageKnown(narrowingDownCategory);
				bool contentIsEasy = knownPercentage >= easyContentKnownPercentage;
				if (getEasierContent) {
					if (contentIsEasy) {
						options.Add(i);
					}
				} else if (!canAsk(narrowingDownCategory)) {
					anyLowerKnownDimensions = true;
				} else if (contentIsEasy) {
					if (i > lastKnownIndex) {
						lastKnownIndex = i;
					}
				} else {
					options.Add(i);
					if (options.Count >= targetsForHard) {
						break;
					}
				}
			}
			
			// With no options, easier mode falls back to the first entry, a flagged walk goes to
			// the last easy entry seen (index 0 when none was easy), and any other case picks a
			// uniformly random entry.
			if (options.Count <= 0) {// content categories didn't match expectation
				if (getEasierContent) { // Currently player knows no content, give easiest content
					return difficultyAdjustedContent[0];
				}
				
				// Dimension the player should know, but doesn't have background knowledge for
				if (anyLowerKnownDimensions) {
					return difficultyAdjustedContent[lastKnownIndex];
				}
				
				// No content available, give random
				return difficultyAdjustedContent[rand.Next
						(difficultyAdjustedContent.Count)];
			}
			
			int index = targetSelector.GetTarget (options, rand);
			return difficultyAdjustedContent[index];
		}
		
		/// <summary>
		/// Same walk as getContentNew but with IsKnown, so an entry counts as known only when every
		/// one of its instances is known, and there is no canAsk check or onlyHard override.
		/// </summary>
		private ContentData getLetterContent(float percentage) {
			
			bool getEasierContent = percentage < targetCorrectPercentageContents;
			
			List<ContentData> options = new List<ContentData> ();
			List<int> index_options = new List<int>();
			
			// Let's assume the list is ordered in a dimension like this
			//   X X X X X O O O O O H H H H H
			//   X = known items, maybe some O and H also.
			//   O = interesting item but the player perhaps knows them already
			//   H = hard items
			// E.g. getEasierContent == true when O or X has been selected
			// E.g. getEasierContent == false when H has been selected
			
			int allowedDimension = game.GameSettings.dimensionSettings.GetLatestAllowedDimension (contentType);
			for(int i=0;i<difficultyAdjustedContent.Count;i++ ) {
				if (allowedDimension >= 0 && i >= allowedDimension)
					break;
				
				ContentData targetCategory = difficultyAdjustedContent[i];
				if (getEasierContent) {
					if (IsKnown(targetCategory)) {
						options.Add(targetCategory);
						index_options.Add(i);
					}
				} else if (!IsKnown(targetCategory)) {
					options.Add(targetCategory);
					index_options.Add(i);
					if (options.Count >= targetsForHard) {
						break;
					}
				}
			}
			
			if (options.Count <= 0) { // required dimensions were not met
				if (getEasierContent) // player knows no content, give easiest content
					return difficultyAdjustedContent[0];
				return difficultyAdjustedContent[rand.Next (difficultyAdjustedContent.Count)];
			}
			
			int target = 0;
			
			// index_options already holds every known entry; the least-shown one is appended
			// twice, so it fills three entries in the list passed to the selector.
			if (getEasierContent) { // don't ask known items or items with lots of repetitions
				
				// get the item with the lowest count
				
				ContentData leastShownItem = options[0];
				// Sums PlayerKnowledge shown counts over the entry's instances, so entries with
				// more instances tend to have larger totals.
				int leastShownItemCount = getShownCount (leastShownItem);
				
				for (int i = 0; i < options.Count; i++) {
					int count = getShownCount (options[i]);
					if (count < leastShownItemCount) {
						leastShownItemCount = count;
						leastShownItem = options[i];
					}
				}
				
				// Make sure the item is selected.
				
				for (int i = 0; i < 2; i++) {
					index_options.Add (difficultyAdjustedContent.IndexOf (leastShownItem));
				}
				target = targetSelector.GetTarget (index_options, rand);
			} else {
				
				// select from the dimension with the fewest options.
				
				if (options.Count > 1)
					index_options.Add(index_options[1]);
				
				if (options.Count > 0) {
					index_options.Add (index_options[0]);
					index_options.Add (index_options[0]);
				}
				
				target = targetSelector.GetTarget (index_options, rand);
			}
			
			return difficultyAdjustedContent[target];
		}

		/// <summary>
		/// Averages the stored scores after trimming to the newest ten, and with fewer than ten
		/// scales by 0.75 plus 0.025 per answer; four answers averaging 0.8 give 0.8 × 0.85 = 0.68.
		/// </summary>
		public float GetCorrectPercentageWeighed() {
			if (previousTrialAnswers.Count <= 0) {
				return 0f;
			}
			while (previousTrialAnswers.Count > correctPercentageTrialsCount) {
				previousTrialAnswers.RemoveFirst();
			}
			float sum = 0;
			foreach (float correct in previousTrialAnswers) {
				sum += correct;
			}
			float fullScore = sum / previousTrialAnswers.Count;
			if (previousTrialAnswers.Count < correctPercentageTrialsCount) {
				// there's no such issue as catastrophically hard when there's not much weight against it.
				float diminish = 0.75f + 0.25f * previousTrialAnswers.Count / 10;
				fullScore *= diminish;
			}
			return fullScore;
		}

		/**
		 * Calculates the recent correct percentage based on previous trials
		 */
		public float GetCorrectPercentage() {
			if (previousTrialAnswers.Count <= 0) {
				return 0f;
			}

			while (previousTrialAnswers.Count > correctPercentageTrialsCount) {
				previousTrialAnswers.RemoveFirst();
			}

			float sum = 0;
			foreach (float correct in previousTrialAnswers) {
				if (correct > 0)
					sum++;
			}
			
			float fullScore = sum / previousTrialAnswers.Count;
			// With under five answers the result is capped at 0.75; three straight hits give 0.75,
			// which is not below the 0.75 thresholds, so the easier branches are not taken.
			if (previousTrialAnswers.Count < 5) {
				// there's no such issue as catastrophically hard when there's not much weight against it.
				fullScore = Math.Min(fullScore, 0.75f);
			}
			return fullScore;
		}
		
		private int getShownCount(ContentData contentData) {
			int shownCount = 0;
			foreach (string item in contentData.instances) {
				shownCount += PlayerKnowledge.GetShownCount (item);
			}
			return shownCount;
		}
		
		/// <summary>
		/// A first-try hit scores 0.5 + 0.5 × (itemsCount − 2) / (max_items − 2); with three
		/// distractors max_items is 4, so 2, 3 and 4 shown items score 0.5, 0.75 and 1.0. Any other
		/// result adds 0.
		/// </summary>
		public void TrialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount) {
			if (trialResult == TrialResult.CorrectOnFirst) {
				// Let's assume the easiest case (one target and one distraactor, then the player selects the target and it's a correct answer), 
				// and the hardest case (E.g. three items of which the target is the only item that is correct and it's also the one the player selects) in zero mistakes.
				// Then in the easiest case the percentage should be 1.0 and in the hardest case 0.5, with interpolation between the values.
				int max_items = distractorGenerator.GetMaxDistractors() + 1;

				float minimum_percentage = .5f;
				float percentage = minimum_percentage;
				if (max_items > 2) {
					percentage = minimum_percentage + (1 - minimum_percentage) * ((itemsCount - 2) / (float) (max_items - 2));
				}
				this.previousTrialAnswers.AddLast(percentage);
			} else {
				this.previousTrialAnswers.AddLast(0);
			}
			
			// Only an original trial that is meant to be recorded reaches the distractor
			// generator; repeats with a non-zero repeatCount still add a score above.
			if (recordResult && repeatCount == 0) {
				this.distractorGenerator.TrialFinished(previousContent.content, trialResult);
			}
		}
		
		public void PlayerSelectedSomething(string answer, float knowledgeChange) {
			PlayerKnowledge.ChangeKnowledge (answer, knowledgeChange);
		}
		
		/// <summary>
		/// Only letter characters that letterContents contains must be known; digits, punctuation
		/// and letters outside that set are ignored, and a null letterContents makes every item
		/// pass.
		/// </summary>
		protected bool knowsAlphabet(string item) {
			for (int i = 0; i < item.Length; i++) {
				if (!Char.IsLetter(item[i]))
					continue;
				
				string letter = item[i].ToString();
				
				if (letterContents != null && letterContents.ContainsItem (letter)) {
					if (!isKnown (letter))
						return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Under knowsAlphabet one instance with all letters known is enough; an entry without
		/// instances, or any requirement type other than none or knowsAlphabet, is never askable.
		/// </summary>
		protected bool canAsk(ContentData contentData) {
			
			if (requirementType == RequirementType.none)
				return true;
			
			if (requirementType == RequirementType.knowsAlphabet) {
				foreach (string alphabet in contentData.instances) {
					if (knowsAlphabet(alphabet))
						return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// An entry with instances is known only when every instance is; an entry without instances
		/// is judged by the knowledge of its content name.
		/// </summary>
		public static bool IsKnown(ContentData data) {
			
			if (data.instances.Count <= 0) {
				return PlayerKnowledge.GetItemKnowledge (data.content) >= ItemKnowledgeLimit;
			}
			
			for (int i = 0; i < data.instances.Count; i++) {
				string narrowedStat = data.instances[i];
				if (!isKnown (narrowedStat))
					return false;
			}
			
			return true;
		}
		
		public static bool isKnown(string item) {
			return PlayerKnowledge.GetItemKnowledge (item) >= ItemKnowledgeLimit;
		}
		
		public int getKnownCount(ContentData data) {
			int knownCount = 0;
			foreach (string narrowedStat in data.instances) {
				if (isKnown (narrowedStat))
					knownCount++;
			}
			
			return knownCount;
		}
		
		/// <summary>
		/// Entries without instances log an error and count as 0% known, so they never qualify as
		/// easy in getContentNew.
		/// </summary>
		public float getContentPercentageKnown(ContentData data) {
			
			if (data.instances.Count <= 0) {
				Debug.LogError("No instances for content " + data.content);
				return 0;
			}
			
			int knownCount = 0;
			for (int i = 0; i < data.instances.Count; i++) {
				string narrowedStat = data.instances[i];
				if (isKnown (narrowedStat))
					knownCount++;
			}
			return (float) knownCount / data.instances.Count;
		}
		
		/// <summary>
		/// Counts at instance level across all entries, with an entry that has no instances
		/// counting as a single unit judged by IsKnown.
		/// </summary>
		public float GetPercentageKnown() {
			// How many instances are known?
			int maxCount = 0;
			int knownCount = 0;
			foreach(ContentData data in difficultyAdjustedContent) {
				
				if (data.instances.Count <= 0) {
					if (IsKnown(data))
						knownCount++;
					maxCount++;
					continue;
				}
				
				knownCount += getKnownCount(data);
				maxCount += data.instances.Count;
			}
			
			return (float) knownCount / maxCount;
		}
		
		public void clearPreviousTrialKnowledge() {
			previousTrialAnswers.Clear();
		}
		
		// Get the name of the dimension, used for tracking the progress of a test player.
		public string GetName() {
			return dimensionName;
		}
		
		/**
		 * Generates new trials and returns a new hard item that hasn't been encountered yet.
		 */
		public string previewNextHardItem(int count) {
			List<string> items = new List<string>();
			for (int i = 0; items.Count < 3 && i < 50; i++) {
				Trial trial = this.GetNextTrial();
				if (trial == null)
					return null;
				string newItem = trial.firstTarget.RichText;
				bool addNew = true;
				foreach (string existingItem in items) {
					if (existingItem.Equals(newItem)) {
						addNew = false;
						break;
					}
				}
				if (addNew) {
					items.Add(newItem);
				}
			}
			if (items.Count == 0) {
				return null;
			}
			StringBuilder b = new StringBuilder();
			foreach (string item in items) {
				if (b.Length > 0) {
					b.Append(", ");
				}
				b.Append(item);
			}
			return b.ToString();
		}

		/// <summary>
		/// Output takes the form "percent% known entries|unknown entries", where the percentage is
		/// truncated to an integer; for non-letter types it adds known and unknown instance lists,
		/// each item followed by ", ".
		/// </summary>
		public string PrintState() {
			StringBuilder b = new StringBuilder();
			List<ContentData> knownContentData = new List<ContentData>();
			List<ContentData> notKnownContentData = new List<ContentData>();
			List<string> knownInstances = new List<string>();
			List<string> notKnownInstances = new List<string>();

			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				ContentData data = difficultyAdjustedContent[i];
				if (IsKnown(data)) {
					knownContentData.Add(data);
				} else {
					notKnownContentData.Add(data);
				}

				if (getType() != ContentType.Letters) {
					if (data.instances.Count > 0) {
						for (int j = 0; j < data.instances.Count; j++) {
							string instance = data.instances[j];
							if (isKnown(instance)) {
								knownInstances.Add(instance);
							} else {
								notKnownInstances.Add(instance);
							}
						}
					}
				}
			}

			try{
				b.Append((int) (knownContentData.Count /(float) (knownContentData.Count + notKnownContentData.Count) * 100.0) + "% ");
            }catch{ }
			for (int i = 0; i < knownContentData.Count; i++) {
				if (i >= 1) {
					b.Append(",");
				}
				b.Append(knownContentData[i].content);
			}
			b.Append('|');
			for (int i = 0; i < notKnownContentData.Count; i++) {
				if (i >= 1) {
					b.Append(",");
				}
				b.Append(notKnownContentData[i].content);
			}

			if (getType() != ContentType.Letters) {
				b.Append("\nKnown items:");
				for (int i = 0; i < knownInstances.Count; i++) {
					b.Append(knownInstances[i]);
					b.Append(", ");
				}
				
				b.Append("\nUnknown items:");
				for (int i = 0; i < notKnownInstances.Count; i++) {
					b.Append(notKnownInstances[i]);
					b.Append(", ");
				}
			}

			return b.ToString();
		}

		public ContentType getType() {
			return contentType;
		}

		/// <summary>
		/// Compares both entry content names and instance strings with EqualsIgnoreCase, so "A"
		/// matches an instance "a".
		/// </summary>
		public bool ContainsItem(string item) {
			foreach (var c in difficultyAdjustedContent) {
				if (c.content.EqualsIgnoreCase (item))
					return true;
				if (c.instances != null) {
					foreach (var i in c.instances) {
						if (item.EqualsIgnoreCase (i))
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the shared cache directly; the dictionary indexer throws KeyNotFoundException when
		/// no dimension has loaded that name.
		/// </summary>
		public static List<ContentData> getContent(string contentName) {
			return difficultyAdjustedContents [contentName];
		}

		/// <summary>
		/// Returns the highest index whose entry is fully known even if earlier entries are not, or
		/// -1 when none is known.
		/// </summary>
		public int GetLatestKnownDimensionIndex() {
			int latestKnownIndex = -1;
			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				ContentData data = difficultyAdjustedContent[i];
				if (IsKnown(data)) {
					latestKnownIndex = i;
				}
			}
			return latestKnownIndex;
		}

		#endregion
	}
}
