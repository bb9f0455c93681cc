/*
 * Abstract contract for a component that builds trial item objects and tracks which ones are
 * active. It generates a trial's items with event listeners, switches clicking on or off for them,
 * and moves each item between an active parent and a pool parent.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

public abstract class BaseItemFactory : MonoBehaviour
{
    public abstract List<BaseTrialObject> activeTrialObjects { get; protected set; }

    public abstract void ResetTrialItems();

    public abstract IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<QuateVia.game.BaseEvent> eventListener, GameEventListener<QuateVia.game.BaseEvent> removeItemListener = null);

    public abstract BaseTrialObject CreateItem(TrialItem item);

    public abstract void SetTrialItemsClickable(bool value);

    public abstract void ResetItemObject(BaseTrialObject trialObject);

    public abstract void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays = true);

    public abstract BaseTrialObject ItemPrefab { get; }
}
