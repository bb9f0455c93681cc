using System;
using System.Collections.Generic;
using QuateVia.avatar.items;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.game
{
    /**
     * Mapping between wearable item IDs and their prefabs.
     */
    public class WearableItems
    {
        // Item file that maps item IDs to prefab names ("id|prefabName" lines)
        public const string WEARABLE_ITEMS_RES_FILE = "WearableItems";

        // Map between item prefab ids and prefab names
        Dictionary<int, string> itemNames;

        // Prefabs loaded so far
        Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

        static WearableItems _instance = null;

        public static WearableItems Instance
        {
            get
            {
                // Created and loaded on first access; the same map then serves every later call.
                if (_instance == null)
                {
                    _instance = new WearableItems();
                    _instance.Load();
                }
                return _instance;
            }
        }

        /**
         * Get the item prefab based on its prefab ID, null if the ID is not mapped
         */
        public GameObject GetPrefab(int itemId)
        {
            GameObject prefab;
            // The null check also catches a cached prefab whose Unity object was destroyed, so
            // that prefab is loaded again.
            if (prefabs.TryGetValue(itemId, out prefab) && prefab != null)
            {
                return prefab;
            }

            string prefabName;
            // An unknown ID returns null and is not cached. A name whose resource fails to load
            // also returns null and is retried on the next call.
            if (!itemNames.TryGetValue(itemId, out prefabName))
            {
                return null;
            }

            WearableItem item = Resources.Load<WearableItem>(prefabName);
            if (item == null)
            {
                return null;
            }
            // Sets the ID on the loaded prefab itself, so objects instantiated from it carry the
            // ID.
            item.prefabID = itemId;

            prefabs[itemId] = item.gameObject;
            return item.gameObject;
        }

        // Load the map of items from the resource file
        void Load()
        {
            itemNames = new Dictionary<int, string>();

            TextAsset textFile = (TextAsset)Resources.Load(WEARABLE_ITEMS_RES_FILE);
            if (textFile != null)
            {
                List<String> lines = FileOperations.ReadTextLinesList(textFile.bytes, true);
                for (int i = 0; i < lines.Count; i++)
                {
                    // Each line needs a numeric ID before the first '|' and a name after it, or
                    // the load throws. A repeated ID keeps the last name.
                    var tokens = lines[i].Split('|');
                    itemNames[Int32.Parse(tokens[0])] = tokens[1];
                }
            }
            Resources.UnloadAsset(textFile);
        }
    }
}
