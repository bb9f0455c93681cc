/*
 * Invokes onScrollOverThreshold each time the attached ScrollRect's normalized position on one
 * axis moves further than scrollThreshold from the position of the last invocation. The listener
 * is only registered on mobile when mobileOnly is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollThresholdEventTrigger : MonoBehaviour
    {
        public UnityEvent onScrollOverThreshold = new UnityEvent();

        [Tooltip("How much we need to scroll before invoking the event")]
        public float scrollThreshold;
        public bool horizontal;
        public bool mobileOnly;

        private float prevScroll;
        private ScrollRect rect;

        private void OnEnable()
        {
            rect = GetComponent<ScrollRect>();
            if (rect != null)
            {
                if (Game.IsMobile || !mobileOnly) rect.onValueChanged.AddListener(OnScroll);
            }
        }

        private void OnDisable()
        {
            if (rect != null)
            {
                if (Game.IsMobile || !mobileOnly)
                {
                    rect.onValueChanged.RemoveListener(OnScroll);
                    rect = null;
                }
            }
        }

        private void OnScroll(Vector2 scrollPos)
        {
            if (rect == null) return;

            // Normalized positions run from 0 to 1. With a threshold of 0.1 and prevScroll
            // starting at 0, reaching 0.12 fires and stores 0.12. The next event needs a position
            // below 0.02 or above 0.22.
            var scroll = horizontal ? rect.horizontalNormalizedPosition : rect.verticalNormalizedPosition;
            var delta = Mathf.Abs(scroll - prevScroll);

            if (delta > scrollThreshold)
            {
                onScrollOverThreshold.Invoke();
                prevScroll = scroll;
            }
        }
    }
}
