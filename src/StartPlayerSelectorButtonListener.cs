/*
 * A click opens the player selector. If the current user is still fetching players, it first shows
 * that fetch's progress and opens the selector from the completion callback.
 */
using UnityEngine;
using QuateVia.user;
using QuateVia.connection;
using System.Collections.Generic;
using QuateVia.playerselector;
using QuateVia.player;

public class StartPlayerSelectorButtonListener : MonoBehaviour {
    static GraphoConnection.GetPlayersCallback rx;
    void OnClick() {
        if (UserHandler.Instance.CurrentUser.IsFetchingPlayers()) {
            UserHandler.Instance.CurrentUser.ShowPlayerFetchProgress(
                delegate(User user, List<Player> players) {
                    PlayerSelector.StartPlayerSelector();
                    return;
                }
            );
        }
        else {
            PlayerSelector.StartPlayerSelector();
        }
    }
}
