/*
 * Base component that holds a protected listener for a cinematic's end.
 */
using UnityEngine;

public class Cinematic : MonoBehaviour
{
	#region delegates
	public delegate void CinematicEnded();
	#endregion

	#region internal_variables
	protected CinematicEnded cinematicEndListener;
	#endregion
}
