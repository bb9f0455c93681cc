/*
 * Each time the object is enabled, shows the adopt button only when servers are in use, the
 * current user is not local, the game server is reachable, and the current group or the saved
 * default group 0 has unregistered players. In every other case it hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

using QuateVia;
using QuateVia.user;

public class AdoptButtonVisibility : MonoBehaviour
{
    public GameObject adoptButton;

    private void OnEnable()
    {    
        if(adoptButton != null)
        {
            if(QuateVia.game.GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && QuateVia.connection.GameServer.ConnectionAvailable 
            )
            {             
                var tempGroup = QuateVia.player.PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(0));

                bool unregisteredPlayers = UserHandler.Instance.CurrentUser.CurrentGroup.HasUnregisteredPlayers()
                    || tempGroup != null && tempGroup.HasUnregisteredPlayers();

                adoptButton.SetActive(unregisteredPlayers);
            }   
            else
            {
                adoptButton.SetActive(false);
            }
        }
    }
}
