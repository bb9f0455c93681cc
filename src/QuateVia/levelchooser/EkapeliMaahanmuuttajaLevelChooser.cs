/*
 * Chooses levels from a copy of one main stream, taking the first level that is active, allowed
 * and not yet passed, and on every third attempt adds the first level of a story stream. The first
 * call to FindNextPlayLevels switches the level resource path, rebuilds the GameLevels instance
 * and copies the main stream; ReloadLevels can refresh that copy later. A restriction list
 * bypasses the stream and returns deep copies of the named levels.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelchooser
{
    public class EkapeliMaahanmuuttajaLevelChooser : DefaultLevelChooser
    {
        String mainStreamName;
        String storyStreamName;

        private GameLevelStream levelStream;

        public EkapeliMaahanmuuttajaLevelChooser(String mainStreamName, String storyStreamName)
        {
            this.mainStreamName = mainStreamName;
            this.storyStreamName = storyStreamName;
        }

        public void ReloadLevels()
        {
            this.levelStream = GameLevels.Instance.CopyStream(mainStreamName);
        }

        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            if (levelStream == null)
            {
                GameLevels.LevelsResourcePath = "levels/levels-ru.txt";
                GameLevels.CreateInstance();
                ReloadLevels();
            }
            
            List<GameLevel> levelsFromStream = new List<GameLevel>();
            if (restrictToLevels != null)
            {
                foreach (string levelName in restrictToLevels)
                {
                    // Names are taken in order until preferredCount is reached, and names GetLevel
                    // does not find are skipped.
                    if (levelsFromStream.Count >= preferredCount)
                        break;
                    GameLevel gameLevel = GameLevels.Instance.GetLevel(levelName);
                    if (gameLevel != null)
                    {
                        levelsFromStream.Add(gameLevel.DeepCopy());
                    }
                }
                return levelsFromStream;
            }
            
            GameLevel nextLevel = GetNextPlayLevel(GameLevels.Instance);
            if (nextLevel == null) return null;

            GameLevel plusLevel = null;
            int timesTried = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels();
            // Attempts 2, 5, 8 and so on add a story level. The predicate accepts anything, so it
            // is the story stream's first level, and preferredCount shrinks by one to make room
            // for it.
            if (timesTried % 3 == 2)
            {
                GameLevelStream storyLevelStream = GameLevels.Instance.CopyStream(storyStreamName);
                plusLevel = GameLevels.Instance.GetFirstApplicableLevelFromStream(storyLevelStream,delegate(GameLevel level) 
                {
                    return true;
                });
                if (plusLevel != null)
                {
                    preferredCount--;
                }
            }

            if (nextLevel.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
            {
                // Generic levels get one deep copy per slot so each can receive its own module.
                // For example, preferredCount 3 with a story level gives 2 copies plus the story
                // level. The story level is appended after module choice, so it is never passed to
                // the chooser.
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; i++)
                    {
                        // For generic module levels we need copies of the original
                        levelsFromStream.Add(nextLevel.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(levelsFromStream);
                    if (plusLevel != null)
                    {
                        levelsFromStream.Add(plusLevel);
                    }
                    return levelsFromStream;
                }
                else
                {
                    genericModuleChooser.ChooseGenericModule(nextLevel);
                }

            }
            // Every level has to been in a list 
            levelsFromStream.Add(nextLevel);
            if (plusLevel != null)
            {
                levelsFromStream.Add(plusLevel);
            }
            return levelsFromStream;
        }

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // Same rules as the base version but limited to the main stream copy. Inactive levels,
            // levels rejected by IsLevelAllowed's prefix and dimension checks, and passed levels
            // are skipped. The match is returned as a deep copy.
            GameLevel level = levels.GetFirstApplicableLevelFromStream(levelStream,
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
            {
                if (Game.IsDebugBuild)
                    Debug.Log(" - Selected level " + level.FullName);

                return level.DeepCopy();
            }
            else
                return null;
        }
    }
}
