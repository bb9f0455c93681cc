using System.Collections;
using UnityEngine;

/// <summary>
/// Pre-defined collections
/// of Coroutine Utilization methods.
/// </summary>
public class CoroutineUtil {
    public static IEnumerator WaitForRealSeconds(float time)
    {
        // Uses real time rather than scaled time, so the wait still ends when Time.timeScale is
        // zero.
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
