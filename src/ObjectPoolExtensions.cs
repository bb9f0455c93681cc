/*
 * Lets a component prefab be spawned under a parent, or recycled, with call syntax, forwarding to
 * ObjectPool.
 */
using UnityEngine;

public static class ObjectPoolExtensions
{
    public static T Spawn<T>(this T prefab, Transform parent) where T : Component
    {
        return ObjectPool.Spawn(prefab.gameObject, parent).GetComponent<T>();
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPool.Recycle(obj);
    }
}
