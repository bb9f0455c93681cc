using UnityEngine;

namespace QuateVia.ValtaNix.serialization
{
	/// <summary>
	/// A component whose state a SaveableMapObject saves and loads with its object.
	/// </summary>
	public abstract class SaveableScript : MonoBehaviour
	{
		public abstract byte[] SerializeBytes();

		/// <summary>
		/// Expected to take the bytes SerializeBytes produced and restore that state from them.
		/// </summary>
		public abstract void DeserializeBytes(byte[] bytes);
	}
}
