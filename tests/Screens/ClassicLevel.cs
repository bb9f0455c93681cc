using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.ui.menus;
using UnityEngine;
using Xunit;
using static QuateVia.Tests.GameRun;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    // A classic game level (Games:ClassicGame, six trials) as the card and level-screen tests play it.
    static class ClassicLevel
    {
        // Starts the level (or another classic level); its scene holds the camera, the menus the game opens and the game
        // with its item factory (whose sprites the scene sets). Returns when the first trial is active.
        public static ClassicGame Start(GameLevel level = null)
        {
            ClassicGame game = null;
            StartLevel(level ?? Level("Games:ClassicGame"), scene =>
            {
                MainCamera().orthographicSize = 1;
                GameObject menus = new GameObject("Menus", typeof(RectTransform));
                // A pause menu with its button row; SettingsButton is only a child of the row and
                // is assigned to no field.
                GameObject pause = Child(menus, "Pause Menu");
                PauseMenu pauseMenu = pause.AddComponent<PauseMenu>();
                pauseMenu.buttons = Child(pause, "Buttons");
                Child(pauseMenu.buttons, "SettingsButton");
                pauseMenu.quitButton = Child(pauseMenu.buttons, "QuitButton");
                pauseMenu.changePlayerButton = Child(pauseMenu.buttons, "ChangePlayerButton");
                menus.AddComponent<MenuManager>();
                var controller = new GameObject("GameController") { tag = "GameController" };
                SpriteItemFactory factory = controller.AddComponent<SpriteItemFactory>();
                // One sprite serves for base, right and wrong items.
                factory.baseSprite = factory.correctSprite = factory.wrongSprite = Resources.Load<Sprite>("graphics/ItemBase");
                // The game is added last, after its factory's sprites are set.
                game = controller.AddComponent<ClassicGame>();
            });
            Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
            return game;
        }

        // A right answer to the active trial, given as a player clicks it; returns when the next trial is active.
        public static void AnswerRight(BaseTrialGame game)
        {
            Trial answered = game.activeTrial;
            Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);
            // The level end is checked first, since after the last trial no new trial becomes
            // active. Comparing with the answered trial keeps the wait from ending while that
            // trial is still active.
            Assert.True(RunUntil(() => game.levelEnded || game.activeTrial != answered && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
        }
    }
}
