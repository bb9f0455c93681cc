using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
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
    // A player chosen, and the level selector scenes opened as the game opens them.
    public abstract class LevelSelectorRun : GameRun
    {
        /// <summary>
        /// Captured at construction so Dispose can put back the shared selection settings that
        /// OpenLevelSelector replaces.
        /// </summary>
        readonly LevelSelectionSettings gameSelection = GameSettings.levelSelection;
        protected readonly Player player;

        protected LevelSelectorRun()
        {
            player = SelectPlayer(RegisterLocalPlayer("Aino"));
        }

        public override void Dispose()
        {
            // Restored before the base cleanup, so later tests read the settings the game started
            // with.
            GameSettings.levelSelection = gameSelection;
            base.Dispose();
        }

        // The level that a new player is offered first: the first active one of the catalogue.
        protected static GameLevel FirstLevel()
        {
            // Inactive levels are skipped. First throws when the catalogue has no active level.
            return GameLevels.Instance.GetStreamsReference().SelectMany(s => s.streamLevels).First(level => !level.settings.inactive);
        }

        // Opens the game's level selector of the given type, as the player selector does, and waits for its scene.
        protected static void OpenLevelSelector(LevelSelectorType type)
        {
            // Only the selector type is set. The remaining arguments are left empty, zero or
            // false.
            GameSettings.levelSelection = new LevelSelectionSettings(type, null, null, 0, false);
            BaseLevelSelector.StartLevelSelector();
            // One frame lets the scene load. The assertion then checks that the active scene is
            // named after the resolved selector type.
            PlayerLoop.Run(1);
            Assert.Equal(BaseLevelSelector.ResolveLevelSelector(type).ToString(), SceneManager.GetActiveScene().name);
        }
    }

    public class LevelSelectorTests : LevelSelectorRun
    {
        /// <summary>
        /// Builds the objects the desk scene holds, then runs one frame so the selector's start
        /// code sees them.
        /// </summary>
        DeskLevelSelector CreateDeskScene()
        {
            TextMeshProUGUI header = SceneObject<TextMeshProUGUI>("Header");
            header.gameObject.AddComponent<ComponentTranslator>();
            DeskLevelSelector desk = SceneObject<DeskLevelSelector>("DeskLevelSelector", d =>
            {
                d.tag = "GameController";
                d.headerText = header;
                d.levelButton = SceneObject<Button>("LevelButton", b => b.gameObject.AddComponent<Image>()).gameObject;
                d.playerNameText = SceneObject<TextMeshProUGUI>("PlayerName", null, null, false);
                d.contentText = SceneObject<TextMeshProUGUI>("Content", null, null, false);
                d.stickerBook = new GameObject("StickerBook");
                // A small sprite object. The diploma test compares it by reference, so any sprite
                // works.
                d.diploma = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            });
            PlayerLoop.Run(1);
            return desk;
        }

        // The selector finds the next level through the game's chooser and starts it through GameHandler into
        // its module's scene; the level is played to its end there, and the selector shows the next level, with the
        // result recorded in the played levels (its stars) and the play time counted.
        [Fact]
        public void SelectorStartsTheNextLevelInItsModuleAndThePlayedResultIsRecorded()
        {
            var levels = GameLevels.Instance.GetStreamsReference().SelectMany(s => s.streamLevels).ToList();
            // FindIndex gives -1 when the level is missing, and the next line then throws.
            int at = levels.FindIndex(level => level.FullName == "Games:ClassicGame");
            GameLevel classic = levels[at];
            // Every level before ClassicGame gets one play, which counts as passed, so the chooser
            // offers ClassicGame next.
            levels.Take(at).ToList().ForEach(level => player.playedLevels.AddTimes(level.FullName, 1, 1));
            OpenLevelSelector(LevelSelectorType.DESK);
            DeskLevelSelector desk = CreateDeskScene();
            Assert.Equal(classic.VisibleName, desk.headerText.text);
            // Opening the selector marks the player as having played.
            Assert.True(player.progress.GetSetting(ProgressID.hasPlayed, false));

            ClassicGame game = null;
            // The callback builds the game scene's controller and camera size before ClassicGame
            // starts. It sets the local game variable used by the loop below.
            WhenSceneLoads(null, scene =>
            {
                SceneObjects.MainCamera().orthographicSize = 1;
                GameObject controller = new GameObject("GameController") { tag = "GameController" };
                controller.AddComponent<SpriteItemFactory>();
                game = controller.AddComponent<ClassicGame>();
            });
            // The click goes through the EventDispatcher, the same path the touch handler uses.
            desk.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();
            PlayerLoop.Run(1);
            Assert.Equal(classic.FullName, GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(SceneName.ClassicGame.ToString(), SceneManager.GetActiveScene().name);

            // (each trial's target clicked as the touch handler clicks it)
            for (int clicks = 0; clicks < 20 && RunUntil(() => game.levelEnded || game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active) && !game.levelEnded; clicks++)
            {
                Trial trial = game.activeTrial;
                game.trialBehaviour.GetTargetAnswerObject().GetComponent<EventDispatcher>().NotifyMouseClicked();
                // Waits for the trial to change, so the same target is never clicked twice.
                RunUntil(() => game.activeTrial != trial || game.levelEnded);
            }
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == SceneName.DeskLevelSelector.ToString()));
            Assert.Null(GameHandler.Instance.CurrentLevel);
            Assert.True(player.playedLevels.IsPassed(classic));
            // Every trial answered right on the first try gives 3 stars.
            Assert.Equal(3, player.playedLevels.GetLevelStars(classic).stars);
            Assert.True(player.analysisData.TotalLevelTimeMS > 0);
            // The rebuilt desk shows the level after ClassicGame, so that level must exist in the
            // catalogue.
            Assert.Equal(levels[at + 1].VisibleName, CreateDeskScene().headerText.text);
        }

        // The selectors' common part: the pending coins become the player's coins when the selector starts; the
        // queued level starts from it before the chosen one and leaves the queue when the selector is back; its exit
        // button opens the player selector.
        [Fact]
        public void SelectorStartsTheQueuedLevelTakesInPendingCoinsAndExitsToThePlayerSelector()
        {
            int coins = player.progress.CoinCount;
            // Five pending coins. The assertion after the selector starts expects the coin count
            // to rise by exactly 5.
            player.progress.SetSetting(ProgressID.pendingCoins, 5);
            player.progress.SetSetting(ProgressID.levelQueue, new List<string> { "Games:ClassicGame" });
            OpenLevelSelector(LevelSelectorType.DESK);
            DeskLevelSelector desk = CreateDeskScene();
            Assert.Equal(coins + 5, player.progress.CoinCount);

            desk.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();
            PlayerLoop.Run(1);
            Assert.Equal("Games:ClassicGame", GameHandler.Instance.CurrentLevel.FullName);
            // Ends the queued level without playing it. One frame later the desk scene is active
            // again.
            GameHandler.Instance.LevelFinished();
            PlayerLoop.Run(1);
            // The desk is rebuilt so its start code runs, and that start is what removes the level
            // from the queue.
            CreateDeskScene();
            Assert.False(player.progress.Contains(ProgressID.levelQueue));

            // A persistent listener makes Press call ExitModule.OnClick, as a button set up in the
            // editor would.
            SceneObject<Button>("ExitButton", b => UnityEditor.Events.UnityEventTools.AddPersistentListener(b.onClick, b.gameObject.AddComponent<ExitModule>().OnClick)).Press();
            PlayerLoop.Run(1);
            Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
        }

        // Desk: when every level is passed the desk shows the diploma instead of a next level.
        [Fact]
        public void DeskShowsTheDiplomaWhenEveryLevelIsPassed()
        {
            // Inactive levels are marked too, so no level is left for the desk to offer.
            foreach (GameLevel level in GameLevels.Instance.GetStreamsReference().SelectMany(s => s.streamLevels))
                player.playedLevels.AddTimes(level.FullName, 1, 1);
            OpenLevelSelector(LevelSelectorType.DESK);
            DeskLevelSelector desk = CreateDeskScene();
            Assert.Same(desk.diploma, desk.levelButton.GetComponent<Image>().sprite);
            Assert.True(desk.playerNameText.gameObject.activeSelf);
            // With the diploma shown, the button has no dispatcher, so clicking it starts nothing.
            Assert.Null(desk.levelButton.GetComponent<EventDispatcher>());
        }

        // List: a button per stream and per level of the selected stream, a passed level coloured and its
        // tries shown; a generic level asks for its module first and then starts in the chosen one.
        [Fact]
        public void ListSelectorListsStreamsAndLevelsAndStartsAGenericLevelInTheChosenModule()
        {
            GameLevelStream stream = GameLevels.Instance.GetStreamsReference()[0];
            // The first stream must contain a Generic level. Otherwise the index is -1 and the
            // indexing below throws.
            int generic = stream.streamLevels.FindIndex(level => level.moduleSettings.gameModule == IngameModule.Generic);
            player.playedLevels.AddTimes(stream.streamLevels[generic].FullName, 1, 1);
            OpenLevelSelector(LevelSelectorType.LIST);
            ListLevelSelector list = SceneObject<ListLevelSelector>("ListLevelSelector", l =>
            {
                l.tag = "GameController";
                l.streamSelectionButtonPrefab = Resources.Load<GameObject>("levelselector/list/StreamButton");
                l.levelSelectionButtonPrefab = Resources.Load<GameObject>("levelselector/list/LevelButton");
                l.moduleChooserPrefab = Resources.Load<GameObject>("levelselector/list/ModuleChooser");
                l.moduleChooseButtonPrefab = Resources.Load<GameObject>("levelselector/list/ModuleButton");
                l.streamButtonsPanel = SceneObject<RectTransform>("Streams");
                l.levelButtonsPanel = SceneObject<RectTransform>("Levels");
            });
            PlayerLoop.Run(1);

            // One button per stream, in catalogue order, each labelled with the stream name.
            Assert.Equal(GameLevels.Instance.GetStreamNamesList(), list.streamButtonsPanel.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>().text));
            Transform[] levelButtons = list.levelButtonsPanel.Cast<Transform>().ToArray();
            Assert.Equal(stream.streamLevels.Select(level => level.LevelName), levelButtons.Select(t => t.GetComponentInChildren<Text>().text));
            Assert.Equal(Color.green, levelButtons[generic].GetComponent<Image>().color);
            // The third child shows the try count. A single AddTimes call makes it "1".
            Assert.Equal("1", levelButtons[generic].GetChild(2).GetComponent<Text>().text);

            levelButtons[generic].GetComponent<Button>().Press();
            // One chooser button is expected for each of the level's possible modules. They are
            // found by their name prefix.
            Button[] modules = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name.StartsWith("ModuleButton(")).ToArray();
            Assert.Equal(stream.streamLevels[generic].moduleSettings.possibleGameModules.Length, modules.Length);
            // The button's label must equal the module's enum name, since the started level's
            // module is compared to it below.
            string module = modules.Last().GetComponentInChildren<Text>().text;
            modules.Last().Press();
            PlayerLoop.Run(1);
            Assert.Equal(stream.streamLevels[generic].FullName, GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(module, GameHandler.Instance.CurrentLevel.moduleSettings.gameModule.ToString());
            Assert.Equal(IngameModuleFinder.GetGameModuleScene(GameHandler.Instance.CurrentLevel.moduleSettings.gameModule).ToString(), SceneManager.GetActiveScene().name);
        }
    }
}
