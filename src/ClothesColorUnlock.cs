/*
 * Runs the base unlock, then unlocks the clothes color keyed by the card's prefabID.
 */
using QuateVia.player;

public class ClothesColorUnlock : BaseColorUnlockBehaviour
{
    public override bool Use()
    {
        base.Use();
        PlayerHandler.CurrentPlayer.avatarColors.UnlockClothesColor(Card.prefabID);
        return true;
    }
}
