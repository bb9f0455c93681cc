/*
 * Opens menus through MenuManager by name. When the Menu key is pressed while no menu and no
 * GUIHandler is open, it plays a click and fires the inspector-wired onActivate event. Separate
 * public methods switch to the pause, exit or login menu. The pause menu opens as the
 * level-selector variant unless a module other than a level selector is found.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
    public class OpenMenu : MonoBehaviour
    {
        public UnityEvent onActivate;

        public void Activate()
        {
            onActivate.Invoke();
        }

        public void PauseMenu()
        {
            // If MenuManager says it cannot switch to the pause menu, it is not reopened; a
            // warning is logged instead.
            if (!MenuManager.Instance.CanSwitchToMenu("Pause Menu"))
            {
                Debug.LogWarning("Tried to switch to PauseMenu while it was already open!");
                return;
            }

            bool canUseMapMenu = true;
            GameModule module = GameModule.FindModule();
            // A null module leaves canUseMapMenu true, so when no module is found the
            // level-selector variant is chosen.
            if (module != null && !(module is QuateVia.levelselector.BaseLevelSelector))
            {
                canUseMapMenu = false;
            }

            if (canUseMapMenu)
            {
                MenuManager.Instance.SwitchMenu("Pause Menu", (GameObject m) => {
                    m.GetComponent<PauseMenu>().menuType = QuateVia.ui.menus.PauseMenu.MenuType.LevelSelectorPauseMenu;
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

        public void LoginMenu()
        {
            MenuManager.Instance.SwitchMenu("LoginMenu");
        }

        private void Update()
        {
            if (GInput.GetKeyDown(KeyCode.Menu) && !MenuManager.Instance.InMenus() && !GUIHandler.IsEnabled)
            {
                SoundEngine.Instance.PlayClickEffect();
                this.Activate();
            }
        }
    }
}
