/*
 * Holds one AnimationCurve as an asset that several objects can share.
 */
using UnityEngine;

public class ScriptableCurve : ScriptableObject
{
	public AnimationCurve curve;
}
