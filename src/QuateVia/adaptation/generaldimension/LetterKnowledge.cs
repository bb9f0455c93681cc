using System;
using System.Collections.Generic;

using QuateVia;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Player;

namespace QuateVia.adaptation.generaldimension {
    /// <summary>
    /// Static helpers over the current player's analysis data. The class cannot be instantiated.
    /// </summary>
    public class LetterKnowledge {
        // private constructor to prevent instances.
        private LetterKnowledge() {
            // Throws even from reflection, so every member must stay static.
            throw new System.InvalidOperationException("Cannot instantiate LetterKnowledge");
        }

        /// <summary>
        /// A new version of updateItemKnowledge which saves data into 
        /// protobuf.
        /// </summary>
        /// <param name="target">Trial's target item</param>
        /// <param name="distractors">Trial's distractor items</param>
        public static void addItemKnowledge(String target, string selected, List<String> distractors) {
            // Get previous knowledge of target and update manually instead.
            ProtoItemDistractorKnowledge targetKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(target);
            // Counters are changed on the fetched object and only persisted by the Set call after
            // the loop, so that call must remain last.
            targetKnowledge.timesAppearedAsTarget++;

            bool correctSelected = false;
            // The target match ignores case.
            if(target.EqualsIgnoreCase(selected)) {
                correctSelected = true;
                targetKnowledge.timesCorrectAsTarget++;
            }

            // Update target's distractor data 
            // and distractors knowledge
            for(int i = 0; i < distractors.Count; i++) {

                string distractorItem = distractors[i];
                
                // Get target's distractor data 
                // And check if its key exist already
                if(!targetKnowledge.distractorData.ContainsKey(distractorItem)) {
                    // A target and distractor pair gets its counters the first time the two appear
                    // together.
                    targetKnowledge.distractorData[distractorItem] = new ProtoDistractorData();
                }
                ProtoDistractorData distractorData = targetKnowledge.distractorData[distractorItem];

                // ProtoDistractor data contains knowledge in relation to its target.
                distractorData.timesAppearedInAllTrials++;
                
                // Get combined knowledge of distractor item as well.
                ProtoItemDistractorKnowledge distractorKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(distractorItem);
                distractorKnowledge.timesAppearedAsDistractorInAllTrials++;

                // Unlike the target check, this match is case-sensitive, and selected must be
                // non-null here.
                if(selected.Equals(distractorItem)) {
                    distractorData.timesWronglySelected++;
                    distractorKnowledge.timesWronglySelectedAsDistractor++;
                } else if(correctSelected) {
                    distractorData.timesAppearedInCorrectTrial++;
                    distractorKnowledge.timesAppearedAsDistractorInCorrectTrial++;
                }

                // Each distractor's combined counters are written back inside the loop, one per
                // list entry, so a duplicate in distractors is counted twice.
                PlayerHandler.CurrentPlayer.analysisData.SetMyItemDistractorKnowledge(distractorKnowledge);
            }

            //Save targets data.
            PlayerHandler.CurrentPlayer.analysisData.SetMyItemDistractorKnowledge(targetKnowledge);
        }

        /// <summary>
        /// Function responsible for getting items combined knowledge.
        /// </summary>
        /// <param name="items">Array of items</param>
        /// <returns></returns>
        public static Dictionary<string, ProtoKnowledgeData> getItemsKnowledge(string[] items) {

            Dictionary<string, ProtoKnowledgeData> knowledge = new Dictionary<string, ProtoKnowledgeData>();
            for(int i = 0; i < items.Length; i++) {

                string item = items[i];
                ProtoItemDistractorKnowledge analysis = PlayerHandler.CurrentPlayer.analysisData.GetCombinedItemDistractorKnowledge(item);

                // Items with no recorded data are left out, so the dictionary can hold fewer keys
                // than items, or none.
                if(!analysis.HasData())
                    continue;

                float itemKnowledge = getItemKnowledge((ProtoItemDistractorKnowledge)analysis);
                ProtoKnowledgeData knowledgeData = new ProtoKnowledgeData();
                knowledgeData.itemName = item;
                knowledgeData.knowledgePercent = itemKnowledge;
                knowledge[item] = knowledgeData;
            }
            return knowledge;
        }

        /// <summary>
        /// Returns items ordered by knowledge level.
        /// </summary>
        /// <param name="items">Items used to query analysis data.</param>
        /// <returns></returns>
        public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items) {

            List<ProtoKnowledgeData> knowledgeOrdered = new List<ProtoKnowledgeData>();
            for(int i = 0; i < items.Length; i++) {
                bool added = false;
                string item = items[i];

                ProtoItemDistractorKnowledge analysis = PlayerHandler.CurrentPlayer.analysisData.GetCombinedItemDistractorKnowledge(item);
                if(!analysis.HasData()) {
                    continue;
                }

                float itemKnowledge = getItemKnowledge((ProtoItemDistractorKnowledge)analysis);
                ProtoKnowledgeData knowledgeData = new ProtoKnowledgeData();
                knowledgeData.itemName = item;
                knowledgeData.knowledgePercent = itemKnowledge;

                // Insertion sort into ascending knowledge. The strict < places equal values after
                // earlier ones, keeping input order for ties.
                for(int j = 0; j < knowledgeOrdered.Count; j++) {
                    if(itemKnowledge < knowledgeOrdered[j].knowledgePercent) {

                        knowledgeOrdered.Insert(j, knowledgeData);
                        added = true;
                        break;
                    }
                }

                if(!added) {
                    knowledgeOrdered.Add(knowledgeData);
                }
            }

            return knowledgeOrdered;
        }

