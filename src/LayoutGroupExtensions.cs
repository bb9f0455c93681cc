using UnityEngine;
using UnityEngine.UI;

public static class LayoutGroupExtensions
{
    /// <summary>
    /// Pads both ends of the row by half of the free width of the parent (the scroll view) beside one element,
    /// so that the first and the last element can be scrolled to the middle.
    /// </summary>
    public static void SetAutoPadding(this HorizontalLayoutGroup group, float elementWidth)
    {
        RectTransform parent = (RectTransform)group.transform.parent;
        // Example: a parent 800 wide and an element 200 wide give 300 on each side, rounded to
        // whole pixels.
        int padding = Mathf.RoundToInt((parent.rect.width - elementWidth) * 0.5f);
        group.padding.left = padding;
        group.padding.right = padding;
    }
}
