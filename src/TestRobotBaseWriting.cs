/*
 * Automated player for the writing game. Each pass tries a random clickable first. If none is
 * found, it refreshes a cache of the active trial's objects and their correct order. It then fills
 * the free answer slots, choosing the correct piece with probability performanceChance and
 * otherwise a random wrong one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.adaptation;

public class TestRobotBaseWriting : TestRobot
{

    public BaseWritingGame WritingGameModule
    {
        get { return _module as BaseWritingGame; }
    }

	private Trial currentTrial;
	private List<TrialItem> currentTrialCorrectItemOrder = new List<TrialItem>();
	private List<WordFormingItem> currentTrialObjects = new List<WordFormingItem>();

	/// <summary>
	/// Rebuilds when the active trial changed or nothing is cached. Every active object is cached,
	/// but only non-distractors are ordered against the first target's RichText. The order is null
	/// if they cannot spell it.
	/// </summary>
	private void CacheTrialItems() {
		if (WritingGameModule.activeTrial != currentTrial || currentTrialObjects.Count == 0) {
			currentTrial = WritingGameModule.activeTrial;
			currentTrialCorrectItemOrder.Clear();
			currentTrialObjects.Clear();
			if (currentTrial != null) {
				List<TrialItem> nonDistractors = new List<TrialItem>();
				for(int i = 0; i < WritingGameModule.trialItemFactory.activeTrialObjects.Count; i++)
				{
					BaseTrialObject trialObj = WritingGameModule.trialItemFactory.activeTrialObjects[i];
					if (trialObj.Item.itemType != ItemType.DISTRACTOR) {
						nonDistractors.Add(trialObj.Item);
					}
					currentTrialObjects.Add(trialObj as WordFormingItem);
				}
				currentTrialCorrectItemOrder = WordFormifyTool.SortCorrectItemOrder(currentTrial.firstTarget.RichText, nonDistractors);
			}
		}
	}
	
    protected override IEnumerator TryToFindTargetAnswer()
    {
		while(true)
        {
            if (trialBehaviour != null)
            {
                bool foundClickable = false;
                foundClickable = ClickRandomClickable();

                if (!foundClickable) {
					CacheTrialItems();
					if (currentTrial != null) {
						// Objects already placed in the answer leave the pool so they are not
						// picked again.
						List<WordFormingItem> availableTrialObjects = new List<WordFormingItem>(currentTrialObjects);
						for(int i = 0; i < WritingGameModule.answer.Count; i++) {
							if (WritingGameModule.answer[i] != null) {
								for(int j = 0; j < availableTrialObjects.Count; j++) {
									if (WritingGameModule.answer[i] == availableTrialObjects[j]) {
										availableTrialObjects.RemoveAt(j);
									}
								}
							}
						}
						// A slot is filled only when it is the index GetFreeAnswerSlot returns, so
						// slots fill in order. The order list is indexed by slot: slot 2 expects
						// the third piece.
						for(int i = 0; i < WritingGameModule.answerSlots.Count; i++) {
							int nextSlotIndex = WritingGameModule.GetFreeAnswerSlot();
							if (nextSlotIndex == i) {
								WordFormingItem nextObject = null;
								// With performanceChance 0.8, about 80% of placements aim for the
								// correct piece. If that piece is not in the pool, the robot falls
								// back to a wrong one.
								bool answerCorrect = UnityEngine.Random.Range(0f, 1f) < performanceChance;
								
								// Try to find correct answer
								if (answerCorrect) {
									for(int j = 0; j < availableTrialObjects.Count; j++) {
										if (availableTrialObjects[j].Item.RichText == currentTrialCorrectItemOrder[i].RichText) {
											nextObject = availableTrialObjects[j];
											availableTrialObjects.RemoveAt(j);
											break;
										}
									}
									if (nextObject == null) {
										// We don't have the correct answer available, fallback to wrong.
										answerCorrect = false;
									}
								}
								if (!answerCorrect) {
									// Find the wrong answer
									List<WordFormingItem> wrongObjects = new List<WordFormingItem>();
									// Wrong means any pool object whose text differs from the
									// expected piece. If none differs, this slot gets nothing.
									for(int j = 0; j < availableTrialObjects.Count; j++) {
										if (availableTrialObjects[j].Item.RichText != currentTrialCorrectItemOrder[i].RichText) {
											wrongObjects.Add(availableTrialObjects[j]);
										}
									}
									if (wrongObjects.Count > 0) {
										nextObject = wrongObjects[RandRange.RandInt(0, wrongObjects.Count)];
										availableTrialObjects.Remove(nextObject);
									}
								}
								
								
	
	                            // Placement also needs interaction allowed and a clickable object.
	                            if (WritingGameModule.AllowInteraction && nextObject != null && nextObject.gameObject.IsClickable())
	                            {
	                                WritingGameModule.MoveToAnswerSlot(nextObject, i, true, true);
	                            }
							}
						}
					}
                }
            }
            // Pauses a random 0 to 0.5 seconds between passes.
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
        }
    }
}
