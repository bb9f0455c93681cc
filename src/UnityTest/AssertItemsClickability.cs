/*
 * Each frame, compares the clickability of every spawned trial item with what the trial state
 * implies, and pauses the editor at the first mismatch. Nothing may be clickable while a level or
 * trial animation plays or outside the Active state. In Active, all items are clickable before any
 * selection; after one, distractors are not, and targets stay clickable depending on the
 * wrong-answer feedback.
 */
namespace UnityTest
{
    using UnityEngine;

    using QuateVia.ingame;

    public class AssertItemsClickability : AssertTestTrialItem
    {

        #region Validity
        public override bool IsValid
        {
            get
            {
                // With no trial behaviour yet, the check passes.
                if(Module.trialBehaviour != null)
                {
                    var state = Module.trialBehaviour.trialState;
                    return TestClickable(state);
                }
                return true;
            }
        }

        bool TestClickable(BaseTrialBehaviour.TrialState trialState)
        {
            // These defaults are the expectation whenever an animation is playing.
            bool expectTargetsToBeClickable = false;
            bool expectDistractorsToBeClickable = false;

            if(Module.levelAnimPlaying == false && !Module.trialBehaviour.trialAnimPlaying) // items wait while the trial animates (after a wrong answer)
            {
                switch (trialState)
                {
                    case BaseTrialBehaviour.TrialState.Active:
                        {
                            // lastSelectedObject comes from the base class and is cleared on trial
                            // start and end, so null means nothing has been selected yet in this
                            // trial.
                            if (lastSelectedObject == null)
                            {
                                expectTargetsToBeClickable = true;
                                expectDistractorsToBeClickable = true;
                            }
                            else
                            {
                                expectDistractorsToBeClickable = false;
                                // After a selection, targets stay clickable unless the wrong
                                // feedback is EndNoFeedback or EndShowCorrect.
                                expectTargetsToBeClickable =
                                    Module.trialBehaviour.feedback.wrong != TrialWrongFeedback.EndNoFeedback &&
                                    Module.trialBehaviour.feedback.wrong != TrialWrongFeedback.EndShowCorrect;
                            }
                        }
                        break;
                    default:
                        expectTargetsToBeClickable = false;
                        expectDistractorsToBeClickable = false;
                        break;
                }
            }

            // A null list of active objects passes.
            if (Module.trialItemFactory.activeTrialObjects != null)
            {
                foreach (var trialObject in Module.trialItemFactory.activeTrialObjects)
                {
                    bool trialItemIsClickable = trialObject.gameObject.IsClickable();
                    // Whether the item is a target or a distractor decides which expectation
                    // applies.
                    bool expectedClickable = trialObject.Item.isTarget ? expectTargetsToBeClickable : expectDistractorsToBeClickable;
                    if (trialItemIsClickable != expectedClickable)
                    {
                        Debug.LogWarning(
                            string.Format("Unexpected interactable state.\nTrial state: {0}\nTrial: {1}\nExpected trial item [{2}] to be interactable: {3}",
                                Module.trialBehaviour.trialState,
                                Module.activeTrial,
                                trialObject.Item,
                                expectedClickable));
                        // Debug.Break pauses the editor so the mismatch can be inspected.
                        Debug.Break();
                        return false;
                    }
                }
            }



            return true;
        }
        #endregion


    }
}
