using System.Collections.Generic;
using QuateVia.files;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    public class ScreenTests : GameRun
    {
        // A button with a one-time hint: the scene's TutorialButton with its key, its prerequisite and the shipped hint prefab.
        static TutorialButton HintedButton(string name, TutorialKey key, TutorialKey prerequisite)
        {
            return SceneObject<Button>(name, b =>
            {
                b.gameObject.AddComponent<Image>();
                TutorialButton tutorial = b.gameObject.AddComponent<TutorialButton>();
                // The key, prerequisite and prefabs are private serialized fields, set by name.
                Serialized(tutorial, "key", key);
                Serialized(tutorial, "prereqKey", prerequisite);
                Serialized(tutorial, "tutorialObjectPrefabs", new[] { Resources.Load<GameObject>("tutorial/Hint") });
            }).GetComponent<TutorialButton>();
        }

        // A tutorial hint waits for its prerequisite, shows while its button can be clicked, and goes at the first click,
        // which is kept in the player's progress: read back, the hint is not shown again.
        [Fact]
        public void TutorialHintIsShownOnceBehindItsPrerequisite()
        {
            Player player = ChooseNewPlayer();
            TutorialButton shopHint = HintedButton("ShopButton", TutorialKey.Shop, TutorialKey.StickerBook);
            Button shopButton = shopHint.GetComponent<Button>();
            PlayerLoop.Run(2);
            // StickerBook is not in the player's progress yet, so no hint is under the button.
            Assert.Equal(0, shopButton.transform.childCount);

            // With the prerequisite in the progress, the hint shows after one frame.
            player.progress.AddToList(ProgressID.playerTutorial, TutorialKey.StickerBook);
            PlayerLoop.Run(1);
            Transform shown = shopButton.transform.Find("Hint(Clone)");
            Assert.True(shown.gameObject.activeSelf);
            // A button that cannot be clicked hides its hint; made clickable again, it shows the
            // hint.
            shopButton.interactable = false;
            PlayerLoop.Run(1);
            Assert.False(shown.gameObject.activeSelf);
            shopButton.interactable = true;
            PlayerLoop.Run(1);
            Assert.True(shown.gameObject.activeSelf);

            shopButton.Press();
            PlayerLoop.Run(1);
            // Unity's == is true for a destroyed object, which Assert.Null would not treat as
            // null.
            Assert.True(shown == null);
            Assert.Null(shopButton.GetComponent<TutorialButton>());
            // The key of the clicked hint is kept in the player's progress.
            Assert.Contains(TutorialKey.Shop, player.progress.GetSetting<List<TutorialKey>>(ProgressID.playerTutorial));

            // The player is read back from its stored card, so only what was saved counts.
            SelectPlayer(CardShelf.ReadBack(player));
            // There is no prerequisite here, so only the saved Shop key keeps this hint from
            // showing.
            TutorialButton again = HintedButton("ShopButtonAgain", TutorialKey.Shop, TutorialKey.None);
            PlayerLoop.Run(2);
            // The TutorialButton is gone within two frames, and no hint was added under the
            // button.
            Assert.True(again == null);
            Assert.Equal(0, GameObject.Find("ShopButtonAgain").transform.childCount);
        }

        // The menu and navigation buttons open their modules: the known letters, the shop, the sticker book, a scene
        // named on the button; the resolution button opens its menu.
        [Fact]
        public void NavigationButtonsOpenTheirModulesAndMenus()
        {
            ChooseNewPlayer();
            var buttons = new (System.Action click, SceneName opens)[]
            {
                (() => new GameObject("LettersButton").AddComponent<KnownLettersMenuButton>().OpenLettersScreen(), SceneName.KnownLetters),
                (() => new GameObject("ShopButton").AddComponent<ShopScreenToggle>().OnClick(), SceneName.ShopModule),
                (() => new GameObject("StickersButton").AddComponent<StickerBookButton>().OnClick(), SceneName.Stickerbook),
                (() => SceneObject<OpenScene>("PlayersButton", o => o.SceneToOpen = SceneName.PlayerSelector).Clicked(), SceneName.PlayerSelector),
            };
            foreach (var button in buttons)
            {
                button.click();
                PlayerLoop.Run(1);
                Assert.Equal(button.opens, game.CurrentSceneName);
            }

            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            Child(menus, "Resolution Menu").AddComponent<BaseMenu>();
            menus.AddComponent<MenuManager>();
            ResolutionButton resolution = SceneObject<ResolutionButton>("ResolutionButton");
            Assert.True(resolution.gameObject.activeSelf); // no trial game here
            resolution.OnClick();
            Assert.True(MenuManager.Instance.InMenus());
            Assert.True(menus.transform.Find("Resolution Menu").gameObject.activeSelf);
        }

        // The sound settings menu pauses the music while open and shows the device's volumes; saved, the new volumes are
        // kept and the music and effects play at them; closed, the music plays on.
        [Fact]
        public void SoundMenuSavesTheVolumes()
        {
            AudioSource music = MusicEngine.Instance.GetComponent<AudioSource>();
            // 44100 samples at 44100 Hz, mono, make a one-second clip for the music to play.
            music.clip = AudioClip.Create("theme", 44100, 1, 44100, false);
            LocalSettingsManager.Instance.MusicEnabled = true;
            LocalSettingsManager.Instance.MusicVolume = 0.8f;
            LocalSettingsManager.Instance.EffectsVolume = 1f;
            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            GameObject menuObject = Child(menus, "Sound Menu");
            SoundMenu menu = menuObject.AddComponent<SoundMenu>();
            menu.music = Add<Slider>(menuObject, "Music").gameObject.AddComponent<SoundVolumeSlider>();
            menu.effects = Add<Slider>(menuObject, "Effects").gameObject.AddComponent<SoundVolumeSlider>();
            menus.AddComponent<MenuManager>();
            // One frame for the music to start.
            PlayerLoop.Run(1);
            Assert.True(music.isPlaying);

            MenuManager.Instance.SwitchMenu("Sound Menu");
            // Opening the sound menu pauses the music at once.
            Assert.False(music.isPlaying);
            Assert.Equal(0.8f, menu.music.volume, 3);
            Assert.Equal(1f, menu.effects.volume, 3);
            menu.music.volume = 0.25f;
            menu.effects.volume = 0.5f;
            menu.Save();
            Assert.Equal(0.25f, LocalSettingsManager.Instance.MusicVolume, 3);
            // The effects volume is saved under the PlayerPrefs key EffectsVolume.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("EffectsVolume"), 3);
            Assert.Equal(0.25f, music.volume, 3);
            // A 0.1-second clip (4410 samples at 44100 Hz) to check that effects play at the saved
            // volume.
            SoundEngine.Instance.Play(AudioClip.Create("click", 4410, 1, 44100, false));
            Assert.Contains(SoundEngine.Instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.volume == 0.5f);

            MenuManager.Instance.BackToPreviousMenu();
            // Going back from the sound menu starts the music again.
            Assert.True(music.isPlaying);
        }
    }
}
