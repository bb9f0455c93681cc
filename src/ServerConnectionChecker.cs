using UnityEngine;
using QuateVia.connection;

/// <summary>
/// Shows the given object while the authentication server is not reachable.
/// </summary>
public class ServerConnectionChecker : MonoBehaviour {

    public GameObject obj;

    void Update() {
        // Polled every frame, so the object follows connection changes without events.
        obj.SetActive(!AuthServer.ConnectionAvailable);
    }
}
