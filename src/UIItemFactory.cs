/*
 * Creates trial items as UI objects from a pool. CreateItem reuses the first DEACTIVATED pooled
 * object or instantiates the prefab, then fills its text, image and interactivity from a
 * TrialItem, or blanks them when the item is null. GenerateTrial creates one object per item.
 * GenerateGridTrial reshapes a GridLayoutGroup into a square, pads it with blank objects and
 * removes the blanks from the active list.
 */
using System.Collections;
using System.Collections.Generic;

using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.rendering;
using UnityEngine;
using UnityEngine.UI;

public class UIItemFactory : ItemFactory
{
    [Header("UIItemFactory")]
    [SerializeField]
    private CanvasGroup itemsGroup;

    public override void SetTrialItemsClickable(bool value)
    {
        // The CanvasGroup switches interactivity for every item under it at once.
        itemsGroup.interactable = value;
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        UITrialObject trialItemObject = null;

        for (int i = 0; i < trialItemPool.Count; i++)
        {
            // The cast requires the pool to hold only UITrialObjects; any other type throws
            // InvalidCastException.
            UITrialObject icurrent = (UITrialObject)trialItemPool[i];
            if (icurrent.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                trialItemObject = icurrent;
                trialItemObject.ResetTrialObject();
                SetTrialItemParent(trialItemObject.transform, true, true);
                break;
            }
        }

        if (trialItemObject == null)
        {
            trialItemObject = Instantiate<BaseTrialObject>(itemPrefab) as UITrialObject;
            trialItemPool.Add(trialItemObject);
            // With activeParent false, the override below does not reparent the object; it only
            // removes it from activeTrialObjects.
            SetTrialItemParent(trialItemObject.transform, true, false);
        }

        trialItemObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        if (item != null)
        {
            trialItemObject.Item = item;
            if (trialItemObject.text != null)
            {
                // An item without rich text has its label hidden and cleared.
                if (string.IsNullOrEmpty(item.RichText))
                {
                    trialItemObject.text.gameObject.SetActive(false);
                    trialItemObject.text.text = string.Empty;
                }
                else
                {
                    trialItemObject.text.gameObject.SetActive(true);
                    trialItemObject.text.text = item.RichText;
                }
            }
            if (trialItemObject.itemImage != null)
            {
                // Only a null Image hides the picture; any other name is looked up in
                // ResourceList.
                if (item.Image == null)
                {
                    trialItemObject.itemImage.gameObject.SetActive(false);
                    trialItemObject.itemImage.sprite = null;
                }
                else
                {
                    trialItemObject.itemImage.gameObject.SetActive(true);
                    trialItemObject.itemImage.sprite = QuateVia.ResourceList.Instance.GetSprite(item.Image);
                }
            }
            if (trialItemObject.selectable != null)
            {
                trialItemObject.selectable.interactable = item.canClick;
            }
        }
        else
        {
            // A null item gives a blank, non-interactive cell.
            trialItemObject.selectable.interactable = false;
            if (trialItemObject.text != null)
            {
                trialItemObject.text.text = string.Empty;
                trialItemObject.text.gameObject.SetActive(false);
            }
            if (trialItemObject.itemImage != null)
            {
                trialItemObject.itemImage.sprite = null;
                trialItemObject.itemImage.gameObject.SetActive(false);
            }
        }

        trialItemObject.gameObject.SetActive(true);

        return trialItemObject;
    }

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
    {
        List<BaseTrialObject> result = new List<BaseTrialObject>();

        // Items
        for (int i = 0; i < activeTrial.Items.Count; i++)
        {
            TrialItem item = activeTrial.Items[i];

            BaseTrialObject trialItemObject = CreateItem(item);

            result.Add(trialItemObject);
        }

        return result;
    }

    public List<UITrialObject> GenerateGridTrial(List<TrialItem> trialItems, GridLayoutGroup grid, bool fillGrid = true)
    {
        List<UITrialObject> result = new List<UITrialObject>();

        int itemCount = trialItems.Count;
        // Get rows and columns
        int rows = Mathf.Max(2, Mathf.CeilToInt(Mathf.Sqrt(itemCount)));

        // Resize grid cells to fit the items evenly
        float gridWidth = grid.constraintCount * grid.cellSize.x;
        float gridHeight = grid.constraintCount * grid.cellSize.y;

        grid.constraintCount = rows;
        grid.cellSize = new Vector2(gridWidth / rows, gridHeight / rows);

        // With fillGrid, every cell gets an object: 5 items in a 3 × 3 grid produce 9 objects, 4
        // of them blank.
        int itemsToSpawn = (fillGrid) ? rows * rows : itemCount;
        // Iterate through all grid cells
        for (int i = 0; i < itemsToSpawn; i++)
        {
            TrialItem item = null;
            // If items are needed
            if (i < itemCount)
            {
                item = trialItems[i];
            }

            UITrialObject trialItemObject = (UITrialObject)CreateItem(item);
            ItemHolder itemHolder = trialItemObject.GetComponent<ItemHolder>();
            // The prefab must carry an ItemHolder; blank cells store a null item.
            itemHolder.item = item;

            result.Add(trialItemObject);

            // If no items needed, remove the item from the active items
            if (item == null)
            {
                // Blank cells stay in the returned list but are dropped from activeTrialObjects.
                activeTrialObjects.Remove(trialItemObject);
            }
        }

        return result;
    }

    public override void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays)
    {
        if (activeParent)
        {
            base.SetTrialItemParent(item, activeParent, worldPositionStays);
        }
        else
        {
            BaseTrialObject trialItemObject = item.GetComponent<BaseTrialObject>();

            activeTrialObjects.Remove(trialItemObject);
        }
    }
}
