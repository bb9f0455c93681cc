/*
 * Toggles full-screen mode each time the configured key, F by default, is pressed.
 */
using UnityEngine;

public class FullScreenToggle : MonoBehaviour {
    public KeyCode keyCode = KeyCode.F;

    private void Update() {
        if (GInput.GetKeyDown(keyCode)) {
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
