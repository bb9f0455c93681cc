/*
 * Pauses the game while this menu is shown and resumes it when MenuManager reports that menus are
 * being left. Which buttons appear depends on menuType. Start swaps the quit icon or hides buttons
 * for each variant. OnShowMenu subscribes ResumeGame and pauses with cause MENU, and ResumeGame
 * removes itself on its first call. OnHideMenu unsubscribes only for the in-game variant, so other
 * variants stay subscribed until menus are left.
 */
using QuateVia;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PauseMenu: BaseMenu
    {
        public enum MenuType { InGamePauseMenu, ExitMenu, LevelSelectorPauseMenu, ExitConfirmationMenu, MinimalPauseMenu }
        public MenuType menuType = MenuType.InGamePauseMenu;
        public GameObject buttons;
        public GameObject quitButton;
        public GameObject changePlayerButton;
        public Image quitButtonIcon;
        public Sprite mapSprite;

        private void Start()
        {
            switch (menuType)
            {
                case MenuType.InGamePauseMenu:
                    // Only the in-game variant under a map level selector gets the map icon on its
                    // quit button. If mapSprite is missing, the existing icon stays.
                    if(GameSettings.levelSelection.levelSelector == LevelSelectorType.MAP)
                    {
                        if (mapSprite != null)
                        {
                            quitButtonIcon.sprite = mapSprite;
                        }
                    }
                    break;
                case MenuType.LevelSelectorPauseMenu:
                    quitButton.SetActive(false);
                    changePlayerButton.SetActive(true);
                    break;
                case MenuType.MinimalPauseMenu:
                    quitButton.SetActive(false);
                    changePlayerButton.SetActive(false);
                    break;
        }
        }

        internal override void OnShowMenu()
        {
            MenuManager.Instance.OnLeavingMenusListener += this.ResumeGame;

            Game.SetPaused(true, PauseCause.MENU);

            // This amounts to: hide KnownLettersButton unless this is the level-selector variant
            // and LetterScreenLetters is set. For example, an in-game pause menu always hides it.
            if (menuType != MenuType.LevelSelectorPauseMenu || (menuType == MenuType.LevelSelectorPauseMenu && GameSettings.LetterScreenLetters == null))
            {
                Transform letterScreenTransform = transform.FindTransformInChildren("KnownLettersButton");
                if (letterScreenTransform != null)
                {
                    letterScreenTransform.gameObject.SetActive(false);
                }
            }

            if(menuType == MenuType.InGamePauseMenu)
            {
                buttons.transform.Find("SettingsButton").gameObject.SetActive(false);
            }

            if(!GameSettings.ShowFeedbackScreen)
            {
                Transform feedBackButtonTransform = transform.Find("Feedback Button");
                if(feedBackButtonTransform != null)
                {
                    feedBackButtonTransform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Non-in-game variants keep ResumeGame subscribed here, so their pause lasts until
        /// OnLeavingMenusListener fires.
        /// </summary>
        internal override void OnHideMenu()
        {
            if (menuType == MenuType.InGamePauseMenu)
            {
                MenuManager.Instance.OnLeavingMenusListener -= this.ResumeGame;
            }
        }

        private void ResumeGame(GameObject lastMenu)
        {
            MenuManager.Instance.OnLeavingMenusListener -= this.ResumeGame;
            Game.SetPaused(false, PauseCause.MENU);
        }

        public void CloseAllMenus()
        {
            // Steps back one menu per call until InMenus is false, so every open menu is closed,
            // not only this one.
            while(MenuManager.Instance.InMenus())
            {
                MenuManager.Instance.BackToPreviousMenu();
            }
        }
    }
}
