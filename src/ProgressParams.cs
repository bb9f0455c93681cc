/// <summary>
/// One progress bar of the progress dialog. The dialog finds a bar by its name; setting hide removes it.
/// </summary>
public class ProgressParams
{
    public string name;
    public float currentStep;
    public float maxSteps;
    public bool showPercentage;
    public string progressText;
    public bool hide;
    /// <summary>
    /// Not set by the constructor, so it stays null unless assigned afterwards.
    /// </summary>
    public GUIHandler.GUIListener cancelListener;

    /// <summary>
    /// hide starts false, so the bar shows until hide is set.
    /// </summary>
    public ProgressParams(string name, float currentStep, float maxSteps, bool showPercentage, string progressText)
    {
        this.name = name;
        this.currentStep = currentStep;
        this.maxSteps = maxSteps;
        this.showPercentage = showPercentage;
        this.progressText = progressText;
    }
}
