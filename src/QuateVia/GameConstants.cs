/*
 * Holds compile-time constants for the game ID and the custom autoupdater switch.
 */
namespace QuateVia
{
    public class GameConstants
    {
		public const GameID GAME_ID = GameID.Dislexia;
		public const bool USE_CUSTOM_AUTOUPDATER = true;
    }
}
