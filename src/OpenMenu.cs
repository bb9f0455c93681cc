/*
 * Plays a click and fires a configurable event when the Menu key is pressed while no menu or GUI
 * is open, and offers entry points that switch to the pause or exit menu. The pause menu opens in
 * its level-selector variant unless the game module found is something other than a level
 * selector.
 */
using UnityEngine;
using UnityEngine.Events;
using QuateVia.sound;
using GraphoGame.latin;
using QuateVia.levelselector;
using GraphoGame.camera;
using GraphoGame.letters;

public class OpenMenu : MonoBehaviour
{




    public UnityEvent onActivate;

    public void Activate()
    {
        onActivate.Invoke();
    }



    public void PauseMenu()
    {
		if (!MenuManager.Instance.CanSwitchToMenu("Pause Menu"))
		{
			Debug.LogWarning("Tried to switch to PauseMenu while it was already open!");
			return;
		}

        bool useLevelSelector = true;
        GameModule gameModule = GameModule.FindModule();

        // With no module found, the level-selector variant stays on; only a module that is not a
        // BaseLevelSelector turns it off.
        if (gameModule != null && !(gameModule is BaseLevelSelector))
        {
            useLevelSelector = false;
        }


        if (useLevelSelector)
        {
            // The callback sets menuType on the opened menu object; global:: is needed because
            // this class has its own method named PauseMenu.
            MenuManager.Instance.SwitchMenu("Pause Menu", delegate(GameObject m) {
                m.GetComponent<global::PauseMenu>().menuType = global::PauseMenu.MenuType.LevelSelectorPauseMenu;
            });

        }
        else
        {
            MenuManager.Instance.SwitchMenu("Pause Menu");
        }
       
    }

    public void ExitMenu()
    {
        MenuManager.Instance.SwitchMenu("Exit Menu");
    }



    void Update()
    {

        // All three checks must pass, so the key does nothing while a menu or the GUI handler is
        // active.
        if (GInput.GetKeyDown(KeyCode.Menu) && !MenuManager.Instance.InMenus() && !GUIHandler.IsEnabled)
        {
            SoundEngine.Instance.PlayClickEffect();
            Activate();
        }
    }
}
