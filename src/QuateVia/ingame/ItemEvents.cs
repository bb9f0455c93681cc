/*
 * Carries two item-selection notifications: subscribers attach through custom event accessors, and
 * in-assembly code raises them through the internal Invoke methods, which pass the arguments
 * straight to every attached handler. Each event keeps its own private delegate field that only
 * these accessors and invokers touch.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Containers for events related to trial stimulus logic (currently only target objects clicked) - see BaseTrialBehaviour for the rest of trial events, these can definitely be combined
    /// </summary>
    public class ItemEvents
    {
        public delegate void TrialSelectedDelegate(string itemLoggingName, bool correct);
        private TrialSelectedDelegate _trialSelectedEvent;

        public delegate void ItemSelectedDelegate(BaseTrialObject trialObject);
        private ItemSelectedDelegate _itemSelectedEvent;

        public event TrialSelectedDelegate TrialSelectedEvent
        {
            add
            {
                // The delegate returned by DelegateHelper.RegisterEvent replaces the stored field,
                // while removal below is plain delegate subtraction, which leaves the field
                // unchanged for a handler that was never attached.
                _trialSelectedEvent = (TrialSelectedDelegate)DelegateHelper.RegisterEvent(_trialSelectedEvent, value);
            }

            remove
            {
                _trialSelectedEvent -= value;
            }
        }

        public event ItemSelectedDelegate ItemSelectedEvent
        {
            add
            {
                _itemSelectedEvent = (ItemSelectedDelegate)DelegateHelper.RegisterEvent(_itemSelectedEvent, value);
            }

            remove
            {
                _itemSelectedEvent -= value;
            }
        }

        internal void InvokeItemSelectedEvent(BaseTrialObject trialObject)
        {
            // With no subscribers the field is null, so this check makes raising the event a no-op
            // instead of a NullReferenceException.
            if (_itemSelectedEvent != null)
            {
                _itemSelectedEvent(trialObject);
            }
        }

        internal void InvokeTrialSelectedEvent(string itemLoggingName, bool correct)
        {
            if(_trialSelectedEvent != null)
            {
                _trialSelectedEvent(itemLoggingName, correct);
            }
        }
    }
}
