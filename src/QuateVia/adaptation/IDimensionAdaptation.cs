/*
 * Reports a known-percentage value and a dimension name for each content type.
 */
namespace QuateVia.adaptation
{
	public interface IDimensionAdaptation
	{
		float GetPercentageKnown(ContentType type);
		string GetDimensionName(ContentType type);
	}
}
