namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Random syllable or word distractors: every letter of the target is replaced by a random letter of the same
	/// kind (vowel or consonant), whatever the structure of the content.
	/// </summary>
	public class RandomDistractorGenerator : FinnishSyllableDistractorGenerator
	{
		public RandomDistractorGenerator(int forceDistractors)
			: base(forceDistractors, null)
		{
		}

		/// <summary>
		/// The structure is always dropped, so the base class gets null whatever the content says.
		/// </summary>
		protected internal override string[] GetRandomDistractor(string target, string structure, int count)
		{
			return base.GetRandomDistractor(target, null, count);
		}
	}
}
