/*
 * Builds test trials from seeded random six-letter words: one target item first, then five
 * non-target items, each passing its word as both of its first two constructor arguments.
 */
using QuateVia.adaptation;
using System;
using System.Text;

namespace QuateVia.UnitTest
{
    public class FakeLevelHelper
    {
        private const string _chars = "abcdefghijklmnopqrstuvwxyzåäö";
        private Random random;

        /// <summary>
        /// Equal seeds give equal sequences of names, so tests repeat exactly across runs.
        /// </summary>
        public FakeLevelHelper(int seed = 0) {
            this.random = new Random(seed);
        }

        /// <summary>
        /// Generate a Trial with random contents.
        /// </summary>
        public Trial CreateFakeTrial()
        {
            var trial = new Trial();
            trial.ItemCase = ItemCase.Item;
            trial.contentType = ContentType.Words;
            string item = GetRandomItemName();
            var trialItem = new TrialItem(item, item, null);
            trialItem.isTarget = true;
            trial.AddItem(trialItem);
            for (int i=0; i < 5; i++) {
                item = GetRandomItemName();
                trial.AddItem(new TrialItem(item, item, null));
            }
            return trial;
        }

        private string GetRandomItemName()
        {
            var texStrBuiler = new StringBuilder();
            for (int i = 0; i < 6; i++) {
                // Next's upper bound is exclusive, so indices span 0 to 28 and every letter,
                // including å, ä and ö, can appear.
                texStrBuiler.Append(_chars[random.Next(0, _chars.Length)]);
            }
            return texStrBuiler.ToString();
        }
    }
}
