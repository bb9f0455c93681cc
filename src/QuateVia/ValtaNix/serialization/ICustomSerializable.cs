/*
 * Internal contract for turning an object into a byte array and back, tagged by its custom
 * serialization type.
 */
namespace QuateVia.ValtaNix.serialization
{
	internal interface ICustomSerializable
	{
		byte[] Serialize();
		void Deserialize(byte[] data);
		CustomSerializationType GetCustomSerializationType();
	}
}
