using UnityEngine;

/**
 * Marks an enum field whose values are flags, so that the inspector
 * lets several of them be chosen at once.
 */
public class BitMaskAttribute : PropertyAttribute
{
}
