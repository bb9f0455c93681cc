/*
 * Sends the player out of the current screen, either through the Escape key in Update or through a
 * UI button calling OnClick, and both routes end in DoExit. DoExit opens SceneToStart when it is
 * set. Otherwise it asks a game module to exit, and it falls back to the player selector when no
 * module is found.
 */
using QuateVia.ui;
using UnityEngine;
using QuateVia;
using QuateVia.playerselector;
using QuateVia.sound;

/// <summary>
/// Place this on a button or other object that can be clicked
/// to return to the player select screen.
/// </summary>
[DisallowMultipleComponent]
public class ExitModule : MonoBehaviour
{
    [SerializeField]
    private GameModule gameModule;

    public SceneName SceneToStart;
    
    public bool exitInMenus = false;
    
    private void Update()
    {
        if (GInput.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while a menu is open or the GUI handler is enabled, unless
            // exitInMenus is set.
            if (exitInMenus || ((!MenuManager.Instance.InMenus()) && !GUIHandler.IsEnabled))
            {
                Debug.Log("ExitModule");
                SoundEngine.Instance.PlayClickEffect();
                DoExit();
            }
        }
    }

    // Called when UI Button is clicked
    public void OnClick()
    {
        // Button clicks still reach a disabled component, so the enabled flag is checked here
        // instead.
        if (enabled)
        {
            if (exitInMenus || (!MenuManager.Instance.InMenus()))
            {
                DoExit();
            }
        }
    }

    public void DoExit()
    {
        if (SceneToStart != SceneName.None)
        {
            Game.Instance.ActivateModule(SceneToStart);
        }
        else
        {
            if (gameModule == null)
            {
                // The module that is found is kept in the field, so later exits skip the search.
                gameModule = GameModule.FindModule();
                if (gameModule == null)
                {
                    Debug.LogError("Could not find GameModule!");
                    PlayerSelector.StartPlayerSelector();
                    return;
                }
            }
            gameModule.ExitModule();
        }
    }
}
