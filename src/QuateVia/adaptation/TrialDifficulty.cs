/*
 * Difficulty of a trial; DEFAULT is 0 and comes before EASY and HARD.
 */
namespace QuateVia.adaptation
{
	public enum TrialDifficulty
	{
		DEFAULT,
		EASY,
		HARD
	}
}
