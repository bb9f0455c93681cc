using UnityEngine;

/// <summary>
/// Delegate for listening when the click happens
/// </summary>
public delegate void ColorChooseListener(Color color);
