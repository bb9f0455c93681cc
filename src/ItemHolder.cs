/*
 * Component that stores a trial item's data on a GameObject.
 */
using QuateVia.adaptation;
using UnityEngine;

public class ItemHolder : MonoBehaviour
{
    public TrialItem item;
}
