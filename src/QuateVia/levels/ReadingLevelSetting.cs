/*
 * Reading level choices; Automatic is zero, so an unset setting means automatic.
 */
namespace Quatevia.levels
{

	public enum ReadingLevelSetting
	{
		Automatic,
		Letters,
		Words,
		Fluency,
        AuditoryDuration,
		Undefined

	}

}
