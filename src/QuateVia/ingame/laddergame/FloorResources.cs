using System;
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	/// <summary>
	/// One prefab set for building floors. Serializable, so Unity shows and saves it inline on the
	/// component that holds it. The top wall pieces are for the last floor, the plain walls for all
	/// others.
	/// </summary>
	[Serializable]
	public class FloorResources
	{
		/// <summary>
		/// GameObject to be used as a ladder. The GameObject itself should have unscaled height of one unit, 
		/// as the ladder will be scaled to its logical size based on game modules logic.
		/// For calculating height of ladders we are using main renderer bounds of ladderResource.
		/// Ladder calculations are based on the model we had where floor height was set to 2 and floor
		/// depth was set to 3, thus ladders were 1.2 height "barrels". The same model can be scaled to
		/// any wanted size. It is recommended that sizes are relevant for the user. If they are too small
		/// it becomes hard to touch them with a finger, and if too small the size of the balloon becomes
		/// too small.
		/// </summary>
		public GameObject ladderResource;
		/// <summary>
		/// GameObject to be used as floor. To be floor game units logical floor should have height of .66666 (2 / 3),
		/// that is 1/3 to top of the floor and -1/3 from the floor to the base of the floor.
		/// Ladder is alligned at the top of the floor.
		/// </summary>
		public GameObject floorResource;
		/// <summary>
		/// Left wall.
		/// </summary>
		public GameObject wallLeftResource;
		/// <summary>
		/// Left top wall. Used for last floor only.
		/// </summary>
		public GameObject wallTopLeftResource;
		/// <summary>
		/// Right wall
		/// </summary>
		public GameObject wallRightResource;
		/// <summary>
		/// Right wall for last floor.
		/// </summary>
		public GameObject wallTopRightResource;
	}
}
