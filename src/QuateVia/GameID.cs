namespace QuateVia
{
	/// <summary>The game products built from this code; each has its own levels, servers account and save files.</summary>
	public enum GameID
	{
		/// <summary>
		/// The names are used as text, in GameStr and in LaunchConfig keys "&lt;GameID&gt;.KEY", so
		/// renaming a value changes both.
		/// </summary>
		Dislexia,
		GRAPHOGAME,
		Adaptive,
		BalloonGame,
		FlashlightGame,
		InteractiveP2,
		Karaoke_Dialog_Preview,
		KessuGame,
		Norbetec,
		QuizGame,
		REFERENCE_IMMIGRANT,
		ReadAll,
		TrainCombined,
		Words,
		FOUR_CHOICE,
		LETTER_SHAPE,
		LETTER_TO_SOUND,
		LETTER_TO_SOUND_DI_INTERN_ENGLAND,
		LETTER_TO_SOUND_OLD,
		LETTER_TO_SOUND_OLD_NO_INTER,
		MIXED,
		SPELLING_ALTERED,
		SPELLING_NORMAL,
		SYLLABLE_TO_VISUAL,
		WORD_TO_VISUAL_ALT
	}
}
