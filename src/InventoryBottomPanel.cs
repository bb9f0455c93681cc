/*
 * Resizes this panel each time its rect changes, so it stays as tall as the scaled buttons panel
 * plus padding and as wide as its parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryBottomPanel : UIBehaviour
{
    public RectTransform buttonsPanel;
    RectTransform _transform;
    RectTransform parent;
    public float padding;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        if (buttonsPanel == null)
        {
            return;
        }
        // The transform and its parent are looked up once, on the first resize that has a buttons
        // panel, and then reused.
        if (_transform == null)
        {
            _transform = GetComponent<RectTransform>();
            parent = _transform.parent as RectTransform;
        }
        // For example, a buttons panel 100 units tall at scale 0.5 with padding 10 gives a height
        // of 60.
        float height = buttonsPanel.rect.height * buttonsPanel.localScale.y + padding;
        _transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        _transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
    }
}