        /// <summary>
        /// Calculates item's combined knowledge level.
        /// </summary>
        /// <param name="itemData"></param>
        /// <returns>Item knowledge ranging from 0-1 </returns>
        static float getItemKnowledge(ProtoItemDistractorKnowledge itemData) {

            // Weighted mean: target accuracy counts q times, and the share of distractor
            // appearances not wrongly picked counts once. Example: 2 of 4 correct as target gives
            // 0.5*3 = 1.5, and 10 distractor appearances with 2 wrong picks give 0.8, so the
            // result is (1.5+0.8)/4 = 0.575.
            int q = 3;
            float knowledge = 0;
            if(itemData.timesAppearedAsTarget > 0) {
                knowledge = (float)itemData.timesCorrectAsTarget / (float)itemData.timesAppearedAsTarget;
                knowledge *= q;
            }
            // An item never shown as a distractor adds nothing here, so its value can reach at
            // most 3/4 = 0.75.
            if(itemData.timesAppearedAsDistractorInAllTrials > 0) {
                knowledge += (float)(itemData.timesAppearedAsDistractorInAllTrials - itemData.timesWronglySelectedAsDistractor)
                    / (float)itemData.timesAppearedAsDistractorInAllTrials;
            }

            // Dividing by q+1 keeps the result within 0 to 1 when the counters are consistent.
            knowledge /= (q + 1);
            return knowledge;
        }

        /// <summary>
        /// Returns ordered distractors by knowledge percent.
        /// NOT BY DIFFICULTY! 
        /// </summary>
        /// <param name="item">Target item whose distractors are being queried.</param>
        /// <returns></returns>
        public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item) {
            List<ProtoKnowledgeData> knowledgeOrdered = new List<ProtoKnowledgeData>();

            // Reads combined data. The distractors are those recorded for this target.
            ProtoItemDistractorKnowledge analysis = PlayerHandler.CurrentPlayer.analysisData.GetCombinedItemDistractorKnowledge(item);
            foreach(var distractorPair in analysis.distractorData) {
                bool added = false;

                string distractorItem = distractorPair.Key;
                ProtoDistractorData distractorData = distractorPair.Value;

                ProtoKnowledgeData knowledgeData = new ProtoKnowledgeData();                
                knowledgeData.itemName = distractorItem;
                knowledgeData.knowledgePercent = getDistractorKnowledge(distractorData);

                // Order Knowledge in ascending order.
                for(int i = 0; i < knowledgeOrdered.Count; i++) {
                    // Ascending order puts the least known, hardest distractors first. Ties keep
                    // dictionary enumeration order.
                    if(knowledgeData.knowledgePercent < knowledgeOrdered[i].knowledgePercent) {
                        knowledgeOrdered.Insert(i, knowledgeData);
                        added = true;
                        break;
                    }
                }

                if(!added) {
                    knowledgeOrdered.Add(knowledgeData);
                }
            }

            return knowledgeOrdered;
        }

        /// <summary>
        /// Returns the knowledge level for target's distractor. Does not calculate confusion level into account.
        /// </summary>
        /// <param name="distractorData">Distractor data</param>
        /// <returns>Knowledge level ranging from 0-1</returns>
        static float getDistractorKnowledge(ProtoDistractorData distractorData) {
            // A distractor with no appearances counts as 0, the lowest value, so it sorts as
            // hardest.
            if(distractorData.timesAppearedInAllTrials <= 0) {
                return 0;
            }
            // Example: 3 wrong picks in 12 appearances gives 1 - 0.25 = 0.75.
            return 1f - ((float)distractorData.timesWronglySelected / (float)distractorData.timesAppearedInAllTrials);
        }

        /// <summary>
        /// Queries target's most difficult distractors from analysis.
        /// </summary>
        /// <param name="item">Target item</param>
        /// <param name="numberOfDistractors">Number of distractors to be queried.</param>
        /// <returns>Item's distractors as a list from hardest to easiest. Count of the list could be +-1 of numberOfDistractors.</returns>
        public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors) {
            List<ProtoKnowledgeData> orderedItems = getKnowledgeOrderedDistractors(item);
            // Trims the easiest entries from the end. The result is never longer than
            // numberOfDistractors, is shorter when less data exists, and is empty for zero or
            // negative counts.
            while(orderedItems.Count > numberOfDistractors) {
                orderedItems.RemoveAt(orderedItems.Count - 1);
            }
            return orderedItems;
        }

        /// <summary>
        /// Queries target's easiest distractors from analysis.
        /// </summary>
        /// <param name="item">Target item</param>
        /// <param name="numberOfDistractors">Number of distractors needed</param>
        /// <returns>Item's distractors as a list from easiest to hardest. Count of the list could be +-1</returns>
        public static List<ProtoKnowledgeData> getEasyDistractors(string item, int numberOfDistractors) {
            List<ProtoKnowledgeData> orderedItems = getKnowledgeOrderedDistractors(item);
            // Reversing puts the highest knowledge first before trimming, and also reverses the
            // order of ties.
            orderedItems.Reverse();
            while(orderedItems.Count > numberOfDistractors) {
                orderedItems.RemoveAt(orderedItems.Count - 1);
            }
            return orderedItems;
        }
    }
}
