using UnityEngine;

namespace QuateVia.ValtaNix.serialization
{
	public enum MapObjectType
	{
		Identifiable,
		Saveable
	}

	/// <summary>
	/// A map object with an id that is unique in its scene, so that saved data can find it again.
	/// </summary>
	public class IdentifiableMapObject : MonoBehaviour
	{
		private static int lastSceneObjectID;

		public int sceneObjectID { get; set; }

		public virtual MapObjectType mapObjectType { get { return MapObjectType.Identifiable; } }

		/// <summary>
		/// A zero id means unset and gets the next counter value; a preset id raises the counter,
		/// so ids handed out later are larger.
		/// </summary>
		protected virtual void Awake()
		{
			if (sceneObjectID == 0)
				sceneObjectID = ++lastSceneObjectID;
			else if (sceneObjectID > lastSceneObjectID)
				lastSceneObjectID = sceneObjectID;
		}
	}
}
