/*
 * Turns a trial's items into pooled mesh objects and positions them. GenerateTrial stores the
 * layout in lastLayout and runs the inherited grid placement on the placeable items only. That
 * placement writes each item's logicalPosition and returns a shared size, and GenerateTrial then
 * calls CreateItem for every item in the trial. CreateItem reads lastLayout to decide whether to
 * rescale, so the layout must be stored before any item is created.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.rendering;
using QuateVia.game;

public class MeshItemFactory : PositioningItemFactory
{
	[Header("MeshItemFactory")]
	public Material baseMaterial;
	public Material highlightMaterial;
	public Material correctMaterial;

	public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
	{
		lastLayout = layout;
		List<BaseTrialObject> trialObjects = new List<BaseTrialObject>();
		List<TrialItem> placeables = new List<TrialItem>();
		// Filter out non-placeable items like the external hint and postviw
		List<TrialItem> allItems = activeTrial.Items;
		// Only these three types take grid slots; MODEL and POSTVIEW items are still created below
		// but get fixed positions.
		for (int i = 0; i < allItems.Count; i++)
		{
			TrialItem item = allItems[i];
			if (item.itemType == ItemType.NORMAL ||
				item.itemType == ItemType.TEXT ||
				item.itemType == ItemType.DISTRACTOR)
			{
				placeables.Add(item);
			}
		}
		// Determine default item size and place items in the grid
		float defaultItemSize = PlaceItems(placeables, layout);
		// Create item objects
		foreach (TrialItem item in allItems)
		{
			// x and y stay 0, so CreateItem scales the object at the origin; its real position is
			// set just below by item type.
			BaseTrialObject trialObject = CreateItem(defaultItemSize, item, item.RichText, true);

			// Adding listeners to clickable items is now done to gameobject directly
			// and not through dispatcher
			if (item.canClick)
				trialObject.gameObject.AddEventListener<MouseDownEvent>(eventListener.Invoke);
			// Configure the model samples and external hints to their special positions
			if (item.itemType == ItemType.MODEL)
			{
				trialObject.gameObject.SetLogicalPosition(0, -0.8f);
			}
			else if (item.itemType == ItemType.POSTVIEW)
			{
				trialObject.gameObject.SetActive(false);
				trialObject.gameObject.SetLogicalPosition(0, -0.5f);
			}
			else
			{
				// Uses the position PlaceItems wrote, e.g. three items with default size 0.36 land
				// on one row at x = -0.36, 0, 0.36 with y = 0.
				trialObject.gameObject.SetLogicalPosition(item.logicalPosition.x, item.logicalPosition.y);
			}
			trialObjects.Add(trialObject);
		}
		return trialObjects;
	}

	public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0, CollisionType collision = CollisionType.CIRCLE)
	{
		if (item == null)
			return null;
		if (itemPrefab == null)
		{
			// Loaded only when itemPrefab is still null; later calls reuse the stored asset.
			itemPrefab = Resources.Load<TrialObject>("ItemObject");
		}

		// Find an inactive trial item to be cloned
		BaseTrialObject itemToBeCloned = null;
		// The first DEACTIVATED pooled object is reset and reused; a new one is instantiated only
		// when none is free.
		for (int i = 0; i < trialItemPool.Count; i++)
		{
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
			{
				itemToBeCloned = trialItemPool[i];
				ResetItemObject(itemToBeCloned);
				if (item.canClick)
					itemToBeCloned.gameObject.SetClickable();
				break;
			}
		}
		// If no matching item is found, create a new one
		if (itemToBeCloned == null)
		{
			itemToBeCloned = GameObject.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add(itemToBeCloned);
		}
		itemToBeCloned.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
		SetTrialItemParent(itemToBeCloned.transform, true);
		itemToBeCloned.name = "ItemObject " + item.name;
		itemToBeCloned.Item = item;

		itemToBeCloned.gameObject.SetObjectLayer(ObjectLayer.TRIAL);

		// Without a stored layout, or with a non-custom one, the object is scaled from itemSize; a
		// custom layout keeps its current scale.
		if (lastLayout == null || !lastLayout.customLayout)
		{
			PositionAndScaleItem(itemToBeCloned.gameObject, new Vector2(x, y), itemSize);
		}

		// Render text
		if (showText && text != null && text.Length > 0 && item.itemType != ItemType.TEXT)
		{
			TextRenderer.SetText(itemToBeCloned.gameObject, text);
		}
		itemToBeCloned.tag = GameObjectType.INGAME.tag;
		if ((item.itemType == ItemType.NORMAL || item.itemType == ItemType.DISTRACTOR))
		{
			// Only clickable NORMAL or DISTRACTOR items showing a background get baseMaterial and
			// a highlighter holding both materials.
			if (item.canClick && item.GetShowItemBackground())
			{
				itemToBeCloned.gameObject.SetMaterial(baseMaterial);
				MeshItemHighlighter randomMeshColor = itemToBeCloned.gameObject.AddComponent<MeshItemHighlighter>();
				randomMeshColor.baseMaterial = baseMaterial;
				randomMeshColor.highlightMaterial = highlightMaterial;
			}
		}

		return itemToBeCloned;
	}


}
