/*
 * Button handler that asks the game to switch to the known-letters scene.
 */
using QuateVia;

public class KnownLettersMenuButton : UnityEngine.MonoBehaviour
{
    public void OpenLettersScreen()
    {
        Game.Instance.ActivateModule(SceneName.KnownLetters);
    }
}
