/*
 * Lists reward kinds; GameDefault is zero and distinct from None, so an unset value does not mean
 * no reward.
 */
namespace QuateVia.game.Reward
{
    public enum RewardType
    {
        GameDefault,
        None,
        Story,
        Coins,
        StickerBook,
        ConstantCoins
    }
}
