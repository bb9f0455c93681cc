/*
 * Each frame, compares how many spawned trial objects are active and enabled with the number of
 * items in the current trial, using a rule per trial state. Starting and Ending allow fewer
 * objects. Active needs an exact one-to-one match by text unless wrong-answer feedback is set, and
 * any other state needs none. A failure logs the trial and the spawned items and pauses the
 * editor; Update separately logs each new trial as it appears.
 */
namespace UnityTest
{
    using System;

    using UnityEngine;

    using QuateVia.adaptation;
    using QuateVia.ingame;

    public class AssertTrialItemCount : AssertionTestBoolean
    {
        #region Validity
        public override bool IsValid
        {
            get
            {
                bool valid = true;

                // Without an active trial, the check passes.
                if (Module.activeTrial != null)
                {
                    int activeCount = ActiveTrialItemCount;
                    int itemCount = Module.activeTrial.Items.Count;

                    switch (Module.trialBehaviour.trialState)
                    {
                        case BaseTrialBehaviour.TrialState.Starting:
                        case BaseTrialBehaviour.TrialState.Ending:
                            // Only an upper bound applies here: 3 items allow 0 to 3 active
                            // objects.
                            valid = activeCount <= itemCount;
                            break;

                        case BaseTrialBehaviour.TrialState.Active:
                            {
                                // With wrong-answer feedback set, the Active state also uses only
                                // the upper bound.
                                if (Module.trialBehaviour.feedback.HasWrongTrialFeedback)
                                {
                                    valid = activeCount <= itemCount;
                                }
                                else
                                {
                                    valid = activeCount == itemCount;
                                    if(valid)
                                    {
                                        // A copy, so matched objects can be removed without
                                        // touching the factory's list; the matching draws on all
                                        // spawned objects, active or not.
                                        var activeObjects = new System.Collections.Generic.List<BaseTrialObject>(Module.trialItemFactory.activeTrialObjects);
                                        foreach(var item in Module.activeTrial.Items)
                                        {
                                            bool foundItem = false;
                                            for(int i = 0; i < activeObjects.Count; ++i)
                                            {
                                                // Case-insensitive text match. Removing each matched
                                                // object pairs items one to one, so items "cat" and
                                                // "Cat" need two objects with that text.
                                                if(activeObjects[i].Item.Text.ToLower() == item.Text.ToLower())
                                                {
                                                    activeObjects.RemoveAt(i);
                                                    foundItem = true;
                                                    break;
                                                }
                                            }
                                            if(foundItem == false)
                                            {
                                                Debug.LogWarning("Couldn't find trial object for item " + item + " in trial " + Module.activeTrial);
                                                valid = false;
                                                // Stops at the first unmatched item.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            // Any other state must have no active objects.
                            valid = activeCount == 0;
                            break;
                    }

                    if (!valid)
                    {
                        string itemsInfo = string.Empty;
                        foreach(var obj in Module.trialItemFactory.activeTrialObjects)
                        {
                            itemsInfo += "\n\t- " + obj.Item;
                        }
                        Debug.Log("Current trial: " + Module.activeTrial + "\nActive items:" + itemsInfo);
                        Debug.LogWarning(Module.trialBehaviour.trialState + " - Expected " + itemCount + " trial items, got " + activeCount);
                        Debug.Break();
                    }
                }

                return valid;
            }
        }

        /// <summary>
        /// The last trial logged by Update, compared by reference.
        /// </summary>
        QuateVia.adaptation.Trial previousTrial;
		#endregion

		void Update()
		{
			if (Module != null && Module.activeTrial != null && previousTrial != Module.activeTrial)
			{
				previousTrial = Module.activeTrial;
				Debug.Log ("Trial: " + Module.activeTrial);
			}
		}

        public int ActiveTrialItemCount
        {
            get
            {
                int activeCount = 0;
                foreach (var obj in Module.trialItemFactory.activeTrialObjects)
                {
                    // Objects that are inactive or disabled are not counted.
                    if (obj.isActiveAndEnabled)
                        activeCount++;
                }
                return activeCount;
            }
        }


    }
}
