using System;
using System.Collections.Generic;
using UnityEngine;

public static class ExtensionMethods
{
    public static bool EqualsIgnoreCase(this string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Shuffles the list in place.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        // Fisher-Yates from the last index down: each slot swaps with a random index in [0, i].
        // The int Range max is exclusive, so i + 1 lets an item stay put. Lists of 0 or 1 items
        // are untouched.
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    /// <summary>
    /// Shuffles the list in place with the given generator (the default one if null).
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, System.Random random)
    {
        // Without a generator, fall back to UnityEngine.Random, so the order can't be reproduced.
        if (random == null)
        {
            list.Shuffle();
            return;
        }
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Next(i + 1) returns 0..i inclusive, the same range as the overload above.
            Swap(list, i, random.Next(i + 1));
        }
    }

    /// <summary>
    /// Shuffles the list in place, always in the same order for the same seed.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, int seed)
    {
        list.Shuffle(new System.Random(seed));
    }

    static void Swap<T>(IList<T> list, int i, int j)
    {
        T temp = list[i];
        list[i] = list[j];
        list[j] = temp;
    }

    /// <summary>
    /// Adds the entries of other, overwriting the values of keys that already exist.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other)
    {
        foreach (KeyValuePair<TKey, TValue> entry in other)
        {
            // The indexer overwrites duplicate keys, where Add would throw.
            dictionary[entry.Key] = entry.Value;
        }
    }

    public static string ListToString<T>(this IEnumerable<T> list, char separator)
    {
        return string.Join(separator.ToString(), list);
    }

    /// <summary>
    /// Writes the items to the log.
    /// </summary>
    public static void PrintList<T>(this IEnumerable<T> list, char separator)
    {
        Debug.Log(list.ListToString(separator));
    }

    public static float Clamp(this float value, float min, float max)
    {
        return Mathf.Clamp(value, min, max);
    }

    /// <summary>
    /// Example: 90 000 ms - 1m 30.00s
    /// </summary>
    public static string MSToMinSecStr(this long ms)
    {
        return QuateVia.ValtaNix.TimeUnits.MSToMinSecStr(ms);
    }
}
