/*
 * Contract for choosing modules for generic levels, either for one level or for a whole list, with
 * an optional random source that defaults to null.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelselector
{
	public interface IGenericModuleChooser
	{
		void ChooseGenericModules(List<GameLevel> availableLevels, Random random = null);
		void ChooseGenericModule(GameLevel level, Random random = null);
	}
}
