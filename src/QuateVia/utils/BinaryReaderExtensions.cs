using System.Buffers.Binary;
using System.IO;

namespace QuateVia.utils
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads a 4-byte signed integer in big-endian (network, Java) byte order.
        /// </summary>
        public static int ReadInt32BE(this BinaryReader reader)
        {
            // BinaryReader always reads little-endian, so the bytes are swapped to get big-endian
            // order.
            return BinaryPrimitives.ReverseEndianness(reader.ReadInt32());
        }
    }
}
