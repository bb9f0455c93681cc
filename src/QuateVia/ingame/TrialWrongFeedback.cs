/*
 * After a wrong answer, the trial ends with or without showing the answer, forces the correct one,
 * or disables that answer.
 */
namespace QuateVia.ingame
{
    public enum TrialWrongFeedback
    {
        EndNoFeedback,
        EndShowCorrect,
        ForceCorrect,
        DisableAnswer
    }
}
