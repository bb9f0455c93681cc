/*
 * Item factory that never creates items. When it starts, it adds the trial objects assigned in the
 * inspector to the active list, so objects that persist across trials are counted as active;
 * CreateItem and GenerateTrial throw.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;

using UnityEngine;

public class DummyItemFactory : ItemFactory
{
    [Header("DummyItemFactory")]
    [Tooltip("This list contains the initial trial objects in a trial. " +
        "This value is usefull if the trial objects are persistens and we want them to stay in active trial pool")]
    public List<BaseTrialObject> initialActiveTrialObjects = new List<BaseTrialObject>();

    private void Start()
    {
        activeTrialObjects.AddRange(initialActiveTrialObjects);
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        throw new NotImplementedException();
    }
}
