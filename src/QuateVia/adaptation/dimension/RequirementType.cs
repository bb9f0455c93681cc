/*
 * Prior knowledge required; none is an alias of knowsNothing, which is 0.
 */
namespace QuateVia.adaptation.dimension
{
	public enum RequirementType
	{
		knowsNothing,
		knowsAlphabet,
		knowsAlphabetAndSyllableStructure,
		none = knowsNothing
	}
}
