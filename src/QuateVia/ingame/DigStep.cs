/*
 * Each value equals the horizontal offset of the step: Left is -1, Down is 0 and Right is +1.
 */
namespace QuateVia.ingame
{
    public enum DigStep
    {
        Left = -1,
        Down = 0,
        Right = 1
    }
}
