/*
 * Separates flashlight-game trials that are dialogs from those where an image is selected.
 */
namespace QuateVia.ingame.flashlight
{
    public enum TrialType
    {
        Dialog,
        ImageSelection
    }
}
