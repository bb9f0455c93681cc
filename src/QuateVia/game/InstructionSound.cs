namespace QuateVia.game
{
    /// <summary>
    /// UNDETERMINED is zero, so an unassigned sound reads as UNDETERMINED.
    /// </summary>
    public enum InstructionSound
    {
        //Tutorial instructions
        UNDETERMINED,
        welcome,
        DeskSelectorHelp,
        canStart,
        writename,
        entergame,
        choosecharacter,
        newcharacter,
        playerNotFound,
        playersWithSameName,
        headphones,	// Please put on your headphones
        skipWithArrow,

        // trial results:
        choosecorrect,
        /// <summary>
        /// Trailing comments mark the {0} and {1} format slots of the spoken text.
        /// </summary>
        wordFormCorrect,		// {0} puts, {1} pun
        WFCorrectWordWas,		// right word was | {0} 
        WFButYouWrote,			// But you wrote: | {0}
        mathFormCorrect,
        mathFormWrong,
        notQuite,

        // level results
        CoinReward1,	// You got a star! Go on, choose your reward!
        CoinReward2,	// You got more stars! Choose your reward!
        CoinReward3,	// You got a lot of stars! Choose your reward!
        ChooseRewardLevel,
        RewardShopShown,
        RewardShopIntro,
        placeanimal,

        // sticker book select
        stickers1,		// Can you see a giraffe?
        stickers2,		// Where is the turtle?
        stickers3,		// Chickens live in the Farm-set.
        stickers4,
        stickers5,
        stickers6,
        stickers7,

        // numbers
        number_0,
        number_1,
        number_2,
        number_3,
        number_4,
        number_5,
        number_6,
        number_7,
        number_8,
        number_9,

        number_10,
        number_11,
        number_12,
        number_13,
        number_14,
        number_15,
        number_16,
        number_17,
        number_18,
        number_19,

        number_20
    }
}
