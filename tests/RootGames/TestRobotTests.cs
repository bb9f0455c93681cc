using QuateVia.ingame;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class TestRobotTests : GameRun
    {
        // The test robot, switched on during a level (the Ctrl+F2 debug command), answers the trials until the level
        // ends: the trial games' robot from Resources in the star game, the writing robot that the word-forming scene
        // names in the word-forming game, the text clicking robot that the section picking scene names in section picking.
        [Theory]
        [InlineData("Games:StarGame")]
        [InlineData("Words:WordForming1")]
        [InlineData("Reading:SectionPicking")]
        public void RobotPlaysTheLevelToItsEnd(string level)
        {
            ChooseNewPlayer();
            BaseTrialGame game = null;
            var errors = new LoggedErrors();
            StartLevel(Level(level), scene =>
            {
                if (level.StartsWith("Words"))
                {
                    game = WordFormingTests.WordFormingScene();
                    // Without this prefab the robot that the toggle creates would not be a
                    // TestRobotBaseWriting, which the Words case checks below.
                    Serialized(game, "testRobotPrefab", Resources.Load<TestRobotBaseWriting>("ingame/wordforming/TestRobot"));
                }
                else if (level.StartsWith("Reading"))
                    game = TextGamesTests.SectionPickingScene();
                else
                    game = StarGameTests.StarScene();
            });
            // The robot is switched on only once the first trial is active, so it has a trial to
            // answer.
            Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
            Ekapeli.EkapeliInstance.ToggleTestRobot();
            TestRobot robot = Object.FindObjectOfType<TestRobot>();
            Assert.Equal(level.StartsWith("Words"), robot is TestRobotBaseWriting);
            Assert.Equal(level.StartsWith("Reading"), robot is QuateVia.ingame.sectionpicking.TextClickingRobot);
            Assert.NotNull(robot.GetComponent<Watchdog>());
            Assert.True(RunUntil(() => !game.enabled, 10000));
            // At least two answered trials show that the robot kept answering after the first one,
            // rather than the level ending early.
            Assert.True(game.correctTrialsInLevel + game.wrongTrialsInLevel >= 2);
            errors.Dispose();
            Assert.Empty(errors);
        }
    }
}
