/*
 * The four directions; UP is zero and therefore the default.
 */
namespace QuateVia.ingame
{
    public enum Direction
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
}
