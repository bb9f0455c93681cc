using UnityEngine;

namespace QuateVia.statistics
{
    /// <summary>
    /// The level statistics view that holds the ItemStats rows.
    /// </summary>
    public class LevelStats : MonoBehaviour
    {
    }
}
