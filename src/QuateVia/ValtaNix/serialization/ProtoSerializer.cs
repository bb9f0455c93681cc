using System;
using System.IO;
using ProtoBuf;

/// <summary>
/// Helper for protobuffs.
/// </summary>
namespace QuateVia.ValtaNix.serialization
{
    public static class ProtoSerializer
    {
        /// <summary>
        /// One shared serializer instance is used by every call in this class.
        /// </summary>
        private static SaveDataSerializer _serializer =
                new SaveDataSerializer();

        public static SaveDataSerializer Serializer
        {
            get { return _serializer; }
        }

        /// <summary>
        /// Serializes an object and returns it as byte array.
        /// </summary>
        public static byte[] SerializeProtoObject<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                // Serialize.
                _serializer.Serialize(stream, obj);
                // ToArray copies only the written bytes, so the result stays valid after the
                // stream is disposed.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes byte array to an object.
        /// </summary>
        public static T DeserializeProtoObject<T>(byte[] bytes)
        {
            // The whole array is read; a null array throws here before any deserialization.
            using (var dataStream = new MemoryStream(bytes, 0, bytes.Length))
            {
                return (T) _serializer.Deserialize(dataStream, null, typeof(T));
            }
        }

        /// <summary>
        /// Deserializes byte array to an object.
        /// </summary>
        public static object DeserializeProtoObject(byte[] bytes, Type type)
        {
            using (var dataStream = new MemoryStream(bytes, 0, bytes.Length))
            {
                // The result is an object of the requested type; callers must cast it themselves.
                return _serializer.Deserialize(dataStream, null, type);
            }
        }
    }
}
