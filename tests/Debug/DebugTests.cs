/*
 * Drives the debug tools with simulated key taps and frames of the player loop. The tests cover
 * the F1 FPS meter and the Ctrl+F2 test robot toggle in a game run, the Ctrl+F6 debug console with
 * its completion and commands, and the robot report's write to and read from a file. Frames are
 * run after each tap so the game's input checks see the key. A modifier is pressed before the taps
 * that need it and released after them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quatevia.debug;
using QuateVia.RobotRunner;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class DebugTests
    {
        // Debug builds get the hotkeys with the game (Game.StartParts): F1 shows the FPS meter, Ctrl+F2 turns the test robot on and off.
        [Fact]
        public void HotkeysToggleTheFpsMeterAndTheTestRobot()
        {
            using (var run = new GameRun())
            {
                // One frame is run first so the game's parts have started before any key is
                // tapped.
                PlayerLoop.RunFrame();
                SimulatedInput.TapKey(KeyCode.F1);
                // A second of frames gives the meter time to measure; under the test player loop
                // it reads 60.0.
                PlayerLoop.RunSeconds(1f);
                GUIText meter = run.game.GetComponentInChildren<GUIText>();
                Assert.Equal("Debug mode\nFPS: 60.0", meter.text);
                SimulatedInput.TapKey(KeyCode.F1);
                PlayerLoop.Run(3);
                // GetComponentInChildren looks only at active objects, so null means no active
                // meter is left under the game.
                Assert.Null(run.game.GetComponentInChildren<GUIText>());

                SimulatedInput.TapKey(KeyCode.F2);
                PlayerLoop.Run(3);
                // F2 alone does nothing; Control must be held.
                Assert.False(run.game.testRobotActive);
                SimulatedInput.PressKey(KeyCode.LeftControl);
                SimulatedInput.TapKey(KeyCode.F2);
                PlayerLoop.Run(3);
                Assert.True(run.game.testRobotActive);
                SimulatedInput.TapKey(KeyCode.F2);
                PlayerLoop.Run(3);
                // Control stays held for both taps, so the second tap turns the robot off again.
                SimulatedInput.ReleaseKey(KeyCode.LeftControl);
                Assert.False(run.game.testRobotActive);
            }
        }

        // The debug console, opened with Ctrl+F6 as the game does (the shipped DebugConsole), runs the command typed into its
        // field on Enter, completes it with Tab and closes itself.
        [Fact]
        public void ConsoleRunsAndCompletesCommands()
        {
            using (new GameRun())
            {
                // An event system is instantiated from resources so that the click can select the
                // field and EventSystem.current is set.
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUI/EventSystem"));
                PlayerLoop.RunFrame();
                SimulatedInput.PressKey(KeyCode.LeftControl);
                SimulatedInput.TapKey(KeyCode.F6);
                PlayerLoop.Run(3);
                SimulatedInput.ReleaseKey(KeyCode.LeftControl);
                DebugConsole console = DebugConsole.instance;
                Assert.NotNull(console);
                GameObject root = console.transform.parent.gameObject;
                SimulatedInput.ClickUI(console.inputField.gameObject);
                Assert.Same(console.inputField.gameObject, EventSystem.current.currentSelectedGameObject);
                console.inputField.text = "he";
                SimulatedInput.TapKey(KeyCode.Tab);
                PlayerLoop.RunFrame();
                // Tab completes he to help, the only one of the two commands (close and help) that
                // starts with it.
                Assert.Equal("help", console.inputField.text);
                SimulatedInput.TapKey(KeyCode.Return);
                PlayerLoop.Run(3);
                // Each output line is wrapped in colour tags, and the echo of the typed command
                // comes before its output.
                Assert.EndsWith("> help</color>\nCommands: close, help", console.text.text);
                // Running a command clears the field for the next one.
                Assert.Equal(string.Empty, console.inputField.text);

                console.inputField.text = "jump";
                SimulatedInput.TapKey(KeyCode.Return);
                PlayerLoop.Run(3);
                Assert.EndsWith("Unknown command jump</color>", console.text.text);
                console.inputField.text = "close";
                SimulatedInput.TapKey(KeyCode.Return);
                PlayerLoop.Run(3);
                // Unity's overloaded equality makes a destroyed object equal null, so this checks
                // that the console's parent object was destroyed.
                Assert.True(root == null);
                Assert.Null(DebugConsole.instance);
            }
        }

        // The robot's batch run ends by writing its report (the last log lines) to the report cache, from which it reads back.
        [Fact]
        public void RobotReportIsWrittenToAFileAndReadBack()
        {
            // A fixed start time turns every other time into an exact offset that can be checked
            // after the read.
            DateTime start = new DateTime(2026, 3, 4, 10, 0, 0);
            RobotReport report = new RobotReport
            {
                succeeded = false, startTime = start, endTime = start.AddMinutes(5), runTime = TimeSpan.FromMinutes(5),
                projectPath = "/work/QuateVia/Assets", projectName = "QuateVia",
                logEntries = new List<LogEntry> { new LogEntry { type = QuateVia.RobotRunner.LogType.Exception, timeStamp = start.AddMinutes(4), message = "Level failed", stackTrace = "at Level" } }
            };
            string folder = Path.Combine(Application.temporaryCachePath, "temp", "report_cache");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, report.projectName + RobotBatchRunner.SERIALIZED_REPORT_FILE_EXTENSION);
            report.Serialize(file);
            report.Serialize(file); // an earlier report of the project is replaced

            RobotReport read = RobotReport.Deserialize(file);
            Assert.Equal(new object[] { false, start, start.AddMinutes(5), TimeSpan.FromMinutes(5), "/work/QuateVia/Assets", "QuateVia" },
                new object[] { read.succeeded, read.startTime, read.endTime, read.runTime, read.projectPath, read.projectName });
            // Assert.Single also returns the one entry, so its fields can be checked below.
            LogEntry entry = Assert.Single(read.logEntries);
            Assert.Equal(QuateVia.RobotRunner.LogType.Exception, entry.type);
            Assert.Equal(start.AddMinutes(4), entry.timeStamp);
            Assert.Equal("Level failed", entry.message);
            // The HTML summary names the project, and because succeeded is false it also says
            // FAILED.
            Assert.Contains("QuateVia FAILED", read.ToHTML());
            // The file sits in the shared temporary cache rather than in a per-test folder, so it
            // must be deleted here.
            File.Delete(file);
        }
    }
}
