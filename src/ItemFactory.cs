/*
 * Shared item factory that keeps two lists: a pool of trial objects and the subset that is
 * currently active. SetTrialItemParent changes both at once, adding an object to the active list
 * as it is parented under the active holder and removing it as it goes back under the pool holder.
 * Each holder is found or created by name the first time it is used, unless it was set in the
 * inspector. The factory subscribes to the game's pause event and passes the pause state to a
 * pause disabler, which hides the active items while the game is paused.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.utils;
using UnityEngine;

public abstract class ItemFactory : BaseItemFactory
{
    public const string TRIAL_ITEMS_POOL_NAME = "TrialItemsPool";
    public const string TRIAL_ITEMS_OBJ_NAME = "ActiveTrialItems";

    [SerializeField]
    [Header("ItemFactory")]
    private Transform _itemsPoolHolder;

    [Tooltip("The items holder transform that will act as a parent to all the active trial item objects.")]
    [SerializeField]
    private Transform activeTrialItemsHolder;

    [Tooltip("The items holder that will be disabled when the game is paused. If no value is set, use activeTrialItemsHolder.")]
    [SerializeField]
    private Transform itemsHolderToDisable;

    [SerializeField]
    protected BaseTrialObject itemPrefab;

    /// <summary>
    /// These are the objects this factory owns. ResetTrialItems walks this list, and
    /// RemoveItemObject removes objects from it.
    /// </summary>
    protected List<BaseTrialObject> trialItemPool;

    protected Transform ItemsPoolHolder
    {
        get
        {
            // The holder is looked up or created once and then cached. A scene object that already
            // has this name is reused.
            if (_itemsPoolHolder == null)
            {
                var poolHolder = GameObjectExtensions.FindOrCreateGameObject(TRIAL_ITEMS_POOL_NAME);
                _itemsPoolHolder = poolHolder.transform;
            }
            return _itemsPoolHolder;
        }
    }

    protected Transform ActiveTrialItemsHolder
    {
        get
        {
            // This holder is resolved the same way as the pool holder, using its own name.
            if (activeTrialItemsHolder == null)
            {
                var activeItemsHolder = GameObjectExtensions.FindOrCreateGameObject(TRIAL_ITEMS_OBJ_NAME);
                activeTrialItemsHolder = activeItemsHolder.transform;
            }
            return activeTrialItemsHolder;
        }
    }

    public BaseItemPauseDisabler itemPauseDisabler;

    public override BaseTrialObject ItemPrefab { get { return itemPrefab; } }

    public override List<BaseTrialObject> activeTrialObjects { get; protected set; }

    private void Awake()
    {
        // Both lists are created here, so any method that uses them must not run before Awake.
        trialItemPool = new List<BaseTrialObject>(8);
        activeTrialObjects = new List<BaseTrialObject>(8);

        Game.Instance.PauseEvent += OnPause;

        // If no holder to hide is set, the active holder is used, and reading it creates that
        // holder if needed.
        if (itemsHolderToDisable == null)
        {
            itemsHolderToDisable = ActiveTrialItemsHolder;
        }

        // The disabler is chosen in this order: the inspector value, then any
        // BaseItemPauseDisabler in the scene, then a new ItemTextPauseDisabler added to this
        // object.
        if (itemPauseDisabler == null)
        {
            itemPauseDisabler = FindObjectOfType<BaseItemPauseDisabler>();
            if (itemPauseDisabler == null)
            {
                itemPauseDisabler = gameObject.AddComponent<ItemTextPauseDisabler>();
            }
        }
    }

    private void OnDestroy()
    {
        // The handler is unsubscribed only while the game has not exited.
        if (!Game.Exited)
        {
            Game.Instance.PauseEvent -= OnPause;
        }
    }

    private void OnPause(bool value, PauseCause cause)
    {
        // Nothing is done when no items are active. A value of true means paused, so visibility is
        // passed as its inverse.
        if (itemPauseDisabler != null && itemsHolderToDisable != null && activeTrialObjects.Count > 0)
        {
            itemPauseDisabler.SetTrialItemsVisible(itemsHolderToDisable.gameObject, activeTrialObjects, !value);
        }
    }

    public override void ResetTrialItems()
    {
        if (trialItemPool != null)
        {
            // The loop walks backwards so that RemoveAt does not shift entries that have not been
            // visited yet. Destroyed objects compare equal to null and are dropped; every other
            // object is reset and moved under the pool holder.
            for (int i = trialItemPool.Count - 1; i >= 0; i--)
            {
                var trialObject = trialItemPool[i];
                if (trialObject == null)
                {
                    trialItemPool.RemoveAt(i);
                }
                else
                {
                    ResetItemObject(trialItemPool[i]);
                }
            }
        }
    }

    public void ResetActiveTrialItems()
    {
        // ResetItemObject removes each object from this same list. Walking backwards means each
        // removal only shifts entries that were already handled.
        for (int i = activeTrialObjects.Count - 1; i >= 0; i--)
        {
            var trialObject = activeTrialObjects[i];
            if (trialObject == null)
            {
                activeTrialObjects.RemoveAt(i);
            }
            else
            {
                ResetItemObject(trialObject);
            }
        }
    }

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener,
        GameEventListener<BaseEvent> removeItemListener)
    {
        throw new System.NotImplementedException();
    }

    public override void SetTrialItemsClickable(bool value)
    {
        // Only items whose data has canClick change state: true makes them ACTIVE and false makes
        // them DISABLED. Items with no data keep their current state.
        for (int i = 0; i < activeTrialObjects.Count; i++)
        {
            var item = activeTrialObjects[i];
            if (item.Item != null && item.Item.canClick)
            {
                item.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
            }
        }
    }

    public override void ResetItemObject(BaseTrialObject trialObject)
    {
        // The object is reset first, so it is deactivated before it is moved under the pool
        // holder.
        trialObject.ResetTrialObject();
        SetTrialItemParent(trialObject.transform, false);
    }

    public override void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays = true)
    {
        var trialObject = item.GetComponent<BaseTrialObject>();
        // List membership and the parent change together, and the Contains checks keep duplicates
        // out of the list. A transform without a BaseTrialObject is only reparented. With
        // worldPositionStays true, the item keeps its world position under its new parent.
        if (activeParent)
        {
            if (trialObject != null && !activeTrialObjects.Contains(trialObject))
            {
                activeTrialObjects.Add(trialObject);
            }
            item.SetParent(ActiveTrialItemsHolder, worldPositionStays);
        }
        else
        {
            if (trialObject != null && activeTrialObjects.Contains(trialObject))
            {
                activeTrialObjects.Remove(trialObject);
            }
            item.SetParent(ItemsPoolHolder, worldPositionStays);
        }
    }

    public void SetTrialItemEnabled(BaseTrialObject trialObject, bool value)
    {
        // The parent is set first and the state second. Enabling adds the object to the active
        // list and sets ACTIVE. Disabling moves it to the pool and sets DISABLED rather than
        // DEACTIVATED, so the base Deactivate step does not run.
        SetTrialItemParent(trialObject.transform, value, true);
        trialObject.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
        trialObject.TextEnabled = value;
    }

    internal void RemoveItemObject(BaseTrialObject trialObject)
    {
        // Removes the object from both lists without resetting it or changing its parent.
        activeTrialObjects.Remove(trialObject);
        trialItemPool.Remove(trialObject);
    }
}
