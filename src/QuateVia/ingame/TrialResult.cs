/*
 * The outcome of one trial; Undetermined is zero, so a new result starts undetermined.
 */
namespace QuateVia.ingame
{
    public enum TrialResult
    {
        Undetermined,
        CorrectOnFirst,
        Wrong,
        Skipped,
        Canceled
    }
}
