/*
 * Hooks the required Button's click, once in Awake, to activating the game's shop module.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    /**
     * Button that opens the shop.
     */
    [RequireComponent(typeof(Button))]
    public class ShopButton : MonoBehaviour
    {
        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OpenShop);
        }

        private void OpenShop()
        {
            Game.Instance.ActivateModule(SceneName.ShopModule);
        }
    }
}
