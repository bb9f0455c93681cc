/*
 * Runs the shared flow of the level selector screens and keeps a per-player level queue in the
 * player's progress. On Start it marks the player as having played, credits any pending coins and
 * finishes any queued level that is waiting to be removed. Starting a queued level does not remove
 * it from the queue right away. Its name is stored as pending in RemoveFromLevelQueue, and
 * HandleLevelQueue removes it the next time a selector starts; LevelCanceled clears the pending
 * name instead. DefaultGenericModuleChooser turns levels marked Generic into concrete modules and
 * drops levels whose module is already in use.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.player;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector
{
    public abstract class BaseLevelSelector : GameModule
    {
        /// <summary>
        /// Set by OverrideLevelSelector; DefaultLevelSelectorType uses it in place of the
        /// configured selector unless it equals SceneName.None.
        /// </summary>
        private static global::SceneName overrideSelector;
        /// <summary>
        /// In-memory copy of the pending queue removal. Null means either that nothing is pending
        /// or that the value has not been read from progress yet, so HandleLevelQueue reloads it
        /// whenever it is null.
        /// </summary>
        internal static string _removeFromLevelQueue = null;

        /// <summary>
        /// Keyed by playerID and static, so every selector instance shares them. UpdateLastLevel
        /// moves a player's entry from nextLevels into that player's previousLevels list.
        /// </summary>
        protected internal static Dictionary<long, string> nextLevels;
        protected internal static Dictionary<long, List<string>> previousLevels;

        protected IGenericModuleChooser _genericModuleChooser;
        /// <summary>
        /// Created lazily on first access; subclasses can override the property to supply another
        /// chooser.
        /// </summary>
        protected virtual IGenericModuleChooser genericModuleChooser
        {
            get
            {
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new DefaultGenericModuleChooser();
                }
                return _genericModuleChooser;
            }
        }

        internal static string RemoveFromLevelQueue
        {
            get { return _removeFromLevelQueue; }
            // Writes through to the player's progress so a pending removal is kept across
            // sessions. Assigning null clears it there as well. With no current player or
            // progress, only the field changes.
            set
            {
                _removeFromLevelQueue = value;
                if (global::QuateVia.player.PlayerHandler.CurrentPlayer != null && global::QuateVia.player.PlayerHandler.CurrentPlayer.progress != null)
                {
                    global::QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelToBeRemovedFromQueue, value, DataChangeImportance.Normal);
                }
            }
        }

        /// <summary>
        /// Assumes a current player with progress exists, because none of these calls check for
        /// null.
        /// </summary>
        protected virtual void Start()
        {
            if (!PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.hasPlayed, false))
            {
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.hasPlayed, true);
            }

            // The check is for not zero, so a negative pending amount is applied too. For example,
            // with 5 pending the stored value is reset to 0 and the coin count then rises by 5, so
            // the amount is credited only once.
            int pendingCoins = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0);
            if (pendingCoins != 0)
            {
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.pendingCoins, 0);
                PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(pendingCoins);
            }

            HandleLevelQueue();
        }

        /// <summary>
        /// Finishes the removal that was recorded when a queued level was started. With queue [A,
        /// B] and A pending, [B] is saved. With queue [A] the levelQueue setting is removed
        /// entirely rather than stored empty, so GetQueuedLevel's Contains check fails afterwards.
        /// The pending name is cleared in both cases, even when the queue was empty or lacked the
        /// name.
        /// </summary>
        protected void HandleLevelQueue()
        {
            // Assigns the field directly, so loading the value does not write it straight back to
            // progress.
            if (_removeFromLevelQueue == null)
            {
                _removeFromLevelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.LevelToBeRemovedFromQueue, null);
            }

            if (RemoveFromLevelQueue != null)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log(" REMOVE FROM LEVEL QUEUE: " + RemoveFromLevelQueue);
                }
                List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
                if (levelQueue == null || levelQueue.Count <= 0)
                {
                    Debug.LogError("Trying to remove level (" + RemoveFromLevelQueue + ") from empty queue");
                }
                else
                {
                    if (!levelQueue.Remove(RemoveFromLevelQueue))
                    {
                        Debug.LogError(RemoveFromLevelQueue + " did not exist in queue!");
                    }

                    if (levelQueue.Count > 0)
                    {
                        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, levelQueue);
                    }
                    else
                    {
                        PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.levelQueue);
                    }
                }
                RemoveFromLevelQueue = null;
            }
        }

        /// <summary>
        /// Unless ignoreQueue is true, the head of the queue replaces the given level. The head is
        /// deep-copied before IsFromLevelQueue is set, so the level held by GameLevels is left
        /// unchanged. It is only marked for removal here and stays in the queue until
        /// HandleLevelQueue runs.
        /// </summary>
        protected internal virtual void StartLevel(GameLevel level, bool ignoreQueue)
        {
            PlayerHandler.CurrentPlayer.UpdateProgressOverview();

            GameLevel overrideLevel;
            List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
            if (ignoreQueue == false && levelQueue != null && levelQueue.Count > 0)
            {
                string queuedLevelName = levelQueue[0];
                GameLevel queuedLevel = global::QuateVia.levels.GameLevels.Instance.GetLevel(queuedLevelName).DeepCopy();
                queuedLevel.IsFromLevelQueue = true;
                overrideLevel = queuedLevel;
                RemoveFromLevelQueue = queuedLevelName;
            }
            else
            {
                overrideLevel = level;
            }

            GameHandler.Instance.StartLevel(overrideLevel);
        }

        /// <summary>
        /// Starts a random next level
        /// </summary>
        public void StartNextLevel()
        {
            // Uses the first level found for a preferred count of one. StartLevel checks the queue
            // again, so a queued level is started either way.
            StartLevel(FindNextPlayLevels(1)[0]);
        }

        public virtual void StartLevel(GameLevel level)
        {
            StartLevel(level, false);
        }

        /// <summary>
        /// Runs the cheat only when the game is not paused and the selector allows it.
        /// ProcessModuleCheat skips both checks.
        /// </summary>
        public void HandleLevelCheat()
        {
            if (Game.Paused == false && AllowLevelsCheat())
            {
                ProcessLevelCheat();
            }
        }

        public override void ProcessModuleCheat()
        {
            ProcessLevelCheat();
        }

        protected internal virtual void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.ListLevelSelector);
        }

        protected internal virtual bool AllowExit()
        {
            return true;
        }

        protected internal virtual bool AllowLevelsCheat()
        {
            return true;
        }

        /// <summary>
        /// Always returns true. Non-test players see the nag screen when it is enabled; everyone
        /// else goes back to the player selector.
        /// </summary>
        public override bool ExitModule()
        {
            // Just in case
            PlayerHandler.CurrentPlayer.UpdateProgressOverview();

            DisableGUIButtons();
            if (GameSettings.ShowNaggingScreen && PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.IsTestPlayer == false)
            {
                Debug.Log("Show nagging screen");
                Game.Instance.ActivateModule(SceneName.NagScreen);
                return true;
            }

            playerselector.PlayerSelector.StartPlayerSelector();
            return true;
        }

        /// <summary>
        /// A queued level overrides preferredCount: with a non-empty queue and preferredCount 3,
        /// the result is a list holding only that one level.
        /// </summary>
        protected internal List<GameLevel> FindNextPlayLevels(int preferredCount = 1)
        {
            GameLevel queuedLevel = GetQueuedLevel();
            if (queuedLevel != null)
            {
                List<GameLevel> list = new List<GameLevel>();
                list.Add(queuedLevel);
                return list;
            }

            return GameSettings.levelSelection.levelChooser.FindNextPlayLevels(preferredCount, genericModuleChooser);
        }

        /// <summary>
        /// Reads only the head of the queue and relies on HandleLevelQueue removing the setting
        /// once the queue empties. Calling it marks the head as pending removal even though the
        /// level has not started; LevelCanceled undoes this.
        /// </summary>
        private GameLevel GetQueuedLevel()
        {
            if (PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.levelQueue))
            {
                string queuedLevelName = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue)[0];
                if (queuedLevelName != null)
                {
                    Debug.Log("Next level is " + queuedLevelName + " (from queue)");
                    RemoveFromLevelQueue = queuedLevelName;
                    GameLevel nextLevel = global::QuateVia.levels.GameLevels.Instance.GetLevel(queuedLevelName).DeepCopy();
                    nextLevel.IsFromLevelQueue = true;
                    return nextLevel;
                }
            }
            return null;
        }

        /// <summary>
        /// The override wins when set; otherwise the selector type from GameSettings is mapped to
        /// its scene.
        /// </summary>
        public static SceneName DefaultLevelSelectorType
        {
            get
            {
                SceneName selector = overrideSelector;
                if (selector == SceneName.None)
                {
                    selector = ResolveLevelSelector(GameSettings.levelSelection.levelSelector);
                }
                return selector;
            }
        }

        public static void StartLevelSelector()
        {
            SceneName selector = DefaultLevelSelectorType;
            Game.Instance.ActivateModule(selector);

        }

        /// <summary>
        /// Any selector type without a case here falls back to the list selector with a warning
        /// instead of failing.
        /// </summary>
        public static SceneName ResolveLevelSelector(LevelSelectorType selector)
        {
            switch (selector)
            {
                case LevelSelectorType.LIST:
                    {
                        return SceneName.ListLevelSelector;
                    }
                case LevelSelectorType.MAP:
                    {
                        return SceneName.MapLevelSelector;
                    }
                case LevelSelectorType.STARS:
                    {
                        return SceneName.StarLevelSelector;
                    }
                case LevelSelectorType.DESK:
                    {
                        return SceneName.DeskLevelSelector;
                    }
                default:
                    {
                        Debug.LogWarning("Level selector type " + selector + " not implemented, defaulting to ListLevelSelector");
                        return SceneName.ListLevelSelector;
                    }
            }
        }

        public static void OverrideLevelSelector(SceneName overrideScene)
        {
            overrideSelector = overrideScene;
        }

        /// <summary>
        /// Takes the current player's entry out of nextLevels and appends it to that player's
        /// previousLevels without duplicates. The nextLevels entry is removed even when it is
        /// missing or null. If no template is found, previousLevels is left unchanged.
        /// </summary>
        protected internal virtual void UpdateLastLevel()
        {
            string template = null;
            if (nextLevels != null)
            {
                nextLevels.TryGetValue(PlayerHandler.CurrentPlayer.playerID, out template);
                nextLevels.Remove(PlayerHandler.CurrentPlayer.playerID);
            }

            if (template != null)
            {
                List<string> playerPrevs = null;
                if (previousLevels == null)
                {
                    previousLevels = new Dictionary<long, List<String>>();
                }
                if (previousLevels.ContainsKey(PlayerHandler.CurrentPlayer.playerID))
                {
                    playerPrevs = previousLevels[PlayerHandler.CurrentPlayer.playerID];
                }
                else
                {
                    playerPrevs = new List<string>();
                    previousLevels[PlayerHandler.CurrentPlayer.playerID] = playerPrevs;
                }

                if (!playerPrevs.Contains(template))
                {
                    playerPrevs.Add(template);
                }
            }
        }

        /// <summary>
        /// Returns false when no stream name is configured, when the stream cannot be copied, or as
        /// soon as any level in the stream has not been passed at least once. Levels not yet in the
        /// queue are added to its end. For example, stream [X, Y] with both passed and queue [X]
        /// gives [X, Y], which is saved before the level selector restarts, and the method returns
        /// true. If nothing new is added, it returns false.
        /// </summary>
        public virtual bool QueueAssessmentLevels()
        {
            if (GameSettings.levelSelection.assessmentStreamName == null)
            {
                Debug.Log("BaseLevelSelector.queueAssessmentLevels - No assessment stream name defined");
                return false;
            }

            GameLevelStream assessmentLevels = GameLevels.Instance.CopyStream(GameSettings.levelSelection.assessmentStreamName);
            if (assessmentLevels != null)
            {
                List<string> queue = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.levelQueue, new List<string>());
                bool changed = false;
                foreach (global::QuateVia.levels.GameLevel level in assessmentLevels.streamLevels)
                {
                    if (PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName) <= 0)
                    {
                        return false;
                    }
                    if (queue.Contains(level.FullName) == false)
                    {
                        changed = true;
                        queue.Add(level.FullName);
                    }
                }

                if (changed)
                {
                    Debug.Log("Assessment levels queued");
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, queue);
                    StartLevelSelector();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the pending removal, so a canceled queued level stays at the head of the queue.
        /// </summary>
        public static void LevelCanceled()
        {
            RemoveFromLevelQueue = null;
        }

        /// <summary>
        /// Acts only for the Adaptive game. Returns true when it has opened the player creation
        /// form to ask for a content language, so the caller should stop. Otherwise it points
        /// GameLevels at a language file, for example language "xx" gives "levels/levels-xx.txt",
        /// recreates the GameLevels instance, reloads the chooser and returns false. The cast
        /// throws if the configured chooser is of another type.
        /// </summary>
        public static bool PrepareImmigrantContent(Player selectedPlayer)
        {
            if (LaunchConfig.Instance.gameID == GameID.Adaptive)
            {
                if (string.IsNullOrEmpty(selectedPlayer.ImmigrantContentLanguage))
                {
                    Debug.Log("Content language not set, asking..");
                    global::QuateVia.playerselector.BasePlayerCreationForm.AdjustImmigrantContentLanguage = true;
                    global::QuateVia.playerselector.BasePlayerCreationForm.newPlayer = selectedPlayer;
                    Game.Instance.ActivateModule(SceneName.PlayerCreationForm);
                    return true;
                }

                string contentFile = "levels/levels-" + selectedPlayer.ImmigrantContentLanguage + ".txt";
                Debug.Log("Immigrant game detected, overriding levels with " + contentFile + "..");
                global::QuateVia.levels.GameLevels.LevelsResourcePath = contentFile;
                global::QuateVia.levels.GameLevels.CreateInstance();
                // Force immigrant level list to be reloaded..
                ((EkapeliMaahanmuuttajaLevelChooser)GameSettings.levelSelection.levelChooser).ReloadLevels();
            }
            return false;
        }
    }

    /// <summary>
    /// Generic module chooser gets a list of levels and a selected level and randomizes the selected level to a concrete level.
    /// </summary>
    public class DefaultGenericModuleChooser : IGenericModuleChooser
    {
        /// <summary>
        /// Changes the level only when its module is Generic, and replaces its base settings with
        /// one entry from possibleGameModules. A supplied Random makes the pick repeatable;
        /// otherwise Unity's Random.Range is used, whose integer upper bound is exclusive, so any
        /// index can be picked.
        /// </summary>
        public virtual void ChooseGenericModule(GameLevel level, System.Random random = null)
        {
            if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                IngameModule[] ar = level.settings.moduleSettings.possibleGameModules;
                IngameModule selected;
                if (random == null)
                {
                    selected = ar[UnityEngine.Random.Range(0, ar.Length)];
                }
                else
                {
                    selected = ar[random.Next(ar.Length)];
                }
                level.settings.SetBaseSettings(selected);
            }
        }

        /// <summary>
        /// Iterates from the end so RemoveAt does not skip entries, and later levels claim modules
        /// first. Each module is kept for at most one level. For example, with [A: Math, B: Math,
        /// C: Generic{Math, Read}], C is handled first. If C takes Read, B keeps Math and A is
        /// dropped; if C takes Math, both B and A are dropped.
        /// </summary>
        public virtual void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null)
        {
            List<IngameModule> usedModules = new List<IngameModule>();
            for (int i = availableLevels.Count - 1; i >= 0; i--)
            {
                GameLevel level = availableLevels[i];
                IngameModule gameModule = level.settings.moduleSettings.gameModule;

                if (gameModule == IngameModule.Generic)
                {
                    List<IngameModule> possibles = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
                    possibles.Shuffle();

                    if (!SetRandomModule(level, possibles, ref usedModules))
                    {
                        availableLevels.RemoveAt(i);
                    }
                }
                else
                {
                    if (usedModules.Contains(gameModule))
                    {
                        availableLevels.RemoveAt(i);
                    }
                    else
                    {
                        usedModules.Add(gameModule);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the list from its end and applies the first module not yet used, recording it in
        /// usedModules. Returns false and leaves the level unchanged when every module is already
        /// used.
        /// </summary>
        public bool SetRandomModule(GameLevel level, List<IngameModule> modules, ref List<IngameModule> usedModules)
        {
            for (int i = modules.Count - 1; i >= 0; i--)
            {
                IngameModule selected = modules[i];
                if (!usedModules.Contains(selected))
                {
                    usedModules.Add(selected);
                    level.settings.SetBaseSettings(selected);
                    return true;
                }
            }
            return false;
        }
    }
}
