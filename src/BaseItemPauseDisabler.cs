/*
 * Abstract component that shows or hides a trial's item objects when the game pauses.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseItemPauseDisabler : MonoBehaviour
{
    public abstract void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible);
}
