/*
 * Tracks the level being played and what starts after it; CreateInstance must run before Instance
 * is used. A level with a demo is deep-copied into nextLevel, and DemoParser plays a demo level
 * from it first while trimming the copy's demo settings. LevelFinished then restarts the copy,
 * repeating until HasDemo is false and the real level runs. After that, the first queued module
 * runs, or the default level selector if none is queued.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using QuateVia.Protobuf.Player;
using QuateVia.levelselector;

namespace QuateVia.ingame
{
	public class LastFinishedLevelInfo {
		public ProtoPlayedLevelResult previousBestResult;
		public string levelName;
	}

	public class GameHandler
	{
        private event DefaultDelegate _levelStartEvent;
        public event DefaultDelegate LevelStartEvent
        {
            add
            {
                // Subscriptions go through DelegateHelper.RegisterEvent, while removal is a plain
                // delegate subtraction.
                _levelStartEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_levelStartEvent, value);
            }
            remove
            {
                _levelStartEvent -= value;
            }
        }

		public QuateVia.adaptation.AdaptationBase adaptation;
		GameLevel currentLevel = null;
		GameLevel nextLevel = null;
		private LastFinishedLevelInfo lastFinishedLevelInfo;
		public List<SceneName> queuedModules = new List<SceneName>();

		public static GameHandler Instance{
			get;
			private set;
		}

		internal static void CreateInstance()
		{
			Instance = new GameHandler();
		}

		public GameLevel CurrentLevel{
			get{
				return currentLevel;
			}
			private set{
				currentLevel = value;
			}
		}
		public Action ActiveLevelCardAction { get; set; }

		public void InitLevel(GameLevel levelUnit)
		{
			this.CurrentLevel = levelUnit;
			adaptation = QuateVia.adaptation.AdaptationBase.CreateAdaptationInstance(CurrentLevel);
		}

		public void StartLevel(GameLevel levelUnit)
		{
			// The previous-best snapshot is taken only here, so demo continuations started through
			// StartLevelInternal keep the info of the level the player chose.
			lastFinishedLevelInfo = new LastFinishedLevelInfo();
			lastFinishedLevelInfo.levelName = levelUnit.FullName;
			lastFinishedLevelInfo.previousBestResult =
				PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(lastFinishedLevelInfo.levelName);
			StartLevelInternal(levelUnit);
		}

		public void StartLevelInternal(GameLevel levelUnit){

            if(levelUnit.settings.demoSettings.HasDemo)
            {
                // Parsing edits the demo settings of the copy, not the caller's level, and the
                // copy later runs through this same check.
                nextLevel = levelUnit.DeepCopy();
                levelUnit = DemoParser.GetDemoLevel(ref nextLevel);
            }

            try
            {
                // Exceptions are logged and not rethrown, so a failed activation leaves
                // CurrentLevel and adaptation set for the level that failed.
                InitLevel(levelUnit);
                var moduleScene = IngameModuleFinder.GetGameModuleScene(adaptation.GetLevelModule());
                Game.Instance.ActivateModule(moduleScene);
                if (ActiveLevelCardAction != null)
                {
                    // The card action runs once, after the module has been activated, and is then
                    // cleared so later levels do not repeat it.
                    ActiveLevelCardAction();
                    ActiveLevelCardAction = null;
                }
            }
            catch (Exception se)
            {
                Debug.LogError("Error starting level: " + levelUnit.FullName);
                Debug.LogException(se);
            }
		}

        // Cancels the level without starting a next level or module; only the level time is updated.
        protected internal void CancelLevel()
		{
			// Clearing nextLevel stops any remaining demo chain, and no module is started here.
			UpdateLevelTime();
			lastFinishedLevelInfo = null;
            nextLevel = null;
            currentLevel = null;
        }

        // Also updates the level time.
        protected internal void LevelFinished(SceneName nextModule = SceneName.None)
		{
			UpdateLevelTime();
			currentLevel = null;
			// A pending nextLevel takes priority: it starts and returns at once, so nextModule is
			// neither queued nor started.
			if(nextLevel != null)
            {
                var levelUnit = nextLevel;
                nextLevel = null;
                StartLevelInternal(levelUnit);
				return;
			}else if(nextModule != SceneName.None){
				QueueModule(nextModule);
			}
	        StartNextModule();
		}

		private void UpdateLevelTime(){
			// Elapsed module time is added to the player's level time as whole milliseconds.
			PlayerHandler.CurrentPlayer.analysisData.IncreaseLevelTime((int)ModuleTime.instance.elapsedModuleTime.TotalMilliseconds);
		}

		public void QueueModule(SceneName nextModule){
			queuedModules.Add (nextModule);
		}

		public void StartNextModule(){
			SceneName nextModule = SceneName.None;
			// Modules run in the order queued; with an empty queue or a None entry, the default
			// level selector starts.
			if (queuedModules.Count > 0) {
				nextModule = queuedModules[0];
				queuedModules.RemoveAt(0);
			}
			
			if (nextModule == SceneName.None) {
				nextModule = BaseLevelSelector.DefaultLevelSelectorType;
			}
			Game.Instance.ActivateModule(nextModule);		
		}

		internal void CallLevelStartedEvent()
		{
			if (_levelStartEvent != null)
                _levelStartEvent();
		}

		internal LastFinishedLevelInfo UseLastFinishedLevelInfo()
		{
			// The info is handed out once; later calls return null until StartLevel records it
			// again.
			LastFinishedLevelInfo ret = lastFinishedLevelInfo;
			lastFinishedLevelInfo = null;
			return ret;
		}
	}
}
