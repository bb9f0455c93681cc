/*
 * Adds an object named "Updater" carrying a PCUpdateHandler under the game's persistent object,
 * but only in Windows or Linux standalone builds. Init always calls InitPC, but the Conditional
 * attributes drop that call from any build that defines neither symbol, so Init does nothing
 * there.
 */
using System.Diagnostics;
using QuateVia;
using QuateVia.updater;
using UnityEngine;

public class AutoUpdaterFactory
{
    internal static void Init(GameObject gameObject)
    {
        InitPC(gameObject);
    }

    [Conditional("UNITY_STANDALONE_WIN"), Conditional("UNITY_STANDALONE_LINUX")]
    private static void InitPC(GameObject gameObject)
    {
        InitPCPlayer(gameObject);
    }

    private static void InitPCPlayer(GameObject gameObject)
    {
        var updater = Game.PersistentObject.transform.FindChild("Updater");
        // Looking for an existing child first means that calling Init again does not add a second
        // handler.
        if (updater == null)
        {
            updater = new GameObject("Updater").transform;
            updater.transform.parent = Game.PersistentObject.transform;
            updater.gameObject.AddComponent<PCUpdateHandler>();
        }
    }
}
