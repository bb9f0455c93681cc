/*
 * Granularity of content, from letters up to sentences, with Undefined as 0.
 */
namespace QuateVia.adaptation
{
	public enum ContentType
	{
		Undefined,
		Letters,
		Syllables,
		Words,
		Sentences
	}
}
