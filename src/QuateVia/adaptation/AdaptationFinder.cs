/*
 * Maps each AdaptationType value to the class that implements it. This is the only link between a
 * level's adaptation setting and code: CreateAdaptationInstance instantiates the returned type,
 * and AdaptationParamsMapper reads the nested AdaptationParams enum from it. A new adaptation
 * needs a case here, or creating it throws.
 */
using System;

namespace QuateVia.adaptation
{
	public static class AdaptationFinder
	{
		/// <summary>
		/// Extension method, so callers write type.GetAdaptationClass().
		/// </summary>
		public static Type GetAdaptationClass(this AdaptationType type)
		{
			switch (type)
			{
				case AdaptationType.VariableLengthLevelAdaptation:
					return typeof(VariableLengthLevelAdaptation);
				case AdaptationType.PseudoRandomAdaptation:
					return typeof(PseudoRandomAdaptation);
				case AdaptationType.LetterSoundTestAdaptation:
					return typeof(LetterSoundTestAdaptation);
				case AdaptationType.WordFormingAdaptation:
					return typeof(WordFormingAdaptation);
				case AdaptationType.StoryAdaptation:
					return typeof(StoryAdaptation);
				case AdaptationType.LetterAdaptation:
					return typeof(LetterAdaptation);
				case AdaptationType.GroupedSetsAdaptation:
					return typeof(GroupedSetsAdaptation);
                case AdaptationType.GeneralDimensionAdaptation:
                    return typeof(generaldimension.GeneralDimensionAdaptation);
				case AdaptationType.DimensionAdaptation:
					return typeof(dimension.DimensionAdaptation);
				case AdaptationType.JoinDemoAdaptation:
					return typeof(JoinDemoAdaptation);
				case AdaptationType.StoryDemoAdaptation:
					return typeof(StoryDemoAdaptation);
				case AdaptationType.AuditoryDetection:
					return typeof(AuditoryDetectionAdaptation);
				case AdaptationType.MemorySpanTaskAdaptation:
					return typeof(MemorySpanTaskAdaptation);
				case AdaptationType.SentenceFormingAdaptation:
					return typeof(SentenceFormingAdaptation);
				case AdaptationType.CategoryAdaptation:
					return typeof(CategoryAdaptation);
                case AdaptationType.EkapeliAlkuWordAdaptation:
                    return typeof(EkapeliAlkuWordAdaptation);
                case AdaptationType.EkapeliAlkuFluencyAdaptation:
                    return typeof(EkapeliAlkuFluencyAdaptation);
                case AdaptationType.RandomTestAdaptation:
                    return typeof(RandomTestAdaptation);
                case AdaptationType.SentenceAdaptation:
                    return typeof(SentenceAdaptation);
                case AdaptationType.PictureMatchingAdaptation:
                    return typeof(PictureMatchingAdaptation);
                case AdaptationType.AuditoryDurationAdaptation:
                    return typeof(AuditoryDurationAdaptation);
				// UNDEFINED throws InvalidOperationException. Any value without a case throws
				// NotImplementedException naming it.
				case AdaptationType.UNDEFINED:
					throw new InvalidOperationException("Cannot instantiate UNDEFINED adaptation");
				default:
					throw new NotImplementedException("Unknown adaptation " + type);
			}
		}
	}
}
