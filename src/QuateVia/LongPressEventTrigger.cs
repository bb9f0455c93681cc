/*
 * Detects a pointer held down on a UI element for longer than durationThreshold seconds, then
 * fires onLongPress once for that press. A new press, or leaving the element after the long press
 * has fired, can fire onCancel. When mobileOnly is set, events are only invoked on mobile, but the
 * internal press state is tracked on every platform.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuateVia
{
    public class LongPressEventTrigger : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public bool mobileOnly = false;

        private bool isPointerDown = false;
        private bool longPressTriggered = false;
        private float timePressStarted;

        [Tooltip("How long must pointer be down on this object to trigger a long press")]
        public float durationThreshold = 1.0f;

        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onCancel = new UnityEvent();

        public bool cancelOnPointerClick = true;
        public bool cancelOnPointerExit = true;

        private void Update()
        {
            // Elapsed time is checked each frame. With the default threshold of 1.0, a press
            // started at t=3.0 fires on the first frame after t=4.0. The flag stops it from firing
            // again during the same press.
            if (isPointerDown && !longPressTriggered)
            {
                if (Time.time - timePressStarted > durationThreshold)
                {
                    longPressTriggered = true;
                    if (Game.IsMobile || !mobileOnly) onLongPress.Invoke();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // onCancel is invoked on every new press while this option is on, even if no long
            // press fired before.
            if (cancelOnPointerClick) Cancel();

            timePressStarted = Time.time;
            isPointerDown = true;
            longPressTriggered = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the element cancels only after a long press has already fired. Before that,
            // the press is just dropped.
            if (longPressTriggered && cancelOnPointerExit) Cancel();
            isPointerDown = false;
        }

        private void Cancel()
        {
            if (Game.IsMobile || !mobileOnly) onCancel.Invoke();
            longPressTriggered = false;
        }
    }
}
