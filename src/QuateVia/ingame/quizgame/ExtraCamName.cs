/*
 * Names the extra camera views in the quiz game; none is zero, meaning no extra camera.
 */
namespace QuateVia.ingame.quizgame
{
    public enum ExtraCamName
    {
        none,
        player,
        host,
        audience
    }
}
