/*
 * Abstract component base with no members of its own.
 */
using QuateVia;

using UnityEngine;

public abstract class ItemHighlighter : MonoBehaviour
{
   
}
