using QuateVia;
using UnityEngine;

public class OpenScene : MonoBehaviour
{
    public Scene SceneToOpen;

    public void Clicked()
    {
        Game.Instance.ActivateModule(SceneToOpen);
    }
}
