/*
 * Builds one binary request: each AddParameter call appends a one-byte type code and a big-endian
 * payload to an in-memory buffer, and GetPacket prefixes a three-byte header and returns the
 * finished bytes. Parameters land in call order, so the receiver must read them in that order.
 * GetPacket closes the parameter writer, so every AddParameter call has to come before it. The
 * type codes match those GraphoResponsePacket decodes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace QuateVia.connection
{
    public class GraphoRequestPacket
    {
        /// <summary>
        /// Bit 0 of the header's flags byte; GraphoResponsePacket tests the same bit to decide
        /// whether to gunzip the payload.
        /// </summary>
        public const byte GZIP_FLAG = 1;

        /// <summary>
        /// Type code written before each payload; code 4 is not used by either side.
        /// </summary>
        private const byte dataTypeInteger = 1;
        private const byte dataTypeFloat = 2;
        private const byte dataTypeString = 3;
        private const byte dataTypeBinary = 5;
        private const byte dataTypeBoolean = 6;
        private const byte dataTypeLong = 7;
        private const byte dataTypeDate = 8;
        private const byte dataTypeByte = 9;


        private int paramCount = 0;
        /// <summary>
        /// Holds only the parameters; the header is assembled separately in GetPacket.
        /// </summary>
        private MemoryStream dataInMemory;
        private BinaryWriter parameterStream;
        private readonly GraphoServerCommands commandType;
        public GraphoRequestPacket(GraphoServerCommands commandType)
        {
            this.commandType = commandType;
            this.dataInMemory = new MemoryStream();
            this.parameterStream = new BinaryWriter(dataInMemory);
        }

        public int protocolVersion { get; private set; }

        public GraphoServerCommands GetCommand()
        {
            return commandType;
        }

        public byte[] GetPacket(int protocolVersion)
        {
            this.protocolVersion = protocolVersion;
            // Closing flushes the writer so ToArray below sees every parameter;
            // MemoryStream.ToArray still works after the stream is closed.
            parameterStream.Close();
            using (MemoryStream dataPacket = new MemoryStream())
            {

                using (BinaryWriter binaryWrittenDataPacket = new BinaryWriter(dataPacket))
                {
                    // Header is version byte (only the low 8 bits of the int survive), flags byte,
                    // command byte, then the payload.
                    binaryWrittenDataPacket.Write((byte)(protocolVersion));
                    byte[] dataInMemoryBytes = dataInMemory.ToArray();
                    // Payloads over 50 bytes are compressed: 51 bytes sets the flag, exactly 50 is
                    // sent raw.
                    bool gzip = dataInMemoryBytes.Length > 50;
                    byte gzipvalue = 0;
                    if (gzip)
                    {
                        gzipvalue = (byte)(gzipvalue | GZIP_FLAG);
                    }

                    binaryWrittenDataPacket.Write(gzipvalue);
                    binaryWrittenDataPacket.Write((byte)commandType);

                    if (gzip)
                        dataInMemoryBytes = QuateVia.compression.GZipTool.CompressGZip(dataInMemoryBytes);
                    binaryWrittenDataPacket.Write(dataInMemoryBytes);
                    binaryWrittenDataPacket.Flush();
                    return dataPacket.ToArray();
                }
            }
        }

        /// <summary>
        /// params lets a single type code or a whole array be passed.
        /// </summary>
        private void AddDataBytes(params byte[] bytes)
        {

            parameterStream.Write(bytes);
        }
        public void AddParameter(string value)
        {
            if(value == null)
            {
                value = string.Empty;
            }
            try
            {

                byte[] bytes = null;
                AddDataBytes(dataTypeString);
                // The length prefix counts UTF-8 bytes, not characters: "é" is one char but writes
                // length 2.
                bytes = Encoding.UTF8.GetBytes(value);
                parameterStream.Write(IPAddress.HostToNetworkOrder(bytes.Length));
                AddDataBytes(bytes);
                paramCount++;

            } catch(Exception e)
            {
                // Failures are logged, not rethrown, so the caller gets no signal.
                Debug.LogException(e);
            }

        }

        public void AddParameter(long value)
        {
            AddDataBytes(dataTypeLong);
            parameterStream.Write(IPAddress.HostToNetworkOrder(value));

        }
        public void AddParameter(DateTime value)
        {

            AddDataBytes(dataTypeDate);
            // Sent as milliseconds since 1970-01-01 UTC; Local times are converted to UTC by the
            // helper first.
            var time = GraphoResponsePacket.ConvertDateTimeToJavaMilliSecond(value);
            parameterStream.Write(IPAddress.HostToNetworkOrder(time));


        }      

        public void AddParameter(int value)
        {

            AddDataBytes(dataTypeInteger);
            parameterStream.Write(IPAddress.HostToNetworkOrder(value));
        }

        public void AddParameter(float value)
        {
            AddDataBytes(dataTypeFloat);

            // BitConverter uses host order; reversing gives big-endian on a little-endian host,
            // mirroring the reversal in GraphoResponsePacket.
            byte[] fB = BitConverter.GetBytes(value);
            Array.Reverse(fB);

            AddDataBytes(fB);
        }
        public void AddParameter(byte[] value, bool warnEmpty = true)
        {
            // Null and empty both go out as a zero length, which the reader turns into an empty
            // array; pass warnEmpty as false to skip the warning.
            if (value == null || value.Length <= 0)
            {
                if(warnEmpty)
                    Debug.LogWarning("Adding null/empty byte array to package");

                AddDataBytes(dataTypeBinary);
                parameterStream.Write(IPAddress.HostToNetworkOrder(0));

            }
            else
            {
                AddDataBytes(dataTypeBinary);
                parameterStream.Write(IPAddress.HostToNetworkOrder(value.Length));
                parameterStream.Write(value);


            }
        }

        public void AddParameter(bool value)
        {
            AddDataBytes(dataTypeBoolean);
            // One byte, 1 or 0; the reader treats any nonzero byte as true.
            if (value)
            {
                AddDataBytes(1);
            }
            else
            {
                AddDataBytes(0);
            }
        }


        public void AddParameter(byte value)
        {
            AddDataBytes(dataTypeByte);
            AddDataBytes(value);
        }
    }
}
