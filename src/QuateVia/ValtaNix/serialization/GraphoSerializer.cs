/*
 * Reads and writes typed values on binary streams for saved player data. Write encodes a value
 * under a DataType chosen by the caller and Read decodes it for the same DataType; collections
 * first write a type descriptor with WriteType, which ReadType rebuilds, then recurse per element
 * using GetDataType on both sides. Enum and protobuf values carry their type's full name, resolved
 * by FindType on reading, while grapho and custom objects carry a one-byte ID that the factory
 * methods map to a concrete class. The file helpers put the top-level DataType byte in front of
 * the payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.levelselector.map;

namespace QuateVia.ValtaNix.serialization
{
	/// <summary>
	/// Binary serialization of the values kept in player data (progress settings, small data files).
	/// Read(reader, type) gets back what Write(writer, type, value) wrote. Collections first write the types of
	/// their elements (DataType, and the type name of enums, protobuf, grapho and custom types), so that an empty
	/// List&lt;int&gt; comes back as a List&lt;int&gt;.
	/// </summary>
	public static class GraphoSerializer
	{
		/// <summary>
		/// Must be called with the DataType the value was written with; the stream holds no tag for
		/// top-level values, so a mismatch misreads every following byte.
		/// </summary>
		public static object Read(BinaryReader reader, DataType type)
		{
			switch (type)
			{
				case DataType.BYTE:
					return reader.ReadByte();
				case DataType.BOOL:
					return reader.ReadBoolean();
				case DataType.INT:
					return reader.ReadInt32();
				case DataType.FLOAT:
					return reader.ReadSingle();
				case DataType.DOUBLE:
					return reader.ReadDouble();
				case DataType.STRING:
					return reader.ReadString();
				case DataType.SHORT:
					return reader.ReadInt16();
				case DataType.LONG:
					return reader.ReadInt64();
				case DataType.RAW_BYTES:
					// Length-prefixed: an int32 count, then that many bytes, as WriteBytes writes
					// them.
					return reader.ReadBytes(reader.ReadInt32());
				case DataType.ENUM:
				{
					// The type name comes before the int64 value, so any underlying enum type
					// fits; Enum.ToObject turns the number back into a value of that enum.
					Type enumType = FindType(reader.ReadString());
					return Enum.ToObject(enumType, reader.ReadInt64());
				}
				case DataType.PROTOBUF:
				{
					// The type name selects the contract, then the length-prefixed protobuf bytes
					// are decoded as that type.
					Type protoType = FindType(reader.ReadString());
					return ProtoSerializer.DeserializeProtoObject(reader.ReadBytes(reader.ReadInt32()), protoType);
				}
				case DataType.GRAPHO_SERIALIZABLE:
				{
					// One byte picks the concrete class from CreateGraphoSerializable; the new
					// object then fills itself from its length-prefixed bytes.
					IGraphoSerializable graphoObject = CreateGraphoSerializable((GraphoSerializableID)reader.ReadByte());
					graphoObject.Deserialize(reader.ReadBytes(reader.ReadInt32()));
					return graphoObject;
				}
				case DataType.CUSTOM:
				{
					ICustomSerializable customObject = CreateCustomSerializable((CustomSerializationType)reader.ReadByte());
					customObject.Deserialize(reader.ReadBytes(reader.ReadInt32()));
					return customObject;
				}
				case DataType.LIST:
				{
					// The descriptor is read before the count, in the order Write produces them.
					Type elementType = ReadType(reader);
					IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						// Each element's DataType comes from the element type, as Write chose it,
						// so elements need no tag of their own.
						list.Add(Read(reader, GetDataType(elementType)));
					}
					return list;
				}
				case DataType.ARRAY:
				{
					Type elementType = ReadType(reader);
					// The count read here is the array length, so elements are set by index up to
					// it.
					Array array = Array.CreateInstance(elementType, reader.ReadInt32());
					for (int i = 0; i < array.Length; i++)
					{
						array.SetValue(Read(reader, GetDataType(elementType)), i);
					}
					return array;
				}
				case DataType.DICTIONARY:
				{
					// Key descriptor first, then value descriptor, matching the write order.
					Type keyType = ReadType(reader);
					Type valueType = ReadType(reader);
					IDictionary dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType));
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						object key = Read(reader, GetDataType(keyType));
						// Indexer assignment, so a key repeated in the stream keeps its last value
						// instead of throwing.
						dictionary[key] = Read(reader, GetDataType(valueType));
					}
					return dictionary;
				}
				default:
					// Also reached for OTHER_OBJECT and any byte that is not a known DataType.
					throw new NotSupportedException("Cannot read data of type " + type);
			}
		}

		/// <summary>
		/// BYTE accepts any convertible value through Convert.ToByte, which throws outside 0..255;
		/// the other scalars are unboxed by cast and need the exact boxed type, e.g. a boxed short
		/// passed as INT throws InvalidCastException.
		/// </summary>
		public static void Write(BinaryWriter writer, DataType type, object value)
		{
			switch (type)
			{
				case DataType.BYTE:
					writer.Write(Convert.ToByte(value));
					break;
				case DataType.BOOL:
					writer.Write((bool)value);
					break;
				case DataType.INT:
					writer.Write((int)value);
					break;
				case DataType.FLOAT:
					writer.Write((float)value);
					break;
				case DataType.DOUBLE:
					writer.Write((double)value);
					break;
				case DataType.STRING:
					writer.Write((string)value);
					break;
				case DataType.SHORT:
					writer.Write((short)value);
					break;
				case DataType.LONG:
					writer.Write((long)value);
					break;
				case DataType.RAW_BYTES:
					WriteBytes(writer, (byte[])value);
					break;
				case DataType.ENUM:
					writer.Write(value.GetType().FullName);
					// Convert.ToInt64 widens any underlying enum type to eight bytes, which Read
					// takes back with ReadInt64.
					writer.Write(Convert.ToInt64(value));
					break;
				case DataType.PROTOBUF:
					writer.Write(value.GetType().FullName);
					// The runtime type's full name is written, so Read rebuilds the actual class
					// of the value and not a declared base.
					WriteBytes(writer, ProtoSerializer.SerializeProtoObject(value));
					break;
				case DataType.GRAPHO_SERIALIZABLE:
				{
					IGraphoSerializable graphoObject = (IGraphoSerializable)value;
					writer.Write((byte)graphoObject.GetSerializableID());
					WriteBytes(writer, graphoObject.Serialize());
					break;
				}
				case DataType.CUSTOM:
				{
					ICustomSerializable customObject = (ICustomSerializable)value;
					writer.Write((byte)customObject.GetCustomSerializationType());
					WriteBytes(writer, customObject.Serialize());
					break;
				}
				case DataType.LIST:
				case DataType.ARRAY:
				{
					IList list = (IList)value;
					// Arrays give their element type through GetElementType, lists through their
					// first generic argument, so a list here has to be a generic one such as
					// List<T>.
					Type elementType = type == DataType.ARRAY ? value.GetType().GetElementType() : value.GetType().GetGenericArguments()[0];
					// Descriptor, count, then elements: the order in which Read consumes them.
					WriteType(writer, elementType);
					writer.Write(list.Count);
					foreach (object element in list)
					{
						Write(writer, GetDataType(elementType), element);
					}
					break;
				}
				case DataType.DICTIONARY:
				{
					IDictionary dictionary = (IDictionary)value;
					// Key and value types come from the dictionary's generic arguments, each
					// written as its own descriptor.
					Type[] types = value.GetType().GetGenericArguments();
					WriteType(writer, types[0]);
					WriteType(writer, types[1]);
					writer.Write(dictionary.Count);
					foreach (DictionaryEntry entry in dictionary)
					{
						Write(writer, GetDataType(types[0]), entry.Key);
						Write(writer, GetDataType(types[1]), entry.Value);
					}
					break;
				}
				default:
					// OTHER_OBJECT ends here, since it has no encoding.
					throw new NotSupportedException("Cannot write " + value.GetType() + " as " + type);
			}
		}

		/// <summary>
		/// The object's ID followed by its own serialized form.
		/// </summary>
		public static byte[] Serialize(IGraphoSerializable graphoObject)
		{
			// The ID byte is followed by the object's bytes with no length prefix, so
			// Deserialize<T> takes everything after the first byte as object data.
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write((byte)graphoObject.GetSerializableID());
					writer.Write(graphoObject.Serialize());
				}
				// MemoryStream.ToArray still works after the writer has closed the stream, and
				// disposing the writer has flushed every byte into it.
				return stream.ToArray();
			}
		}

		public static T Deserialize<T>(byte[] data) where T : IGraphoSerializable, new()
		{
			T graphoObject = new T();
			// An instance is made first to learn the expected ID; empty data or a different first
			// byte is rejected before any object data is read.
			if (data.Length < 1 || data[0] != (byte)graphoObject.GetSerializableID())
			{
				throw new InvalidDataException("Data is not a serialized " + typeof(T));
			}
			// Copies everything after the ID byte, which may be zero bytes long.
			byte[] objectData = new byte[data.Length - 1];
			Array.Copy(data, 1, objectData, 0, objectData.Length);
			graphoObject.Deserialize(objectData);
			return graphoObject;
		}

		public static T DeserializeBinaryFileAuto<T>(FileInfo file)
		{
			// The first byte is the DataType written by SerializeToBinaryFileAuto; the rest is
			// read as that type and cast to T, which throws if the stored value has another type.
			byte[] data = FileOperations.ReadBinaryFileBytesAuto(file);
			using (MemoryStream stream = new MemoryStream(data, 0, data.Length))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					DataType type = (DataType)reader.ReadByte();
					return (T)Read(reader, type);
				}
			}
		}

		public static void SerializeToBinaryFileAuto<T>(T value, FileInfo file)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					// This is the single-value DataType from the extension method, not the
					// collection-element one from GetDataType(Type), so an enum here may get a
					// different DataType than inside a list.
					DataType type = value.GetDataType();
					writer.Write((byte)type);
					Write(writer, type, value);
				}
				// Written after the inner using, once the disposed writer has pushed all bytes
				// into the stream.
				FileOperations.WriteBinaryFileAuto(stream.ToArray(), file);
			}
		}

		private static void WriteBytes(BinaryWriter writer, byte[] bytes)
		{
			// An int32 length comes first so the reader knows how many bytes belong to this value.
			writer.Write(bytes.Length);
			writer.Write(bytes);
		}

		/// <summary>
		/// Maps the ID byte to a new empty instance for Read; an ID without a case here cannot be
		/// read back.
		/// </summary>
		private static IGraphoSerializable CreateGraphoSerializable(GraphoSerializableID id)
		{
			switch (id)
			{
				case GraphoSerializableID.PlayerInventory:
					return new PlayerInventory();
				case GraphoSerializableID.StickerBook:
					return new StickerBook();
				default:
					throw new NotSupportedException("Cannot create serialized object " + id);
			}
		}

		/// <summary>
		/// Same for custom types: an unlisted type byte makes Read throw NotSupportedException.
		/// </summary>
		private static ICustomSerializable CreateCustomSerializable(CustomSerializationType type)
		{
			switch (type)
			{
				case CustomSerializationType.MAP_LEVEL_HISTORY:
					return new MapLevelProgress();
				case CustomSerializationType.GRID_COORDINATE:
					return new Grid.Coordinate();
				default:
					throw new NotSupportedException("Cannot create serialized object " + type);
			}
		}

		/// <summary>
		/// DataType of the values of a type as they are written inside collections. Unlike a single value's
		/// DataType (DataTypeExtensions), every enum is an ENUM here, so that it comes back as its own type.
		/// </summary>
		private static DataType GetDataType(Type type)
		{
			// byte[] is tested before the general array case, so it is written as one
			// length-prefixed block and not element by element.
			if (type == typeof(byte[]))
				return DataType.RAW_BYTES;
			// The serializable interfaces are tested before the primitive and collection types, so
			// a class that also implements IList uses its own serialization.
			if (typeof(IGraphoSerializable).IsAssignableFrom(type))
				return DataType.GRAPHO_SERIALIZABLE;
			if (typeof(ICustomSerializable).IsAssignableFrom(type))
				return DataType.CUSTOM;
			if (type == typeof(byte))
				return DataType.BYTE;
			if (type == typeof(bool))
				return DataType.BOOL;
			if (type == typeof(int))
				return DataType.INT;
			if (type == typeof(short))
				return DataType.SHORT;
			if (type == typeof(long))
				return DataType.LONG;
			if (type == typeof(float))
				return DataType.FLOAT;
			if (type == typeof(double))
				return DataType.DOUBLE;
			if (type == typeof(string))
				return DataType.STRING;
			if (type.IsEnum)
				return DataType.ENUM;
			if (type.IsArray)
				return DataType.ARRAY;
			// Any IList that is not an array counts as a list, and WriteType then takes its first
			// generic argument.
			if (typeof(IList).IsAssignableFrom(type))
				return DataType.LIST;
			if (typeof(IDictionary).IsAssignableFrom(type))
				return DataType.DICTIONARY;
			// Tested after the collection checks, so a protobuf contract that is also a list is
			// written as a list.
			if (ProtoSerializer.Serializer.CanSerialize(type))
				return DataType.PROTOBUF;
			return DataType.OTHER_OBJECT;
		}

		/// <summary>
		/// Writes a type descriptor: the DataType byte, then what is needed to rebuild the type,
		/// recursing for element, key and value types; e.g. List&lt;int[]&gt; gives LIST, ARRAY,
		/// INT, and a scalar needs only its byte.
		/// </summary>
		private static void WriteType(BinaryWriter writer, Type type)
		{
			DataType dataType = GetDataType(type);
			writer.Write((byte)dataType);
			switch (dataType)
			{
				case DataType.LIST:
					WriteType(writer, type.GetGenericArguments()[0]);
					break;
				case DataType.ARRAY:
					WriteType(writer, type.GetElementType());
					break;
				case DataType.DICTIONARY:
					Type[] types = type.GetGenericArguments();
					WriteType(writer, types[0]);
					WriteType(writer, types[1]);
					break;
				case DataType.ENUM:
				// For GRAPHO_SERIALIZABLE and CUSTOM the descriptor carries the type's full name,
				// not the one-byte ID that each value carries.
				case DataType.PROTOBUF:
				case DataType.GRAPHO_SERIALIZABLE:
				case DataType.CUSTOM:
					writer.Write(type.FullName);
					break;
				case DataType.OTHER_OBJECT:
					// Types with no known encoding stop the write while the descriptor is written.
					throw new NotSupportedException("Cannot write values of type " + type);
			}
		}

		/// <summary>
		/// Reverses WriteType: reads a DataType byte and rebuilds the Type, recursing in the same
		/// order; e.g. bytes LIST, ARRAY, INT give List&lt;int[]&gt;.
		/// </summary>
		private static Type ReadType(BinaryReader reader)
		{
			DataType dataType = (DataType)reader.ReadByte();
			switch (dataType)
			{
				case DataType.BYTE:
					return typeof(byte);
				case DataType.BOOL:
					return typeof(bool);
				case DataType.INT:
					return typeof(int);
				case DataType.FLOAT:
					return typeof(float);
				case DataType.DOUBLE:
					return typeof(double);
				case DataType.STRING:
					return typeof(string);
				case DataType.SHORT:
					return typeof(short);
				case DataType.LONG:
					return typeof(long);
				case DataType.RAW_BYTES:
					return typeof(byte[]);
				case DataType.LIST:
					return typeof(List<>).MakeGenericType(ReadType(reader));
				case DataType.ARRAY:
					return ReadType(reader).MakeArrayType();
				case DataType.DICTIONARY:
					// The key type is read into a variable first, so the two recursive reads run
					// in key-then-value order, as written.
					Type keyType = ReadType(reader);
					return typeof(Dictionary<,>).MakeGenericType(keyType, ReadType(reader));
				case DataType.ENUM:
				case DataType.PROTOBUF:
				case DataType.GRAPHO_SERIALIZABLE:
				case DataType.CUSTOM:
					return FindType(reader.ReadString());
				default:
					throw new NotSupportedException("Cannot read values of type " + dataType);
			}
		}

		private static Type FindType(string fullName)
		{
			// With throwOnError true an unknown name throws instead of returning null; a name
			// without an assembly is looked up only in the calling assembly and mscorlib.
			return Type.GetType(fullName, true);
		}
	}
}
