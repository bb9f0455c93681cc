/*
 * Moves a list of transforms between their start and end positions according to a shared
 * progression from 0 to 1. AddItem places a new item at once, while ProgressionTo starts a
 * GoKitLite tween for each item toward the position for the new progression. On its first
 * LateUpdate the scroller snaps every item to its start position, once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Prime31.GoKitLite;

public class ParallaxScroller : MonoBehaviour
{
    public List<ScrollingItem> items;
    [Range(0,1)]
    public float progression;
    public float smooth = 1.0f;
    bool startPositionSet;

    public void AddItem(Transform item, Vector3 startPosition, Vector3 endPosition) {
        var newItem = new ScrollingItem(item, startPosition, endPosition);
        this.items.Add(newItem);
        // Linear interpolation, e.g. start (0,0,0), end (10,0,0), progression 0.25 gives
        // (2.5,0,0).
        item.position = startPosition + ((endPosition - startPosition) * progression);
    }

    public void ProgressionTo(float progression, float time, Func<float, float, float> easeFunction) {
        // The parameter shadows the field, and the field is only updated after all tweens have
        // been started.
        progression = Mathf.Clamp(progression, 0, 1);
        for (int i=0; i<items.Count; ++i) 
        {
            // An axis whose move flag is false keeps the item's current coordinate instead of
            // interpolating.
            float x = items[i].moveX ? (items[i].startPosition.x + ((items[i].endPosition.x - items[i].startPosition.x) * progression)) : items[i].item.position.x;
            float y = items[i].moveY ? (items[i].startPosition.y + ((items[i].endPosition.y - items[i].startPosition.y) * progression)) : items[i].item.position.y;
            float z = items[i].startPosition.z;

            items[i].Tween(time,  new Vector3(x, y, z), easeFunction);
        }

        this.progression = progression;
    }

    void LateUpdate()
    {
        // Runs only once, so items added before the first frame are reset to startPosition
        // whatever the current progression.
        if (!startPositionSet)
        {
            for (int i=0; i<items.Count; ++i) 
            {
                items[i].item.position = items[i].startPosition;
            }
            startPositionSet = true;

        }
    }

    [Serializable]
    public class ScrollingItem
    {
        public Transform item;

        public Vector3 startPosition;
        public Vector3 endPosition;

        public bool moveX;
        public bool moveY;
        public bool moveZ;

        public int lastTweenId = -1;

        public ScrollingItem(Transform item, Vector3 startPosition, Vector3 endPosition, bool moveX = true, bool moveY = true, bool moveZ = true)
        {
            this.item = item;
            this.startPosition = startPosition;
            this.endPosition = endPosition;
            this.moveX = moveX;
            this.moveY = moveY;
            this.moveZ = moveZ;
        }

        public void Tween(float t, Vector3 target, Func<float, float, float> easefunction)
        {
            // Stops the item's previous tween before starting one, so that two tweens don't drive
            // the same transform.
            GoKitLite.instance.stopTween(lastTweenId);
            this.lastTweenId = GoKitLite.instance.positionTo(this.item, t, target).setEaseFunction(easefunction).getId();
        }

    }
}
