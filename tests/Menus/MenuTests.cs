using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class MenuTests
    {
        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // The scene's menus (named objects under the menu manager) and the button that opens the pause menu.
        static OpenMenu SceneWithMenus(out PauseMenu pauseMenu)
        {
            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            GameObject pause = Child(menus, "Pause Menu");
            pauseMenu = pause.AddComponent<PauseMenu>();
            pauseMenu.buttons = Child(pause, "Buttons");
            Child(pauseMenu.buttons, "SettingsButton");
            pauseMenu.quitButton = Child(pauseMenu.buttons, "QuitButton");
            pauseMenu.changePlayerButton = Child(pauseMenu.buttons, "ChangePlayerButton");
            Child(pause, "KnownLettersButton");
            Child(menus, "Exit Menu").AddComponent<PauseMenu>().menuType = PauseMenu.MenuType.ExitConfirmationMenu;
            Child(menus, "LoginMenu").AddComponent<BaseMenu>();
            menus.AddComponent<MenuManager>();

            OpenMenu open = new GameObject("PauseButton").AddComponent<OpenMenu>();
            open.onActivate = new UnityEvent();
            open.onActivate.AddListener(open.PauseMenu);
            return open;
        }

        // In a game module, the Menu key opens the in-game pause menu and pauses the game; closing it resumes the game.
        // In a level selector the same button opens it as the level selector's pause menu.
        [Fact]
        public void PauseMenuPausesTheGameUntilItCloses()
        {
            PlayerLoop.Reset();
            new GameObject("Module") { tag = "GameController" }.AddComponent<WelcomeScreen>();
            PauseMenu pauseMenu;
            OpenMenu open = SceneWithMenus(out pauseMenu);
            PlayerLoop.RunFrame();

            SimulatedInput.TapKey(KeyCode.Menu);
            PlayerLoop.Run(2);
            Assert.True(MenuManager.Instance.InMenus());
            Assert.True(Game.Paused);
            Assert.True(pauseMenu.gameObject.activeSelf);
            Assert.False(pauseMenu.buttons.transform.Find("SettingsButton").gameObject.activeSelf);
            Assert.False(MenuManager.Instance.CanSwitchToMenu("Pause Menu"));

            pauseMenu.CloseAllMenus();
            Assert.False(MenuManager.Instance.InMenus());
            Assert.False(Game.Paused);
            Assert.False(pauseMenu.gameObject.activeSelf);

            // The exit confirmation over the pause menu: going back shows the pause menu again, still paused.
            open.Activate();
            open.ExitMenu();
            Assert.False(pauseMenu.gameObject.activeSelf);
            MenuManager.Instance.BackToPreviousMenu();
            Assert.True(pauseMenu.gameObject.activeSelf);
            Assert.True(Game.Paused);
            MenuManager.Instance.BackToPreviousMenu();
            Assert.False(Game.Paused);

            // A scene with no game module: a level selector's.
            PlayerLoop.Reset();
            open = SceneWithMenus(out pauseMenu);
            open.PauseMenu();
            PlayerLoop.RunFrame();
            Assert.Equal(PauseMenu.MenuType.LevelSelectorPauseMenu, pauseMenu.menuType);
            Assert.False(pauseMenu.quitButton.activeSelf);
            Assert.True(pauseMenu.changePlayerButton.activeSelf);
            open.LoginMenu();
            MenuManager.Instance.BackToPreviousMenu();
            pauseMenu.CloseAllMenus();
            Assert.False(Game.Paused);
        }
    }
}
