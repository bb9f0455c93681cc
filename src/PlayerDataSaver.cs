/*
 * Collects player data objects that have changed and writes each one to disk when the application
 * pauses, loses focus or quits, or when SaveToDisk is called directly. CreateInstance builds the
 * single shared instance and hooks its handlers to the application events of the persistent game
 * object. SubmitChangedData queues objects into a shared set under a lock, and Save takes a
 * snapshot of that set, clears it, then serializes and stores each queued object.
 */
using System.Collections.Generic;
using QuateVia.player;
using QuateVia;

/// <summary>
/// Player data saver. Listens to application events of the PersistentObject in the game.
/// </summary>
[UnityEngine.DisallowMultipleComponent]
public class PlayerDataSaver
{
    /// <summary>
    /// Receives the number of queued objects at the moment a save begins.
    /// </summary>
    public delegate void SavingStartedEventHandler(int changedDataCount);
    public event SavingStartedEventHandler SavingStarted;

    public static PlayerDataSaver Instance { get; private set; }

    public static void CreateInstance()
    {
        // Only the first call creates the instance; later calls do nothing, so the event handlers
        // are attached at most once.
        if (Instance == null)
        {
            Instance = new PlayerDataSaver();
            // When no persistent object exists, no application events are hooked, and saving
            // happens only through explicit SaveToDisk calls.
            if (Game.PersistentObjectExists())
            {
                PlayerDataSaverEvents events = Game.PersistentObject.AddOrGetComponent<PlayerDataSaverEvents>();
                events.OnApplicationPauseListener += Instance.OnApplicationPause;
                events.OnApplicationFocusListener += Instance.OnApplicationFocus;
                events.OnApplicationQuitListener += Instance.OnApplicationQuit;
            }
        }
    }

    /// <summary>
    /// Because this is a set, an object submitted several times before a save is written once.
    /// </summary>
    private HashSet<ISaveablePlayerData> changedData = new HashSet<ISaveablePlayerData>();

    internal void SubmitChangedData(ISaveablePlayerData data, DataChangeImportance importance)
    {
        Player player = data.GetPlayer();
        // Changes for a player that is missing or read-only are dropped and never written.
        if (player == null || player.readOnly)
        {
            return;
        }
        lock (changedData)
        {
            changedData.Add(data);
        }
    }

    private void Save()
    {
        if (SavingStarted != null)
        {
            int changedDataCount = 0;
            lock (changedData)
            {
                changedDataCount = changedData.Count;
            }
            SavingStarted(changedDataCount);
        }
        // An InvalidOperationException thrown here is swallowed without logging; any other
        // exception is logged.
        try
        {
            List<ISaveablePlayerData> toSave;
            // The snapshot is taken and the set cleared inside one lock, so objects submitted
            // while saving is under way are queued for the next save.
            lock (changedData)
            {
                toSave = new List<ISaveablePlayerData>(changedData);
                changedData.Clear();
            }
            foreach (ISaveablePlayerData data in toSave)
            {
                byte[] b = data.Serialize();
                // An object whose serialization is empty is logged and dropped, not queued again.
                if (b == null || b.Length == 0)
                {
                    UnityEngine.Debug.LogError("Serializing returned nothing " + data.GetType().Name);
                    continue;
                }
                try
                {
                    if (b != null && b.Length > 0)
                    {
                        data.SaveToDisk(b);
                    }
                }
                catch (System.Exception e)
                {
                    // A failed write for one object is logged, and the loop moves on to the
                    // remaining objects.
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
        catch (System.InvalidOperationException) { }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public void SaveToDisk()
    {
        Save();
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the application is being paused, not when it resumes.
        if (pauseStatus)
        {
            SaveToDisk();
        }
    }

    public void OnApplicationFocus(bool focusStatus)
    {
        // Saves only when focus is lost.
        if (!focusStatus)
        {
            SaveToDisk();
        }
    }

    public void OnApplicationQuit()
    {
        SaveToDisk();
    }
}
