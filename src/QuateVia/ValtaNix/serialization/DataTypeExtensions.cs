/*
 * Picks the DataType tag for a value by testing its runtime type in a fixed order, so a value
 * matching several checks gets the first one: byte[] becomes RAW_BYTES rather than ARRAY, and
 * IGraphoSerializable and ICustomSerializable win over every later check. Unmatched types fall
 * back to PROTOBUF when protobuf-net can serialize them, else OTHER_OBJECT.
 */
using QuateVia.adaptation;
using ProtoBuf.Meta;
using System;
using System.Collections;

namespace QuateVia.ValtaNix.serialization {
	public static class DataTypeExtensions {
		/// <summary>
		/// A null value matches no check and reaches val.GetType(), which throws
		/// NullReferenceException.
		/// </summary>
		public static DataType GetDataType(this object val) {
			if (val is byte[]) {
				return DataType.RAW_BYTES;
			} else if (val is IGraphoSerializable) {
				return DataType.GRAPHO_SERIALIZABLE;
			} else if (val is ICustomSerializable) {
				return DataType.CUSTOM;
			} else if (val is byte) {
				return DataType.BYTE;
			} else if (val is bool) {
				return DataType.BOOL;
			} else if (val is int) {
				return DataType.INT;
			} else if (val is short) {
				return DataType.SHORT;
			} else if (val is long) {
				return DataType.LONG;
			} else if (val is float) {
				return DataType.FLOAT;
			} else if (val is double) {
				return DataType.DOUBLE;
			} else if (val is string) {
				return DataType.STRING;
			} else if (val is ItemCase) {  // Special enum that Protobuf doesn't support.
				return DataType.BYTE;
			} else if (val is Enum) {
				return DataType.ENUM;
			} else if (val is ICollection) {
				if (val.GetType().IsArray) {
					return DataType.ARRAY;
				} else if (val is IList) {
					return DataType.LIST;
				} else if (val is IDictionary) {
					return DataType.DICTIONARY;
				} else {
					throw new NotImplementedException("Collection type " + val.GetType() + " not supported");
				}
			}
			
			// Finally test if protobuf-net can serialize this.
			if (ProtoSerializer.Serializer.CanSerialize(val.GetType())) {
				return DataType.PROTOBUF;
			}
			
			return DataType.OTHER_OBJECT;
		}

		public delegate T DeserializeDelegate<T>(byte[] data);
	}
}
