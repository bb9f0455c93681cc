using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class GameHandlerTests : GameRun
    {
        /// <summary>
        /// The scene changes a frame or more after the call, so two frames are run before it is
        /// read.
        /// </summary>
        static SceneName Scene { get { PlayerLoop.Run(2); return Game.Instance.CurrentSceneName; } }

        // The game handler starts a level in its module's scene, its demo first; a finished level adds its time and
        // hands on to the queued modules in turn, then to the level selector; a cancelled one starts nothing more.
        [Fact]
        public void GameHandlerStartsFinishesCancelsAndChainsLevels()
        {
            Player player = ChooseNewPlayer();
            GameHandler handler = GameHandler.Instance;
            GameLevel level = Level("Games:ClassicGame");
            handler.StartLevel(level);
            Assert.Equal(SceneName.ClassicGame, Scene);
            Assert.Same(level, handler.CurrentLevel);
            Assert.IsType<PseudoRandomAdaptation>(handler.adaptation);

            handler.QueueModule(SceneName.SpeedFeedbackScreen);
            handler.QueueModule(SceneName.Credits);
            // The 20 ms sleep makes the later TotalLevelTimeMS >= 20 check hold.
            System.Threading.Thread.Sleep(20); // module time is real time
            handler.LevelFinished();
            Assert.Equal(SceneName.SpeedFeedbackScreen, Scene);
            Assert.True(player.analysisData.TotalLevelTimeMS >= 20);
            Assert.Null(handler.CurrentLevel);
            Assert.Equal("Games:ClassicGame", handler.UseLastFinishedLevelInfo().levelName);
            // The finished-level info is handed out once: a second call gives null.
            Assert.Null(handler.UseLastFinishedLevelInfo());
            handler.StartNextModule();
            Assert.Equal(SceneName.Credits, Scene);
            handler.StartNextModule();
            Assert.Equal(BaseLevelSelector.DefaultLevelSelectorType, Scene);

            // A level with a demo level: the demo, then (after it) the level itself, played from a copy.
            GameLevel withDemo = Level("Games:PlainClassicGame").DeepCopy();
            withDemo.settings.demoSettings.demoLevel = "Demos:SelectionDemo";
            handler.StartLevel(withDemo);
            Assert.Equal(SceneName.SelectionDemo, Scene);
            Assert.Equal("Demos:SelectionDemo", handler.CurrentLevel.FullName);
            handler.LevelFinished();
            Assert.Equal(SceneName.PlainClassicGame, Scene);
            Assert.Equal("Games:PlainClassicGame", handler.CurrentLevel.FullName);
            // The level played after the demo is a copy without the demo, while the given level
            // keeps its demo.
            Assert.False(handler.CurrentLevel.settings.demoSettings.HasDemo);
            Assert.True(withDemo.settings.demoSettings.HasDemo);

            // Cancelled during its demo, the level is not started after the next level played.
            handler.StartLevel(withDemo);
            Assert.Equal(SceneName.SelectionDemo, Scene);
            handler.CancelLevel();
            Assert.Null(handler.CurrentLevel);
            // Finishing this level leads to the selector, not to the cancelled level.
            handler.StartLevel(level);
            handler.LevelFinished();
            Assert.Equal(BaseLevelSelector.DefaultLevelSelectorType, Scene);
        }
    }
}
