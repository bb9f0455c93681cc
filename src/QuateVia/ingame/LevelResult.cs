/*
 * Lists the outcomes of a level; Passed is zero and so the default value.
 */
namespace QuateVia.ingame
{
    public enum LevelResult
    {
        Passed,
        Failed,
        Quit,
        Cheated
    }
}
