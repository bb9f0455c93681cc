/*
 * Selects an analysis method; Default is the zero value, and the other three name specific tests.
 */
namespace QuateVia.game.Logging
{
    public enum AnalysisMethod
    {
        Default,
        LetterSoundTest,
        WordRecognition,
        PhonologyTest
    }
}
