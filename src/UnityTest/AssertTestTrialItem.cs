/*
 * Base for assertions that follow a trial's events. Once the module loads, it subscribes to trial
 * state, clickability and item-selection events, and keeps the last selected trial object and
 * whether it was a target. Subclasses override the virtual handlers and call the base versions to
 * keep that state current.
 */
namespace UnityTest
{
    using System;

    using UnityEngine;

    using QuateVia;
    using QuateVia.ingame;
    using QuateVia.adaptation;


    public abstract class AssertTestTrialItem : AssertionTestBoolean
    {

    /// <summary>
    /// Null until something is selected in the current trial; cleared on trial start and on trial
    /// end.
    /// </summary>
    protected BaseTrialObject lastSelectedObject;
    protected bool isLastSelectedObjectTarget;

    #region Validity
    public override void ModuleLoaded()
    {
        base.ModuleLoaded();


        Module.trialBehaviour.trialEvents.TrialStartingEvent += OnTrialStarting;
        Module.trialBehaviour.trialEvents.TrialActiveEvent += OnTrialActive;
        Module.trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        Module.trialBehaviour.trialEvents.TrialFinishedEvent += OnTrialFinished;
        Module.trialBehaviour.trialEvents.ItemsClickableEvent += OnItemsClickable;

        // Passes the item's isTarget as the correct flag.
        Module.itemBehaviour.itemEvents.ItemSelectedEvent += trialObject => OnTrialItemSelected(trialObject.Item, trialObject.Item.isTarget);
    }

    protected virtual void OnTrialItemSelected(TrialItem item, bool correct)
    {
        isLastSelectedObjectTarget = correct;
        lastSelectedObject = null;
        // Matches by Item reference among the spawned objects.
        foreach(var obj in Module.trialItemFactory.activeTrialObjects)
        {
            if(obj.Item == item)
            {
                lastSelectedObject = obj;
                break;
            }
        }
        if(lastSelectedObject == null)
        {
            // A selection with no matching spawned object throws.
            throw new Exception();
        }
    }

    protected virtual void OnTrialStarting()
    {
        lastSelectedObject = null;
    }

    protected virtual void OnTrialActive()
    {

    }

    protected virtual void OnTrialEnding()
    {
        lastSelectedObject = null;
    }

    protected virtual void OnTrialFinished()
    {
    }

    protected virtual void OnItemsClickable(bool areClickable)
    {
    }
    #endregion
}
}
