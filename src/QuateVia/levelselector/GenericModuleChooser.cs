/*
 * Contract for choosing generic modules, either for a list of available levels or for one level
 * with an optional Random.
 */
using QuateVia.levels;
using System;
using System.Collections.Generic;

namespace QuateVia.levelselector {
    public interface GenericModuleChooser {
        void ChooseGenericModules(List<GameLevel> availableLevels);
        void ChooseGenericModule(GameLevel level, Random random=null);
    }
}
