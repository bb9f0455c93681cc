using UnityEngine;

/// <summary>
/// The game's log of notable events and errors, written to the Unity log.
/// </summary>
public static class ErrorLog
{
    public static bool sendInEditor = false;
    public static bool notifyDevelopersOfErrors = false;

    public static void LogInfo(string message)
    {
        Debug.Log(message);
    }

    public static void LogError(string message)
    {
        // Error level, so it shows as an error in the Unity console.
        Debug.LogError(message);
    }
}
