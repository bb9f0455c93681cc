using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QuateVia.adaptation.dimension {
	/// <summary>
	/// content is the knowledge key. instances are alternative stimuli for it, and one of them is
	/// shown.
	/// </summary>
	public class ContentData {
		public string content;
		public IList<string> instances = new List<string>();
		public List<string> distractors;
		public List<string> forbiddenDistractors;
	}
	/**
	 * Defines one content easy/hard dimension that is used to pick the next trial content.
	 */
	public class Dimension {
		/**
		 * For computing the percentage of correct answers, this many past trials are inspected.
		 */
		private const int CORRECT_PERCENTAGE_FROM_N_TRIALS = 10;
		/**
		 * An item is considered as known, if its knowledge reaches this limit.
		 */
		private const int CORRECT_LIMIT = 3;

		/**
		 * Defines the target correct percentage. If the currently played content
		 * falls bellow that proportion of correct answers, we supply a easy target.
		 */
		private float targetCorrectPercentage = 0.75f;

		/**
		 * In some levels we require from the letter content, that they have a known
		 * vocabulary. This setting holds that type, if required.
		 */
		private RequirementType requirementType;

		/**
		 * Remembers percentage of correct answers during the previous few trials.
		 */
		private List<float> previousTrialAnswers = new List<float>();

		/**
		 * Defines what sort of distractors should the dimension use for the trial.
		 */
		private DistractorGenerator distractorGenerator;
		/**
		 * Defines how many "hard" targets to pick per try. Normally the hard targets
		 * are bigger in number than the easy ones.
		 */
		private int howManyTargetsForHard;
		/**
		 * Use only hard targets when generating content.
		 */
		private bool onlyHard;
		/**
		 * A list of all content (in parsed format).
		 */
		private List<ContentData> difficultyAdjustedContent = new List<ContentData>();

        private Random rand = new MersenneTwister();

		/**
		 * Stores the content just before giving the next trial.
		 * Information is passed to the distractor generator.
		 */
		private ContentData previousContent;
		/**
		 * Picks the target from the candidates.
		 */
		private TargetSelector targetSelector;

		private DimensionAdaptation adaptation;

		public Dimension(DimensionAdaptation adaptation, ContentType type,
			string dimensionName, string contents, RequirementType requirementType,
			DistractorGenerator distractorGenerator,
			int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector) {
			this.adaptation = adaptation;
			this.ContentType = type;
			this.DimensionName = dimensionName;
			this.requirementType = requirementType;
			this.distractorGenerator = distractorGenerator;
			this.howManyTargetsForHard = howManyTargetsForHard;
			this.onlyHard = onlyHard;
			this.targetSelector = targetSelector;

			using(StringReader reader = new StringReader(contents)) {
				string line = null;
				// Each non-blank line not starting with '#' is one item. The first space-separated
				// token is the content and the rest are instances, e.g. "ka ka1 ka2". Consecutive
				// spaces produce empty instance strings.
				while((line = reader.ReadLine()) != null) {
					line = line.Trim();
					if(line.Length <= 0 || line.StartsWith("#")) {
						continue;
					}
					ContentData contentData = new ContentData();
					string[] parts = line.Split(' ');
					contentData.content = parts[0];
					if(parts.Length > 1) {
						for(int i = 1; i < parts.Length; i++) {
							contentData.instances.Add(parts[i]);
						}
					}
					difficultyAdjustedContent.Add(contentData);
				}
			}

			// a developer friendly method to try to find all the recordings that are missing
			if(Game.IsDebugBuild) {
				GeneralDimension.CheckForMissingSounds(this.difficultyAdjustedContent);
			}
		}

		/**
		 * Returns all content items in this dimension.
		 */
		public List<ContentData> DifficultyAdjustedContent {
			get { return this.difficultyAdjustedContent; }
		}
		public string DimensionName { get; private set; }
		/**
		 * Returns the type of content this dimension dimension provides.
		 */
		public ContentType ContentType { get; private set; }
		/**
		 * Generates a next trial.
		 */
		public Trial GetNextTrial() {
			ContentData trialTargetContent = null;
			string target = null;

			if(Game.IsDebugBuild) {
				UnityEngine.Debug.Log("Giving " + adaptation.PreferredTrialDifficulty + " trial.");
			}

			bool isEasyTrial = false;
			// An explicit preferred difficulty overrides the answer history. DEFAULT chooses easy
			// only while the correct share is below 0.75 and onlyHard is off.
			switch(adaptation.PreferredTrialDifficulty) {
				case TrialDifficulty.DEFAULT:
				default:
					isEasyTrial = GetCorrectPercentage() < targetCorrectPercentage &&
										!this.onlyHard;
					break;
				case TrialDifficulty.EASY:
					isEasyTrial = true;
					break;
				case TrialDifficulty.HARD:
					isEasyTrial = false;
					break;
			}

			// If the preferred kind yields no target, the other kind is tried before giving up.
			if(isEasyTrial) {
				trialTargetContent = GetEasyTarget();
				target = GetTarget(trialTargetContent);
				if(target == null) {
					trialTargetContent = GetHardTarget();
					target = GetTarget(trialTargetContent);
				}
			}
			else {
				trialTargetContent = GetHardTarget();
				target = GetTarget(trialTargetContent);
				if(target != null) {
					// The reset happens before the shown count is increased below.
					PlayerKnowledge.ResetShownCount(trialTargetContent.content);
				}
				if(target == null) {
					trialTargetContent = GetEasyTarget();
					target = GetTarget(trialTargetContent);
				}
			}

			if(target == null) {
				//No more content for this dimension, return null to signal the adaptation
				return null;
			}

			// Shown counts decide which known item GetEasyTarget favours.
			PlayerKnowledge.IncreaseShownCount(trialTargetContent.content, 1);
			Trial trial = new Trial();
			TrialItem targetItem = new TrialItem(target, target, string.Empty);
			targetItem.isTarget = true;
			trial.AddItem(targetItem);
			trial.AddItems(distractorGenerator.GetDistractors(
						difficultyAdjustedContent, targetItem, trialTargetContent));

			// TrialFinished and PlayerSelectedSomething read this, so they must follow a
			// GetNextTrial call that returned a trial.
			this.previousContent = trialTargetContent;

			return trial;
		}

		/**
		 * Returns a value between 0 and 1. Value 0.25 means that guessing is considered correct.
		 * Value 1 means that only determined clicks count as correct.
		 */
		public float GetCorrectPercentageValuedByGuessChance() {
			// Drop extra elements from our buffer.
			while(previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS) {
				previousTrialAnswers.RemoveAt(0);
			}

			float result = 0;
			for(int i = 0 ; i < previousTrialAnswers.Count ; i++) {
				result += previousTrialAnswers[i];
			}
			return result / previousTrialAnswers.Count;
		}

		/// <summary>
		/// Counts entries above zero. A correct answer in a one-item trial stores 1 - 1/1 = 0, so
		/// it is not counted. With nothing stored the result is NaN, which makes the DEFAULT easy
		/// check false.
		/// </summary>
		public float GetCorrectPercentage() {
			// Drop extra elements from our buffer.
			while(previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS) {
				previousTrialAnswers.RemoveAt(0);
			}

			float result = 0;
			for(int i = 0 ; i < previousTrialAnswers.Count ; i++) {
				if(previousTrialAnswers[i] > 0) {
					result++;
				}
			}
			return result / previousTrialAnswers.Count;
		}

		/**
		 * Returns an unknown item most suitable for more practice.
		 */
		private ContentData GetHardTarget() {
			// prepare an array that holds indices of "known" items
			List<int> indices = new List<int>();

			// Make a list of things we don't know, lets pick one of them
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				if(IsKnown(difficultyAdjustedContent[i].content) == false &&
						CanAsk(difficultyAdjustedContent[i])) {
					indices.Add(i);
					if(indices.Count >= this.howManyTargetsForHard) {
						break;
					}
				}
			}

			if(indices.Count == 0) {
				// all items are known at this point, we are not respecting the requirement
				for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
					if(IsKnown(difficultyAdjustedContent[i].content) == false) {
						indices.Add(i);
						if(indices.Count >= this.howManyTargetsForHard) {
							break;
						}
					}
				}
			}

			// If every item is known we just give up.
			if(indices.Count == 0) {
				return null;
			}

			// the second element gets an extra chance
			if(indices.Count > 1) {
				// For candidates [a, b, c] the list becomes [a, b, c, b, a, a], so a appears three
				// times, b twice and c once.
				indices.Add(indices[1]);
			}
			// the first element is the expected target.
			if(indices.Count > 0) {
				indices.Add(indices[0]);
				indices.Add(indices[0]);
			}

			int trialTarget = targetSelector.GetTarget(indices, this.rand);

			return difficultyAdjustedContent[trialTarget];
		}

		/**
		 * Returns a content that the player is most likely to remember.
		 */
		private ContentData GetEasyTarget() {
			List<int> indices = new List<int>();

			// Make a list of knowns
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				if(IsKnown(difficultyAdjustedContent[i].content)) {
					indices.Add(i);
				}
			}

			if(indices.Count > 0) {

				// What did we show less of?
				int minIndex = indices[0];
				int minShownCount = PlayerKnowledge.GetShownCount(
									difficultyAdjustedContent[minIndex].content);
				for(int i = 0 ; i < indices.Count ; i++) {
					int sc = PlayerKnowledge.GetShownCount(
										difficultyAdjustedContent[indices[i]].content);
					if(sc < minShownCount) {
						minShownCount = sc;
						minIndex = indices[i];
					}
				}

				// the least shown item should be the most likely, so we add two identical items
				for(int i = 0; i < 2; i++) {
					indices.Add(minIndex);
				}

				if(Game.IsDebugBuild) {
					UnityEngine.Debug.Log("Known items:");
					StringBuilder builder = new StringBuilder();
					for(int i = 0 ; i < indices.Count ; i++) {
						builder.Append(difficultyAdjustedContent[indices[i]].content + ",");
					}
					UnityEngine.Debug.Log(builder);
				}

                int trialTarget = targetSelector.GetTarget<int>(indices, this.rand);

				return difficultyAdjustedContent[trialTarget];
			}

			return null;
		}
		/**
		 * Returns a string representation of a target. For some content we need to
		 * gather multiple instances of stimuli, one of them with be randomly picked.
		 */
		private string GetTarget(ContentData targetData) {
			if(targetData == null) {
				return null;
			}
			if(targetData.instances.Count == 0) {
				return targetData.content;
			}
			List<string> targets = new List<string>();
			for(int i = 0 ; i < targetData.instances.Count ; i++) {
				string target = targetData.instances[i];
				if((this.requirementType == RequirementType.knowsAlphabet ||
							this.requirementType == RequirementType.knowsAlphabetAndSyllableStructure) &&
						this.KnowsAlphabet(target) == false) {
					// We know nothing about the content defined, so skip this one.
					continue;
				}
				targets.Add(target);
			}
			if(targets.Count == 0) {
				//failed to find a target, shouldn't be possible
				UnityEngine.Debug.Log("NF " + targetData.content);
				return null;
			}

			return targetSelector.GetTarget<string>(targets, this.rand);
		}

		/**
		 * From the adaptation, in order to be able to provide
		 * better distractors.
		 */
		public void TrialFinished(TrialResult trialResult, bool recordResult,
			int itemsCount, int repeatCount) {

			if(trialResult == QuateVia.ingame.TrialResult.CorrectOnFirst) {
            	previousTrialAnswers.Add(1f - (1f) / itemsCount);
			} else {
				previousTrialAnswers.Add(0);
			}
			if(recordResult && repeatCount == 0) {
				this.distractorGenerator.TrialFinished(previousContent.content, trialResult);
			}
		}

		/**
		 * Called by the adaptation to update the player's knowledge progress.
		 */
		public void PlayerSelectedSomething(string answer, float knowledgeChange) {
			PlayerKnowledge.ChangeKnowledge(previousContent.content, knowledgeChange);

			List<ContentData> known = new List<ContentData>();
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				ContentData content = difficultyAdjustedContent[i];
				if(IsKnown(content.content)) {
					known.Add(content);
				}
			}
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				ContentData content = difficultyAdjustedContent[i];
				if(!IsKnown(content.content)) {
					known.Add(content);
				}
			}
			difficultyAdjustedContent = known;
		}

		/// <summary>
		/// Non-letters are skipped, and each letter is checked as a one-character string in its own
		/// case. An empty string counts as known.
		/// </summary>
		protected bool KnowsAlphabet(string content) {
			for(int i = 0 ; i < content.Length ; i++) {
				if(char.IsLetter(content[i]) == false) {
					continue;
				}
				if(IsKnown(char.ToString(content[i])) == false) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Parts are split on '-'. A part containing "LL" is also accepted when its "VV" form is
		/// known, e.g. "CLL" passes if "CVV" is known.
		/// </summary>
		protected bool KnowsStructure(string structure) {
			string[] parts = structure.Split('-');
			foreach(var part in parts) {
				if(IsKnown(part) == false && IsKnown(part.Replace("LL", "VV")) == false) {
					return false;
				}
			}
			return true;
		}

		/**
		 * Checks if we can ask an item we see for the first time based on the requirement
		 * settings.
		 */
		protected bool CanAsk(ContentData contentData) {

			if(this.requirementType == RequirementType.none) {
				return true;
			}

			bool alphabetKnown = false;
			if(this.requirementType == RequirementType.knowsAlphabet ||
					this.requirementType == RequirementType.knowsAlphabetAndSyllableStructure) {
				for(int i = 0 ; i < contentData.instances.Count ; i++) {
					string target = contentData.instances[i];
					if(this.KnowsAlphabet(target)) {
						alphabetKnown = true;
						break;
					}
				}
			}
			if(alphabetKnown == false) {
				return false;
			}
			if(this.requirementType == RequirementType.knowsAlphabetAndSyllableStructure) {
				if(this.KnowsStructure(contentData.content)) {
					return true;
				} else {
					return false;
				}
			}
			return true;
		}

		/**
		 * Checks if an item is known.
		 * 
		 * @param content The item content, e.g. a letter.
		 */
		protected bool IsKnown(string content) {
			// Known means knowledge of at least CORRECT_LIMIT.
			if(PlayerKnowledge.GetItemKnowledge(content) >= CORRECT_LIMIT) {
				return true;
			}
			return false;
		}


		public int GetKnownCount() {
			int result = 0;
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				ContentData content = difficultyAdjustedContent[i];
				if(IsKnown(content.content)) {
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// For example, 6 known out of 8 gives 0.75. Empty content gives NaN.
		/// </summary>
		public float GetPercentageKnown() {
			return (float)this.GetKnownCount() / (float)this.difficultyAdjustedContent.Count;
		}

		/**
		 * Used to clear the previous knowledge that was deemed incorrect in the
		 * previews trials. Used to switch the difficulty for the next trial.
		 */
		public void ClearPreviousTrialKnowledge() {
			this.previousTrialAnswers.Clear();
		}

		/// <summary>
		/// Each call runs GetNextTrial, which changes shown counts and previousContent. It collects
		/// up to 3 distinct targets in at most 50 attempts, and returns null as soon as any attempt
		/// yields no trial.
		/// </summary>
		public string PreviewNextHardItem(int count) {
			List<string> result = new List<string>();
			int lock_loop = 0;
			while(result.Count < 3 && lock_loop++ < 50) {
				Trial trial = this.GetNextTrial();
				if(trial == null) {
					return null;
				}
				string item = trial.firstTarget.RichText;
				bool exists = false;
				for(int i = 0; i < result.Count; i++) {
					string value = result[i];
					if(value.Equals(item)) {
						exists = true;
						break;
					}
				}
				if(!exists) {
					result.Add(item);
				}
			}
			if(result.Count == 0) {
				return null;
			}
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < result.Count; i++) {
				string value = result[i];
				if(builder.Length > 0) {
					builder.Append(", ");
				}
				builder.Append(value);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Format is "percent% known,...|unknown,...". For example, known a, b and unknown c give
		/// "66% a,b|c".
		/// </summary>
		public string PrintState() {
			StringBuilder builder = new StringBuilder();
			List<string> known = new List<string>();
			List<string> unknown = new List<string>();
			for(int i = 0 ; i < difficultyAdjustedContent.Count ; i++) {
				if(IsKnown(difficultyAdjustedContent[i].content)) {
					known.Add(difficultyAdjustedContent[i].content);
				} else {
					unknown.Add(difficultyAdjustedContent[i].content);
				}
			}
			try {
				builder.Append((int)((float)known.Count / (float)(known.Count + unknown.Count) * 100) + "% ");
			} catch(Exception ) { }
			for(int i = 0 ; i < known.Count ; i++) {
				if(i >= 1) {
					builder.Append(",");
				}
				builder.Append(known[i]);
			}
			builder.Append("|");
			for(int i = 0 ; i < unknown.Count ; i++) {
				if(i >= 1) {
					builder.Append(",");
				}
				builder.Append(unknown[i]);
			}
			return builder.ToString();
		}
	}
}
