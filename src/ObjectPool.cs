using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of prefabs for reuse. Prefabs given to CreatePool are pooled: Spawn takes a copy from the pool
/// (or makes a new one) and Recycle deactivates it and puts it back. Copies of other prefabs are made and destroyed as usual.
/// </summary>
public sealed class ObjectPool : MonoBehaviour
{
    /// <summary>
    /// Found in the scene or created on first access.
    /// </summary>
    static ObjectPool _instance;

    /// <summary>
    /// pooledObjects maps a prefab to its inactive copies. spawnedObjects maps a live copy to its
    /// prefab, and holds only copies of pooled prefabs.
    /// </summary>
    readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
    readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

    static ObjectPool Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }
            _instance = FindObjectOfType<ObjectPool>();
            if (_instance == null)
            {
                _instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
            }
            return _instance;
        }
    }

    public static void CreatePool<T>(T prefab, int initialPoolSize) where T : Component
    {
        CreatePool(prefab.gameObject, initialPoolSize);
    }

    static void CreatePool(GameObject prefab, int initialPoolSize)
    {
        // A repeat call for the same prefab is ignored, even with a larger size.
        if (prefab == null || Instance.pooledObjects.ContainsKey(prefab))
        {
            return;
        }

        List<GameObject> list = new List<GameObject>();
        Instance.pooledObjects.Add(prefab, list);

        bool active = prefab.activeSelf;
        // The prefab is deactivated while copying so the copies are created inactive. Its own
        // active state is restored afterwards.
        prefab.SetActive(false);
        while (list.Count < initialPoolSize)
        {
            GameObject obj = (GameObject)Instantiate(prefab);
            obj.transform.SetParent(Instance.transform, false);
            list.Add(obj);
        }
        prefab.SetActive(active);
    }

    public static T Spawn<T>(T prefab) where T : Component
    {
        // Spawns with no parent, at the root.
        return Spawn(prefab.gameObject, null).GetComponent<T>();
    }

    /// <summary>
    /// A copy of the prefab under parent, at its origin.
    /// </summary>
    public static GameObject Spawn(GameObject prefab, Transform parent)
    {
        GameObject obj = null;
        List<GameObject> list;
        bool pooled = Instance.pooledObjects.TryGetValue(prefab, out list);

        if (pooled)
        {
            // copies destroyed with their scene are skipped
            while (obj == null && list.Count > 0)
            {
                obj = list[0];
                list.RemoveAt(0);
            }
        }
        if (obj == null)
        {
            // An empty pool makes a new copy. It is still tracked, so Recycle adds it to the pool
            // and the pool grows.
            obj = (GameObject)Instantiate(prefab);
        }

        Transform trans = obj.transform;
        trans.SetParent(parent, false);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        obj.SetActive(true);

        if (pooled)
        {
            Instance.spawnedObjects.Add(obj, prefab);
        }
        return obj;
    }

    public static void Recycle<T>(T obj) where T : Component
    {
        Recycle(obj.gameObject);
    }

    /// <summary>
    /// Puts a pooled copy back into its pool; destroys anything else.
    /// </summary>
    public static void Recycle(GameObject obj)
    {
        GameObject prefab;
        if (Instance.spawnedObjects.TryGetValue(obj, out prefab))
        {
            Instance.spawnedObjects.Remove(obj);
            // The pool list exists because only copies of pooled prefabs are in spawnedObjects.
            Instance.pooledObjects[prefab].Add(obj);
            obj.transform.SetParent(Instance.transform, false);
            obj.SetActive(false);
        }
        else
        {
            // Copies of unpooled prefabs are destroyed.
            Destroy(obj);
        }
    }

    /// <summary>
    /// Recycles every spawned copy of the prefab.
    /// </summary>
    public static void RecycleAll<T>(T prefab) where T : Component
    {
        // Copies are collected first because Recycle removes entries from spawnedObjects, and
        // changing a dictionary while enumerating it throws.
        List<GameObject> copies = new List<GameObject>();
        foreach (KeyValuePair<GameObject, GameObject> spawned in Instance.spawnedObjects)
        {
            if (spawned.Value == prefab.gameObject)
            {
                copies.Add(spawned.Key);
            }
        }
        for (int i = 0; i < copies.Count; i++)
        {
            Recycle(copies[i]);
        }
    }
}
