using QuateVia.sound;
using QuateVia.ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clicks on button when Escape Key is pressed. Allows animation like defined in the button to be played 
/// </summary>
public class ClickOnEsc : MonoBehaviour
{
    /// <summary>
    /// Button to click on, if not set, Button component of current Game Object will be used
    /// </summary>
    public Button button;

    private void Awake()
    {
        if (this.button == null)
        {
            this.button = this.GetComponent<Button>();
        }
    }

    private void Update()
    {
        // Escape is ignored while a menu or the GUI handler is open, so it only clicks this button
        // when nothing covers it.
        if (GInput.GetKeyDown(KeyCode.Escape) && !MenuManager.Instance.InMenus() && !GUIHandler.IsEnabled)
        {
            Debug.Log("ClickOnEsc");
            SoundEngine.Instance.PlayClickEffect();
            // The click sound plays first, then the button's listeners are invoked directly.
            this.button.onClick.Invoke();
        }
    }
}
