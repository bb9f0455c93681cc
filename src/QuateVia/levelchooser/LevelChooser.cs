/*
 * Contract for picking the next levels to play, given a preferred count, a module chooser and an
 * optional list that restricts which levels are considered.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;

namespace QuateVia.levelchooser
{
    public interface LevelChooser
    {
        List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels = null);
    }
}
