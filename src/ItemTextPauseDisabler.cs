using System.Collections.Generic;
using UnityEngine;

public class ItemTextPauseDisabler : BaseItemPauseDisabler
{
    /// <summary>
    /// itemsHolder is ignored. Only the first TMP_Text under each item is toggled, and the rest of
    /// the item stays visible.
    /// </summary>
    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> activeItemObjects, bool visible)
    {
        for (int i = 0; i < activeItemObjects.Count; i++)
        {
            var activeItemObj = activeItemObjects[i];
            var text = activeItemObj.gameObject.GetComponentInChildrenRecursive<TMPro.TMP_Text>();
            if (text != null)
            {
                text.gameObject.SetActive(visible);
            }
        }
    }
}
