/*
 * A PhonologyTest variant whose only change is its test level, which has four stimulus items per
 * group instead of three; all trial logic is inherited.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
    public class PhonologyTestLarge : PhonologyTest
    {
        /// <summary>
        /// Each group holds "group:", a "model" item that GenerateTrial removes, and four letter
        /// items with exactly one marked as the target; the target is third in the first group and
        /// second in the second.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("PhonologyTestLarge");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("k sound=\"k\" target=\"true\"\n");
            level.contentRawData.Add("n sound=\"n\"");

            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("a sound=\"a\"");
            level.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
            level.contentRawData.Add("a sound=\"a\"");
            level.contentRawData.Add("a sound=\"a\"");

            ApplyFeedbackTestSettings(level);
            return level;
        }
    }
}
