/*
 * At Start, and only when GameSettings.useServers is set, switches the user panel between its
 * local and online layouts for the current user; otherwise every panel keeps its scene state. A
 * local user gets the local panel with no name, and the connection warnings and player-group panel
 * are hidden. An online user gets their user name, with those panels shown.
 */
using UnityEngine;
using TMPro;
using QuateVia.game;
using QuateVia.user;

namespace QuateVia.playerselector
{
    public class LoggedUserName : MonoBehaviour
    {
        public GameObject onlinePanel;
        public GameObject localPanel;
        public TextMeshProUGUI userName;
        public ConnectionWarnings warnings;
        public GameObject playerGroupPanel;

        // Use this for initialization
        void Start ()
        {
            if (game.GameSettings.useServers)
            {
                UpdateUserNamePanel();
            }
        }

        void UpdateUserNamePanel()
        {
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                localPanel.SetActive(true);
                onlinePanel.SetActive(false);
                userName.text = null;
                warnings.gameObject.SetActive(false);
                // playerGroupPanel may be left unassigned, but the other references must be set.
                if (playerGroupPanel != null)
                {
                    playerGroupPanel.SetActive(false);
                }
            }
            else
            {
                userName.text = UserHandler.Instance.CurrentUser.UserName;
                onlinePanel.SetActive(true);
                localPanel.SetActive(false);
                warnings.gameObject.SetActive(true);
                if (playerGroupPanel != null)
                {
                    playerGroupPanel.SetActive(true);
                }
            }
        }
    }
}
