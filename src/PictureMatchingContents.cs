/*
 * Resizes the grid's cells to squares whenever this rect changes, so that constraint-count cells
 * fit across its shorter side.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class PictureMatchingContents : UIBehaviour
{
    [SerializeField]
    private GridLayoutGroup grid;
    [SerializeField]
    private float padding = 25f;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        RectTransform rt = transform as RectTransform;
        Vector2 size = grid.cellSize;
        // For example, a 400x600 rect with spacing 10, padding 25 and three columns gives (400 -
        // 10 - 50) / 3 ≈ 113.3 per side.
        size.x = (Mathf.Min(rt.rect.width, rt.rect.height) - Mathf.Max(grid.spacing.x, grid.spacing.y) - padding * 2) / grid.constraintCount;
        size.y = size.x;
        grid.cellSize = size;
    }
}
