using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.scorebar;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class TrialGameTests : TrialGameRun
    {
        /// <summary>
        /// Read on each use, so asserts after a play see whichever player is current at that
        /// moment.
        /// </summary>
        static Player Player { get { return PlayerHandler.CurrentPlayer; } }

        // The classic game's level of the shipped catalogue, to be played with other level settings.
        static GameLevel Classic()
        {
            // Tests change settings on the returned level and play that, so the level that plays
            // by name keep the catalogue's settings.
            return Level("Games:ClassicGame").DeepCopy();
        }

        // The events of the latest level log written to the unsynched logs, a trial's own events in brackets.
        static string LastLevelLog()
        {
            // Waits first, so a level log still being written is neither missed nor read half
            // done.
            WaitForFileWrites();
            // The last in name order is taken as the latest; Last throws if the directory holds no
            // Level_*.zip yet.
            FileInfo file = QuateVia.files.DataStorage.Instance.GetUnsynchedLogsDir(Player.playerID)
                .GetFiles("Level_*.zip").OrderBy(f => f.Name).Last();
            return LoggingTests.Events(GameLog.DeserializeToJSON(file));
        }

        // A trial game started from the level selector boots, plays the level's instructions, plays the trials that its
        // adaptation gives and ends the level. The result reaches played levels, coins, analysis data, the mini-log and
        // the level log (in the order the log checks), and the reward, coins only, hands on to the level selector.
        [Fact]
        public void TrialGamePlaysItsLevelAndHandsOnTheResult()
        {
            Play<ClassicGame>("Games:ClassicGame");
            List<Trial> trials = PlayToEnd(true, false, true);
            RunUntilLevelLeft();

            // Six trials, each targeting one of the level's four letters.
            Assert.Equal(6, trials.Count);
            Assert.All(trials, t => Assert.Contains(t.firstTarget.name, new[] { "a", "i", "s", "o" }));
            ProtoPlayedLevelResult result = Player.playedLevels.GetBestResult("Games:ClassicGame");
            // One wrong answer in six trials; it is the second trial, as the forced entry in the
            // log below shows.
            Assert.Equal((5, 1), (result.correct, result.wrong));
            Assert.Equal(1, Player.playedLevels.GetTimesTried("Games:ClassicGame"));
            Assert.True(Player.progress.GetSetting<int>(ProgressID.pendingCoins) > 0);
            Assert.True(Player.analysisData.TotalLevelTimeMS > 0);
            ProtoMiniLog miniLog = Player.MiniLogs.miniLogs.Single(l => l.levelName == "Games:ClassicGame");
            Assert.Equal((6, 5), (miniLog.trials.Count, miniLog.GetCorrectTrialCount()));
            // Back at the level selector with no module left queued, so nothing else starts after
            // the level.
            Assert.Equal(BaseLevelSelector.DefaultLevelSelectorType, Game.Instance.CurrentSceneName);
            Assert.Empty(GameHandler.Instance.queuedModules);

            // A trial answered right at the first click.
            const string right = "Trial[TrialStart TrialSoundStart TrialItemsSelectable TrialSelection TrialItemsUnselectable TrialEnd TrialSoundEnd TrialFinished]";
            // A trial answered wrong first: items turn selectable again, the sound starts again,
            // and two sound ends close it.
            const string forced = "Trial[TrialStart TrialSoundStart TrialItemsSelectable TrialSelection TrialItemsUnselectable "
                + "TrialItemsSelectable TrialSoundStart TrialSelection TrialItemsUnselectable TrialEnd TrialSoundEnd TrialSoundEnd TrialFinished]";
            // Trial order: one right, the forced one, then four right, matching the five right and
            // one wrong of the stored result.
            Assert.Equal("LevelStart LevelInstructionStart LevelInstructionEnd " + right + " " + forced + " " + string.Join(" ", Enumerable.Repeat(right, 4)) + " LevelEnd", LastLevelLog());
            Assert.Empty(errors);
        }

        // A right answer scores; a wrong one below the wrong-answer limit leaves the trial open, at the limit only the
        // target stays to be clicked; the replay button plays the trial's sound again as often as the level allows.
        // After the player leaves a level (shift-escape), the next level still takes clicks.
        [Fact]
        public void AnswersScoreForceTheTargetReplayAndTheNextLevelAfterAnExitTakesClicks()
        {
            GameLevel level = Classic();
            // With at least three items, a trial has two wrong items, so two different wrong
            // clicks are possible.
            level.settings.adaptationSettings.minItems = 3;
            // Two wrong answers reach the limit, after which only the target can be clicked.
            level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 2);
            // One replay, so the replay button stops taking clicks after its first use.
            level.settings.trialSettings.allowedSoundReplays = 1;
            Play<ClassicGame, SpriteItemFactory>(level);
            ScoreBarRadial bar = Object.FindObjectOfType<ScoreBarRadial>();

            // Waits for the trial's first sound to end, so the replay click starts a new play.
            RunUntil(() => !game.trialSoundEngine.IsPlaying());
            GameObject replay = GameObject.Find("ReplayButton");
            Assert.True(SimulatedInput.ClickUI(replay));
            Assert.True(game.trialSoundEngine.IsPlaying());
            Assert.False(replay.IsClickable());
            // A right click ends the trial and brings the next one.
            Assert.NotSame(Click(true), game.activeTrial);
            Assert.Equal((1, 1), (bar.GetScore(), game.coinsGiven));

            Trial trial = Click(false);
            Assert.Same(trial, game.activeTrial);
            // After one wrong click below the limit, a wrong item is still there to click.
            Assert.NotNull(Answer(false));
            Click(false);
            Assert.Same(trial, game.activeTrial);
            // At the limit of two wrong clicks, no wrong item is left to click.
            Assert.Null(Answer(false));
            Click(true);
            Assert.NotSame(trial, game.activeTrial);
            // The trial closed by the forced target click counts as wrong.
            Assert.Equal((1, 1), (game.correctTrialsInLevel, game.wrongTrialsInLevel));
            // The forced click gives neither score nor coins: still one of each from the first
            // trial.
            Assert.Equal((1, 1), (bar.GetScore(), game.coinsGiven));

            // Shift stays held until the level is left, so it is down when escape is read.
            SimulatedInput.PressKey(KeyCode.LeftShift);
            SimulatedInput.TapKey(KeyCode.Escape);
            RunUntilLevelLeft();
            SimulatedInput.ReleaseKey(KeyCode.LeftShift);
            Assert.Equal(BaseLevelSelector.DefaultLevelSelectorType, Game.Instance.CurrentSceneName);
            // A level left this way is not counted as a try.
            Assert.Equal(0, Player.playedLevels.GetTimesTried("Games:ClassicGame"));

            Play<ClassicGame>("Games:ClassicGame");
            trial = Click(true);
            Assert.NotSame(trial, game.activeTrial);
            Assert.Empty(errors);
        }
        // The level's pass rule decides on the trials that count, practice trials left out on both sides; a level
        // failed as many times as its skip limit is passed over, each play counting as one try; a sticker-book reward
        // starts the reward scene. A dimension level that ends on its time-out after many mistakes queues its
        // training level and does not pass.
        [Fact]
        public void LevelEndRulesPassFailSkipAndTrain()
        {
            GameLevel percentage = Classic();
            percentage.settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
            // Passing needs every counted trial right.
            percentage.settings.passSettings.levelPassParameter = 100;
            percentage.settings.adaptationSettings.practiceTrialsInBeginning = 2;
            Play<ClassicGame, SpriteItemFactory>(percentage);
            PlayToEnd(false, false, true);
            RunUntilLevelLeft();
            Assert.True(Player.playedLevels.IsPassed("Games:ClassicGame"));
            ProtoPlayedLevelResult result = Player.playedLevels.GetBestResult("Games:ClassicGame");
            // Four counted trials, all right; the two practice trials are not in the stored
            // result.
            Assert.Equal((4, 0), (result.correct, result.wrong));

            GameLevel skipped = Level("Games:PlainClassicGame").DeepCopy();
            skipped.settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
            // Two failed plays make the level count as passed.
            skipped.settings.passSettings.skipLevelAfterTries = 2;
            Play<ClassicGame, SpriteItemFactory>(skipped);
            PlayToEnd(false, true);
            RunUntilLevelLeft();
            // First play: failed, and one failure is below the skip limit.
            Assert.False(Player.playedLevels.IsPassed("Games:PlainClassicGame"));
            // Set on the same copy between plays, so only the second play ends with the
            // sticker-book reward.
            skipped.settings.rewardSettings.rewardType = RewardType.StickerBook;
            Play<ClassicGame, SpriteItemFactory>(skipped);
            PlayToEnd(false, true);
            RunUntilLevelLeft();
            Assert.Equal(SceneName.RewardScene, Game.Instance.CurrentSceneName);
            // The reward scene is told the level was not passed, though the skip limit now marks
            // it passed.
            Assert.False(RewardScreen.levelWasPassed);
            Assert.True(Player.playedLevels.IsPassed("Games:PlainClassicGame"));
            Assert.Equal(2, Player.playedLevels.GetTimesTried("Games:PlainClassicGame"));

            GameLevel dimension = Level("Letters:Letters2").DeepCopy();
            dimension.settings.trainingLevels = "Letters:LetterLearning";
            // A level time-out of 7 s, so the level ends on its time-out.
            dimension.settings.passSettings.levelTimeOut = 7f;
            Play<ClassicGame, SpriteItemFactory>(dimension);
            PlayToEnd(false);
            RunUntilLevelLeft();
            Assert.False(Player.playedLevels.IsPassed("Letters:Letters2"));
            // The training level is the only entry queued.
            Assert.Equal(new List<string> { "Letters:LetterLearning" }, Player.progress.GetSetting<List<string>>(ProgressID.levelQueue));
            Assert.Empty(errors);
        }

        // An unanswered trial is skipped after the module's trial time-out (the skip arrow shown before it), and the
        // level ends after the trial that passes the level's time-out. A pause longer than the trial's limit cancels
        // the trial, which comes again; one longer than the level's limit aborts the level. A level skipped in the
        // middle of a trial (ctrl-T) ends as passed, its log closed with the trial, logging nothing after it.
        [Fact]
        public void TimeoutsPauseLimitsAndSkipEndTrialsAndLevels()
        {
            GameLevel timed = Classic();
            // A trial left unanswered ends after 1 s; the skip arrow shows at 0.5 s, before that.
            timed.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialTimeOut, 1f);
            timed.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 0.5f);
            timed.settings.passSettings.levelTimeOut = 2.5f;
            Play<ClassicGame, SpriteItemFactory>(timed);
            Trial first = game.activeTrial;
            Assert.True(RunUntil(() => GameObject.Find("SkipButton(Clone)") != null));
            // The skip arrow has come, but the first trial is still running.
            Assert.Same(first, game.activeTrial);
            Assert.True(RunUntil(() => game.activeTrial != first));
            Assert.True(RunUntil(() => game.levelEnded));
            // The timed-out trial counts as wrong, and it is the only trial before the level's
            // time-out.
            Assert.Equal((0, 1), (game.correctTrialsInLevel, game.wrongTrialsInLevel));
            RunUntilLevelLeft();
            // The timed-out trial logs no TrialSelection, and LevelTimeOut comes before LevelEnd.
            Assert.Equal("LevelStart LevelInstructionStart LevelInstructionEnd Trial[TrialStart TrialSoundStart TrialItemsSelectable "
                + "TrialItemsUnselectable TrialSoundStart TrialEnd TrialSoundEnd TrialSoundEnd TrialFinished] LevelTimeOut LevelEnd", LastLevelLog());

            GameLevel paused = Classic();
            // Trial pause limit 50 ms, level pause limit 500 ms.
            paused.settings.passSettings.trialPauseTimeout = 0.05f;
            paused.settings.passSettings.levelPauseTimeout = 0.5f;
            Play<ClassicGame, SpriteItemFactory>(paused);
            first = game.activeTrial;
            Game.SetPaused(true, PauseCause.MENU);
            // 60 ms is over the trial's 50 ms limit, so the trial is canceled.
            System.Threading.Thread.Sleep(60); // pause time is real time
            Game.SetPaused(false, PauseCause.MENU);
            // Waits until the new trial takes answers, so the next pause falls in a running trial.
            Assert.True(RunUntil(() => game.activeTrial != first && WaitsForAnswer()));
            // The canceled trial comes again with the same target.
            Assert.Equal(first.firstTarget.name, game.activeTrial.firstTarget.name);
            Game.SetPaused(true, PauseCause.MENU);
            // 600 ms is over the level's 500 ms limit, so the level is aborted.
            System.Threading.Thread.Sleep(600);
            Game.SetPaused(false, PauseCause.MENU);
            RunUntilLevelLeft();
            Assert.Equal(BaseLevelSelector.DefaultLevelSelectorType, Game.Instance.CurrentSceneName);

            Play<ClassicGame>("Games:PlainClassicGame");
            // Control stays held until the level has ended, so it is down when T is read.
            SimulatedInput.PressKey(KeyCode.LeftControl);
            SimulatedInput.TapKey(KeyCode.T);
            Assert.True(RunUntil(() => game.levelEnded));
            SimulatedInput.ReleaseKey(KeyCode.LeftControl);
            RunUntilLevelLeft();
            Assert.True(Player.playedLevels.IsPassed("Games:PlainClassicGame"));
            // The trial closes without a selection, and nothing is logged between it and LevelEnd.
            Assert.EndsWith("TrialEnd TrialFinished] LevelEnd", LastLevelLog());
            Assert.Empty(errors);
        }

        // A trial whose item is "skipTrial" shows the skip arrow instead of items; a click on the arrow skips the trial,
        // and the next trial comes.
        [Fact]
        public void TheSkipArrowOfASkipTrialSkipsIt()
        {
            GameLevel level = Classic();
            // The only item is "skipTrial".
            level.contentRawData = new List<string> { "skipTrial" };
            // Both right and wrong answers point at the skip arrow, so Click clicks the arrow.
            Answer = correct => GameObject.Find("SkipButton(Clone)");
            Play<ClassicGame, SpriteItemFactory>(level);
            var results = new List<TrialResult>();
            // Hooked after the level starts, so only trials that finish from now on are recorded.
            game.trialBehaviour.trialEvents.TrialFinishedEvent += () => results.Add(game.trialResult);
            Trial skipped = Click(true);
            Assert.NotSame(skipped, game.activeTrial);
            // Exactly one trial finished, and its result is Skipped.
            Assert.Equal(new[] { TrialResult.Skipped }, results);
            Assert.Empty(errors);
        }

        // The fast words level (a trial time-out that fades the texts) fades the item texts of a trial left unanswered,
        // ends the trial on its time-out as a wrong one, and the next trial comes with its texts shown again.
        [Fact]
        public void FastWordsFadesTheTextsOfAnUnansweredTrialAndEndsItOnItsTimeout()
        {
            Play<ClassicGame>("Words:FastWords", null, IngameModule.ClassicGame);
            Trial first = game.activeTrial;
            // The first item's text, watched for the fade.
            TMPro.TMP_Text text = game.trialItemFactory.activeTrialObjects[0].text;
            // A trial must fade its texts before its time-out ends it.
            Assert.True(LocalServers.RunUntil(() => text.alpha < 0.5f), "the texts do not fade"); // trial time is real time
            Assert.Same(first, game.activeTrial);
            Assert.True(LocalServers.RunUntil(() => game.activeTrial != first && TrialActive(game)), "the trial does not time out");
            Assert.Equal((0, 1), (game.correctTrialsInLevel, game.wrongTrialsInLevel));
            // The next trial's texts are shown again, none still faded.
            Assert.All(game.trialItemFactory.activeTrialObjects, o => Assert.True(o.text.alpha > 0.5f));
            // Only missing-sound errors are let through; any other error fails the test.
            Assert.Empty(errors.Where(e => !e.StartsWith("No sound found")));
        }
    }
}
