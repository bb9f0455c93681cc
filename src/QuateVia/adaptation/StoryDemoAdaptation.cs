/*
 * Plays story demo sets in order. SetContent parses the content into item groups with
 * ParseGroupedSets and prepares each item's sound, and GetNextTrialInternal takes the first group
 * off the list and returns it as a trial, returning null once none remain. Trial results are
 * ignored, and GetTrialsLeft always reports 0.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;
using QuateVia.adaptation.dimension;
using System.Collections;

namespace QuateVia.adaptation {
    public class StoryDemoAdaptation : AdaptationBase {
        private List<List<TrialItem>> groupedSets;

        public StoryDemoAdaptation()
            : base() { }

        public override Trial GetNextTrialInternal() {
            if(groupedSets.Count <= 0) {
                return null;
            }

            Trial trial = new Trial();
            IList<TrialItem> itemsOfTrial = groupedSets[0];
            // Because each set is removed when fetched, it is shown only once, whatever the
            // result.
            groupedSets.RemoveAt(0);

            trial.AddItems(itemsOfTrial);
            return trial;
        }

        public override void SetContent(IList<string> content) {
            this.groupedSets = ParseGroupedSets(content);

            foreach(var itemSet in groupedSets) {
                foreach(var item in itemSet) {
                    item.InitItemSound(true);

                    if(item.RichText == "--") {
                        // make story demo model items non-clickable
                        item.itemType = ItemType.MODEL;
                    }
                }
            }
        }

        public override void SetupAdaptation() {

        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return 0;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
        }
    }
}
