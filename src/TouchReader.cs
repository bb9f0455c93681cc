using UnityEngine;

/// <summary>
/// Marks the scene's touch input reader; the avatar input monitor looks it up.
/// </summary>
public class TouchReader : MonoBehaviour
{
}
