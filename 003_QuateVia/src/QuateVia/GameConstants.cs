namespace QuateVia
{
    public class GameConstants
    {
		public const GameID GAME_ID = GameID.Dislexia;
    }
}
