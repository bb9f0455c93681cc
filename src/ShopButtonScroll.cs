/*
 * Shows the left and right scroll arrows only when the list can scroll and is not already at that
 * end.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopButtonScroll : MonoBehaviour
{
    public ScrollRect scrollRect;
    public AvatarSyncWithScrollBar avatarSync;
    public GameObject leftButton;
    public GameObject rightButton;

    internal void UpdateButtons()
    {
        if(!avatarSync.canScroll)
        {
            leftButton.SetActive(false);
            rightButton.SetActive(false);
        } else
        {
            float pos = scrollRect.horizontalNormalizedPosition;

            // The 0.001 margins hide an arrow when the scroll is within a hair of its end, so tiny
            // float offsets do not leave it showing.
            leftButton.SetActive(pos > 0.001f);
            rightButton.SetActive(pos < 0.999f);
        }
    }
}
