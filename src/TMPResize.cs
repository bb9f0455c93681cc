/*
 * Context menu tool that passes all loaded TMP_Text objects to ItemTextResizer.NormalizeTextSize
 * and logs how many there were and how long it took in milliseconds.
 */
using QuateVia.ingame;
using TMPro;
using UnityEngine;
using System;

public class TMPResize : MonoBehaviour
{
    [ContextMenu("Resize items")]
    public void Resize()
    {
        TMP_Text[] items = FindObjectsOfType<TMP_Text>();
        Debug.Log(items.Length + " objects");
        DateTime startTime = DateTime.Now;
        ItemTextResizer.NormalizeTextSize(items);
        DateTime endTime = DateTime.Now;
        TimeSpan dif = endTime - startTime;
        Debug.Log(String.Format("Resize took {0:0.00} ms", dif.TotalMilliseconds));
    }

}
