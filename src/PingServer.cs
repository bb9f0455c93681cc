/*
 * Lets UI buttons check the auth, game and log servers by asking each one for its server time.
 * Each Ping method disables the canvas group and queues a call on that server's singleton. When
 * the reply arrives, it re-enables the group and raises the matching PingEvent with the status
 * code. On OK, while the current scene is login, it activates the login module again. The three
 * methods differ only in the server and the event they use.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using QuateVia;
using QuateVia.connection;

public class PingServer : MonoBehaviour {

    [Serializable]
    public class PingEvent : UnityEvent<GraphoStatusCode> { }

    public CanvasGroup canvasGroup;
    public PingEvent authPingEvent;
    public PingEvent gamePingEvent;
    public PingEvent logPingEvent;

    public void PingAuth() {
        // Input stays blocked until the reply callback restores it; nothing else in this class
        // sets interactable back to true.
        canvasGroup.interactable = false;
        AuthServer.Instance.QueueNetworkCall(() =>
        {
            AuthServer.Instance.GetServerTime((statusCode, timeStamp) =>
            {
                canvasGroup.interactable = true;
                // Each event field is checked for null before Invoke, so a missing field is
                // skipped.
                if (authPingEvent != null)
                {
                    authPingEvent.Invoke(statusCode);
                }
                // If module has exited while waiting for ping, respond by
                // activating a new scene
                if (statusCode == GraphoStatusCode.OK && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.login)
                {
                    // This runs only for OK while the scene is login; a failed ping leaves the
                    // scene alone and reports its code only through the event.
                    Ekapeli.EkapeliInstance.ActivateModule(SceneName.login);
                }
            });
        }, 10);
        

	}

    public void PingGame() {
        canvasGroup.interactable = false;
        GameServer.Instance.QueueNetworkCall(() =>
        {
            GameServer.Instance.GetServerTime((statusCode, timeStamp) =>
            {
                canvasGroup.interactable = true;
                if (gamePingEvent != null)
                {
                    gamePingEvent.Invoke(statusCode);
                }
                // If module has exited while waiting for ping, respond by
                // activating a new scene
                if (statusCode == GraphoStatusCode.OK && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.login)
                {
                    Ekapeli.EkapeliInstance.ActivateModule(SceneName.login);
                }
            });
        }, 10);
    }

    public void PingLog() {
        canvasGroup.interactable = false;
        LogServer.Instance.QueueNetworkCall(() =>
        {
            LogServer.Instance.GetServerTime((statusCode, timeStamp) =>
            {
                canvasGroup.interactable = true;
                if (logPingEvent != null)
                {
                    logPingEvent.Invoke(statusCode);
                }
                // If module has exited while waiting for ping, respond by
                // activating a new scene
                if (statusCode == GraphoStatusCode.OK && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.login)
                {
                    Ekapeli.EkapeliInstance.ActivateModule(SceneName.login);
                }
            });
        }, 10);
    }

}
