using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.rendering;
using QuateVia.game;
using System;

/// <summary>
/// Lays trial items out on a grid in logical coordinates and scales the objects to the chosen item
/// size.
/// </summary>
[Serializable]
public abstract class PositioningItemFactory : ItemFactory
{

    /// <summary>
    /// The default area spans x -0.9 to 0.9 and y -0.99 to 0.71, which centres it at (0, -0.14).
    /// </summary>
    protected const int DEFAULT_MAX_COLUMNS = 5;
    protected const float DEFAULT_ITEM_AREA_X = -0.9f;
    protected const float DEFAULT_ITEM_AREA_WIDTH = 1.8f;
    protected const float DEFAULT_ITEM_AREA_Y = -0.99f;
    protected const float DEFAULT_ITEM_AREA_HEIGHT = 1.7f;
    protected const float DEFAULT_ITEM_SIZE = 0.36f;

    /// <summary>
    /// Layout used by the interface overload of GenerateTrial.
    /// </summary>
    public LayoutParameter lastLayout = null;

	#region Unity editor parameters

	[Header("PositioningItemFactory")]
    // These values are set in editor, which are to be used instead of module parameters
    public LayoutOrientation overridingOrientation;
    /// <summary>
    /// A count of 0 means no override, and an item size below 0.01 means the module or default
    /// value is used.
    /// </summary>
    public int overridingColumnCount;
    public int overridingRowCount;
    public float overridingItemSize;

	#endregion


