/*
 * Shows the card-related or the avatar-related groups of UI objects for the chosen tab and hides
 * the others. Unassigned entries in either array are skipped.
 */
using UnityEngine;

public class InventoryInfoPanel : MonoBehaviour
{
    public GameObject[] cardRelated;
    public GameObject[] avatarRelated;
    public GameObject colorChooser;
    internal void ShowHideObjects(bool showCardRelated, bool showAvatarRelated)
    {
        foreach (var item in cardRelated)
        {
            if (item)
            {
                item.SetActive(showCardRelated);
            }
        }
        foreach (var item in avatarRelated)
        {
            if (item)
            {
                item.SetActive(showAvatarRelated);
            }
        }
    }

    public void SwitchTab(BaseInventory.InventoryTab tab)
    {
        bool showCardRelated = true, showAvatarRelated = false;
        // None and any unlisted value share the Cards branch, which also hides the color chooser;
        // Wearables leaves the color chooser as it is.
        switch (tab)
        {
            case BaseInventory.InventoryTab.Cards:
            default:
                showCardRelated = true;
                showAvatarRelated = false;
                colorChooser.SetActive(false);
                break;
            case BaseInventory.InventoryTab.Wearables:
                showCardRelated = false;
                showAvatarRelated = true;
                break;
        }
        ShowHideObjects(showCardRelated, showAvatarRelated);
    }
}
