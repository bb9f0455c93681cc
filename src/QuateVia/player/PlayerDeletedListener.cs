/*
 * Callback type that receives the player who was deleted.
 */
namespace QuateVia.player
{
    public delegate void PlayerDeletedListener(Player player);
}