    /// <summary>
    /// Generates and renders a trial.
    /// </summary>
    /// <param name="activeTrial">The trial to be generated</param>
    /// <param name="layout">Parameters for grid configuration.</param>
    /// <param name="eventListener">Listener that will be defined with the created items</param>
    /// <returns></returns>
    public abstract List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener);

    /// <summary>
    /// Creates an item object of the given size for a trial item.
    /// </summary>
    public abstract BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0, CollisionType collision = CollisionType.CIRCLE);

    /// <summary>
    /// This is an overload to satisfy the ItemFactory interface.
    /// </summary>
    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
    {
        return GenerateTrial(activeTrial, lastLayout, eventListener, removeItemListener);
    }

    public List<BaseTrialObject> GenerateLineTrial(Trial activeTrial, int columnCount, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener = null, bool customLayout = false)
    {
        LayoutParameter layout = new LayoutParameter();
        layout.orientation = overridingOrientation;
        layout.maxColumns = overridingColumnCount == 0 ? columnCount : overridingColumnCount;
        // A row count of 0 leaves PlaceItems' own limit of 10 rows.
        layout.maxRows = overridingRowCount == 0 ? 0 : overridingRowCount;
        layout.customLayout = customLayout;
        return GenerateTrial(activeTrial, layout, eventListener, removeItemListener);
    }

    /// <summary>
    /// This is an overload to satisfy the ItemFactory interface.
    /// </summary>
    public override BaseTrialObject CreateItem(TrialItem item)
    {
        // Sizes below 0.01 count as unset, so DEFAULT_ITEM_SIZE (0.36) is used.
        float itemSize = overridingItemSize < 0.01f ? DEFAULT_ITEM_SIZE : overridingItemSize;
        return CreateItem(item, itemSize);
    }

    public BaseTrialObject CreateItem(TrialItem item, float size)
    {
        return CreateItem(size, item, item != null ? item.RichText : null);
    }

	/// <summary>
	/// Sets the positions of item.logicalPosition according to some layout.
	/// In addition, the item objects correct position and scale accordingly.
	/// </summary>
	/// <param name="itemObjects"></param>
	/// <param name="layout"></param>
    public void PlaceItems(List<BaseTrialObject> itemObjects, LayoutParameter layout, float defaultItemSize = 0, float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT)
    {
        List<TrialItem> items = new List<TrialItem>(itemObjects.Count);
        for (int i = 0; i < itemObjects.Count; i++)
        {
            items.Add(itemObjects[i].Item);
        }

        float itemSize = PlaceItems(items, layout, defaultItemSize, itemAreaX, itemAreaY, itemAreaWidth, itemAreaHeight);
        for (int i = 0; i < itemObjects.Count; i++)
        {
            BaseTrialObject itemObject = itemObjects[i];
            TrialItem item = items[i];
            itemObject.Item = item;
            // With a custom layout, positions are still computed and stored, but the objects are
            // not moved or scaled.
            if (!layout.customLayout)
            {
                PositionAndScaleItem(itemObject.gameObject, item.logicalPosition, itemSize);
            }
        }
    }

    protected void PositionAndScaleItem(GameObject tempItem, Vector2 position, float itemSize)
    {
        // Determine visible width and height and position to place
        SpriteRenderer spriteRenderer = tempItem.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            // A default Bounds is a zero-size box at the origin, so the combined child box always
            // contains the origin.
            Bounds bounds = new Bounds();
            if (spriteRenderer.sprite != null)
            {
                bounds = spriteRenderer.sprite.bounds;
            }
            else
            {
                SpriteRenderer[] srs = spriteRenderer.GetComponentsInChildren<SpriteRenderer>();

                foreach (var sr in srs)
                {
                    if (sr.sprite != null)
                    {
                        Bounds b = sr.sprite.bounds;
                        bounds.Encapsulate(b);
                    }
                }
            }

            Vector3 topLeft = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0.0f));
            Vector3 bottomRight = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0.0f));

            // This is the sprite's vertical screen extent as a fraction of the screen height.
            float pixelWidth = Mathf.Abs((bottomRight.y - topLeft.y) / Screen.height);

            // The item fills 80% of itemSize. For example, itemSize 0.36 and an extent of 0.12
            // give a scale of 0.288 / 0.12 = 2.4.
            float f = itemSize * 0.8f / pixelWidth;
            tempItem.transform.localScale = new Vector3(f, f, f);
            tempItem.SetLogicalPosition(position.x, position.y);

        }
        else
        {
            float logicalWidth = tempItem.GetLogicalWidth();
            // The scale is relative to the current scale. A logical width of 0.5 with itemSize
            // 0.36 multiplies the scale by 0.72.
            float f = itemSize / logicalWidth;
            Vector3 scale = tempItem.transform.localScale;
            tempItem.transform.localScale = new Vector3(scale.x * f, scale.y * f, scale.z * f);
            tempItem.SetLogicalPosition(position.x, position.y);
        }
    }

    /// <param name="itemAreaX">Left part of item print area.</param>
    /// <param name="itemAreaY">Bottom part of item print area.</param>
    /// <param name="itemAreaWidth">Horizontal size of item print area.</param>
    /// <param name="itemAreaHeight">Vertical size of item print area.</param>
    public float PlaceItems(List<TrialItem> placeItems, LayoutParameter layout, float defaultItemSize = 0, float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT)
    {
        /***
		 * Calculate the number of items on the grid (rows, columns) and their size.
		 * The number of columns on the grid is limited in ItemPositioning module
		 * for all trials. The user settings can override this to emphasize putting
		 * the items on a single line.
		 * 
		 * In vertical mode item size is set to fit at most one column more than
		 * the number of rows. This way the same sized items are placed in horizontal
		 * and vertical grids wherever possible.
		 * ***/
        if (defaultItemSize < 0.01f) {
            defaultItemSize = overridingItemSize < 0.01f ? DEFAULT_ITEM_SIZE : overridingItemSize;
        }


        int numItems = placeItems.Count;
        float aspect = Camera.main.aspect;
        float itemSize = defaultItemSize;

        // Calculating available layouts: row/column *limit* is a calculated limit ceiling or
        // the constant set in ItemPositioning module.
        int maxColumns = Mathf.Min(numItems, 10);


        if (layout.maxColumns > 0)
        {
            Debug.Log("Columns limited to " + layout.maxColumns + " by module");
            maxColumns = Mathf.Min(layout.maxColumns, numItems);
        }
        int numColumns = numItems;
        int numRows = 1;

        // The row limit is always 10. The module can only lower it.
        int rowsLimit = DEFAULT_MAX_COLUMNS + 5;
        if (layout.maxRows > 0)
        {
            Debug.Log("Rows limited to " + layout.maxRows + " by module");
            rowsLimit = Math.Min(layout.maxRows, rowsLimit);
        }

        // The vertical size budget per row count. With a 16:9 camera, 1.7 / 1.78 ≈ 0.956.
        float aspectRatio = itemAreaHeight / Camera.main.aspect;

        // With at most 5 items and no column cap below the item count, the items go in one row at
        // the default size. Otherwise both orientations are searched.
        if (numItems > DEFAULT_MAX_COLUMNS || maxColumns < numItems)
        {
            // Horizontal mode: calculate maximum horizontally fitting item count and check if 
            // the items fit into the grid.
            float horizontalItemSize = 0;
            bool isHFit = false;
            Vector2 horizontalGrid = Vector2.zero;

            // Takes the first column count whose row count can hold all items. For 8 items at
            // 16:9, c = 4 gives r = 2, so the grid is 4x2 at size min(0.36, 0.45) = 0.36.
            for (int c = 1; c <= maxColumns; c++)
            {
                // Tune item size
                horizontalItemSize = Mathf.Min(defaultItemSize, itemAreaWidth / c);
                // Rows may be calculated bigger than the number columns, so columns are increased more in the next step
                int r = (int)Mathf.Max(1, c / aspect);
                // Limit rows by limit defined in ItemPositioning module
                r = Mathf.Clamp(r, 0, rowsLimit);
                // Check if item count fits - if no, add next column
                if (c * r >= numItems)
                {
                    horizontalGrid = new Vector2(c, r);
                    isHFit = true;
                    break;
                }
            }
            // Uses the maximum column count, with as many rows as the row limit allows.
            if (!isHFit)
            {
                // Set to maximum row count when item size reached minimum size
                int rows = Mathf.CeilToInt(((float)numItems) / maxColumns);
                rows = Mathf.Clamp(rows, 0, rowsLimit);
                horizontalGrid = new Vector2(maxColumns, rows);
            }

            // Vertical mode: calculate maximum vertically fitting item count and check if 
            // the items fit into the grid.
            float verticalItemSize = 0;
            bool isVFit = false;
            Vector2 verticalGrid = Vector2.zero;
            // Calculate item columns by the number of rows set
            for (int r = 1; r <= rowsLimit; r++)
            {
                // Tune item size
                verticalItemSize = Mathf.Min(defaultItemSize, aspectRatio / r);
                // Columns may be calculated smaller than the number rows, so rows are increased more in the next step
                int c = (int)Mathf.Max(1, r * aspect);
                c = Mathf.Clamp(c, 0, maxColumns);
                if (c * r >= numItems)
                {
                    verticalGrid = new Vector2(c, r);
                    isVFit = true;
                    break;
                }
            }
            if (!isVFit)
            {
                // Set to maximum column count when item size reached minimum size
                int cols = Mathf.CeilToInt(((float)numItems) / rowsLimit);
                cols = Mathf.Clamp(cols, 0, maxColumns);
                verticalGrid = new Vector2(cols, rowsLimit);
            }

            // Horizontal mode is selected if allowed by layout and parameters
            // are not limiting the layout (item count >= 6, ie bigger than max columns)
            bool isHorizontal;

            // AUTOMATIC picks whichever orientation gives the larger items, and a tie goes
            // horizontal. In the example, 0.36 beats 0.319.
            if (layout.orientation == LayoutOrientation.AUTOMATIC)
                isHorizontal = horizontalItemSize >= verticalItemSize;
            else
                isHorizontal = layout.orientation == LayoutOrientation.HORIZONTAL;

            if (isHorizontal)
            {
                // Set layout
                numColumns = (int)horizontalGrid.x;
                numRows = (int)horizontalGrid.y;
                // If item count limit is hit, do a hard ceiling to number of items for the row
                if (numRows * numColumns < numItems)
                {
                    int prevRowCount = numRows;
                    numRows = Mathf.CeilToInt(((float)numItems) / numColumns);
                    Debug.LogWarning("Unable to fit " + numItems + " items to [" + numColumns + "x" + prevRowCount + "] grid. Using " + numRows + " rows instead.");
                }
                // Change item size by calculated size
                itemSize = horizontalItemSize;
            }
            else
            {
                numColumns = (int)verticalGrid.x;
                numRows = (int)verticalGrid.y;
                if (numRows * numColumns < numItems)
                {
                    int prevColumnCount = numColumns;
                    numColumns = Mathf.CeilToInt(((float)numItems) / numRows);
                    Debug.LogWarning("Unable to fit " + numItems + " items to [" + prevColumnCount + "x" + numRows + "] grid. Using " + numColumns + " columns instead.");
                }
                itemSize = verticalItemSize;
            }
        }
        // The row count is recomputed from the columns here, so a 5x3 vertical grid holding 8
        // items ends up with 2 rows.
        numRows = (int)Mathf.Ceil(((float)numItems) / numColumns);
        int totalNumItems = numRows * numColumns;
        float widthInCameraScale = itemSize * aspect; //the item width on regular camera z distance
        // Cells are capped by the area. For a 4x2 grid at 16:9, the width is min(0.45, 0.36) =
        // 0.36 and the height is min(0.85, 0.64) = 0.64.
        float itemWidth = Mathf.Min(itemAreaWidth / numColumns, itemSize);
        float itemHeight = Mathf.Min(itemAreaHeight / numRows, widthInCameraScale);

        float totalHeight = itemHeight * numRows;

        float itemY = 0;
        // A single row stays at y 0 instead of the area centre. With several rows, row 0 is the
        // lowest and rows stack upward. In the 4x2 example the rows sit at y -0.46 and 0.18.
        if (numRows > 1)
        {
            itemY = itemAreaY + itemAreaHeight * 0.5f - totalHeight * 0.5f + itemHeight * 0.5f;
        }

        // Amount of empty positions on the last row.
        int extraMargin = totalNumItems - numItems;

        // Calculate how many items will be placed on each row
        // Note that in some cases the leftmost columns are empty
        int itemIndex = 0;
        for (int row = 0; row < numRows; row++)
        {
            int itemsOnRow = numColumns;
            // The first row loses floor(extra / 2) places and the last row loses the rest. Seven
            // items in a 4x2 grid give rows of 4 and 3.
            if (row == 0)
            {
                itemsOnRow -= (int)(extraMargin * 0.5f);
            }
            else if (row == numRows - 1)
            {
                itemsOnRow -= (int)Mathf.Ceil(extraMargin * 0.5f);
            }
            // Centres each row horizontally. Three items of width 0.36 sit at -0.36, 0 and 0.36.
            float itemX = itemAreaX + itemAreaWidth * 0.5f - (itemsOnRow - 1) * 0.5f * itemWidth;
            for (int column = 0; column < itemsOnRow; column++)
            {
                TrialItem item = placeItems[itemIndex];
                item.logicalPosition = new Vector2(itemX, itemY);
                itemIndex++;

                itemX += itemWidth;
            }
            itemY += itemHeight;
        }
        return itemSize;
    }
}
