/*
 * Declares string constants for pause-related events, named cause, manual, system and quit, and a
 * parameterless delegate type that returns a long.
 */
namespace QuateVia.game.Logging {
    public delegate long LongValueReader();
    /// <summary>
    /// Provided valued for pause-related events.
    /// </summary>
    public static class PauseStrings {
        public const string cause = "cause";
        public const string manual = "manual";
        public const string system = "system";
        public const string quit = "quit";
    }
}
