/*
 * Names which appearance category a color unlock applies to: clothes or hair.
 */
namespace QuateVia.game
{
    public enum ColorUnlockType
    {
        Clothes,
        Hair
    }
}
