/*
 * Holds the per-trial event hooks and raises them. Each event keeps its handlers in a private
 * delegate field. Adding a handler stores back the result of DelegateHelper.RegisterEvent, while
 * removing one uses plain delegate subtraction. Trial logic calls the Invoke methods to fire each
 * event, which is skipped when no handler is attached. TrialStartingEvent and ItemsClickableEvent
 * are public, while the other four can only be subscribed from within the assembly.
 */
namespace QuateVia.ingame
{
    using QuateVia.adaptation;
    using System.Collections.Generic;

    public class TrialEvents
    {
        #region delegates

        /// <summary>
        /// Each backing field holds the combined handlers, and null means there is no subscriber.
        /// </summary>
        private DefaultDelegate _trialStartingEvent;
        private DefaultDelegate _trialActiveEvent;
        private DefaultDelegate _trialEndingEvent;
        private DefaultDelegate _trialFinishedEvent;
        private DefaultDelegate _trialTimeOutEvent;
        private BoolDelegate _itemsClickableEvent;

        // trial item states
        public event DefaultDelegate TrialStartingEvent
        {
            add
            {
                // Adding replaces the field with the helper's result cast back to DefaultDelegate,
                // and the other add accessors follow the same pattern.
                _trialStartingEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(
                    _trialStartingEvent, value);
            }

            remove
            {
                // Removal bypasses the helper. Subtracting a handler that was never added leaves
                // the field unchanged, and removing the last handler sets the field to null.
                _trialStartingEvent -= value;
            }
        }

        internal event DefaultDelegate TrialActiveEvent
        {
            add
            {
                _trialActiveEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(
                    _trialActiveEvent, value);
            }

            remove
            {
                _trialActiveEvent -= value;
            }
        }

        internal event DefaultDelegate TrialEndingEvent
        {
            add
            {
                _trialEndingEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(
                    _trialEndingEvent, value);
            }

            remove
            {
                _trialEndingEvent -= value;
            }
        }
        internal event DefaultDelegate TrialFinishedEvent
        {
            add
            {
                _trialFinishedEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(
                    _trialFinishedEvent, value);
            }

            remove
            {
                _trialFinishedEvent -= value;
            }
        }

        internal event DefaultDelegate TrialTimeOutEvent
        {
            add
            {
                _trialTimeOutEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(
                    _trialTimeOutEvent, value);
            }

            remove
            {
                _trialTimeOutEvent -= value;
            }
        }

        public event BoolDelegate ItemsClickableEvent
        {
            add
            {
                _itemsClickableEvent = (BoolDelegate)DelegateHelper.RegisterEvent(
                    _itemsClickableEvent, value);
            }

            remove
            {
                _itemsClickableEvent -= value;
            }
        }
        #endregion

        internal void InvokeTrialStartingEvent()
        {
            // The null check stops an event with no subscribers from throwing when it is fired.
            if (_trialStartingEvent != null)
            {
                _trialStartingEvent.Invoke();
            }
        }

        internal void InvokeTrialActiveEvent(Trial activeTrial,
            List<TrialItem> trialItems)
        {
            if (_trialActiveEvent != null)
            {
                _trialActiveEvent.Invoke();
            }
        }

        internal void InvokeTrialEndingEvent()
        {
            if (_trialEndingEvent != null)
            {
                _trialEndingEvent.Invoke();
            }
        }

        internal void InvokeTrialFinishedEvent()
        {
            if (_trialFinishedEvent != null)
            {
                _trialFinishedEvent.Invoke();
            }
        }

        internal void InvokeTrialTimeOutEvent()
        {
            if (_trialTimeOutEvent != null)
            {
                _trialTimeOutEvent.Invoke();
            }
        }

        internal void InvokeItemsClickableEvent(bool value)
        {
            // Every subscriber receives the same clickable flag.
            if (_itemsClickableEvent != null) _itemsClickableEvent.Invoke(value);
        }
    }
}
