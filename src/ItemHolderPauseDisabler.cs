using System.Collections.Generic;
using UnityEngine;

public class ItemHolderPauseDisabler : BaseItemPauseDisabler
{
    /// <summary>
    /// Holds the holder's own active flag from the last hide, so showing restores it and an
    /// inactive holder stays inactive.
    /// </summary>
    private bool itemsHolderActiveBeforePause;

    /// <summary>
    /// itemObjects is ignored; the whole holder is toggled. Showing before any hide deactivates it,
    /// because the flag starts false.
    /// </summary>
    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (itemsHolder != null)
        {
            if (!visible)
            {
                //before pauseing, we need to check should the entire item holder be disabled instead of disabling each of the items
                itemsHolderActiveBeforePause = itemsHolder.activeSelf;

                if (itemsHolderActiveBeforePause)
                {
                    itemsHolder.SetActive(false);
                }
            }
            else
            {
                itemsHolder.SetActive(itemsHolderActiveBeforePause);
            }
        }
    }
}
