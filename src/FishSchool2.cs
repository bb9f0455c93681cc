/*
 * Shared tuning read by each FishAI under it: speed factors, a roaming box around this object and
 * a scale range.
 */
using UnityEngine;

public class FishSchool2 : MonoBehaviour 
{
	public float turnSpeed = 1.0f;
	public float moveSpeed = 1.0f;
    
    public float myPreferredYMin = -1.0f;
    public float myPreferredYMax = 1.0f;
    public float myPreferredXMin = -1.0f;
    public float myPreferredXMax = 1.0f;
    
    public float scaleMin = 0.004f;
    public float scaleMax = 0.006f;
}
