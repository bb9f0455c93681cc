/*
 * Runs the base unlock, then unlocks the hair color keyed by the card's prefabID.
 */
using QuateVia.player;

public class HairColorUnlock : BaseColorUnlockBehaviour
{

    public override bool Use()
    {
        base.Use();
        PlayerHandler.CurrentPlayer.avatarColors.UnlockHairColor(Card.prefabID);
        return true;
    }
}
