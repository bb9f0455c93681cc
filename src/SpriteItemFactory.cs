/*
 * Builds sprite-based trial items in the scene from a pool and lays them out. GenerateTrial
 * records the layout in lastLayout, resets the pool and hands the query, text and distractor items
 * to PlaceItems. It then creates an object for every trial item through CreateItem and gives it a
 * logical position and a click listener. CreateItem reads lastLayout to decide whether to position
 * and scale each object itself. While the component is enabled, a resolution change re-places the
 * active pooled objects unless the layout is custom.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.rendering;
using UnityEngine;
using TMPro;

/// <summary>
/// ItemFactory that spawns and renders items of type SpriteTrialObject.
/// Respects the x and y positions given in the trial item when creating the items to scene
/// if lastLayout.customLayout is set to true. Use this setting on levels that consist of
/// specific positioning of items that must look the same and be placed based on their sizes.
/// Example this with the camera moving trial game type.
/// </summary>
public class SpriteItemFactory : PositioningItemFactory
{
    [Header("SpriteItemFactory")]
    public Sprite baseSprite;
    public Sprite correctSprite;
    public Sprite wrongSprite;

    public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout,
        GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
    {
        // CreateItem and ResolutionChanged both read this stored layout, so it must be set before
        // any item is created.
        lastLayout = layout;

        ResetTrialItems();
        
        List<BaseTrialObject> trialItemObjects = new List<BaseTrialObject>();

        // Only these three item types are laid out by PlaceItems; model, postview and other types
        // get fixed or stored positions in the loop below.
        List<TrialItem> itemsToSpawn = new List<TrialItem>();
        IList<TrialItem> trialItems = activeTrial.Items;
        for (int i = 0; i < trialItems.Count; i++)
        {
            TrialItem item = trialItems[i];
            if (item.itemType == ItemType.QUERY || item.itemType == ItemType.TEXT || item.itemType == ItemType.DISTRACTOR)
            {
                itemsToSpawn.Add(item);
            }
        }

        // An override below 0.01 counts as unset. For example, 0.0 selects DEFAULT_ITEM_SIZE,
        // while 0.5 is used as given.
        float itemSize = (overridingItemSize < 0.01f) ? DEFAULT_ITEM_SIZE : overridingItemSize;
        // The value PlaceItems returns is what CreateItem receives as its item size in the loop
        // below.
        float maxTextWidthRatio = PlaceItems(itemsToSpawn, layout, itemSize, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y,
            DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);
        List<TextMeshPro> itemTexts = null;
        // This loop covers every trial item, not only the placed subset, so models and postviews
        // also get scene objects.
        foreach (TrialItem item in trialItems)
        {
            BaseTrialObject trialItemObject = CreateItem(maxTextWidthRatio, item, item.RichText);

            if (item.canClick)
            {
                // Only clickable items forward mouse clicks to the game's listener.
                trialItemObject.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);
            }

            if (item.itemType == ItemType.MODEL)
            {
                trialItemObject.gameObject.SetLogicalPosition(0.0f, -0.8f);
            }
            else if (item.itemType == ItemType.POSTVIEW)
            {
                // A postview is forced active and centred just below the middle; a model sits
                // lower, at -0.8.
                trialItemObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                trialItemObject.gameObject.SetLogicalPosition(0.0f, -0.5f);
            }
            else
            {
                // For the other types this uses the position stored on the trial item.
                trialItemObject.gameObject.SetLogicalPosition(item.logicalPosition.x, item.logicalPosition.y);
            }

            trialItemObjects.Add(trialItemObject);

            // Text components are collected lazily, so a trial without any text allocates no list
            // and skips normalisation.
            var itemText = trialItemObject.GetComponentInChildren<TextMeshPro>();
            if (itemText != null)
            {
                if (itemTexts == null)
                {
                    itemTexts = new List<TextMeshPro>();
                }

                itemTexts.Add(itemText);
            }
        }

        // Normalize item text size
        if (itemTexts != null)
        {
            // Normalising the whole set at once brings every item's text to a common size.
            ItemTextResizer.NormalizeTextSize(itemTexts);
        }

        return trialItemObjects;
    }

    public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0.0f, float y = 0.0f, float speedX = 0.0f, float speedY = 0.0f, CollisionType collision = CollisionType.CIRCLE)
    {
        if (itemPrefab == null)
        {
            // The prefab is loaded from Resources on first use and then kept for later calls.
            itemPrefab = Resources.Load<TrialObject>("ItemObject");
        }

        BaseTrialObject trialItemObject = null;

        // The pool reuses the first object in the DEACTIVATED state; objects in any other state
        // are still in use.
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                trialItemObject = trialItemPool[i];
                ResetItemObject(trialItemObject);
                
                // Only reused objects are made clickable here, and only when the item allows
                // clicks.
                if (item != null && item.canClick)
                {
                    trialItemObject.gameObject.SetClickable(true);
                }                

                break;
            }
        }

        if (trialItemObject == null)
        {
            trialItemObject = Instantiate<BaseTrialObject>(itemPrefab) as TrialObject;
            trialItemPool.Add(trialItemObject);

            // New sprite objects receive the factory's base sprite, and ResetTrialObject restores
            // it on every later reset.
            if (trialItemObject is SpriteTrialObject)
            {
                ((SpriteTrialObject)trialItemObject).baseSprite = baseSprite;
            }

            ResetItemObject(trialItemObject);
        }

        trialItemObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        SetTrialItemParent(trialItemObject.transform, true, true);

        if (item != null)
        {
            trialItemObject.name = "ItemObject " + item.name;
            trialItemObject.Item = item;
        }

        trialItemObject.gameObject.SetObjectLayer(ObjectLayer.Interactable);

        // With a custom layout, the factory neither scales nor positions the object here;
        // GenerateTrial sets its logical position instead.
        if (lastLayout == null || !lastLayout.customLayout)
        {
            PositionAndScaleItem(trialItemObject.gameObject, new Vector2(x, y), itemSize);
        }

        trialItemObject.gameObject.AddOrGetComponent<WispTarget>();

        // An item with an image but no rich text is shown as a picture only, and its Text child is
        // hidden.
        if (item != null && !string.IsNullOrEmpty(item.Image) && string.IsNullOrEmpty(item.RichText))
        {
            showText = false;
            var textChild = trialItemObject.transform.Find("Text");
            if (textChild != null)
            {
                textChild.gameObject.SetActive(false);
            }
        }

        // TEXT items and empty strings get no text through TextRenderer here.
        if (item != null && item.itemType != ItemType.TEXT && showText && text != null && text.Length > 0)
        {
            TextRenderer.SetText(trialItemObject.gameObject, text, 0.0f, 0.0f, TextAnchor.MiddleCenter, TextAlignment.Center);
        }

        trialItemObject.tag = GameObjectType.INGAME.tag;

        return trialItemObject;
    }

    private void OnEnable()
    {
        // The callback re-places items whenever the screen resolution changes while this factory
        // is enabled.
        ResolutionChange.Instance.AttachListener(ResolutionChanged, true);
    }

    private void OnDisable()
    {
        // Once the game has exited, the listener is left attached.
        if (Game.Exited) return;

        ResolutionChange.DetachListener(ResolutionChanged);
    }

    private void ResolutionChanged()
    {
        // Custom layouts keep their authored positions, and with no stored layout there is nothing
        // to re-place.
        if (lastLayout == null || lastLayout.customLayout)
        {
            return;
        }

        // Copy list to avoid the InvalidOperationException
        // if the resolution is changed while still in a callback.
        List<BaseTrialObject> activeItems = new List<BaseTrialObject>();
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            if (trialItemPool[i].gameObject.activeSelf)
            {
                activeItems.Add(trialItemPool[i]);
            }
        }
        // Don't re-arrange items if there are no items active.
        if (activeItems.Count <= 0) return;

        // This re-places the scene objects themselves in the default item area with the recorded
        // layout. The returned ratio is not used here.
        PlaceItems(activeItems, lastLayout, 0.0f, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y,
            DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);
    }
}
