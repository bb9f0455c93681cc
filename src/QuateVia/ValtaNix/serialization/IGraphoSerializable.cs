/*
 * Public contract for turning an object into a byte array and back, identified by its
 * GraphoSerializableID.
 */
namespace QuateVia.ValtaNix.serialization
{
	public interface IGraphoSerializable
	{
		GraphoSerializableID GetSerializableID();
		byte[] Serialize();
		void Deserialize(byte[] bytes);
	}
}
