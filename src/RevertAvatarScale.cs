/*
 * Picks the icon of a revert button from which avatar part is scaled and in which direction. When
 * the button is used, it removes an active timed avatar scaler together with its saved progress
 * setting.
 */
using UnityEngine;
using UnityEngine.UI;

using QuateVia.player;
using QuateVia.avatar;

public class RevertAvatarScale : MonoBehaviour 
{
	public Sprite giantHeadSprite;
	public Sprite tinyHeadSprite;
	public Sprite giantAvatarSprite;
	
	public Image buttonIcon;

    /// <summary>
    /// Body always gets the giant-avatar icon; parts other than Body and Head leave the icon
    /// unchanged.
    /// </summary>
    public void SelectScalerSprite(AvatarBodyPart part, Vector3 scale)
    {
        if(part == AvatarBodyPart.Body)
        {
            buttonIcon.sprite = giantAvatarSprite;
        }        
        else if (part == AvatarBodyPart.Head)
        {
            // Only the x component decides: a head at scale (0.5, 0.5, 0.5) shows the tiny-head
            // icon, and one at 1 or above shows the giant-head icon.
            if (scale.x < 1)
            {
                buttonIcon.sprite = tinyHeadSprite;
            }
            else
            {
                buttonIcon.sprite = giantHeadSprite;
            }
        }
    }

    public void CancelAvatarScaler()
    {
        TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();
        // With no scaler in the scene, nothing happens and the saved data stays as it is.
        if(scaler != null)
        {
            Destroy(scaler);
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);

            if(QuateVia.Game.IsDebugBuild)
                Debug.Log("Reverted avatar scaler.");
        }
    }
}
