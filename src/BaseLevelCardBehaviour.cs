/*
 * Level card whose use stores one action in GameHandler's single ActiveLevelCardAction slot; while
 * that slot is filled, no further level card can be used.
 */
using System;
using QuateVia.ingame;
using UnityEngine;

public abstract class BaseLevelCardBehaviour : BaseCardBehaviour
{
    protected abstract System.Action LevelStartedAction();

    public override bool CanUse()
    {
        if (GameHandler.Instance.ActiveLevelCardAction != null)
            return false;

        return true;
    }

    public override bool Use()
    {
        if (!CanUse())
            return false;

        // The subclass builds the action at use time, and the returned delegate is what gets
        // stored.
        GameHandler.Instance.ActiveLevelCardAction = LevelStartedAction();
        ErrorLog.LogInfo("Used level card: " + gameObject.name);
        return true;
    }

    public override CardCategory GetCategory()
    {
        return CardCategory.MAP;
    }
}
