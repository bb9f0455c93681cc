/*
 * Declares the abstract operations every content source provides: building the next trial, taking
 * trial and selection feedback, and reporting its known and correct percentages, state text, name
 * and reached dimension index.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;


namespace QuateVia.adaptation.generaldimension
{
	public abstract class Contents
	{
		public abstract Trial GetNextTrial();

        public abstract float GetPercentageKnown();

		public abstract ContentType GetContentType();

		public abstract void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount);

		public abstract void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<String> correctAnswersVisible, List<String> wrongAnswersVisible);		

		public abstract String PrintState();

		public abstract float GetCorrectPercentage();

		/// <summary>
		/// Sits beside GetCorrectPercentage as a second accuracy figure; each subclass defines how
		/// its weighting works.
		/// </summary>
		public abstract float GetCorrectPercentageWeighed();

		public abstract bool ContainsItem(string item);

		public abstract string GetName();

		public abstract int GetReachedDimensionIndex();
	}
}
