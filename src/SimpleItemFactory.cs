/*
 * Creates a single item object with no layout or scaling. It reuses the first deactivated pooled
 * object or instantiates itemPrefab, and resets the object in both cases. A null item is
 * tolerated: the object is still activated, parented and layered, but gets no name, item or text.
 * Every returned object carries a WispTarget component.
 */
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.rendering;
using QuateVia.game;

public class SimpleItemFactory : ItemFactory
{
	public override BaseTrialObject CreateItem(TrialItem item)
	{
		// Find an inactive trial item to be cloned
		BaseTrialObject itemToBeCloned = null;
		for (int i = 0; i < trialItemPool.Count; i++)
		{
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
			{
				itemToBeCloned = trialItemPool[i];
				ResetItemObject(itemToBeCloned);
				if (item != null && item.canClick)
					itemToBeCloned.gameObject.SetClickable();
				break;
			}
		}
		// If no matching item is found, create a new one
		if (itemToBeCloned == null)
		{
			// Requires itemPrefab to be assigned already; this factory never loads it.
			itemToBeCloned = GameObject.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add(itemToBeCloned);
			ResetItemObject(itemToBeCloned);
		}
		itemToBeCloned.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
		SetTrialItemParent(itemToBeCloned.transform, true);
		if (item != null)
		{
			itemToBeCloned.name = "ItemObject " + item.name;
			itemToBeCloned.Item = item;
		}
		itemToBeCloned.gameObject.SetObjectLayer(ObjectLayer.TRIAL);

		// AddOrGetComponent keeps reused objects from gaining a second WispTarget.
		itemToBeCloned.gameObject.AddOrGetComponent<WispTarget>();

		// Render text
		if (item != null && item.itemType != ItemType.TEXT)
		{
			if (!string.IsNullOrEmpty(item.RichText))
				TextRenderer.SetText(itemToBeCloned.gameObject, item.RichText);
		}
		itemToBeCloned.tag = GameObjectType.INGAME.tag;

		return itemToBeCloned;
	}
}
