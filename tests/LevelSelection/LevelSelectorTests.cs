using System;
using System.Linq;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.ValtaNix.Localization;
using Quatevia.levels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class LevelSelectorTests : GameRun
    {
        readonly LevelSelectionSettings gameSelection = GameSettings.levelSelection;
        protected readonly Player player;

        public LevelSelectorTests()
        {
            player = SelectPlayer(RegisterLocalPlayer("Aino"));
        }

        public override void Dispose()
        {
            GameSettings.levelSelection = gameSelection;
            base.Dispose();
        }

        // A scene object as the loaded scene holds it: its fields are set before it wakes.
        protected static T SceneObject<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            T component = go.AddOrGetComponent<T>();
            set?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        // Opens the game's level selector of the given type, as the player selector does, and waits for its scene.
        protected static void OpenLevelSelector(LevelSelectorType type)
        {
            GameSettings.levelSelection = new LevelSelectionSettings(type, null, null, 0, false);
            BaseLevelSelector.StartLevelSelector();
            PlayerLoop.Run(1);
            Assert.Equal(BaseLevelSelector.ResolveLevelSelector(type).ToString(), SceneManager.GetActiveScene().name);
        }

        DeskLevelSelector CreateDeskScene()
        {
            TextMeshProUGUI header = SceneObject<TextMeshProUGUI>("Header");
            header.gameObject.AddComponent<ComponentTranslator>();
            DeskLevelSelector desk = SceneObject<DeskLevelSelector>("DeskLevelSelector", d =>
            {
                d.tag = "GameController";
                d.headerText = header;
                d.levelButton = SceneObject<Button>("LevelButton", b => b.gameObject.AddComponent<Image>()).gameObject;
                d.playerNameText = SceneObject<TextMeshProUGUI>("PlayerName", t => t.gameObject.SetActive(false));
                d.contentText = SceneObject<TextMeshProUGUI>("Content", t => t.gameObject.SetActive(false));
                d.stickerBook = new GameObject("StickerBook");
                d.diploma = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            });
            PlayerLoop.Run(1);
            return desk;
        }

        // Job 8: the selector finds the next level through the game's chooser, starts it through GameHandler into its
        // module's scene, and the finished level leads back to the level selector with its play time counted.
        // (A level played to its result needs a trial game's scene objects, which ship with the Resources issue.)
        [Fact]
        public void SelectorStartsTheNextLevelInItsModuleAndTheGameComesBack()
        {
            OpenLevelSelector(LevelSelectorType.DESK);
            DeskLevelSelector desk = CreateDeskScene();
            GameLevel first = GameLevels.Instance.GetStreamsReference()[0].streamLevels[0];
            Assert.Equal(first.VisibleName, desk.headerText.text);
            Assert.True(player.progress.GetSetting(ProgressID.hasPlayed, false));

            desk.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();
            PlayerLoop.Run(1);
            GameLevel started = GameHandler.Instance.CurrentLevel;
            Assert.Equal(first.FullName, started.FullName);
            Assert.NotEqual(IngameModule.Generic, started.moduleSettings.gameModule);
            Assert.Equal(IngameModuleFinder.GetGameModuleScene(started.moduleSettings.gameModule).ToString(), SceneManager.GetActiveScene().name);

            PlayerLoop.Run(30);
            GameHandler.Instance.LevelFinished();
            PlayerLoop.Run(1);
            Assert.Equal(SceneName.DeskLevelSelector.ToString(), SceneManager.GetActiveScene().name);
            Assert.Null(GameHandler.Instance.CurrentLevel);
            Assert.True(player.analysisData.TotalLevelTimeMS > 0);
        }

        // Job 9, desk: when every level is passed the desk shows the diploma instead of a next level.
        [Fact]
        public void DeskShowsTheDiplomaWhenEveryLevelIsPassed()
        {
            foreach (GameLevel level in GameLevels.Instance.GetStreamsReference().SelectMany(s => s.streamLevels))
                player.playedLevels.AddTimes(level.FullName, 1, 1);
            OpenLevelSelector(LevelSelectorType.DESK);
            DeskLevelSelector desk = CreateDeskScene();
            Assert.Same(desk.diploma, desk.levelButton.GetComponent<Image>().sprite);
            Assert.True(desk.playerNameText.gameObject.activeSelf);
            Assert.Null(desk.levelButton.GetComponent<EventDispatcher>());
        }
    }
}
