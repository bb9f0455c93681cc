/*
 * Byte tags for serialized data types, counting up from 1, with OTHER_OBJECT pinned at 127.
 */
namespace QuateVia.ValtaNix.serialization
{
	public enum DataType : byte
	{
		BYTE = 1,
		BOOL,
		INT,
		FLOAT,
		DOUBLE,
		STRING,
		CUSTOM,
		LIST,
		DICTIONARY,
		SHORT,
		LONG,
		GRAPHO_SERIALIZABLE,
		PROTOBUF,
		RAW_BYTES,
		ARRAY,
		ENUM,
		OTHER_OBJECT = 127
	}
}
