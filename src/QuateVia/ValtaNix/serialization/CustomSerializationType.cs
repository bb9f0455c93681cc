/*
 * Byte-sized tags for custom serialized types, fixed at 11 and 14.
 */
namespace QuateVia.ValtaNix.serialization
{
	public enum CustomSerializationType : byte
	{
		MAP_LEVEL_HISTORY = 11,
		GRID_COORDINATE = 14
	}
}
