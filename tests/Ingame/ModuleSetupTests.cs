using System;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class ModuleSetupTests : TrialGameRun
    {
        // A demo sequence plays its parts in turn before the level: the join demo of its stimuli, then the named demo
        // level with the instruction sounds given before it (on a copy: the catalogue's level keeps its own), then the level.
        [Fact]
        public void DemoSequencePlaysItsPartsInTurnBeforeTheLevel()
        {
            GameHandler handler = GameHandler.Instance;
            // The level is copied, and the last assert checks that playing the sequence leaves the
            // copy's sequence unchanged.
            GameLevel level = Level("Games:PlainClassicGame").DeepCopy();
            // The parts are separated by "|": "@" gives the join demo's stimuli, "$" the
            // instruction sounds and "#" the demo level to play.
            level.settings.demoSettings.demoSequence = "@ka-la | $demo/choose | #Demos:SelectionDemo";
            handler.StartLevel(level);
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.JoinDemo, Game.Instance.CurrentSceneName);
            // The join demo's content is the stimuli text after "@".
            Assert.Equal(new[] { "ka-la" }, handler.CurrentLevel.contentRawData);
            // The join demo takes the level's sound folder.
            Assert.Equal(level.settings.trialSettings.soundFolder, handler.CurrentLevel.settings.trialSettings.soundFolder);

            handler.LevelFinished();
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.SelectionDemo, Game.Instance.CurrentSceneName);
            Assert.Equal("demo/choose", handler.CurrentLevel.settings.instructionSettings.instructionSounds);
            // The instruction sounds go on a copy, so the catalogue's demo level keeps null.
            Assert.Null(GameLevels.Instance.GetLevel("Demos:SelectionDemo").settings.instructionSettings.instructionSounds);

            handler.LevelFinished();
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.PlainClassicGame, Game.Instance.CurrentSceneName);
            Assert.Equal("Games:PlainClassicGame", handler.CurrentLevel.FullName);
            Assert.Equal("@ka-la | $demo/choose | #Demos:SelectionDemo", level.settings.demoSettings.demoSequence);
        }

        // Every module with a game class maps to that class and a scene of its own kind; the modules whose games are
        // not in these parts say so, and a level of one does not start. The level file's module and adaptation
        // parameters take the types that their game (inherited parameters included) and adaptation declare.
        [Fact]
        public void ModulesMapToTheirClassesScenesAndParameterTypes()
        {
            foreach (IngameModule module in Enum.GetValues(typeof(IngameModule)))
            {
                // Generic has no game class and throws InvalidOperationException; the three
                // modules below throw NotImplementedException.
                if (module == IngameModule.Generic)
                    Assert.Throws<InvalidOperationException>(() => module.GetGameModuleType());
                else if (module == IngameModule.StoryGame || module == IngameModule.StoryDemo || module == IngameModule.ShootingRangeGame)
                    Assert.Throws<NotImplementedException>(() => module.GetGameModuleType());
                else
                {
                    Assert.True(typeof(BaseTrialGame).IsAssignableFrom(module.GetGameModuleType()), module.ToString());
                    // This range check relies on the game scenes lying between these two values in
                    // SceneName's declared order.
                    Assert.InRange(module.GetGameModuleScene(), SceneName.AuditoryDetection, SceneName.WordFormingGame);
                }
            }
            SceneName before = Game.Instance.CurrentSceneName;
            // A level of StoryGame does not start: the scene stays the same and an error is
            // logged.
            GameHandler.Instance.StartLevel(new GameLevel("StoryGame"));
            PlayerLoop.Run(2);
            Assert.Equal(before, Game.Instance.CurrentSceneName);
            Assert.Contains(errors, e => e.StartsWith("Error starting level"));

            var levels = new GameLevels();
            // Level text: a "#name" header, a template module, pipe-separated key=value
            // parameters, then the content groups.
            levels.Load("#T:Large\ntemplate: PhonologyTestLarge\n"
                + "moduleParams: highlightReplayedStimuli=true|TrialTimeOut=2.5|TrialWrongFeedback=EndShowCorrect\n"
                + "adaptationParams: fixedOrder=true|itemOccurs=2\ncontent:\ngroup:\na\nb target=\"true\"", "test");
            LevelSettings settings = levels.GetLevel("T:Large").settings;
            // highlightReplayedStimuli belongs to PhonologyTest, while TrialTimeOut and
            // TrialWrongFeedback come from BaseTrialGame; they read as bool, float 2.5 and enum.
            Assert.True(settings.moduleSettings.GetModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, false));
            Assert.Equal(2.5f, settings.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialTimeOut, 0f));
            Assert.Equal(TrialWrongFeedback.EndShowCorrect, settings.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect));
            Assert.True(settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, false));
            // itemOccurs is read as int 2.
            Assert.Equal(2, settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0));
            Assert.Equal(typeof(int), ModuleParamsMapper.GetExpectedType(LetterSoundTest.ModuleParams.ColumnCount));
            // An IngameModule value is not a parameter key, so asking for its type throws.
            Assert.ThrowsAny<Exception>(() => ModuleParamsMapper.GetExpectedType(IngameModule.ClassicGame));
            Assert.ThrowsAny<Exception>(() => AdaptationParamsMapper.GetExpectedType(IngameModule.ClassicGame));
            // The mapper's logging about modules with no game class would otherwise fail later
            // error checks.
            errors.Clear(); // the mapper names the modules with no game class when it first looks at them
        }

        // A game with background scenes loads one beside its own scene, places its avatar and camera at a position the
        // background holds, and starts its first trial once the background is there.
        [Fact]
        public void GameLoadsItsBackgroundSceneAndPlaysInIt()
        {
            Transform avatar = null, avatarPos = null;
            GameObject props = null;
            // This is registered before Play, so it is in place when Farm loads beside the module.
            WhenSceneLoads("Farm", scene =>
            {
                ScenePositions positions = new GameObject("Positions").AddComponent<ScenePositions>();
                positions.avatarPos = avatarPos = new GameObject("AvatarPos").transform;
                // A position off the origin makes the avatar assert below show that the avatar was
                // moved there.
                avatarPos.position = new Vector3(3f, -1f, 0f);
                positions.cameraPos = new GameObject("CameraPos").transform;
                positions.extraProps = props = new GameObject("Props");
                // Props start inactive, so the assert below shows the game turning them on.
                props.SetActive(false);
            });
            ClassicGame classic = Play<ClassicGame>("Games:ClassicGame", controller =>
            {
                avatar = new GameObject("Avatar").transform;
                ClassicGame scene = controller.AddComponent<ClassicGame>();
                Serialized(scene, "backgroundScenes", BackgroundScene.Farm);
                Serialized(scene, "sceneAvatar", avatar);
            });

            Assert.Equal(SceneName.ClassicGame, Game.Instance.CurrentSceneName);
            Assert.Equal("Farm", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(avatarPos.position, avatar.position);
            Assert.True(props.activeSelf);
            Trial first = classic.activeTrial;
            // Click returns the trial it answered; after a right answer the game moves on to a new
            // trial.
            Assert.Same(first, Click(true));
            Assert.NotSame(first, classic.activeTrial);
            Assert.Empty(errors);
        }
    }
}
