/// <summary>
/// The end credits (SceneName.Credits): the module to return to is set before they are shown.
/// </summary>
public static class Credits
{
    /// <summary>
    /// Static, so it keeps its value across scene loads until it is overwritten.
    /// </summary>
    public static SceneName PreviousModuleType;
}
