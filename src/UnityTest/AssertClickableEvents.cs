/*
 * Asserts that trial items change their clickability only through the items-clickable event. Each
 * event must flip the announced state, every spawned item must match it, and the announced state
 * is stored for each item. Each IsValid poll, which the assertion component runs every frame,
 * re-reads the items and fails if any changed since the last reading. A trial that finishes
 * without any such event also fails.
 */
namespace UnityTest
{
    using UnityEngine;

    using QuateVia.adaptation;
    using QuateVia.ingame;


    public class AssertClickableEvents : AssertTestTrialItem
    {
        /// <summary>
        /// Counts events in the current trial and is reset when the trial finishes.
        /// </summary>
        int itemClickableEventCount = 0;

        /// <summary>
        /// Starts false, so a first event that announces non-clickable fails.
        /// </summary>
        bool wasPreviouslyClickable = false;        

        #region Validity
        public override bool IsValid
        {
            get
            {
                ComparePreviousState();
                return _isValid;
            }
        }

        /// <summary>
        /// Failure latches, because nothing sets _isValid back to true.
        /// </summary>
        protected void Fail(string message)
        {
            Debug.LogWarning(message);
            _isValid = false;
        }


        System.Collections.Generic.Dictionary<TrialItem, bool> _clickableItemCache = new System.Collections.Generic.Dictionary<TrialItem, bool>(6);
        System.Collections.Generic.Dictionary<TrialItem, bool> previousClickableItems = new System.Collections.Generic.Dictionary<TrialItem, bool>(6);


        /// <summary>
        /// Items whose Item is null are skipped. Dictionary.Add throws on a duplicate key, so each
        /// TrialItem must appear at most once among the active objects.
        /// </summary>
        void ComparePreviousState()
        {
            _clickableItemCache.Clear();
            foreach(var item in Module.trialItemFactory.activeTrialObjects)
            {
                if (item.Item == null)
                    continue;

                bool clickable = item.gameObject.IsClickable();

                bool wasItemClickable = false;
                if (previousClickableItems.TryGetValue(item.Item, out wasItemClickable) == true)
                {
                    if (wasItemClickable != clickable)
                    {
                        Fail (string.Format("Trial item [{0}] clickable state changed outside event handler!", item.Item));
                    }
                }

                _clickableItemCache.Add(item.Item, clickable);
            }

            // Cleared and refilled from the cache, so the next poll compares against this reading.
            previousClickableItems.Clear();

            previousClickableItems.AddRange(_clickableItemCache);
        }

        bool _isValid = true;
        #endregion

        protected override void OnItemsClickable(bool areClickable)
        {
            base.OnItemsClickable(areClickable);

            itemClickableEventCount++;

            if(wasPreviouslyClickable == areClickable)
                Fail("Event didn't change the clickable status!");


            // Records the announced state rather than the state read from the item, so an item
            // that did not follow the event fails again on the next poll if it still differs.
            previousClickableItems.Clear();
            
            foreach(var item in Module.trialItemFactory.activeTrialObjects)
            {
                if(item.gameObject.IsClickable() != areClickable)
                {
                    Fail(string.Format("Item [{0} in trial: {1}] clickable state didn't match the state set in the event: {2}", item.Item, Module.activeTrial, areClickable));
                }
                previousClickableItems.Add(item.Item, areClickable);
            }

            wasPreviouslyClickable = areClickable;
        }

        protected override void OnTrialFinished()
        {
            base.OnTrialFinished();

            if(itemClickableEventCount <= 0)
            {
                Fail("No ItemSelectable events triggered during the current trial.");
            }

            // The count restarts for the next trial.
            itemClickableEventCount = 0;
        }
    }
}
