/*
 * Builds the map level selector's scene objects by hand and checks that the map lays out a batch
 * of levels and decorations on its grid, saves it to the player's progress, walks the avatar to a
 * clicked level and starts it. After the level ends and the player's data is read back, the batch
 * must return as finished with a new one after it. The class inherits LevelSelectorRun and uses
 * its OpenLevelSelector, FirstLevel, SelectPlayer, SceneObject and Serialized helpers;
 * CreateMapScene wires the objects together and ShowMap runs frames until the map takes input and
 * its saved batches match the ones laid out. A second test checks that Esc clicks the menu button
 * only while no menu is open.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Grid = QuateVia.levelselector.map.Grid;

namespace QuateVia.Tests
{
    public class MapScreenTests : LevelSelectorRun
    {
        // What the map level selector's scene holds: the buttons, the grid and its scroll bar, the path finder,
        // the player's pawn (an avatar with feet), the zoom, and the level creator with the shipped batch and shop pawn.
        MapScreen CreateMapScene()
        {
            // The MainCamera tag lets Unity's main camera lookup find it; the map also gets it as
            // its scroll camera.
            Camera camera = SceneObject<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.transform.position = new Vector3(5, 10, -10); });
            Transform buttons = new GameObject("Buttons").transform;
            SceneObject<Button>("MenuButton", b =>
            {
                // A persistent listener makes the click call OpenMenu.PauseMenu as a listener set
                // in a scene would; ClickOnEsc on the same object is what the Esc test depends on.
                UnityEditor.Events.UnityEventTools.AddPersistentListener(b.onClick, b.gameObject.AddComponent<OpenMenu>().PauseMenu);
                b.gameObject.AddComponent<ClickOnEsc>();
            }, buttons);
            SceneObject<Button>("InventoryButton", null, buttons);
            SceneObject<Button>("AvatarButton", null, buttons);
            SceneObject<AstarPath>("A*");
            Grid grid = SceneObject<Grid>("Grid");

            MapLevelCreator creator = SceneObject<MapLevelCreator>("LevelCreator", c =>
            {
                c.grid = grid;
                c.mapLevelBatchPrefab = Resources.Load<MapLevelBatch>("map/MapLevelBatch");
                c.positionRandomizer = c.gameObject.AddComponent<MapPositionRandomizer>();
                c.shopPawnFactory = c.gameObject.AddComponent<MapPrefabPawnFactory>();
                // The shop pawn factory is given one prefab, the hats shop pawn.
                c.shopPawnFactory.GetComponent<MapPrefabPawnFactory>().pawnPrefabs.Add(Resources.Load<MapShopPawn>("map/Shop Pawn - Hats"));
            });

            // The pawn shares the map's grid, so its place can be read and compared as a grid
            // cell.
            GridPositioner playerPawn = SceneObject<GridPositioner>("PlayerPawn", p => p.grid = grid);
            GameObject avatar = SceneObject<MeshRenderer>("Avatar", r => r.tag = "Player", playerPawn.transform).gameObject;
            SceneObject<Transform>("LeftFoot", null, avatar.transform);
            SceneObject<Transform>("RightFoot", null, avatar.transform);
            avatar.AddComponent<Animator>();
            avatar.AddComponent<AvatarMovementMonitor>();
            EyeFollower eyes = avatar.AddComponent<EyeFollower>();
            eyes.headModel = SceneObject<SkinnedMeshRenderer>("HeadModel", null, avatar.transform).gameObject;
            // head and headModel are the same object here, and the pupils are made its children.
            eyes.head = eyes.headModel;
            eyes.leftEye = SceneObject<MeshRenderer>("left_pupil", null, eyes.head.transform).gameObject;
            eyes.rightEye = SceneObject<MeshRenderer>("right_pupil", null, eyes.head.transform).gameObject;

            return SceneObject<MapScreen>("MapScreen", m =>
            {
                m.tag = "GameController";
                m.grid = grid;
                m.levelCreator = creator;
                m.playerPawn = playerPawn.transform;
                m.scrollCamera = camera;
                // The scroll's collider is as tall as the grid has rows, one unit wide and deep.
                m.scroll = SceneObject<Scroll>("Scroll", s => s.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, grid.rows, 1));
                m.zoom = SceneObject<ZoomFill>("Zoom", z => Serialized(z, "wrapper", new GameObject("Wrapper").transform), null, false);
                m.spinningMapCard = SceneObject<MapCard>("MapCard", null, null, false);
                m.inventory = SceneObject<InventoryHandler>("Inventory", null, null, false);
                m.coinCounter = SceneObject<CoinCounterNew>("CoinCounter", c => SceneObject<TextMeshProUGUI>("Count", null, c.transform));
                Canvas canvas = SceneObject<Canvas>("Canvas");
                m.coinCountChangeIndicator = SceneObject<CanvasGroup>("CoinChange", g => SceneObject<TextMeshProUGUI>("Text", null, g.transform), canvas.transform, false).gameObject;
                m.coinCounterPosition = canvas.transform;
                m.revertAvatarScaleButton = SceneObject<Button>("RevertScale", null, null, false).gameObject;
                m.footstepParticlePrefab = Resources.Load<GameObject>("map/FootstepParticles");
            });
        }

        static List<MapLevelProgress> SavedMap(Player player)
        {
            // ShowMap treats null as nothing saved yet.
            return player.progress.GetSetting<List<MapLevelProgress>>(ProgressID.mapScreenProgress);
        }

        // The map's scene objects, created once the scene has loaded; waits until the map has laid out and saved its batches.
        MapScreen ShowMap()
        {
            MapScreen map = CreateMapScene();
            // The saved count equalling the laid-out batch count shows the save has caught up with
            // the layout; 2000 is the limit passed to RunUntil.
            Assert.True(PlayerLoop.RunUntil(() => map.EnableInputs && SavedMap(player) != null && SavedMap(player).Count == map.levelCreator.levelBatches.Count, 2000));
            return map;
        }

        // Map: the first visit lays out a batch of the next levels with decorations on the grid and saves it;
        // the avatar walks to the clicked level, which starts through GameHandler; back on the map the batch is read
        // back as finished and the next batch follows it.
        [Fact]
        public void MapLaysOutLevelsTheAvatarWalksToOneAndTheProgressIsReadBack()
        {
            // Taken before the selector opens, as the level each pawn of the first batch must
            // point to.
            GameLevel first = FirstLevel();
            OpenLevelSelector(LevelSelectorType.MAP);
            MapScreen map = ShowMap();
            MapLevelBatch batch = map.levelCreator.LastLevel;
            Assert.Single(map.levelCreator.levelBatches);
            MapLevelPawn[] levelPawns = batch.levels.Pawns.OfType<MapLevelPawn>().ToArray();
            Assert.NotEmpty(levelPawns);
            Assert.All(levelPawns, pawn => Assert.Equal(first.FullName, pawn.gameLevel.FullName));
            // The decoration count may vary between runs, so only its range is checked.
            Assert.InRange(batch.decorators.Count, 8, 12);
            foreach (MapPawn pawn in batch.levels.Pawns.Concat(batch.decorators.Pawns))
            {
                Grid.Coordinate cell = pawn.Positioner.GetPosition();
                Assert.InRange(cell.Column, batch.firstColumn, batch.lastColumn);
                Assert.InRange(cell.Row, 0, map.grid.rows - 1);
                // Each pawn must lie inside its batch's columns and the grid's rows, with its
                // transform exactly on the world position of its cell.
                Assert.Equal(map.grid.GetWorldPositionOnCoordinates(cell), pawn.transform.position);
            }
            MapLevelProgress saved = Assert.Single(SavedMap(player));
            // Saved level pawns are identified by the pawn object's name, in the batch's order.
            Assert.Equal(batch.levels.Pawns.Select(pawn => pawn.name), saved.levelPawns.Select(pawn => pawn.id));
            Assert.Equal(batch.decorators.Count, saved.decoratorPawns.Length);

            MapLevelPawn chosen = levelPawns.Last();
            Grid.Coordinate target = chosen.PlayersPosition;
            IngameModule module = chosen.gameLevel.moduleSettings.gameModule;
            Vector3 start = map.playerPawn.position;
            // The click goes through the pawn's EventDispatcher as a mouse click would.
            chosen.GetComponent<EventDispatcher>().NotifyMouseClicked();
            // Two waits: one, limited to 100, that the walk has begun, and one, limited to 1000,
            // that it ends exactly on the target cell.
            Assert.True(PlayerLoop.RunUntil(() => map.playerPawn.position != start, 100));
            Assert.True(PlayerLoop.RunUntil(() => map.playerPawn.position == map.grid.GetWorldPositionOnCoordinates(target), 1000));
            // Arrival starts the level: the active scene leaves the map and becomes the scene of
            // the level's module.
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name != SceneName.MapLevelSelector.ToString(), 2000));
            Assert.Equal(IngameModuleFinder.GetGameModuleScene(module).ToString(), SceneManager.GetActiveScene().name);
            Assert.Equal(first.FullName, GameHandler.Instance.CurrentLevel.FullName);
            // The cell and the chosen pawn with its module are saved by the time the level scene
            // is open, which the return to the map reads back.
            Assert.Equal(target, player.progress.GetSetting<Grid.Coordinate>(ProgressID.mapScreenPlayerPosition));
            saved = Assert.Single(SavedMap(player));
            Assert.Equal(chosen.name, saved.SelectedLevelPawn.Value.id);
            Assert.Equal(module, saved.SelectedLevelPawn.Value.module);

            // the level ends; the player's data is read back from disk, as when the game is started again
            PlayerDataSaver.Instance.SaveToDisk();
            // SaveToDisk must come before SelectPlayer, or the reloaded data would lack the map
            // progress just saved.
            SelectPlayer(player);
            // LevelFinished and one frame bring the map selector back.
            GameHandler.Instance.LevelFinished();
            PlayerLoop.Run(1);
            Assert.Equal(SceneName.MapLevelSelector.ToString(), SceneManager.GetActiveScene().name);
            map = ShowMap();
            // Two batches now: the saved one, finished, and a new one laid out after it.
            Assert.Equal(2, map.levelCreator.levelBatches.Count);
            MapLevelBatch finished = map.levelCreator.levelBatches[0];
            Assert.True(finished.isFinished);
            // The finished batch keeps only the played pawn, and that one is hidden.
            MapPawn played = Assert.Single(finished.levels.Pawns);
            Assert.Equal(chosen.name, played.name);
            Assert.False(played.gameObject.activeSelf);
            // The avatar stands back on the cell saved when it walked to the level.
            Assert.Equal(target, map.playerPawn.GetComponent<GridPositioner>().GetPosition());
            // The new batch starts in columns to the right of the finished one.
            Assert.True(map.levelCreator.LastLevel.firstColumn > finished.lastColumn);
            Assert.NotEmpty(map.levelCreator.LastLevel.levels.Pawns);
            Assert.Equal(2, SavedMap(player).Count);
            Assert.True(SavedMap(player)[0].IsFinished);
        }

        // Esc on the map clicks the menu button, which opens the level selector's pause menu; while a menu is
        // open, Esc does nothing.
        [Fact]
        public void EscClicksTheMenuButtonUnlessAMenuIsOpen()
        {
            OpenLevelSelector(LevelSelectorType.MAP);
            ShowMap();
            // The pause menu is built only after the map shows, under a root that then gets its
            // MenuManager.
            GameObject menus = new GameObject("Menus", typeof(RectTransform));
            PauseMenu pause = SceneObjects.Add<PauseMenu>(menus, "Pause Menu");
            pause.quitButton = SceneObjects.Child(pause.gameObject, "QuitButton");
            pause.changePlayerButton = SceneObjects.Child(pause.gameObject, "ChangePlayerButton");
            menus.AddComponent<MenuManager>();
            int clicks = 0;
            // A second listener counts clicks alongside the persistent one that opens the menu.
            GameObject.Find("Buttons/MenuButton").GetComponent<Button>().onClick.AddListener(() => clicks++);

            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            // The first Esc clicks once and opens the pause menu as the level selector's.
            Assert.Equal(1, clicks);
            Assert.True(pause.gameObject.activeSelf);
            Assert.Equal(PauseMenu.MenuType.LevelSelectorPauseMenu, pause.menuType);

            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            // With the menu open, the second Esc leaves the count at one.
            Assert.Equal(1, clicks);
        }
    }
}
