namespace QuateVia.adaptation
{
	public enum ScoreMeterType
	{
		GAME_DEFAULT,
		NONE,
		RADIAL,
		RADIAL_BOTH
	}
}
