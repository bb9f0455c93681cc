using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.game;
using QuateVia.stringutils;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.ingame;

/// <summary>
/// Handles level selection from default levels
/// </summary>
namespace QuateVia.levelchooser
{
    public class DefaultLevelChooser : LevelChooser
    {
        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount,
            IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            if (restrictToLevels != null)
            {
                throw new NotImplementedException("restrictToLevels not implemented");
            }

            List<GameLevel> levelsFromStream = new List<GameLevel>();
            if (!String.IsNullOrEmpty(GameSettings.levelSelection.levelStreamName))
            {
                levelsFromStream = GetRandomLevelsFromStream(GameLevels.Instance,
                    GameSettings.levelSelection.levelStreamName, preferredCount);
                if (levelsFromStream != null && levelsFromStream.Count > 0)
                {
                    genericModuleChooser.ChooseGenericModules(levelsFromStream);
                    return levelsFromStream;
                }
            }

            GameLevel gameLevel = GetNextPlayLevel(GameLevels.Instance);
            if (gameLevel == null) return null;

            if (gameLevel.settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; i++)
                    {
                        // For generic module levels we need copies of the original
                        levelsFromStream.Add(gameLevel.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(levelsFromStream);
                    return levelsFromStream;
                }
                else
                {
                    genericModuleChooser.ChooseGenericModule(gameLevel);
                }
            }

            // Every level has to been in a list 
            levelsFromStream.Add(gameLevel);

            return levelsFromStream;
        }

        protected virtual GameLevel GetNextPlayLevel(GameLevels levels)
        {
            GameLevel level = levels.GetFirstApplicableLevel(
                delegate(GameLevel unit) 
                {
                    if (unit.settings.inactive) return false;

                    bool isAllowed = IsLevelAllowed(unit.FullName);
                    if (!isAllowed) return false;
    
                    bool isPassed = PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit);
                    return !isPassed;
                });

            // For every level we need a copy of the original
            if (level != null)
                return level.DeepCopy();
            else
                return null;
        }

        protected List<GameLevel> GetRandomLevelsFromStream(GameLevels gameLevels, string levelStreamName, int preferredCount)
        {
            GameLevelStream waitingForPlay = gameLevels.CopyStream(levelStreamName);
            waitingForPlay.streamLevels.Shuffle();

            List<GameLevel> levelsFromStream = new List<GameLevel>(preferredCount);

            // Take first X from them
            for (int i = 0; i < preferredCount && i < waitingForPlay.streamLevels.Count; i++)
            {
                var gameLevel = waitingForPlay.streamLevels[i];
                levelsFromStream.Add(gameLevel);
            }

            // For generic module levels we need copies of the original
            if (preferredCount > 1 && levelsFromStream.Count == 1 && 
                levelsFromStream[0].settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                GameLevel gameLevel = levelsFromStream[0];
                for (int i = 1; i < preferredCount; i++)
                {
                    // For generic module levels we need copies of the original
                    GameLevel extra = gameLevel.DeepCopy();
                    levelsFromStream.Add(extra);
                }
            }

            return levelsFromStream;
        }

        protected bool IsLevelAllowed(string levelName)
        {
            List<string> disallowedLevels = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.disallowedLevels);
            if (disallowedLevels != null && disallowedLevels.Count > 0)
            {
                foreach (string prefix in disallowedLevels)
                {
                    if (levelName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        #if (UNITY_EDITOR || DEBUG)
                        UnityEngine.Debug.Log(prefix + " not allowed. Skipping " + levelName + ".");
                        #endif
                        return false;
                    }
                }
            }

            GameLevel level = GameLevels.Instance.GetLevel(levelName);

            if (!level.moduleSettings.HasModuleParams)
                return true;
            
            try
            {
                string dimensionLimits = level.moduleSettings.GetModuleParam<string>(BaseTrialGame.BaseModuleParams.DimensionLimit, null);
                if (dimensionLimits != null)
                {
                    string[] limits = dimensionLimits.Split(',');
                    foreach (string limit in limits)
                    {
                        string[] parts = limit.Split('|');
                        ContentType cType = (ContentType) Enum.Parse(typeof(ContentType), parts[0]);
                        int requiredPercentage = StringParser.GetInt(parts[1]);
                        var adaptationStates = PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
                        if (adaptationStates == null || adaptationStates.Count == 0)
                        {
                            return false;
                        }

                        var lastState = adaptationStates[adaptationStates.Count - 1];
                        int dim = lastState.dimensions[(int) cType];
                        if (dim < requiredPercentage)
                        {
                            #if (UNITY_EDITOR || DEBUG)
                            UnityEngine.Debug.Log(" - level " + levelName + " disallowed, dimension " + cType +
                                      " known percentage " + dim + " < " + requiredPercentage);
                            #endif
                            return false;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }

            return true;
        }
    }
}
