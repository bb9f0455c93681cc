// The server side of the game's packet format (as the client classes GraphoRequestPacket/GraphoResponsePacket write
// and read it): request [version][flags: bit0 = gzipped params][command][params], reply [version][flags][status][params];
// each parameter a type byte and a big-endian value (1 int32, 2 float32, 3 string, 5 bytes, 6 bool, 7 int64, 8 date
// in ms since 1970 UTC, 9 byte).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ServerStandIn
{
    public class PacketReader
    {
        readonly List<object> values = new List<object>();
        int next;

        public readonly byte Version;
        public readonly byte Command;

        public PacketReader(byte[] packet)
        {
            Version = packet[0];
            Command = packet[2];
            byte[] data = new byte[packet.Length - 3];
            Array.Copy(packet, 3, data, 0, data.Length);
            if ((packet[1] & 1) != 0)
                data = Gzip(data, CompressionMode.Decompress);
            var reader = new BinaryReader(new MemoryStream(data));
            while (reader.BaseStream.Position < data.Length)
                values.Add(ReadValue(reader));
        }

        static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 1: return BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4));
                case 2: return BinaryPrimitives.ReadSingleBigEndian(reader.ReadBytes(4));
                case 3: return Encoding.UTF8.GetString(reader.ReadBytes(BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4))));
                case 5: return reader.ReadBytes(BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4)));
                case 6: return reader.ReadByte() != 0;
                case 7:
                case 8: return BinaryPrimitives.ReadInt64BigEndian(reader.ReadBytes(8));
                case 9: return reader.ReadByte();
                default: throw new InvalidDataException("Unknown parameter type " + type);
            }
        }

        public bool More { get { return next < values.Count; } }

        // The next parameter; a date is its milliseconds since 1970. A wrong type throws (the reply is then UnknownFailure).
        public T Next<T>()
        {
            return (T)values[next++];
        }

        internal static byte[] Gzip(byte[] data, CompressionMode mode)
        {
            var output = new MemoryStream();
            if (mode == CompressionMode.Compress)
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(data, 0, data.Length);
            }
            else
            {
                using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    gzip.CopyTo(output);
            }
            return output.ToArray();
        }
    }

    public class PacketWriter
    {
        readonly MemoryStream data = new MemoryStream();

        void Write(byte type, byte[] value)
        {
            data.WriteByte(type);
            data.Write(value, 0, value.Length);
        }

        static byte[] Big(long value, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }

        public void Int(int value) { Write(1, Big(value, 4)); }
        public void Long(long value) { Write(7, Big(value, 8)); }
        public void Date(long milliseconds) { Write(8, Big(milliseconds, 8)); }
        public void Bool(bool value) { Write(6, new[] { (byte)(value ? 1 : 0) }); }
        public void Byte(byte value) { Write(9, new[] { value }); }
        public void Str(string value) { Bytes(Encoding.UTF8.GetBytes(value ?? string.Empty), 3); }
        public void Bytes(byte[] value, byte type = 5)
        {
            value = value ?? new byte[0];
            Write(type, Big(value.Length, 4));
            data.Write(value, 0, value.Length);
        }

        // The reply packet; parameters over 50 bytes are gzipped, as the client does with its requests.
        public byte[] ToPacket(byte version, byte status)
        {
            byte[] parameters = data.ToArray();
            bool gzip = parameters.Length > 50;
            if (gzip)
                parameters = PacketReader.Gzip(parameters, CompressionMode.Compress);
            byte[] packet = new byte[parameters.Length + 3];
            packet[0] = version;
            packet[1] = (byte)(gzip ? 1 : 0);
            packet[2] = status;
            parameters.CopyTo(packet, 3);
            return packet;
        }
    }
}
