/*
 * Turns trial outcomes into item and distractor knowledge scores, keeping all state in the current
 * player's AnalysisData. addItemKnowledge records one trial: it updates the target's counts and,
 * for each distractor, both the target's per-distractor counts and the distractor's own counts,
 * then stores each record back. The query methods read case-merged data through
 * GetCombinedItemDistractorKnowledge, score it, and use ShouldInsert to build lists ordered from
 * the lowest score to the highest. The hard and easy distractor lists are the two ends of that
 * order.
 */
using System;
using QuateVia.Protobuf.Analysis;
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.Analysis {
	public class LetterKnowledge {
		/// <summary>
		/// The constructor throws, so the class is used only through its static members.
		/// </summary>
		private LetterKnowledge() {
			throw new NotImplementedException("Cannot instantiate LetterKnowledge");
		}

		#region knowledge query
	public static ProtoItemDistractorKnowledge GetItemKnowledge(String target) {
			return PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(target);
		}

		/// <summary>
		/// Example: target "a", selected "b", distractors ["b","c"]. The target's appeared count
		/// becomes 1 and its correct count stays 0. For "b", the per-distractor appeared and
		/// wrongly-selected counts both become 1, as do b's own appeared-as-distractor and
		/// wrongly-selected counts. For "c", only the appeared counts rise, because correct-trial
		/// counts rise only when the selection matched the target.
		/// </summary>
		public static void addItemKnowledge(String target, String selected, List<String> distractors) {
			ProtoItemDistractorKnowledge itemData = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(target);
			itemData.timesAppearedAsTarget++;
			
			bool isCorrect = false;
			if(target.EqualsIgnoreCase(selected)) {
				isCorrect = true;
				itemData.timesCorrectAsTarget++;
			}
			
			
			// A distractor listed twice is counted twice. Names are compared case-insensitively
			// but stored under their exact spelling.
			foreach(String distractor in distractors) {
				//--------------------------
				// My data as distractor
				if(!itemData.distractorData.ContainsKey(distractor)) {
					itemData.distractorData[distractor] = new ProtoDistractorData();
				}
				ProtoDistractorData distractorData = itemData.distractorData[distractor];
				distractorData.timesAppearedInAllTrials++;
				
				//--------------------------
				// My data as item
				ProtoItemDistractorKnowledge distractorItemData = PlayerHandler.CurrentPlayer.analysisData.GetMyItemDistractorKnowledge(distractor);
				distractorItemData.timesAppearedAsDistractorInAllTrials++;
				
				if(selected.EqualsIgnoreCase(distractor)) {
					distractorData.timesWronglySelected++;
					distractorItemData.timesWronglySelectedAsDistractor++;
				} else {
					if(isCorrect) {
						distractorData.timesAppearedInCorrectTrial++;
						distractorItemData.timesAppearedAsDistractorInCorrectTrial++;
					}
				}
				
				// Each distractor record is stored back inside the loop because it may be a new,
				// unstored object.
				PlayerHandler.CurrentPlayer.analysisData.SetMyItemDistractorKnowledge(distractorItemData);
				
			}
			
			PlayerHandler.CurrentPlayer.analysisData.SetMyItemDistractorKnowledge(itemData);
		}
		#endregion

		public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items) {
			List<ProtoKnowledgeData> orderedItems = new List<ProtoKnowledgeData>();
			
			foreach(string item in items) {
				//----------------------------------
				// Check if this exists anywhere
				ProtoItemDistractorKnowledge itemData = PlayerHandler.CurrentPlayer.analysisData.GetCombinedItemDistractorKnowledge(item);
				// Items with no recorded data are skipped, so the result can be shorter than
				// items.
				if(!itemData.HasData()) {
					continue;
				}
				
				//----------------------------------
				// Calculate knowledge
				float knowledge = GetItemKnowledge(itemData);
				
				//----------------------------------
				// Insert into list
				ProtoKnowledgeData knowledgeData = new ProtoKnowledgeData();
				knowledgeData.itemName = item;
				knowledgeData.knowledgePercent = knowledge;
				// ShouldInsert places the entry before the first strictly higher score. Otherwise
				// it is appended, so the list stays ascending and equal scores keep their input
				// order.
				if (ShouldInsert (knowledgeData, orderedItems))
					continue;
				orderedItems.Add(knowledgeData);
			}
			
			return orderedItems;
		}

		/// <summary>
		/// Returns true only after it has already inserted the entry, which tells the caller not to
		/// append it again.
		/// </summary>
		static bool ShouldInsert(ProtoKnowledgeData knowledge, List<ProtoKnowledgeData> orderedItems)
		{
			for(int i=0; i<orderedItems.Count; i++) {
				if(knowledge.knowledgePercent < orderedItems[i].knowledgePercent) {
					orderedItems.Insert(i, knowledge);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Weighted mean with target accuracy weighted 3 and distractor avoidance weighted 1,
		/// divided by 4. Example: 2 correct of 4 as target gives 1.5; appearing 10 times as a
		/// distractor with 2 wrong picks gives 0.8; the score is (1.5+0.8)/4 = 0.575. A missing
		/// part counts as 0 and the divisor stays 4.
		/// </summary>
		static float GetItemKnowledge(ProtoItemDistractorKnowledge itemData) {
			int timesAppearedMultiplyer = 3;
			float knowledge = 0;
			if(itemData.timesAppearedAsTarget > 0) {
				knowledge = (float)itemData.timesCorrectAsTarget / (float)itemData.timesAppearedAsTarget;
				knowledge *= timesAppearedMultiplyer;
			}
			if(itemData.timesAppearedAsDistractorInAllTrials > 0) {
				knowledge += (float)(itemData.timesAppearedAsDistractorInAllTrials - itemData.timesWronglySelectedAsDistractor) / (float)itemData.timesAppearedAsDistractorInAllTrials;
			}
			knowledge /= (timesAppearedMultiplyer + 1);
			return knowledge;
		}

		/// <summary>
		/// Lists the item's case-merged distractors from lowest to highest avoidance score, so the
		/// ones most often wrongly picked come first.
		/// </summary>
		public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item) {
			List<ProtoKnowledgeData> orderedDistractors = new List<ProtoKnowledgeData>();
			
			ProtoItemDistractorKnowledge itemData = PlayerHandler.CurrentPlayer.analysisData.GetCombinedItemDistractorKnowledge(item);
			
			foreach(KeyValuePair<string, ProtoDistractorData> kvp in itemData.distractorData) {
				
				string distractorName = kvp.Key;
				ProtoDistractorData knowledgeData = kvp.Value;
				
				ProtoKnowledgeData newKnowledgeData = new ProtoKnowledgeData();
				newKnowledgeData.itemName = distractorName;
				newKnowledgeData.knowledgePercent = getDistractorKnowledge(knowledgeData);
				if (ShouldInsert (newKnowledgeData, orderedDistractors))
					continue;
				orderedDistractors.Add(newKnowledgeData);
			}
			
			return orderedDistractors;
		}

		static float getDistractorKnowledge(ProtoDistractorData distractorData) {
			// Example: 5 appearances with 1 wrong pick gives 0.8. A distractor that never appeared
			// gets 0 and ranks with the hardest.
			if(distractorData.timesAppearedInAllTrials > 0) {
				return 1 - ((float)distractorData.timesWronglySelected / (float)distractorData.timesAppearedInAllTrials);
			}
			return 0;
		}

		public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors) {
			List<ProtoKnowledgeData> distractors = getKnowledgeOrderedDistractors(item);
			// Keeps the first numberOfDistractors entries of the ascending list, which are the
			// lowest scores; 0 gives an empty list.
			while(distractors.Count > numberOfDistractors) {
				distractors.RemoveAt(distractors.Count - 1);
			}
			return distractors;
		}

		public static List<ProtoKnowledgeData> getEasyDistractors(string item, int numberOfDistractors) {
			List<ProtoKnowledgeData> distractors = getKnowledgeOrderedDistractors(item);
			// Reversing puts the highest scores first, and ties come out in reverse order.
			distractors.Reverse();
			while(distractors.Count > numberOfDistractors) {
				distractors.RemoveAt(distractors.Count - 1);
			}
			return distractors;
		}
	}
}
