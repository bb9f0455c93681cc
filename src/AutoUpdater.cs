using QuateVia;
using QuateVia.files;
using QuateVia.updater;
using UnityEngine;

public class AutoUpdater : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and survives scene loads.
    /// </summary>
    static bool added = false;

    public AutoUpdater()
    {
    }

    void Start()
    {
        if (!added && GameConstants.USE_CUSTOM_AUTOUPDATER)
        {
            added = false; // Add only once on start! To persist after loading a new game.

            AutoUpdaterFactory.Init(gameObject);
        }
    }

    void OnDestroy()
    {
        // Skipped once the game has exited; otherwise the shared handler is only disabled, not
        // destroyed.
        if (!Game.Exited && PCUpdateHandler.instance != null)
        {
            PCUpdateHandler.instance.enabled = false;
        }

    }

}
