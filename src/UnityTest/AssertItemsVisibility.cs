/*
 * Checks every frame which trial items are visible against what the trial state and the
 * wrong-answer feedback require. An item counts as visible when its TextMeshPro text renders and
 * has alpha above zero. A snapshot of the visible items is taken at each selection, so after a
 * wrong answer the current view can be compared with it. Two flags track that an EndShowCorrect
 * ending shows only the targets at some point before the trial leaves the Ending state. Every
 * state that falls through the switch must also show no more items than the trial holds.
 */
namespace UnityTest
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using QuateVia.adaptation;
    using QuateVia.ingame;

    using TMPro;

    public class AssertItemsVisibility : AssertTestTrialItem
    {
        /// <summary>
        /// Refreshed on each IsValid poll.
        /// </summary>
        List<BaseTrialObject> visibleTrialObjects;
        /// <summary>
        /// Snapshot taken when an item is selected; it is read only after a selection, by which
        /// time it has been filled.
        /// </summary>
        List<BaseTrialObject> visibleTrialObjectsDuringSelection;

        /// <summary>
        /// Set while an EndShowCorrect ending runs, then checked and cleared once the state leaves
        /// Ending.
        /// </summary>
        bool expectingOnlyTargets = false;
        /// <summary>
        /// Set when a poll during that ending's animation sees only targets.
        /// </summary>
        bool onlyTargetsWereVisible = false;

        #region Validity
        public override bool IsValid
        {
            get
            {
                // With no trial behaviour yet, there is nothing to check.
                if(Module.trialBehaviour != null)
                {
                    var state = Module.trialBehaviour.trialState;
                    return TestVisible(state);
                }
                return true;
            }
        }

        protected override void OnTrialItemSelected(TrialItem item, bool correct)
        {
            base.OnTrialItemSelected(item, correct);

            // Taken after the base call has recorded lastSelectedObject, capturing what was
            // visible at the moment of the selection.
            GetVisibleItems(ref visibleTrialObjectsDuringSelection);
        }

        /// <summary>
        /// UGUI text is looked up before world-space text, and the first one found decides. Without
        /// either, the item reports not visible with alpha 0.
        /// </summary>
        static bool GetTextAlpha(BaseTrialObject trialObject, out float alpha)
        {
            alpha = 0;
            var mtext = trialObject.GetComponentInChildren<TextMeshProUGUI>();
            if(mtext != null)
            {
                alpha = mtext.color.a;
				// isVisible is true while any camera renders this renderer.
				return mtext.renderer.isVisible;
            }

            var mtext3 = trialObject.GetComponentInChildren<TextMeshPro>();
            if(mtext3 != null)
            {
                alpha = mtext3.color.a;
				return mtext3.renderer.isVisible;
            }

            return false;
        }

        void GetVisibleItems(ref List<BaseTrialObject> result)
        {
            // The list is created on first use and reused afterwards, which is why it is passed by
            // ref.
            if (result == null)
                result = new List<BaseTrialObject>();
            else
                result.Clear();
            
            foreach (BaseTrialObject trialObject in Module.trialItemFactory.activeTrialObjects)
            {
                bool visible = false;
                float mtextAlpha = 0f;

                // The text must both render and have alpha above zero, so a fully faded text that
                // still renders does not count.
                if(GetTextAlpha(trialObject, out mtextAlpha) && mtextAlpha > 0f)
                {
                    visible = true;
                }

                if(visible == true)
                    result.Add(trialObject);
            }
        }

        /// <summary>
        /// Counts targets among the spawned objects; GetTargetCount counts targets in the trial
        /// data, which may differ.
        /// </summary>
        int GetActiveTargetCount()
        {
            int count = 0;
            foreach (var obj in Module.trialItemFactory.activeTrialObjects)
            {
                if (obj.Item.isTarget)
                    count++;
            }
            return count;
        }

        int GetTargetCount()
        {
            int count = 0;
            foreach(var item in Module.activeTrial.Items)
            {
                if (item.isTarget)
                    count++;
            }
            return count;
        }

        bool TestVisible(BaseTrialBehaviour.TrialState state)
        {
            // Each poll refreshes visibleTrialObjects before any branch reads it.
            GetVisibleItems(ref visibleTrialObjects);

            // Runs before the switch, so it fires on the first poll after Ending, whatever the new
            // state is. For example, if an EndShowCorrect ending armed expectingOnlyTargets but no
            // animation frame showed only targets, the first Ready poll fails here.
            if(state != BaseTrialBehaviour.TrialState.Ending && expectingOnlyTargets)
            {
                if(onlyTargetsWereVisible)
                {
                    // Both flags are reset so the next EndShowCorrect ending starts fresh.
                    onlyTargetsWereVisible = false;
                    expectingOnlyTargets = false;
                }
                else
                {
                    Debug.LogWarning("ShowCorrect feedback was set, but a situation where only the targets were visible didn't occure.");
                    return false;
                }
            }

            switch (state)
            {
                // Starting only goes through the final upper-bound check.
                case BaseTrialBehaviour.TrialState.Starting:
                    break;

                case BaseTrialBehaviour.TrialState.Active:
                    if(lastSelectedObject == null)
                    {
                        // Before any selection, every spawned item must be visible, and at least
                        // one must exist.
                        if(Module.trialItemFactory.activeTrialObjects.Count > 0 && visibleTrialObjects.Count == Module.trialItemFactory.activeTrialObjects.Count)
                            return true;
                        Debug.LogWarning("Active, not selected - Expected " + Module.trialItemFactory.activeTrialObjects.Count + " items, got " + visibleTrialObjects.Count);
                        return false;
                    }
                    else
                    {
                        // A result other than Wrong in Active reaches only the final upper-bound
                        // check.
                        if(Module.trialResult == TrialResult.Wrong)
                        {
                            // Under EndShowCorrect, a wrong answer must not leave the trial
                            // Active.
                            if(Module.trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
                            {
                                Debug.LogWarning("Trial is not supposed to be active after wrong answer and when the feedback is ShowCorrect.");
                                return false;
                            }
                            else if(Module.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
                            {
                                // For example, with 2 spawned targets, 2 or more visible items
                                // pass this count test.
                                int targetCount = GetActiveTargetCount();
                                if(visibleTrialObjects.Count >= targetCount)
                                {
                                    // If the latest selection was a target, the snapshot taken at
                                    // that selection must contain only targets; any distractor in
                                    // it fails without a log message.
                                    if(isLastSelectedObjectTarget)
                                    {
                                        foreach(var obj in visibleTrialObjectsDuringSelection)
                                        {
                                            if(!obj.Item.isTarget)
                                                return false;
                                        }
                                    }
                                    return true;
                                }
                                else
                                {
                                    Debug.LogWarning("Active, showing correct - Expected min. " + targetCount + " visible items, got " + visibleTrialObjects.Count);
                                    return false;
                                }
                            }
                            else
                            {
                                // Other wrong feedback allows the selected item to disappear: with
                                // 4 visible at selection, 3 or 4 visible now pass.
                                if(visibleTrialObjects.Count == visibleTrialObjectsDuringSelection.Count-1 || visibleTrialObjects.Count == visibleTrialObjectsDuringSelection.Count)
                                {
                                    return true;
                                }
                                else
                                {
                                    Debug.LogWarning(string.Format("Active - Expected [{0},{1}] visible items, got {2}", visibleTrialObjectsDuringSelection.Count-1, visibleTrialObjectsDuringSelection.Count, visibleTrialObjects.Count));
                                    return false;
                                }
                            }
                        }
                    }
                break;

                case BaseTrialBehaviour.TrialState.Ending:
                    // Only wrong results are checked here; other results fall through to the final
                    // upper-bound check.
                    if(Module.trialResult == TrialResult.Wrong)
                    {
                        if(Module.trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
                        {
                            // Arms the check that runs on the first poll after Ending.
                            expectingOnlyTargets = true;

                            if(Module.levelAnimPlaying == false && !Module.trialBehaviour.trialAnimPlaying) // the correct answer is shown while the trial animates
                            {
                                // Once no animation is playing, every item must be hidden.
                                if(visibleTrialObjects.Count == 0)
                                {
                                    return true;
                                }
                                else
                                {
                                    Debug.LogWarning("Expected zero items after cinematics in ending state.");
                                    return false;
                                }
                            }
                            else
                            {
                                // While animating, a single poll with only targets visible is
                                // enough. The flag then stays set until the state leaves Ending,
                                // and these polls always pass.
                                if(!onlyTargetsWereVisible && visibleTrialObjects.Count > 0)
                                {
                                    bool targetsOnly = true;
                                    foreach(var obj in visibleTrialObjects)
                                    {
                                        if(!obj.Item.isTarget)
                                        {
                                            targetsOnly = false;
                                            break;
                                        }
                                    }
                                    if(targetsOnly)
                                    onlyTargetsWereVisible = true;
                                }
                                return true;
                            }
                        }
                        else if(Module.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
                        {
                            // Uses the trial's own target count, not the spawned count.
                            int targetCount = GetTargetCount();
                            if(visibleTrialObjects.Count <= targetCount)
                            {
                                bool failed = true;
                                // The flag keeps its true value, which here means pass, unless a
                                // visible distractor that is not fading turns up.
                                foreach(var obj in visibleTrialObjects)
                                {
                                    if(!obj.Item.isTarget)
                                    {
                                        float alpha = 1.0f;
                                        // Distractors still fading, with alpha below 1, are logged
                                        // but tolerated. A distractor whose text no longer renders
                                        // reads false here and counts against the check.
                                        if(GetTextAlpha(obj, out alpha) && alpha < 1.0f)
                                        {
                                            Debug.LogWarning("Fading distractor found after force correct: " + obj.Item + ", alpha: " + alpha);
                                            continue;
                                        }
                                        failed = false;
                                        break;
                                    }
                                }
                                if(failed == true)
                                    return true;
                                else
                                    Debug.LogWarning("Unexpected distractor(s) found after force correct");
                            }
                            else
                            {
                                Debug.LogWarning("Ending, showing correct - Expected only targets, max. " + targetCount + " items, got " + visibleTrialObjects.Count);
                            }
                            // Reached after either warning.
                            return false;
                        }                            
                    }
                    break;

                default:
                    // Any other state, such as Ready or Finished, requires no visible and no
                    // spawned items.
                    if(visibleTrialObjects.Count == 0 && Module.trialItemFactory.activeTrialObjects.Count == 0)
                    {
                        return true;
                    }
                    else
                    {
                        // Pauses the editor before logging the counts.
                        Debug.Break();
                        Debug.LogWarning(
                            string.Format("{0}{1}{3} - Expected 0 items, got {2}. Active items count : {4}",
                                Module.trialBehaviour.trialState,
                                Module.trialBehaviour.feedback.HasWrongTrialFeedback ? ", showing correct" : string.Empty,
                                visibleTrialObjects.Count,
                                Module.levelAnimPlaying ? ", cinematics" : string.Empty,
                                Module.trialItemFactory.activeTrialObjects.Count));
                        return false;
                    }
            }

            // Final bound for states that fell through the switch: visible items may not exceed
            // the trial's item count, so 3 trial items with 4 visible fails.
            if(visibleTrialObjects.Count > Module.activeTrial.Items.Count)
            {
                Debug.LogWarning(
                    string.Format("{0}{1}{4} - Expected max. {2} items, got {3}",
                        Module.trialBehaviour.trialState,
                        Module.trialBehaviour.feedback.HasWrongTrialFeedback ? ", showing correct" : string.Empty,
                        Module.activeTrial.Items.Count,
                        visibleTrialObjects.Count,
                        Module.levelAnimPlaying ? ", cinematics" : string.Empty));
                return false;
            }
            return true;
        }
        #endregion


    }
}
