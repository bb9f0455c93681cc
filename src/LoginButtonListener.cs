/*
 * Responds to a click by asking the game instance to activate the login screen module.
 */
using UnityEngine;

public class LoginButtonListener : MonoBehaviour {
    private void OnClick() {
        QuateVia.Game.Instance.ActivateModule(SceneName.LoginScreen);
    }
}
