/*
 * Shows or hides UI trial items by toggling their image, their text and, depending on two
 * inspector flags, their background and interactivity. Objects that are not UITrialObjects are
 * skipped with a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIItemPauseDisabler : BaseItemPauseDisabler
{
    [SerializeField]
    private bool controlItemBackground = true;

    [SerializeField]
    private bool controlItemInteractability = true;
    
    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        for (int i = 0; i < itemObjects.Count; i++)
        {
            UITrialObject trialObject = itemObjects[i] as UITrialObject;

            if (trialObject == null)
            {
                Debug.LogWarning("UIItemPauseDisabler should only be used with UITrialObjects!");
                continue;
            }

            if (trialObject.itemImage != null)
            {
                // The Image component is disabled rather than its GameObject, so the item keeps
                // its place in the layout.
                trialObject.itemImage.enabled = visible;
            }
            
            if (trialObject.text != null)
            {
                trialObject.text.gameObject.SetActive(visible);
            }

            if (controlItemBackground && trialObject.itemBackground != null)
            {
                trialObject.itemBackground.enabled = visible;
            }

            if (controlItemInteractability && trialObject.selectable != null)
            {
                // While hidden, items cannot be clicked, and showing them makes them interactable
                // again.
                trialObject.selectable.interactable = visible;
            }
        }
    }
}
