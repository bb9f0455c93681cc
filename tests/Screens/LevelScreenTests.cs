using System.Linq;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    // The screens and buttons of a level: leaving and aborting it, the end-of-level summary.
    public class LevelScreenTests : GameRun
    {
        // Escape in a level pauses it and opens the pause menu (where the level exit button does nothing); shift-escape
        // aborts the level and goes back to the level selector, which takes input again. In a level the resolution button
        // is hidden.
        [Fact]
        public void EscapeInALevelPausesItAndShiftEscapeAbortsIt()
        {
            ChooseNewPlayer();
            // Kept to check that aborting the level returns to this scene.
            SceneName levelSelector = game.CurrentSceneName;
            ClassicGame level = ClassicLevel.Start();
            Assert.False(SceneObject<ResolutionButton>("ResolutionButton").gameObject.activeSelf);
            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            Assert.True(Game.Paused);
            Assert.True(MenuManager.Instance.InMenus());
            // The pause menu's exit button, instantiated from its prefab; pressing it leaves the
            // game paused with the menus open.
            GameObject.Find("LevelExitButton(Clone)").GetComponent<LevelExitScript>().OnClick();
            Assert.True(Game.Paused);
            Assert.True(MenuManager.Instance.InMenus());
            MenuManager.Instance.GetComponentInChildren<PauseMenu>().CloseAllMenus();
            Assert.False(Game.Paused);

            // Shift is held over the Escape tap and the frames after it, and released only then,
            // so the game reads shift-escape and not a plain Escape.
            SimulatedInput.PressKey(KeyCode.LeftShift);
            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(3);
            SimulatedInput.ReleaseKey(KeyCode.LeftShift);
            // A destroyed Unity object compares equal to null, so this waits for the level's game
            // to be destroyed.
            Assert.True(RunUntil(() => level == null, 10));
            Assert.Equal(levelSelector, game.CurrentSceneName);
            Assert.True(GInput.inputEnabled); // the level selector takes input again
        }

        // A right answer's highlight goes back to its pool after its particles' lifetime (a timed callback). At the end of
        // a level the summary shows the stars won out of the level's stars, "level passed", and counts the coins won up
        // from zero.
        [Fact]
        public void LevelSummaryShowsTheStarsAndCountsTheCoins()
        {
            // This is a global setting: it is turned on for this test and put back in the finally
            // block, so other tests see the value they had.
            bool showSummary = GameSettings.showLevelSummary;
            GameSettings.showLevelSummary = true;
            try
            {
                QuateVia.player.Player player = ChooseNewPlayer();
                ClassicGame game = ClassicLevel.Start();
                ClassicLevel.AnswerRight(game);
                // The highlights are collected while still active: FindObjectsOfType finds no
                // inactive objects, so they could not be found after going back to their pool.
                Highlight[] highlights = Object.FindObjectsOfType<Highlight>();
                Assert.NotEmpty(highlights);
                PlayerLoop.RunSeconds(5.2f); // the particles' lifetime: then the timed callback puts them back in their pool
                Assert.All(highlights, h => Assert.False(h.gameObject.activeInHierarchy));
                while (!game.levelEnded)
                    ClassicLevel.AnswerRight(game);
                Assert.True(RunUntil(() => Object.FindObjectOfType<LevelSummary>() != null, 600));
                LevelSummary summary = Object.FindObjectOfType<LevelSummary>();
                TMP_Text[] texts = summary.GetComponentsInChildren<TMP_Text>();
                Assert.Equal(Language.Get("level_passed", null), texts.Single(t => t.name == "Passed").text);
                TMP_Text coins = texts.Single(t => t.name == "Count");
                Assert.Equal("0", coins.text);
                PlayerLoop.RunSeconds(2f);
                // After two seconds the count has risen from zero.
                Assert.True(int.Parse(coins.text) > 0);
                Assert.Equal(3, summary.GetComponentsInChildren<Dissolve>().Count(d => !d.dissolving));
            }
            finally
            {
                GameSettings.showLevelSummary = showSummary;
            }
        }
    }
}
