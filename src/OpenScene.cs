using QuateVia;
using UnityEngine;

public class OpenScene : MonoBehaviour
{
    public SceneName SceneToOpen;

    /// <summary>
    /// Intended as a UI click handler. It activates the module set in SceneToOpen.
    /// </summary>
    public void Clicked()
    {
        Game.Instance.ActivateModule(SceneToOpen);
    }
}
