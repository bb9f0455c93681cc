/// <summary>
/// Caps the adaptation's distractor count at maxDistractors when a level starts.
/// </summary>
public class LimitDistractorsCardBehaviour : BaseLevelCardBehaviour {
    public int maxDistractors = 3;

    protected override System.Action LevelStartedAction() {
        return delegate {
            QuateVia.ingame.GameHandler.Instance.adaptation.MaxDistractors = maxDistractors;
        };
    }
}
