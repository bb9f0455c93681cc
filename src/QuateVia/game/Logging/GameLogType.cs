/*
 * Marks whether a game log covers a whole session or a single level.
 */
namespace QuateVia.game.Logging
{
    public enum GameLogType
    {
        Session,
        Level
    }
}
