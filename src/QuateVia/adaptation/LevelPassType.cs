/*
 * Rules that decide when a level passes; AdaptationDetermines is 0, the default value.
 */
namespace QuateVia.adaptation
{
	public enum LevelPassType
	{
		AdaptationDetermines,
		Always,
		CorrectAnswersCount,
		CorrectAnswersCountAtEnd,
		CorrectPercentage,
		MaxMistakes,
		AfterTries,
		NeverPass
	}
}
