/*
 * Identifies which adaptation scheme a level uses, numbered from zero in declared order.
 */
namespace QuateVia.adaptation
{
	public enum AdaptationType
	{
		UNDEFINED,
		PseudoRandomAdaptation,
		VariableLengthLevelAdaptation,
		MemorySpanTaskAdaptation,
		PictureMatchingAdaptation,
		GroupedSetsAdaptation,
		WordFormingAdaptation,
		SentenceFormingAdaptation,
		StoryAdaptation,
		GeneralDimensionAdaptation,
		DimensionAdaptation,
		LetterSoundTestAdaptation,
		LetterAdaptation,
		JoinDemoAdaptation,
		AuditoryDetection,
		StoryDemoAdaptation,
		CategoryAdaptation,
		EkapeliAlkuWordAdaptation,
		EkapeliAlkuFluencyAdaptation,
		RandomTestAdaptation,
		SentenceAdaptation,
		AuditoryDurationAdaptation,
		/// <summary>
		/// An alias of UNDEFINED with the value 0, so a default-initialized value matches both
		/// names.
		/// </summary>
		INVALID = UNDEFINED
	}
}
