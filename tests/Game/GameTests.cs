using System.Collections.Generic;
using QuateVia.user;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class GameTests
    {
        [Fact]
        public void GameSurvivesModuleSwitchesAndTellsItsListeners()
        {
            // The loop starts with the launch screen as its active scene.
            PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
            GameObject root = new GameObject("Game");
            Ekapeli game = root.AddComponent<Ekapeli>();
            List<string> started = new List<string>();
            int ended = 0;
            List<bool> pauses = new List<bool>();
            game.SceneStartedEvent += started.Add;
            game.SceneEndedEvent += () => ended++;
            game.PauseEvent += (paused, cause) => pauses.Add(paused);
            // Two frames let the new component wake and register as Game.Instance and
            // Ekapeli.EkapeliInstance.
            PlayerLoop.Run(2);
            Assert.Same(game, Game.Instance);
            Assert.Same(game, Ekapeli.EkapeliInstance);

            game.ActivateModule(SceneName.PLAYER_SELECTOR);
            // The module loads over later frames, so the flag stays up until the loop runs.
            Assert.True(game.IsLoadingNextModule);
            PlayerLoop.Run(2);

            Assert.False(game.IsLoadingNextModule);
            // The module was asked for as PLAYER_SELECTOR but is read back as playerSelector and
            // PlayerSelector. All three spellings must name the same module.
            Assert.Equal(SceneName.playerSelector, game.CurrentSceneName);
            Assert.True(game.CurrentModuleIs(SceneName.PlayerSelector));
            // One start, carrying the new active scene's name, and one end for the launch screen
            // that was left.
            Assert.Equal(new[] { SceneManager.GetActiveScene().name }, started);
            Assert.Equal(1, ended);

            // a game's background scene loads beside the module: no module switch
            SceneManager.LoadScene("BalloonGameBackground", LoadSceneMode.Additive);
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.playerSelector, game.CurrentSceneName);
            Assert.Single(started);
            // Unity's != null is false for a destroyed object, so this checks that the root
            // outlived the switch and is still the persistent object.
            Assert.True(root != null && Game.PersistentObject == root);

            // A second pause while already paused raises no event. The one unpause with MENU ends
            // the pause given with both causes, so exactly [true, false] is heard.
            Game.SetPaused(true, PauseCause.MENU);
            Game.SetPaused(true, PauseCause.Menu);
            Game.SetPaused(false, PauseCause.MENU);
            Assert.Equal(new[] { true, false }, pauses);
            Assert.False(Game.Paused);
        }

        // The launch scene as host/ starts it: beside the game's root, the sponsor screen and the auto updater. The
        // update check asks the update server (it offers none: the updater goes away); after its show time the sponsor
        // screen opens the login, or the player selector when a user stays logged in.
        [Theory]
        [InlineData(false, SceneName.LoginModule)]
        [InlineData(true, SceneName.PlayerSelector)]
        public void LaunchSceneChecksForUpdatesAndMovesOnToTheLoginOrThePlayerSelector(bool stayLoggedIn, SceneName next)
        {
            // Both are disposed at the block's end, GameRun first, whether or not an assertion
            // fails.
            using (new LocalServers())
            using (new GameRun())
            {
                if (stayLoggedIn)
                    UserHandler.Instance.SaveAutoLogin(GameRun.LocalUser); // as the login screen saves "stay logged in"
                new GameObject("SponsorScreen").AddComponent<SponsorScreen>();
                new GameObject("AutoUpdater").AddComponent<AutoUpdater>();
                // One frame lets the updater start and place its "Updater" object under the
                // persistent root.
                PlayerLoop.RunFrame();
                Transform updater = Game.PersistentObject.transform.Find("Updater");
                Assert.NotNull(updater);
                // Unity's == null is true once the Updater object is destroyed. The module switch
                // must also have happened.
                Assert.True(LocalServers.RunUntil(() => updater == null && Game.Instance.CurrentModuleIs(next)));
                Assert.Equal(PCUpdateHandler.PCUpdateState.NO_UPDATE, PCUpdateHandler.UpdateState);
            }
        }
    }
}
