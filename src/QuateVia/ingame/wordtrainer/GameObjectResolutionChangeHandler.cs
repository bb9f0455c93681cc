using UnityEngine;

namespace QuateVia.ingame.wordtrainer
{
	/// <summary>
	/// Handles a change of the screen aspect ratio for the given object.
	/// </summary>
	public delegate void GameObjectResolutionChangeHandler(GameObject go, float oldAspect, float newAspect);
}
