/*
 * Groups the parameter keys used for a level's result log and the ways a level can end, nested in
 * a static class. LevelEndType's zero value is Finished.
 */
namespace QuateVia.game.Logging
{
    public static class LevelResultParams
    {
        public enum ParamKey
        {
            LevelResult,
            LevelEndType,
            LevelPassType,
            PassParameter,
            PassValue,
            PerItemLimit,
            PerItemValue,
            SkipLimit
        }

        public enum LevelEndType
        {
            Finished,
            Cheated,
            Aborted,
            AppQuit
        }
    }
}
