/*
 * Hides scroll content children that lie outside the scroll viewport. PrepareCulling must run
 * first: it attaches a ScrollItemCulling to each current child of contents and records it. After
 * that, each scroll value change compares every recorded item's world rectangle with the
 * viewport's and toggles its images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectCulling : MonoBehaviour
{
    public RectTransform contents;
    RectTransform _transform;
    ScrollRect scrollRect;
    readonly List<ScrollItemCulling> culledItems = new List<ScrollItemCulling>();

    /// <summary>
    /// Shared static buffers are reused on every culling pass instead of allocating new corner
    /// arrays each time.
    /// </summary>
    static readonly Vector3[] corners = new Vector3[4], itemCorners = new Vector3[4];

    void Start()
    {
        _transform = GetComponent<RectTransform>();
        scrollRect = GetComponent<ScrollRect>();
        // Culling happens only when the scroll value changes, not on the first frame.
        scrollRect.onValueChanged.AddListener(PerformCulling);
    }

    void OnDestroy()
    {
        culledItems.Clear();
        if (scrollRect != null)
            scrollRect.onValueChanged.RemoveListener(PerformCulling);
    }

    public void RemoveCulledItem(ScrollItemCulling item)
    {
        culledItems.Remove(item);
    }

    [ContextMenu("PrepareCulling")]
    public void PrepareCulling()
    {
        // Clearing first keeps items from appearing twice when this is run again.
        culledItems.Clear();
        for (int i = 0; i < contents.childCount; i++)
        {
            ScrollItemCulling itemCulling = contents.GetChild(i).gameObject.AddOrGetComponent<ScrollItemCulling>();
            itemCulling.CullingParent = this;
            culledItems.Add(itemCulling);
        }
    }

    void PerformCulling(Vector2 scrollPos)
    {
        _transform.GetWorldCorners(corners);

        for (int i = 0; i < culledItems.Count; i++)
        {
            ScrollItemCulling itemCulling = culledItems[i];
            itemCulling.GetWorldCorners(itemCorners);

            // Corners are bottom-left, top-left, top-right, bottom-right. With a viewport spanning
            // x 0–100, an item spanning 90–150 passes, because 150 > 0 and 90 < 100. Strict
            // comparisons mean an item that only touches an edge is hidden.
            if (itemCorners[2].x > corners[0].x && itemCorners[0].x < corners[2].x && itemCorners[1].y > corners[0].y && itemCorners[0].y < corners[1].y)
                itemCulling.SetVisibility(true);
            else
                itemCulling.SetVisibility(false);
        }
    }
}
