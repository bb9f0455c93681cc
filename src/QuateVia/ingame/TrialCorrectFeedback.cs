/*
 * Chooses what follows a correct answer: no feedback, or showing the correct item.
 */
namespace QuateVia.ingame
{
    public enum TrialCorrectFeedback
    {
        NoFeedback,
        ShowCorrect
    }
}
