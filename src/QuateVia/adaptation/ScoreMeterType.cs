/*
 * Score meter styles; GAME_DEFAULT is 0, the default value.
 */
namespace QuateVia.adaptation
{
	public enum ScoreMeterType
	{
		GAME_DEFAULT,
		NONE,
		RADIAL,
		RADIAL_BOTH,
		LIMITED_CORRECT,
		LIMITED_ALL_ANSWERS,
		LIMITED_CORRECT_VS_WRONG
	}
}
