/*
 * Switches the game to the sticker book scene when its OnClick is called.
 */
using UnityEngine;
using QuateVia;

public class StickerBookButton : MonoBehaviour
{
    public void OnClick()
    {
        Game.Instance.ActivateModule(SceneName.Stickerbook);
    }
}
