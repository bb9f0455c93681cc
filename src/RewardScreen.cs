/// <summary>
/// What the sticker-book reward screen (SceneName.RewardScene) shows: set by the level that has just ended.
/// </summary>
public static class RewardScreen
{
    /// <summary>
    /// Static, so the values stay until the next level overwrites them.
    /// </summary>
    public static int coins;
    public static bool levelWasPassed;
    public static int correctCount;
    public static int wrongCount;
}
