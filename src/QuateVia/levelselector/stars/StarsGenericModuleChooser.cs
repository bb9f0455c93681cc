using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;

namespace QuateVia.levelselector.stars
{
    /**
     * Chooses the game modules of generic levels in a stream of Stars LS. Every level is kept (the stream shows
     * all its levels), and with the same random (seeded by the stream) the same modules are chosen every time.
     * Consecutive levels get different modules when the level allows another one.
     */
    public class StarsGenericModuleChooser : DefaultGenericModuleChooser
    {
        public override void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null)
        {
            // Generic stands for no previous module, so the first level may pick any.
            IngameModule previousModule = IngameModule.Generic;
            for (int i = 0; i < availableLevels.Count; ++i)
            {
                GameLevel level = availableLevels[i];
                if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
                {
                    List<IngameModule> possibles = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
                    // Excluded only while another choice remains, so a single-module level repeats
                    // if it must.
                    if (possibles.Count > 1)
                        possibles.Remove(previousModule);

                    // The seeded random gives the same picks on every visit; without one Unity's
                    // global random is used.
                    int index = random == null ? UnityEngine.Random.Range(0, possibles.Count) : random.Next(possibles.Count);
                    level.settings.SetBaseSettings(possibles[index]);
                }
                // Also updated after fixed levels, so a generic level avoids a fixed predecessor's
                // module.
                previousModule = level.settings.moduleSettings.gameModule;
            }
        }
    }
}
