/*
 * Turns UI drag callbacks into at most one swipe per drag. Drag start stores the position and
 * time. Each drag update within SWIPE_TIME compares the distance moved against a screen-relative
 * threshold, and the first update past it classifies the direction and fires onSwipe. Taking
 * longer, or ending the drag, cancels detection.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Send a SwipeEvent when swiping on an element with this component
/// attached. The event contains the direction of the swipe and the
/// mouse position.
/// </summary>

[System.Serializable]
public class SwipeEvent : UnityEvent<SwipeDirection, Vector2>
{
}


public class SwipeEventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Seconds after drag start during which a swipe can still register; later updates cancel the
    /// gesture.
    /// </summary>
    private const float SWIPE_TIME = 0.33f;

    private Vector2 startPos;
    private float startTime;
    private bool swiping;

    public SwipeEvent onSwipe = new SwipeEvent();

    [Tooltip("Swipe threshold distance in screen percentage.")]
    public float swipeThreshold = 0.1f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        swiping = true;
        startPos = eventData.position;
        startTime = Time.time;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!swiping) return;
        if (Time.time - startTime < SWIPE_TIME)
        {
            Vector2 dir = eventData.position - startPos;
            // The threshold scales with the larger screen side, so 0.1 on 1920x1080 gives 192
            // pixels; comparing squared magnitudes avoids a square root.
            float swipeDist = swipeThreshold * Mathf.Max(Screen.width, Screen.height);
            if (dir.sqrMagnitude > swipeDist * swipeDist)
            {
                HandleSwipe(dir);
            }
        }
        else
        {
            swiping = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        swiping = false;
    }

    private void HandleSwipe(Vector2 dir)
    {
        SwipeDirection swipeDirection = SwipeDirection.DIAGONAL;
        dir.Normalize();
        // On the normalized vector, |y| below 0.333 gives LEFT or RIGHT, otherwise |x| below 0.333
        // gives UP or DOWN, and anything else stays DIAGONAL, so (0.6, 0.8) is DIAGONAL.
        bool amHorizontal = Mathf.Abs(dir.x) < 0.333f;
        bool amVertical = Mathf.Abs(dir.y) < 0.333f;
        if (amVertical)
        {
            if (dir.x < 0)
            {
                swipeDirection = SwipeDirection.LEFT;
            }
            else if (dir.x > 0)
            {
                swipeDirection = SwipeDirection.RIGHT;
            }
        }
        else if (amHorizontal)
        {
            if (dir.y < 0)
            {
                swipeDirection = SwipeDirection.DOWN;
            }
            else if (dir.y > 0)
            {
                swipeDirection = SwipeDirection.UP;
            }
        }

        if(onSwipe != null)
        {
            onSwipe.Invoke(swipeDirection, dir);
        }
        // Clearing the flag stops later updates in this same drag from firing again.
        swiping = false;
    }
}
