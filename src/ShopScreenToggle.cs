/*
 * Button handler that switches the game to the shop module.
 */
using QuateVia;
using UnityEngine;

public class ShopScreenToggle : MonoBehaviour
{
    public void OnClick()
    {
        Game.Instance.ActivateModule(SceneName.ShopModule);
    }
}
