/*
 * Hides itself on enable unless servers are in use and the current user is not local.
 */
using QuateVia.game;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class ChangePasswordButton : MonoBehaviour
    {
        void OnEnable()
        {
            gameObject.SetActive(GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal);
        }
    }
}
