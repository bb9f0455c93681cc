/*
 * Checks the menu screens in scenes built from bare GameObjects: the pause menu with its pausing
 * and the exit confirmation stacked over it, graphics settings that revert unless accepted, the
 * music toggle, and the sound test's folder and sound lists. SceneWithMenus and the SceneObjects
 * helpers Child and Add give the menu manager its menus, and MenuManager is added only after the
 * menus exist. Each test drives frames, simulated keys and button calls by hand and asserts on
 * which objects are active, on Game.Paused and on shared settings, resetting PlayerLoop first or
 * running inside a GameRun.
 */
using System.Linq;
using QuateVia.files;
using QuateVia.game.testsounds;
using QuateVia.sound;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    public class MenuTests
    {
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
            // A second PauseMenu typed as the exit confirmation, which OpenMenu.ExitMenu switches
            // to later.
            Child(menus, "Exit Menu").AddComponent<PauseMenu>().menuType = PauseMenu.MenuType.ExitConfirmationMenu;
            Child(menus, "LoginMenu").AddComponent<BaseMenu>();
            // MenuManager is added last, once every menu under the root exists.
            menus.AddComponent<MenuManager>();

            OpenMenu open = new GameObject("PauseButton").AddComponent<OpenMenu>();
            // onActivate is created and tied to PauseMenu, so Activate opens the pause menu.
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
            // A WelcomeScreen tagged GameController stands as the game module, which makes the
            // pause menu the in-game kind.
            new GameObject("Module") { tag = "GameController" }.AddComponent<WelcomeScreen>();
            PauseMenu pauseMenu;
            OpenMenu open = SceneWithMenus(out pauseMenu);
            // One frame lets the new components start before any input is simulated.
            PlayerLoop.RunFrame();

            SimulatedInput.TapKey(KeyCode.Menu);
            PlayerLoop.Run(2);
            Assert.True(MenuManager.Instance.InMenus());
            Assert.True(Game.Paused);
            Assert.True(pauseMenu.gameObject.activeSelf);
            // In a game the settings button is hidden, and the pause menu that is already open
            // cannot be switched to again.
            Assert.False(pauseMenu.buttons.transform.Find("SettingsButton").gameObject.activeSelf);
            Assert.False(MenuManager.Instance.CanSwitchToMenu("Pause Menu"));

            // CloseAllMenus hides the menu and unpauses at once, with no frame run.
            pauseMenu.CloseAllMenus();
            Assert.False(MenuManager.Instance.InMenus());
            Assert.False(Game.Paused);
            Assert.False(pauseMenu.gameObject.activeSelf);

            // The exit confirmation over the pause menu: going back shows the pause menu again, still paused.
            open.Activate();
            // ExitMenu puts the exit confirmation over the pause menu just opened; the first back
            // returns to the pause menu, still paused, and the second leaves the menus and
            // unpauses.
            open.ExitMenu();
            Assert.False(pauseMenu.gameObject.activeSelf);
            MenuManager.Instance.BackToPreviousMenu();
            Assert.True(pauseMenu.gameObject.activeSelf);
            Assert.True(Game.Paused);
            MenuManager.Instance.BackToPreviousMenu();
            Assert.False(Game.Paused);

            // A scene with no game module: a level selector's.
            PlayerLoop.Reset();
            // After the reset no game module object is created, so this pause menu is the level
            // selector's.
            open = SceneWithMenus(out pauseMenu);
            open.PauseMenu();
            PlayerLoop.RunFrame();
            Assert.Equal(PauseMenu.MenuType.LevelSelectorPauseMenu, pauseMenu.menuType);
            // The level selector's menu hides the quit button and shows change player.
            Assert.False(pauseMenu.quitButton.activeSelf);
            Assert.True(pauseMenu.changePlayerButton.activeSelf);
            // The login menu over the pause menu and back, then closing all, must leave the game
            // unpaused.
            open.LoginMenu();
            MenuManager.Instance.BackToPreviousMenu();
            pauseMenu.CloseAllMenus();
            Assert.False(Game.Paused);
        }
    

        // The graphics settings apply a resolution and a quality for ten seconds and go back to the old ones unless accepted.
        [Fact]
        public void GraphicsSettingsRevertUnlessAcceptedInTenSeconds()
        {
            PlayerLoop.Reset();
            // A known starting state of 1280 x 720 windowed at quality 5, which the revert must
            // restore.
            Screen.SetResolution(1280, 720, false);
            QualitySettings.SetQualityLevel(5);
            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            GameObject settings = Child(menus, "Graphics Settings");
            // Kept inactive while the ResolutionMenu's fields are set, until SwitchMenu shows it.
            settings.SetActive(false);
            settings.AddComponent<CanvasGroup>();
            ResolutionMenu menu = settings.AddComponent<ResolutionMenu>();
            menu.resolutionPanel = Child(settings, "Resolutions");
            menu.resolutionContents = (RectTransform)Child(menu.resolutionPanel, "Contents").transform;
            menu.resolutionContents.gameObject.AddComponent<ToggleGroup>();
            menu.resolutionLinePrefab = Resources.Load<GameObject>("menus/ResolutionLine");
            menu.qualitySlider = Add<Slider>(settings, "Quality");
            menu.fullScreenToggle = Add<Toggle>(settings, "FullScreen");
            menu.optimalResolutionToggle = Add<Toggle>(settings, "OptimalResolution");
            menu.resolutionScrollbar = Add<Scrollbar>(menu.resolutionPanel, "Scrollbar");
            menu.helpText = Add<TextMeshProUGUI>(settings, "HelpText");
            menu.confirmDialog = Child(settings, "Confirm");
            menu.confirmDialog.SetActive(false);
            menus.AddComponent<MenuManager>().SwitchMenu("Graphics Settings");

            Toggle[] lines = menu.resolutionContents.GetComponentsInChildren<Toggle>();
            // One toggle line for each screen resolution.
            Assert.Equal(Screen.resolutions.Length, lines.Length);
            Assert.Equal("1920 x 1080 <alpha=#66>(16:9)", lines[0].GetComponentInChildren<TextMeshProUGUI>().text);
            // The fourth line is on because it matches the current 1280 x 720.
            Assert.True(lines[3].isOn); // 1280 x 720, the screen's
            lines[0].isOn = true;
            menu.qualitySlider.value = 2;
            // Applying sets 1920 x 1080 and quality 2 at once and makes the settings panel not
            // interactable until the outcome is settled.
            menu.ApplySettings();
            Assert.Equal(new[] { 1920, 1080, 2 }, new[] { Screen.width, Screen.height, QualitySettings.GetQualityLevel() });
            Assert.False(settings.GetComponent<CanvasGroup>().interactable);

            // At 9.5 seconds the new resolution still holds; after 10.5 seconds width, height and
            // quality are back to 1280, 720 and 5, the dialog is hidden and the old line is on
            // again.
            PlayerLoop.RunSeconds(9.5f);
            Assert.Equal(1920, Screen.width);
            PlayerLoop.RunSeconds(1f);
            Assert.Equal(new[] { 1280, 720, 5 }, new[] { Screen.width, Screen.height, QualitySettings.GetQualityLevel() });
            Assert.False(menu.confirmDialog.activeSelf);
            Assert.True(lines[3].isOn);

            lines[0].isOn = true;
            menu.ApplySettings();
            // Accepted, the resolution holds past 11 seconds and the menus close.
            menu.AcceptResolution();
            PlayerLoop.RunSeconds(11f);
            Assert.Equal(1920, Screen.width);
            Assert.False(MenuManager.Instance.InMenus());
            // Screen is shared with later tests, so the starting resolution is put back.
            Screen.SetResolution(1280, 720, false);
        }

        // The music button turns the device's music setting off and on, the music with it, and shows its state.
        [Fact]
        public void MusicButtonTurnsTheMusicOffAndOn()
        {
            PlayerLoop.Reset();
            // Music is enabled first, so the test starts from the playing state whatever an
            // earlier test left.
            LocalSettingsManager.Instance.MusicEnabled = true;
            AudioSource music = MusicEngine.Instance.GetComponent<AudioSource>();
            // 44100 samples at 44100 Hz on one channel make a one-second clip, giving the source
            // something to play.
            music.clip = AudioClip.Create("theme", 44100, 1, 44100, false);
            GameObject button = new GameObject("MusicButton", typeof(RectTransform));
            Image icon = Add<Image>(button, "Icon");
            MusicToggle toggle = button.AddComponent<MusicToggle>();
            toggle.musicEnabledSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            toggle.musicDisabledSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            // After one frame the music plays and the icon shows the enabled sprite.
            PlayerLoop.RunFrame();
            Assert.True(music.isPlaying);
            Assert.Same(toggle.musicEnabledSprite, icon.sprite);

            // Each click flips the device setting and the playback together, and swaps the icon's
            // sprite.
            toggle.OnClick();
            Assert.False(LocalSettingsManager.Instance.MusicEnabled);
            Assert.False(music.isPlaying);
            Assert.Same(toggle.musicDisabledSprite, icon.sprite);
            toggle.OnClick();
            Assert.True(LocalSettingsManager.Instance.MusicEnabled);
            Assert.True(music.isPlaying);
        }

        // The sound test lists the game's sounds by folder (the resource list) and plays the one pressed; its exit goes to the player selector.
        [Fact]
        public void SoundTestListsTheSoundsByFolderAndPlaysThem()
        {
            // GameRun brings the game up, so ExitModule has somewhere to switch scenes.
            using (var run = new GameRun())
            {
                GameObject module = new GameObject("SoundTest", typeof(RectTransform)) { tag = "GameController" };
                // The module stays inactive until the prefabs and panels are set, so SoundTest
                // finds them when it starts.
                module.SetActive(false);
                SoundTest soundTest = module.AddComponent<SoundTest>();
                soundTest.SoundFolderButtonPrefab = Resources.Load<GameObject>("soundtest/FolderButton");
                soundTest.soundButtonPrefab = Resources.Load<GameObject>("soundtest/SoundButton");
                soundTest.startingLettersPanel = (RectTransform)Child(module, "Folders").transform;
                soundTest.soundButtonsPanel = (RectTransform)Child(module, "Sounds").transform;
                soundTest.selectedFolderColor = Color.yellow;
                module.SetActive(true);
                PlayerLoop.RunFrame();

                SoundFolderButton[] folders = soundTest.startingLettersPanel.GetComponentsInChildren<SoundFolderButton>();
                Assert.Equal(new[] { "effects", "kirjainaanet", "letters", "syllables" }, folders.Select(f => f.text.text));
                // The first folder is shown selected in yellow, and the sounds listed are its
                // sounds.
                Assert.Equal(Color.yellow, folders[0].GetComponent<Button>().image.color);
                SoundButton[] sounds = soundTest.soundButtonsPanel.GetComponentsInChildren<SoundButton>();
                Assert.Equal(new[] { "pop0", "wrong" }, sounds.Select(b => b.text.text));

                sounds[1].GetComponent<Button>().Press();
                // Pressing the second button plays a clip whose name ends in wrong on one of
                // SoundEngine's sources.
                Assert.Contains(SoundEngine.Instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name.EndsWith("wrong"));
                soundTest.ExitModule();
                // The exit takes one frame to land on the player selector.
                PlayerLoop.RunFrame();
                Assert.Equal(SceneName.PlayerSelector, run.game.CurrentSceneName);
            }
        }
}
}
